using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
namespace BrivoVia.Editors.Infrastructure.FBDefinition
{
    /// <summary>
    /// The IEC 61499 elementary data types and their generic ANY_* families. NONE marks a variable
    /// whose type is not chosen yet.
    /// </summary>
    [Serializable]
    [GeneratedCode("System.Xml", "4.0.30319.34234")]
    public enum AllDataTypes
    {
        ANY,
        ANY_ELEMENTARY,
        ANY_MAGNITUDE,
        ANY_NUM,
        ANY_INT,
        ANY_REAL,
        ANY_BIT,
        ANY_STRING,
        ANY_DATE,
        BOOL,
        SINT,
        INT,
        DINT,
        LINT,
        USINT,
        UINT,
        UDINT,
        ULINT,
        REAL,
        LREAL,
        TIME,
        DATE,
        TIME_OF_DAY,
        DATE_AND_TIME,
        STRING,
        WSTRING,
        BYTE,
        WORD,
        DWORD,
        LWORD,
        NONE
    }
}
