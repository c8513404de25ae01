/*
 * Holds one restriction: its type, the ID of the instrument it applies to, a lot and a deposit
 * amount, all set with no checks. oInstrument fetches the instrument from Program.m_oDataServer by
 * that ID on every read.
 */
namespace BrameRo
{
    public class CRestrict
    {
        private RESTRICT_TYPE m_nType;
        private int m_nInstrumentID;
        private float m_fLot;
        private float m_fDeposit;

        public CRestrict()
        {
        }

        public RESTRICT_TYPE nType
        {
            get { return m_nType; }
            set { m_nType = value; }
        }

        public int nInstrumentID
        {
            get { return m_nInstrumentID; }
            set { m_nInstrumentID = value; }
        }

        public CInstrument oInstrument
        {
            get { return Program.m_oDataServer.GetInstrument(m_nInstrumentID); }
        }

        public float fLot
        {
            get { return m_fLot; }
            set { m_fLot = value; }
        }

        public float fDeposit
        {
            get { return m_fDeposit; }
            set { m_fDeposit = value; }
        }   
    }
}
