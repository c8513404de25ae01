// Stand-in for the broker's quotes server: LIST gives the instruments of the data file, REQU
// subscribes "name letter" keys on this connection, ELST gives their day so far and STAR streams
// their ticks, all read from the price path at the current time.
using System;
using System.Collections.Generic;
using System.Text;

namespace BrokerStub
{
    public class CQuotesConnection : CTextConnection
    {
        /// <summary>
        /// A key whose value stays the same is sent again after this many seconds.
        /// </summary>
        const int REPEAT_SECONDS = 5;
        List<string> m_arKeys = new List<string>();
        Dictionary<string, double> m_arSentValues = new Dictionary<string, double>();
        Dictionary<string, DateTime> m_arSentTimes = new Dictionary<string, DateTime>();
        DateTime m_dtNextTick;

        protected override void Command(string sCommand, string sArgs)
        {
            StringBuilder sb = new StringBuilder();
            if (sCommand == "LIST")
            {
                sb.Append("OK\r\n");
                foreach (CStubInstrument o in m_oServer.m_oData.arInstruments)
                    sb.Append(o.sName + " AB FX " + o.sName + " " + o.nPrecision + "\r\n");
            }
            else if (sCommand == "REQU")
            {
                foreach (string sKey in ReadBlock())
                    if (!m_arKeys.Contains(sKey))
                        m_arKeys.Add(sKey);
                sb.Append("OK\r\n");
            }
            else if (sCommand == "ELST")
            {
                DateTime dtNow = Now();
                foreach (string sKey in m_arKeys)
                {
                    CStubInstrument o = Find(sKey);
                    if (o == null)
                        continue;
                    char cField = sKey[sKey.Length - 1];
                    double fValue = m_oServer.m_oMarket.GetValue(o, cField, dtNow);
                    CCandleData oDay = m_oServer.m_oMarket.GetCandle(o, cField, dtNow.Date, dtNow);
                    if (fValue > oDay.fHigh) { oDay.fHigh = fValue; oDay.dtHigh = dtNow; }
                    if (fValue < oDay.fLow) { oDay.fLow = fValue; oDay.dtLow = dtNow; }
                    sb.Append(sKey + " " + o.nID + " " + Time(dtNow) + " " + Price(o, oDay.fOpen) + " " + Price(o, oDay.fHigh) + " " + Price(o, oDay.fLow)
                        + " " + Price(o, fValue) + " " + oDay.nVolume + " " + Time(oDay.dtHigh) + " " + Time(oDay.dtLow) + "\r\n");
                    m_arSentValues[sKey] = fValue;
                    m_arSentTimes[sKey] = dtNow;
                }
            }
            else
                sb.Append("BAD unknown command\r\n");
            if (sCommand != "REQU")
                sb.Append(".\r\n");
            Send(sb.ToString());
        }

        /// <summary>
        /// Once a second: a tick line for each key whose value changed, or that was last sent
        /// REPEAT_SECONDS ago.
        /// </summary>
        protected override void Stream()
        {
            DateTime dtNow = Now();
            if (dtNow < m_dtNextTick)
                return;
            m_dtNextTick = dtNow.AddSeconds(1);
            StringBuilder sb = new StringBuilder();
            foreach (string sKey in m_arKeys)
            {
                CStubInstrument o = Find(sKey);
                if (o == null)
                    continue;
                double fValue = m_oServer.m_oMarket.GetValue(o, sKey[sKey.Length - 1], dtNow);
                if (m_arSentValues.ContainsKey(sKey) && m_arSentValues[sKey] == fValue && (dtNow - m_arSentTimes[sKey]).TotalSeconds < REPEAT_SECONDS)
                    continue;
                sb.Append(sKey + " " + Time(dtNow) + " " + Price(o, fValue) + " 1\r\n");
                m_arSentValues[sKey] = fValue;
                m_arSentTimes[sKey] = dtNow;
            }
            if (sb.Length > 0)
                Send(sb.ToString());
        }

        /// <summary>
        /// The instrument of a "name letter" key, or null.
        /// </summary>
        CStubInstrument Find(string sKey)
        {
            string[] arFields = sKey.Split(' ');
            return arFields.Length == 2 && arFields[1].Length == 1 ? m_oServer.m_oData.GetInstrument(arFields[0]) : null;
        }
    }
}
