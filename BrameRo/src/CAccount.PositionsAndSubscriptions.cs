/*
 * Keeps an account's positions unique per instrument and asks the quotes server for the
 * instruments its orders use. AddPosition checks GetPosition before adding.
 */
using System;
using System.Collections.Generic;
using BrameRo.Forms;

namespace BrameRo
{
    public partial class CAccount
    {
        public bool bConnectedInRTMode;

        ~CAccount()
        {
            m_arOrders.Clear();
            m_arPositions.Clear();
            m_arRectricts.Clear();
        }

        /// <summary>
        /// Orders whose instrument id the data server does not know are skipped, and each
        /// instrument is sent once: orders on ids 3, 3 and 7 give a list of two.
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

	    public CPosition GetPosition(int nInstrumentID)
	    {
            return m_arPositions.Find(delegate(CPosition oPosition) { return oPosition.nInstrumentID == nInstrumentID; });
	    }

        /// <summary>
        /// A second position for an instrument already held is dropped, not merged, so the first
        /// one kept wins.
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
