namespace BrivoVia.Editors.Infrastructure.IEC61499
{
    /// <summary>
    /// The elementary IEC 61499 data types that a data map tag can hold. A tag stores the member
    /// name as text, and the built-in data maps are named after the members.
    /// </summary>
    public enum StandardDataTypes
    {
        BOOL,
        BYTE,
        WORD,
        DWORD,
        LWORD,
        SINT,
        INT,
        DINT,
        USINT,
        UINT,
        UDINT,
        REAL,
        LREAL,
        TIME,
        TOD,
        DT,
        DATE_AND_TIME,
        STRING,
        CHAR,
        WCHAR
    }
}
