// Stand-in for the broker's history server: HISN (the newest n candles) and HIST (the candles of a
// time range) of one instrument field and period, computed from the price path.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;

namespace BrokerStub
{
    public class CHistoryConnection : CTextConnection
    {
        const int MAX_CANDLES = 5000;
        static readonly Dictionary<string, int> m_arPeriodMinutes = new Dictionary<string, int>
        {
            { "M1", 1 }, { "M5", 5 }, { "M10", 10 }, { "H", 60 }, { "H3", 180 }, { "D", 1440 }, { "M", 0 }, { "Y", 0 }
        };

        /// <summary>
        /// HISN: "name letter period count"; HIST: "name letter period from to". The reply is one
        /// write ending in ".\r\n", newest candle first, errors included. A candle is labelled
        /// with its end, as the terminal reads it (CTickToCandleConverter): the running one too.
        /// </summary>
        protected override void Command(string sCommand, string sArgs)
        {
            List<string> arRequests = sCommand == "HISN" || sCommand == "HIST" ? ReadBlock() : new List<string>();
            Thread.Sleep(REPLY_DELAY_MS);
            StringBuilder sb = new StringBuilder("OK\r\n");
            try
            {
                if (sCommand != "HISN" && sCommand != "HIST")
                    throw new Exception("unknown command");
                foreach (string sRequest in arRequests)
                {
                    string[] f = sRequest.Split(' ');
                    CStubInstrument o = m_oServer.m_oData.GetInstrument(f[0]);
                    if (o == null || f[1].Length != 1 || !m_arPeriodMinutes.ContainsKey(f[2]))
                        throw new Exception("unknown instrument or period");
                    DateTime dtNow = DateTime.Now;
                    DateTime dtFrom = DateTime.MinValue, dtTo = dtNow;
                    int nCount = Math.Min(MAX_CANDLES, sCommand == "HISN" ? int.Parse(f[3]) : MAX_CANDLES);
                    if (sCommand == "HIST")
                    {
                        dtFrom = Align(f[2], ParseTime(f[3] + " " + f[4]));
                        dtTo = ParseTime(f[5] + " " + f[6]);
                    }
                    for (DateTime dt = Align(f[2], (dtTo < dtNow ? dtTo : dtNow).AddTicks(-1)); dt >= dtFrom && nCount-- > 0; dt = Align(f[2], dt.AddTicks(-1)))
                    {
                        DateTime dtEnd = Next(f[2], dt);
                        CCandleData c = m_oServer.m_oMarket.GetCandle(o, f[1][0], dt, dtEnd < dtNow ? dtEnd : dtNow);
                        sb.Append(f[0] + " " + f[1] + " " + f[2] + " " + Time(dtEnd) + " " + Price(o, c.fOpen) + " " + Price(o, c.fHigh) + " "
                            + Price(o, c.fLow) + " " + Price(o, c.fClose) + " " + c.nVolume + "\r\n");
                    }
                }
            }
            catch (Exception e)
            {
                sb = new StringBuilder("BAD " + e.Message.Replace("\r", " ").Replace("\n", " ") + "\r\n");
            }
            Send(sb + ".\r\n");
        }

        /// <summary>
        /// The start of the period's candle that holds dt: whole minutes and hours of the day, the
        /// day, the month, the year.
        /// </summary>
        static DateTime Align(string sPeriod, DateTime dt)
        {
            if (sPeriod == "Y")
                return new DateTime(dt.Year, 1, 1);
            if (sPeriod == "M")
                return new DateTime(dt.Year, dt.Month, 1);
            int nMinutes = m_arPeriodMinutes[sPeriod];
            return dt.Date.AddMinutes((int)dt.TimeOfDay.TotalMinutes / nMinutes * nMinutes);
        }

        static DateTime Next(string sPeriod, DateTime dtStart)
        {
            if (sPeriod == "Y")
                return dtStart.AddYears(1);
            if (sPeriod == "M")
                return dtStart.AddMonths(1);
            return dtStart.AddMinutes(m_arPeriodMinutes[sPeriod]);
        }

        static DateTime ParseTime(string sTime)
        {
            return DateTime.ParseExact(sTime, TIME_FORMAT, CultureInfo.InvariantCulture);
        }
    }
}
