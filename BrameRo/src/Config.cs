using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;

namespace BrameRo
{
    /// <summary>
    /// Represents config object.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Language ID.
        /// </summary>
        public static int LanguageID = 1;

        /// <summary>
        /// Instance.
        /// </summary>
        private static Config instance;
        /// <summary>
        /// Lock object.
        /// </summary>
        private static object lockFlag = new object();

        /// <summary>
        /// Subscribed instruments names.
        /// </summary>
        public List<string> arSubscribedInstruments = new List<string>();

        /// <summary>
        /// Positions ListView columns width.
        /// </summary>
        public List<int> arPositionsListViewColumnsWidth = new List<int>();

        /// <summary>
        /// Orders ListView columns width.
        /// </summary>
        public List<int> arOrdersListViewColumnsWidth = new List<int>();

        /// <summary>
        /// Ticks ListView columns width.
        /// </summary>
        public List<int> arTickListViewColumnsWidth = new List<int>();

        /// <summary>
        /// Ticks ListView columns.
        /// </summary>
        public List<int> arTickListViewColumns = new List<int>();

        /// <summary>
        /// Current graphic's chart currency pair.
        /// </summary>
        public string msTickGraphInstrument;

        /// <summary>
        /// Current graphic's chart instrument fields to show.
        /// </summary>
        public List<string> arTickGraphField = new List<string>();

        /// <summary>
        /// Flag of russian news showing.
        /// </summary>
        public bool RussianNews = true;

        /// <summary>
        /// Flag of english news showing.
        /// </summary>
        public bool EnglishNews = true;

        /// <summary>
        /// Length of news history.
        /// </summary>
        public int NewsHistoryLenght = 30;

        /// <summary>
        /// Last login.
        /// </summary>
        public string Login = "";

        /// <summary>
        /// Virtual dealing server primary IP.
        /// </summary>
        public string VirtualDealerServerPrimaryIP = "virtualdealer-prim.broker.example";

        /// <summary>
        /// Virtual dealing server primary IP port.
        /// </summary>
        public int VirtualDealerServerPrimaryIPPort = 1002;

        /// <summary>
        /// Virtual dealing server secondary IP.
        /// </summary>
        public string VirtualDealerServerSecondaryIP = "virtualdealer-sec.broker.example";

        /// <summary>
        /// Virtual dealing server secondary IP port.
        /// </summary>
        public int VirtualDealerServerSecondaryIPPort = 1002;

        /// <summary>
        /// Virtual data server primary IP.
        /// </summary>
        public string VirtualDataServerPrimaryIP = "virtualdata-prim.broker.example";

        /// <summary>
        /// Virtual data server primary IP port.
        /// </summary>
        public int VirtualDataServerPrimaryIPPort = 1001;

        /// <summary>
        /// Virtual data server secondary IP.
        /// </summary>
        public string VirtualDataServerSecondaryIP = "virtualdata-sec.broker.example";

        /// <summary>
        /// Virtual data server secondary IP port.
        /// </summary>
        public int VirtualDataServerSecondaryIPPort = 1001;

        /// <summary>
        /// Real dealing server primary IP.
        /// </summary>
        public string RealDealerServerPrimaryIP = "realdealer-prim.broker.example";

        /// <summary>
        /// Real dealing server primary IP port.
        /// </summary>
        public int RealDealerServerPrimaryIPPort = 1004;

        /// <summary>
        /// Real dealing server secondary IP.
        /// </summary>
        public string RealDealerServerSecondaryIP = "realdealer-sec.broker.example";

        /// <summary>
        /// Real dealing server secondary IP port.
        /// </summary>
        public int RealDealerServerSecondaryIPPort = 1004;

        /// <summary>
        /// Real data server primary IP.
        /// </summary>
        public string RealDataServerPrimaryIP = "realdata-prim.broker.example";

        /// <summary>
        /// Real data server primary IP port.
        /// </summary>
        public int RealDataServerPrimaryIPPort = 1003;

        /// <summary>
        /// Real data server secondary IP.
        /// </summary>
        public string RealDataServerSecondaryIP = "realdata-sec.broker.example";

        /// <summary>
        /// Real data server secondary IP port.
        /// </summary>
        public int RealDataServerSecondaryIPPort = 1003;

        /// <summary>
        /// Real FBIK dealing server primary IP.
        /// </summary>
        public string RealFBDealerServerPrimaryIP = "fbdealer-prim.broker.example";

        /// <summary>
        /// Real FBIK dealing server primary IP port.
        /// </summary>
        public int RealFBDealerServerPrimaryIPPort = 1006;

        /// <summary>
        /// Real FBIK dealing server secondary IP.
        /// </summary>
        public string RealFBDealerServerSecondaryIP = "fbdealer-sec.broker.example";

        /// <summary>
        /// Real FBIK dealing server secondary IP port.
        /// </summary>
        public int RealFBDealerServerSecondaryIPPort = 1006;

        /// <summary>
        /// Real FBIK data server primary IP.
        /// </summary>
        public string RealFBDataServerPrimaryIP = "fbdata-prim.broker.example";

        /// <summary>
        /// Real FBIK data server primary IP port.
        /// </summary>
        public int RealFBDataServerPrimaryIPPort = 1005;

        /// <summary>
        /// Real FBIK data server secondary IP.
        /// </summary>
        public string RealFBDataServerSecondaryIP = "fbdata-sec.broker.example";

        /// <summary>
        /// Real FBIK data server secondary IP port.
        /// </summary>
        public int RealFBDataServerSecondaryIPPort = 1005;

        /// <summary>
        /// Tick server primary IP.
        /// </summary>
        public string TickerServerPrimaryIP = "rt-prim.broker.example";

