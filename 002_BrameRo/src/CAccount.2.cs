using System;
using System.Collections.Generic;
using BrameRo.Forms;

namespace BrameRo
{
    public partial class CAccount
    {
        public string sLogin;
        public string sPassword;
        public LANGUAGE language;
        public ACCOUNT_TYPE nType;

        public List<COrder> m_arOrders;
        public List<CPosition> m_arPositions;
        public List<CRestrict> m_arRectricts;

        public float fDeposit;
        public bool bConnectedInRTMode;

        public string sGroupName;
        public bool IsLogined;
        public ushort nLoginID;

        public CAccount()
        {
            IsLogined = false;
            language = LANGUAGE.RUSSIAN;
            nType = ACCOUNT_TYPE.REAL;
            m_arOrders = new List<COrder>();
            m_arPositions = new List<CPosition>();
            m_arRectricts = new List<CRestrict>();
            fDeposit = 0;
        }

        ~CAccount()
        {
            m_arOrders.Clear();
            m_arPositions.Clear();
            m_arRectricts.Clear();
        }

        /// <summary>
        /// Builds a list of distinct instruments from the orders and hands it to the quotes server;
        /// orders whose instrument is unknown are left out.
        /// </summary>
        public void SubscribeInstrumentsByOrders()
        {
            List<CInstrument> arInstruments = new List<CInstrument>();
            arInstruments.Clear();
            foreach (COrder oOrder in m_arOrders)
            {
                CInstrument oInstrument = Program.m_oDataServer.GetInstrument(oOrder.nIstrumentID);
                if (oInstrument != null)
                {
                    if (!arInstruments.Contains(oInstrument))
                    {
                        arInstruments.Add(oInstrument);
                    }
                }
            }
            Program.m_oQuotesServer.SubscribeInstruments(arInstruments);
        }

        /// <summary>
        /// Same as above, but for positions; this is called after every position change.
        /// </summary>
        public void SubscribePositionsInstruments()
        {
            List<CInstrument> arInstruments = new List<CInstrument>();
            arInstruments.Clear();

            foreach (CPosition oPosition in m_arPositions)
            {
                CInstrument oInstrument = Program.m_oDataServer.GetInstrument(oPosition.nInstrumentID);
                if (oInstrument != null)
                {
                    if (!arInstruments.Contains(oInstrument))
                    {
                        arInstruments.Add(oInstrument);
                    }
                }
            }
            Program.m_oQuotesServer.SubscribeInstruments(arInstruments);
        }

        public CPosition GetPosition(CInstrument oInstrument)
        {
            if (oInstrument == null) return null;
            return GetPosition(oInstrument.nID);
        }

	    public CPosition GetPosition(int nInstrumentID)
	    {
            return m_arPositions.Find(delegate(CPosition oPosition) { return oPosition.nInstrumentID == nInstrumentID; });
	    }

	    public void DeletePosition(CPosition oPosition)
	    {
		    m_arPositions.Remove(oPosition);
	    }

        /// <summary>
        /// Holds at most one position per instrument id; adding a duplicate is ignored, and callers
        /// rely on this when they reuse an existing position.
        /// </summary>
        public void AddPosition(CPosition oPosition)
        {
            if (GetPosition(oPosition.nInstrumentID) == null)
            {
                m_arPositions.Add(oPosition);
            }
        }

	    public DailyReportForm m_oReportForm;
    }
}
