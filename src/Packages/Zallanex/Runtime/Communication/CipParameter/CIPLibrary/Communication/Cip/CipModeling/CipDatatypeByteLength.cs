/*
 * Holds the fixed byte width of each elementary CIP data type, using the names from
 * CipAttributeDataType. Types whose length depends on their content, such as STRING, SHORT_STRING,
 * STRINGI, EPATH and the formal structure and array, have no entry here; the string attributes
 * throw from GetByteLength for that reason.
 */
namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling
{
    /// <summary>
    /// Contain all data types's length in byte
    /// </summary>
    public static class CipDatatypeByteLength
    {
        /// <summary>
        /// Byte lengths of the elementary data types.
        /// </summary>
        public const byte BOOL = 1;
        public const byte SINT = 1;
        public const byte INT = 2;
        public const byte DINT = 4;
        public const byte LINT = 8;
        public const byte USINT = 1;
        public const byte UINT = 2;
        public const byte UDINT = 4;
        public const byte ULINT = 8;
        public const byte REAL = 4;
        public const byte LREAL = 8;
        public const byte STIME = 4;
        public const byte DATE = 2;
        public const byte TIME_OF_DAY = 4;
        public const byte DATE_AND_TIME = 6;
        public const byte BYTE = 1;
        public const byte WORD = 2;
        public const byte DWORD = 4;
        /// <summary>
        /// Equals sizeof(ulong), which CipLWordAttribute returns from GetByteLength and reports as
        /// consumed when decoding.
        /// </summary>
        public const byte LWORD = 8;
        public const byte FTIME = 4;
        public const byte LTIME = 8;
        public const byte ITIME = 2;
        public const byte TIME = 4;
        public const byte ENGUNIT = 2;
    }
}
