using System;

namespace BrivoVia.Editors.Infrastructure.IEC61499
{
    public static class StandardDataTypesExtensions
    {
        /// <summary>
        /// The number of bytes one value of the type takes in a data map's memory image. A BOOL
        /// takes a whole byte, and a STRING one byte per character.
        /// </summary>
        public static int SizeOf(this StandardDataTypes dataType)
        {
            switch (dataType)
            {
                case StandardDataTypes.BOOL:
                case StandardDataTypes.BYTE:
                case StandardDataTypes.SINT:
                case StandardDataTypes.USINT:
                case StandardDataTypes.CHAR:
                case StandardDataTypes.STRING:
                    return 1;
                case StandardDataTypes.WORD:
                case StandardDataTypes.INT:
                case StandardDataTypes.UINT:
                case StandardDataTypes.WCHAR:
                    return 2;
                case StandardDataTypes.DWORD:
                case StandardDataTypes.DINT:
                case StandardDataTypes.UDINT:
                case StandardDataTypes.REAL:
                    return 4;
                case StandardDataTypes.LWORD:
                case StandardDataTypes.LREAL:
                case StandardDataTypes.TIME:
                case StandardDataTypes.TOD:
                case StandardDataTypes.DT:
                case StandardDataTypes.DATE_AND_TIME:
                    return 8;
                default:
                    throw new ArgumentOutOfRangeException(nameof(dataType), dataType, null);
            }
        }
    }
}
