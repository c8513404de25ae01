// Stand-in for the broker's servers: the accounts, instruments and news they serve, read from
// the small data files in stubs/data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace BrokerStub
{
    public class CStubInstrument
    {
        public string sName;
        public string sXQuote;
        public int nPrecision;
        public int nDivisor;
        public int nID;
        public double fStartPrice;
        public int nSpread;
        public float fMinLot;
        public float fMaxLot;
        public int nReverse;
        public short nLongSwap;
        public short nShortSwap;
        public ushort nPipPrice;
    }

    public class CStubPosition
    {
        public int nInstrumentID;
        public float fLot;
        public double fRate;
    }

    public class CStubOrder
    {
        public uint nID;
        public int nInstrumentID;
        public float fLot;
        public double fPrice;
        public int nTypeID;
        public int nState;
        public DateTime dtTime;
        public uint nLinked1;
        public uint nLinked2;
        public int nSLTP;
    }

    public class CStubRestrict
    {
        public int nInstrumentID;
        public float fLot;
        public int nCode;
        public float fDeposit;
    }

    public class CStubAccount
    {
        public string sLogin;
        public string sPassword;
        public float fDeposit;
        public string sGroup;
        public bool bDisabled;
        public int nCondition;
        public string sConditionText;
        public string sMessage;
        public string sNotWorkTime;
        public List<CStubRestrict> arRestricts = new List<CStubRestrict>();
        public List<CStubPosition> arPositions = new List<CStubPosition>();
        public List<CStubOrder> arOrders = new List<CStubOrder>();
        /// <summary>
        /// Which terminal's connections are the account's own; a new terminal signing in moves it on.
        /// </summary>
        public int nSession;
    }

    public class CStubNews
    {
        public int nID;
        public DateTime dtTime;
        public bool bRed;
        public bool bExtended;
        public string sHeadline;
        public string sText;
    }

    /// <summary>
    /// The stand-in's data; accounts, positions and orders change in memory while it runs.
    /// </summary>
    public class CStubData
    {
        public static readonly CultureInfo m_oCulture = new CultureInfo("en-US");

        public List<CStubInstrument> arInstruments = new List<CStubInstrument>();
        public List<CStubAccount> arAccounts = new List<CStubAccount>();
        public List<CStubNews> arNews = new List<CStubNews>();
        /// <summary>
        /// The last order id given out, over all accounts.
        /// </summary>
        public int nLastOrderID;

        public CStubData(string sFolder)
        {
            foreach (string[] f in Read(Path.Combine(sFolder, "instruments.txt")))
            {
                CStubInstrument o = new CStubInstrument();
                o.sName = f[0];
                o.sXQuote = f[1];
                o.nPrecision = int.Parse(f[2]);
                o.nDivisor = (int)Math.Pow(10, o.nPrecision);
                o.nID = int.Parse(f[3]);
                o.fStartPrice = double.Parse(f[4], m_oCulture);
                o.nSpread = int.Parse(f[5]);
                o.fMinLot = float.Parse(f[6], m_oCulture);
                o.fMaxLot = float.Parse(f[7], m_oCulture);
                o.nReverse = int.Parse(f[8]);
                o.nLongSwap = short.Parse(f[9]);
                o.nShortSwap = short.Parse(f[10]);
                o.nPipPrice = ushort.Parse(f[11]);
                arInstruments.Add(o);
            }
            foreach (string[] f in Read(Path.Combine(sFolder, "accounts.txt")))
            {
                CStubAccount o = new CStubAccount();
                o.sLogin = f[0];
                o.sPassword = f[1];
                o.fDeposit = float.Parse(f[2], m_oCulture);
                o.sGroup = f[3];
                o.bDisabled = f[4] == "1";
                o.nCondition = int.Parse(f[5]);
                o.sConditionText = f[6];
                o.sMessage = f[7];
                o.sNotWorkTime = f[8];
                foreach (string[] r in Items(f[9]))
                    o.arRestricts.Add(new CStubRestrict { nInstrumentID = int.Parse(r[0]), fLot = float.Parse(r[1], m_oCulture), nCode = int.Parse(r[2]), fDeposit = float.Parse(r[3], m_oCulture) });
                foreach (string[] p in Items(f[10]))
                    o.arPositions.Add(new CStubPosition { nInstrumentID = int.Parse(p[0]), fLot = float.Parse(p[1], m_oCulture), fRate = double.Parse(p[2], m_oCulture) });
                foreach (string[] p in Items(f.Length > 11 ? f[11] : ""))
                    o.arOrders.Add(new CStubOrder { nID = (uint)++nLastOrderID, nInstrumentID = int.Parse(p[0]), fLot = float.Parse(p[1], m_oCulture), fPrice = double.Parse(p[2], m_oCulture), nState = (int)BrameRo.ORDER_STATE.ACTIVE, dtTime = DateTime.Now });
                arAccounts.Add(o);
            }
            DateTime dtStart = DateTime.Now;
            foreach (string[] f in Read(Path.Combine(sFolder, "news.txt")))
            {
                CStubNews o = new CStubNews();
                o.nID = int.Parse(f[0]);
                o.dtTime = dtStart.AddMinutes(-int.Parse(f[1]));
                o.bRed = f[2] == "1";
                o.bExtended = f[3] == "1";
                o.sHeadline = f[4];
                o.sText = f[5];
                arNews.Add(o);
            }
        }

        public CStubInstrument GetInstrument(int nID)
        {
            return arInstruments.Find(o => o.nID == nID);
        }

        public CStubInstrument GetInstrument(string sName)
        {
            return arInstruments.Find(o => o.sName == sName);
        }

        public CStubAccount GetAccount(string sLogin)
        {
            return arAccounts.Find(o => o.sLogin == sLogin);
        }

        static IEnumerable<string[]> Read(string sPath)
        {
            foreach (string sLine in File.ReadAllLines(sPath))
                if (sLine.Trim() != "" && !sLine.StartsWith("#"))
                    yield return sLine.Split(';');
        }

        static IEnumerable<string[]> Items(string sList)
        {
            foreach (string sItem in sList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                yield return sItem.Split(':');
        }
    }
}
