namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling
{
    #region Public Enum

    /// <summary>
    /// Each byte can to be classified acording to Table 28-5 in Volume 1: Common Industrial Protocol (Edition 3.17) Errata on page 28-16
    /// </summary>
    public enum CipAttributeDataType : byte
    {
        /// <summary>
        /// Each member is the one-byte type code, so the enum is byte-backed.
        /// </summary>
        BOOL   = 0xC1,
        SINT   = 0xC2,
        INT    = 0xC3,
        DINT   = 0xC4,
        LINT   = 0xC5,
        USINT  = 0xC6,
        UINT   = 0xC7,
        UDINT  = 0xC8,
        ULINT  = 0xC9,
        REAL   = 0xCA,
        LREAL  = 0xCB,
        STIME  = 0xCC,
        DATE   = 0xCD,
        TIME_OF_DAY  = 0xCE,
        DATE_AND_TIME   = 0xCF,
        STRING = 0xD0,
        BYTE = 0xD1,
        WORD = 0xD2,
        DWORD = 0xD3,
        LWORD = 0xD4,
        STRING2 = 0xD5,
        FTIME = 0xD6,
        LTIME = 0xD7,
        ITIME = 0xD8,
        STRINGN = 0xD9,
        SHORT_STRING = 0xDA,
        TIME = 0xDB,
        EPATH = 0xDC,
        ENGUNIT = 0xDD,
        STRINGI = 0xDE,
        /// <summary>
        /// The two constructed types use codes below the elementary block 0xC1 to 0xDE, so the
        /// codes are not contiguous.
        /// </summary>
        FormalStructure = 0xA2,
        FormalArray = 0xA3
    }
    #endregion

}
