/*
 * Holds one order's fields as settable properties, none checked on the way in, and derives display
 * values from them. The instrument is looked up by ID through Program.m_oDataServer, the raw price
 * is scaled down by that instrument's precision digits, and the stop/take-profit kind and the
 * state are turned into text.
 */
using System;

namespace BrameRo
{
    public class COrder
    {
        private int m_nID;
        private int m_nInstrumentID;
        private float m_fPrice;
        private float m_fLot;
        private ORDER_SLTP_TYPE m_nSLTPType;
        private ORDER_STATE m_nState;
        private int m_nLinkedOrder1ID;
        private int m_nLinkedOrder2ID;
        private DateTime m_dtDateTime;
        private int m_nTypeID;

        public COrder()
        {
        }

        public int nID
        {
            get { return m_nID; }
            set { m_nID = value; }
        }

        public int nIstrumentID
        {
            get { return m_nInstrumentID; }
            set { m_nInstrumentID = value; }
        }

        /// <summary>
        /// Looked up again on every read, so it reflects whatever the data server holds for
        /// m_nInstrumentID at that moment; nothing is cached here.
        /// </summary>
        public CInstrument oInstrument
        {
            get { return Program.m_oDataServer.GetInstrument(m_nInstrumentID); }
        }

        public float fPrice
        {
            get { return m_fPrice; }
            set { m_fPrice = value; }
        }
        /// <summary>
        /// The stored price is divided by 10 raised to the instrument's precision digits, e.g.
        /// m_fPrice 123456 with 4 digits gives 123456 / 10000 = 12.3456. It reads oInstrument, so
        /// the data server must find the instrument.
        /// </summary>
        public float fCorrectPrice
        {
            get { return this.m_fPrice / ((int)Math.Pow(10, oInstrument.nPrecisionDigits)); }
        }

        public float fLot
        {
            get { return m_fLot; }
            set { m_fLot = value; }
        }

        public ORDER_SLTP_TYPE nSLTPType
        {
            get { return m_nSLTPType; }
            set { m_nSLTPType = value; }
        }

        public ORDER_STATE nState
        {
            get { return m_nState; }
            set { m_nState = value; } 
        }

        public int nLinkedOrder1ID
        {
            get { return m_nLinkedOrder1ID; }
            set { m_nLinkedOrder1ID = value; }
        }

        public int nLinkedOrder2ID
        {
            get { return m_nLinkedOrder2ID; }
            set { m_nLinkedOrder2ID = value; }
        }

        public DateTime dtDateTime
        {
            get { return m_dtDateTime; }
            set { m_dtDateTime = value; }
        }

        /// <summary>
        /// The buy and sell stop-loss kinds both give "Stop", both take-profit kinds give "Limit",
        /// and any other value gives an empty string.
        /// </summary>
        public string sType
        {
            get
            {
                switch (m_nSLTPType)
                {
                    case ORDER_SLTP_TYPE.SL_BUY:
                    case ORDER_SLTP_TYPE.SL_SELL:
                        return "Stop";
                    case ORDER_SLTP_TYPE.TP_BUY:
                    case ORDER_SLTP_TYPE.TP_SELL:
                        return "Limit";
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// The text comes from Program.m_oLocalization, so it follows the current language; a state
        /// not listed here gives an empty string.
        /// </summary>
        public string sStatus
        {
            get
            {
                switch (m_nState)
                {
                    case ORDER_STATE.ACTIVE:
                        return Program.m_oLocalization.sActive;
                    case ORDER_STATE.DONE:
                        return Program.m_oLocalization.sDone;
                    case ORDER_STATE.CANCELLED:
                        return Program.m_oLocalization.sCancelled;
                    case ORDER_STATE.SUSPEND:
                        return Program.m_oLocalization.sSuspend;
                    default:
                        return "";
                }
            }
        }

        public int nTypeID
        {
            get { return this.m_nTypeID; }
            set { this.m_nTypeID = value; }
        }
    }
}
