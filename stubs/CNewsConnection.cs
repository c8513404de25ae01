// Stand-in for the broker's news server: LOPT, HISN (the newest items of the news file whose time
// has come, newest first), GET (an item's extended text) and, between STAR and STOP, each later
// item as an 'I' line when its time comes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BrokerStub
{
    public class CNewsConnection : CTextConnection
    {
        /// <summary>
        /// The items this connection has had or has passed over in a HISN.
        /// </summary>
        HashSet<int> m_arSent = new HashSet<int>();

        public CNewsConnection()
        {
            m_oEncoding = Encoding.GetEncoding(1251);
        }

        protected override void Command(string sCommand, string sArgs)
        {
            if (sCommand == "LOPT")
                Send("OK\r\nmax-headers=" + m_oServer.m_oData.arNews.Count + "\r\n.\r\n");
            else if (sCommand == "HISN")
            {
                StringBuilder sb = new StringBuilder("OK\r\n");
                List<CStubNews> arNews = Arrived();
                foreach (CStubNews o in arNews)
                    m_arSent.Add(o.nID);
                foreach (CStubNews o in arNews.Take(int.Parse(sArgs)))
                    sb.Append(Header(o) + " " + o.sHeadline + "\r\n");
                Send(sb + ".\r\n");
            }
            else if (sCommand == "GET")
            {
                // The id comes first: the client takes the text from the id's first occurrence.
                CStubNews o = m_oServer.m_oData.arNews.Find(n => n.nID.ToString() == sArgs);
                Send(sArgs + "\r\n" + (o == null ? "" : o.sText != "" ? o.sText : o.sHeadline) + "\r\n");
            }
            else
                Send("BAD unknown command\r\n");
        }

        protected override void Stream()
        {
            foreach (CStubNews o in Arrived().AsEnumerable().Reverse())
                if (m_arSent.Add(o.nID))
                    Send("I " + Header(o) + o.sHeadline + "\r\n");
        }

        /// <summary>
        /// The items whose time has come, newest first.
        /// </summary>
        List<CStubNews> Arrived()
        {
            DateTime dtNow = DateTime.Now;
            return m_oServer.m_oData.arNews.Where(o => o.dtTime <= dtNow).OrderByDescending(o => o.dtTime).ToList();
        }

        /// <summary>
        /// id, time, date, red and extended flags in the 34 characters the client cuts.
        /// </summary>
        static string Header(CStubNews o)
        {
            return (o.nID.ToString("D10") + " " + o.dtTime.ToString("HH':'mm':'ss dd'.'MM'.'yyyy") + " " + (o.bRed ? 1 : 0) + " " + (o.bExtended ? 1 : 0)).PadRight(34);
        }
    }
}