        /// <summary>
        /// Tick server primary IP port.
        /// </summary>
        public int TickerServerPrimaryIPPort = 2020;

        /// <summary>
        /// Tick server secondary IP.
        /// </summary>
        public string TickerServerSecondaryIP = "rt-sec.broker.example";

        /// <summary>
        /// Tick server secondary IP port.
        /// </summary>
        public int TickerServerSecondaryIPPort = 2020;

        /// <summary>
        /// Tick server third IP.
        /// </summary>
        public string TickerServerThirdIP = "rt-third.broker.example";

        /// <summary>
        /// Tick server third IP port.
        /// </summary>
        public int TickerServerThirdIPPort = 2020;

        /// <summary>
        /// News server primary IP.
        /// </summary>
        public string NewsServerPrimaryIP = "news-prim.broker.example";

        /// <summary>
        /// News server primary IP port.
        /// </summary>
        public int NewsServerPrimaryIPPort = 2000;

        /// <summary>
        /// News server secondary IP.
        /// </summary>
        public string NewsServerSecondaryIP = "news-sec.broker.example";

        /// <summary>
        /// News server secondary IP port.
        /// </summary>
        public int NewsServerSecondaryIPPort = 2000;

        /// <summary>
        /// History server primary IP.
        /// </summary>
        public string HistoryServerPrimaryIP = "hist-prim.broker.example";

        /// <summary>
        /// History server primary IP port.
        /// </summary>
        public int HistoryServerPrimaryIPPort = 2022;

        /// <summary>
        /// History server secondary IP.
        /// </summary>
        public string HistoryServerSecondaryIP = "hist-sec.broker.example";

        /// <summary>
        /// History server secondary IP port.
        /// </summary>
        public int HistoryServerSecondaryIPPort = 2022;

        /// <summary>
        /// History server third IP.
        /// </summary>
        public string HistoryServerThirdIP = "hist-third.broker.example";

        /// <summary>
        /// History server third IP port.
        /// </summary>
        public int HistoryServerThirdIPPort = 2022;

        /// <summary>
        /// CHGK dealing server primary IP.
        /// </summary>
        public string CHGKDealerServerPrimaryIP = "chgk-dealing.broker.example";

        /// <summary>
        /// CHGK dealing server primary IP port.
        /// </summary>
        public int CHGKDealerServerPrimaryIPPort = 1007;

        /// <summary>
        /// CHGK dealing server secondary IP.
        /// </summary>
        public string CHGKDealerServerSecondaryIP = "chgk-dealing.broker.example";

        /// <summary>
        /// CHGK dealing server secondary IP port.
        /// </summary>
        public int CHGKDealerServerSecondaryIPPort = 1007;

        /// <summary>
        /// Current graphic's chart symbol name.
        /// </summary>
        public string GraphicsCurrentSymbolName = "CHF";

        /// <summary>
        /// Current graphic's chart symbol field.
        /// </summary>
        public char GraphicsCurrentSymbolField = 'B';
        
        /// <summary>
        /// Current graphic's chart period.
        /// </summary>
        public string GraphicsCurrentSymbolPeriod = "H";

        /// <summary>
        /// Current graphic's chart candles count.
        /// </summary>
        public int GraphicsCurrentSymbolCandlesCount = 350;

        /// <summary>
        /// Current graphic's chart candles count to del.
        /// Remaining save traffic.
        /// </summary>
        public int GraphicsCurrentSymbolCandlesCountToDel = 50;

        /// <summary>
        /// Current graphic's chart right scale.
        /// </summary>
        public bool GraphicRightScaleEnable = true;

        /// <summary>
        /// Current graphic's chart left scale.
        /// </summary>
        public bool GraphicLeftScaleEnable = false;

        /// <summary>
        /// Indicate which type of chart to display.
        /// </summary>
        public SHOW_TYPE m_nShowType;

        /// <summary>
        /// Gets config instance.
        /// Make singleton.
        /// </summary>
        [XmlIgnore]
        public static Config Instance
        {
            // Loaded lazily under a lock, so concurrent callers get one instance. Reload and Save
            // touch the field without the lock.
            get
            {
                lock(lockFlag)
                {
                    if (instance == null)
                    {
                        try
                        {
                            // config.xml is read from the folder of the running assembly, not the
                            // current directory.
                            string sLocalPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                            // OpenOrCreate creates an empty file when none exists; deserializing
                            // it throws, and the catch falls back to defaults. The empty file
                            // stays on disk until Save overwrites it.
                            using (FileStream fs = new FileStream(sLocalPath + "\\config.xml", FileMode.OpenOrCreate))
                            {
                                XmlSerializer ser = new XmlSerializer(typeof(Config));
                                instance = (Config)ser.Deserialize(fs);
                            }
                        }
                        catch(Exception )
                        {
                            // Any read or format error silently yields a default config and no
                            // error is reported.
                            instance = new Config();
                        }
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Forces config reload.
        /// </summary>
        public static void Reload()
        {
            // The next Instance access rereads the file; references already held keep the old
            // object.
            instance = null;
        }

       /// <summary>
       /// Saves config state.
       /// </summary>
        public void Save()
        {
            // Saves the static singleton, not this object, so calling Save on another Config
            // instance still writes Config.instance; if it is null an empty document is written.
            try
            {
                string sLocalPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                // FileMode.Create truncates the existing file first, so a failed serialization can
                // leave it incomplete.
                using (FileStream fs = new FileStream(sLocalPath + "\\config.xml", FileMode.Create))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(Config));
                    ser.Serialize(fs, Config.instance);
                }
            }
            catch (Exception ex)
            {
                Program.ExceptionMessage(ex);
            }
        }
    }
}
