/*
 * Names the numeric codes the terminal shares with its data server, plus settings for indicators,
 * display and quote columns. PACKET_ID, LANGUAGE, TERMINAL_FORMAT, ORDER_STATE, ORDER_SLTP_TYPE
 * and RESTRICT_TYPE values are written to or read from CDataServer frames as single bytes, so
 * their numbers are part of the wire format and must not change.
 */
namespace BrameRo
{
    /// <summary>
    /// CAccount.nType returns VIRTUAL, REAL, BUKA or CHGK from the login text, never RM;
    /// CDataServer.Connect picks hosts for VIRTUAL and BUKA and sends every other type to the real
    /// hosts.
    /// </summary>
    public enum ACCOUNT_TYPE
    {
        VIRTUAL = 0,
        REAL = 1,
        BUKA = 2,
        CHGK = 3,
        RM = 4
    }

    /// <summary>
    /// The value is cast to a byte and sent as the language id in the login frame.
    /// </summary>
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

    /// <summary>
    /// There is no zero member, so a wire state byte of 0 gives an unnamed value.
    /// </summary>
    public enum ORDER_STATE
    {
        ACTIVE = 1,
        DONE = 2,
        CANCELLED = 3,
        SUSPEND = 4,
    }

    public enum INSTRUMENT_INFO_SOURCE
    {
        DEFAULT = 0,
        /// <summary>
        /// NEW is an alias of DEFAULT, so DATAFILE is 1 and SERVER is 2.
        /// </summary>
        NEW = DEFAULT,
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
        VOLUME,
        /// <summary>
        /// The three-letter names are aliases, so SMA equals SIMPLE (0) and EMA equals EXPONENTIAL
        /// (2).
        /// </summary>
        SMA = SIMPLE,
        WMA = WEIGHTED,
        EMA = EXPONENTIAL
    }

    public enum LINE_TYPE
    {
        LINE = 0,
        HISTOGRAM
    }

    /// <summary>
    /// Packet ids of the dealer and data servers' binary frames; each is written as one byte.
    /// </summary>
    public enum PACKET_ID : byte
    {
        /// <summary>
        /// Values after this are implicit: ntPing is 7 and ntBriefReport is 60, so inserting a
        /// member shifts the byte sent for every later id.
        /// </summary>
        ntLogin182 = 1,
        ntLoginAccept,
        ntLoginAcceptCHGK,
        ntLoginReject,
        ntNeedLogin,
        ntNeedClose_AnotherLogon,
        ntPing,
        ntPingResponse,
        ntInit,
        ntTerminalInfo,
        ntServerVersionInfo,
        ntInstr,
        ntInstrInfo,
        ntUserInfo,
        ntChangeDepo,
        ntChangeDepoConfirm,
        ntChDepo,
        ntMaxMinLotNlf,
        ntPositionsNlf,
        ntPositionsExNlf,
        ntPositions2,
        ntChangePosNlf,
        ntChangePos2,
        ntLinkedOrdersExNlf,
        ntChangeOrder,
        ntRestricts,
        ntMessage,
        ntNotWorkTime,
        ntPrice,
        ntRequestNlf,
        ntCancelRequest,
        ntGetRequest,
        ntBuyNlf,
        ntSellNlf,
        ntBoughtNlf,
        ntSoldNlf,
        ntReject,
        ntRejectRestr,
        ntAddOrderNlf,
        ntReplaceOrderNlf,
        ntDelOrder,
        ntConfirmAddNlf,
        ntConfirmReplaceNlf,
        ntConfirmRemove,
        ntRejectOrder,
        ntAddOCONlf,
        ntConfirmOCONlf,
        ntRejectOCO,
        ntAddIfDoneNlf,
        ntConfirmIfDoneNlf,
        ntRejectIfDone,
        ntClearOrder,
        ntChangePassEx,
        ntPasswordChanged,
        ntPasswordChangedFailed,
        ntChangePWDinUserSpecalCondition,
        ntUserSpecalCondition,
        ntRefresh,
        ntReport,
        ntBriefReport
    }

    /// <summary>
    /// Indexes Program.m_oLocalization.arsRejectReasons.
    /// </summary>
    public enum REJECT_REASON : byte
    {
        rrAfterDeal = 6,
        rrCompetRestr = 19
    }

    /// <summary>
    /// Values are the restriction codes of the ntRestricts frame.
    /// </summary>
    public enum RESTRICT_TYPE
    {
        /// <summary>
        /// ntRestricts parsing compares each wire byte with these values; a code not listed leaves
        /// the restriction's type unset.
        /// </summary>
        rstrMaxLotOper = 2,
        rstrMaxLotPos = 4,
        rstrMaxLotAll = 5,
        rstrMinLot = 7,
        rstrMaxLosPos = 9,
        rstrMaxLosAll = 10,
        rstrMaxProfPos = 11,
        rstrMaxProfAll = 12,
        rstrIstrProhibit = 14
    }

    public enum TERMINAL_FORMAT : byte
    {
        /// <summary>
        /// Sent as the format byte at the start of the terminal info payload.
        /// </summary>
        tfMOBILE = 7
    }

    /// <summary>
    /// In the order of GraphicPropertiesForm's show type list.
    /// </summary>
    public enum SHOW_TYPE
    {
        CANDLE = 0,
        BAR,
        LINE
    }

    public enum SOURCE_FIELD
    {
        OPEN = 0,
        HIGH,
        LOW,
        CLOSE,
        VOLUME
    }

    /// <summary>
    /// COrder.nTypeID values.
    /// </summary>
    public static class ORDER_TYPE
    {
        /// <summary>
        /// Plain int constants rather than an enum, matching COrder.nTypeID.
        /// </summary>
        public const int SIMPLE = 0;
        public const int ONE_CANCEL_ANOTHER = 1;
        public const int ON_ISSUE = 2;
    }

    public static class ACCOUNT_TYPES
    {
        /// <summary>
        /// Alias of VIRTUAL (0).
        /// </summary>
        public const ACCOUNT_TYPE atOpen = ACCOUNT_TYPE.VIRTUAL;
    }

    /// <summary>
    /// Quote list column ids, as in Const.
    /// </summary>
    public enum CPos
    {
        /// <summary>
        /// Numbering starts at 2, so cpOpenRate is 12.
        /// </summary>
        cpTime = 2,
        cpBid,
        cpAsk,
        cpPercent,
        cpPrevRate1,
        cpPrevRate2,
        cpMaxRateTime,
        cpMinRateTime,
        cpMaxRate,
        cpMinRate,
        cpOpenRate
    }
}
