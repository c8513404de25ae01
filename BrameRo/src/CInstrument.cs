/*
 * Holds the fields of one instrument: a name, a numeric ID, a precision digit count, a quote
 * string, a divisor, a reverse byte, ask and bid prices and a valid time. Each field is read and
 * written through a property that stores or returns it as given, with no checks.
 */
using System;

namespace BrameRo
{
    public class CInstrument
    {
        private string m_sName;
        private Int32 m_nID;
        private Int32 m_nPrecisionDigits;
        private string m_sXQuote;
        private UInt16 m_nDivisor;
        private Byte m_nReverse;
        private float m_fAsk;
        private float m_fBid;
        private Int32 m_nValidTime;

        /// <summary>
        /// Precision digits start at 4 in both constructors; the other fields keep their type
        /// defaults until set.
        /// </summary>
        public CInstrument(string sName, int nID)
        {
            this.m_sName = sName;
            this.m_nID = nID;
            this.m_nPrecisionDigits = 4;
        }

        /// <summary>
        /// Leaves the name null and the ID at zero, so callers set them through the properties.
        /// </summary>
        public CInstrument()
        {
            this.m_nPrecisionDigits = 4;
        }

        public string sName
        {
            get 
            {
                return m_sName;
            }
            set
            {
                m_sName = value;
            }
        }

        public Int32 nID
        {
            get 
            {
                return m_nID;
            }
            set 
            {
                m_nID = value;
            }
        }

        public Int32 nPrecisionDigits
        {
            get 
            {
                return m_nPrecisionDigits;
            }
            set 
            {
                m_nPrecisionDigits = value;
            }
        }

        public string sXQuote 
        {
            get { return m_sXQuote; }
            set { m_sXQuote = value; }
        }
    
        public UInt16 nDivisor
        {
            get { return m_nDivisor; }
            set { m_nDivisor = value; }
        }
        
        public Byte nReverse
        {
            get { return m_nReverse; }
            set { m_nReverse = value; }
        }
    
        /// <summary>
        /// Ask and bid are independent; nothing here keeps them in any order relative to each
        /// other.
        /// </summary>
        public float fAsk
        {
            get { return m_fAsk; }
            set { m_fAsk = value; }
        }
        
        public float fBid
        {
            get { return m_fBid; }
            set { m_fBid = value; }
        }
    
        public Int32 nValidTime
        {
            get { return m_nValidTime; }
            set { m_nValidTime = value; }
        }
    }
}
