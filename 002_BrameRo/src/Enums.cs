namespace BrameRo
{
    public enum ACCOUNT_TYPE
    {
        VIRTUAL = 0,
        REAL = 1,
        BUKA = 2,
        CHGK = 3
    }

    public enum LANGUAGE : int
    {
        RUSSIAN = 1,
        ENGLISH = 2,
    }

    public enum ORDER_SLTP_TYPE
    {
        SL_BUY = 0
        , TP_BUY = 1
        , SL_SELL = 2
        , TP_SELL = 3
    }

    public enum ORDER_STATE
    {
        ACTIVE = 1,
        DONE = 2,
        CANCELLED = 3,
        SUSPEND = 4,
    }

    public enum INSTRUMENT_INFO_SOURCE
    {
        NEW = 0,
        DATAFILE,
        SERVER
    }

    /// <summary>
    /// The numeric values index Program.m_oLocalization.arsLoginRejectReasons, so the order must
    /// match that list.
    /// </summary>
    public enum LOGIN_REJECT_REASON : byte
    {
        lrBadPassword = 0,
        lrAccountDisabled,
        lrAlreadyLogin,
        lrVersionObsolete,
        lrNotForInet
    }

    public enum MA_TYPE
    {
        SIMPLE = 0,
        WEIGHTED,
        EXPONENTIAL,
        VOLUME
    }

    public enum LINE_TYPE
    {
        LINE = 0,
        HISTOGRAM
    }
}
