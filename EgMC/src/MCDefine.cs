namespace EgMC
{
    /// <summary>
    /// Tag type codes used when the service creates its own tags.
    /// </summary>
    public enum TagType : ushort
    {
        BOOL = 1,
        BYTE = 3,
        DINT = 7
    }

    /// <summary>
    /// Data sizes in bytes used when the service creates its own tags.
    /// </summary>
    public enum DataCodeType : ushort
    {
        uint8 = 1,
        int32 = 4
    }

    /// <summary>
    /// MC protocol binary device codes. The names are the device texts of a tag address.
    /// </summary>
    public enum EDGE_MC_DEVTYPE : byte
    {
        NULL = 0x00,
        SM = 0x91,
        SD = 0xA9,
        X = 0x9C,
        Y = 0x9D,
        M = 0x90,
        L = 0x92,
        F = 0x93,
        V = 0x94,
        B = 0xA0,
        D = 0xA8,
        W = 0xB4,
        TS = 0xC1,
        TC = 0xC0,
        TN = 0xC2,
        STS = 0xC7,
        STC = 0xC6,
        STN = 0xC8,
        CS = 0xC4,
        CC = 0xC3,
        CN = 0xC5,
        SB = 0xA1,
        SW = 0xB5,
        S = 0x98,
        DX = 0xA2,
        DY = 0xA3,
        Z = 0xCC,
        R = 0xAF,
        ZR = 0xB0
    }
}
