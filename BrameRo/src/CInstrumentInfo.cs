/*
 * Holds one instrument's name and trading terms in private fields behind read-write properties.
 * The fields are set either all at once by the full constructor or one by one after the empty one.
 */
namespace BrameRo
{
    /// <summary>
    /// Trading terms for one instrument: spread, long and short swap, and pip price. The swaps are
    /// signed, the others unsigned.
    /// </summary>
    public class CInstrumentInfo
    {
        private string m_sName;
        /// <summary>
        /// ushort keeps spread and pip price within 0 to 65535. The short swaps range from -32768
        /// to 32767.
        /// </summary>
        private ushort m_nSpread;
        private short m_nLongSwap;
        private short m_nShortSwap;
        private ushort m_nPipsPrice;
        /// <summary>
        /// Leaves the name null and every number zero until the properties are set.
        /// </summary>
        public CInstrumentInfo()
        {
        }

        public CInstrumentInfo(string sName, ushort nSpread, short nLongSwap, short nShortSwap, ushort nPipsPrice)
        {
            m_sName = sName;
            m_nSpread = nSpread;
            m_nLongSwap = nLongSwap;
            m_nShortSwap = nShortSwap;
            m_nPipsPrice = nPipsPrice;
        }

        public string sName
        {
            get { return m_sName; }
            // Setters store the value as given, with no range or null check.
            set { m_sName = value; }
        }

        public ushort nSpread
        {
            get { return m_nSpread; }
            set { m_nSpread = value; }
        }

        public short nLongSwap
        {
            get { return m_nLongSwap; }
            set { m_nLongSwap = value; }
        }

        public short nShortSwap
        {
            get { return m_nShortSwap; }
            set { m_nShortSwap = value; }
        }

        public ushort nPipsPrice
        {
            get { return m_nPipsPrice; }
            set { m_nPipsPrice = value; }
        }
        
    }
}
