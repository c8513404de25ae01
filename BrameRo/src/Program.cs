/*
 * Starts the trading client: it shows a login dialog on its own thread, then on success creates
 * the account, connects, and starts the quotes, dealer, data and news server threads. Each server
 * thread signals its own event once its server reports login, and Main waits for the quotes,
 * dealer and data events before building and running the main window. When the window closes, Main
 * saves state, stops the servers and kills the process. The class also holds shared helpers used
 * across the program: a locked log file, exception logging, conversion of compact day/minute
 * dates, number validation, a cache of instruments, and a single-instance reconnect prompt.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.Reflection;
using System.Globalization;
using System.Security.Cryptography;
using BrameRo;
using CustumisationsS;


namespace BrameRo
{
    static class Program					// Точка входа в программу
    {
        /// <summary>
        /// Cache searched by GetInstrument; instruments are added to it and never removed.
        /// </summary>
        static public List<CQuotesInstrument > m_arQuotesInstruments = new List<CQuotesInstrument >();

        /// <summary>
        /// Server references are assigned by their start-up threads before those threads signal
        /// their events, so readers should only rely on them after the matching WaitOne.
        /// </summary>
        static public CDealerServer		m_oDealerServer = null;
        static public CDataServer		m_oDataServer = null;
        static public CQuotesServer		m_oQuotesServer = null;
        static public CNewsServer		m_oNewsServer = null;
        static public CHistoryServer		m_oHistoryServer = null;
        static public CClient			m_oClient = null;

        static public MainForm			m_oMainForm;
        static public Encoding			m_oEncoding;
        static public bool				m_bDealerMessageShown = false;
        static public string			m_sDealerMessage = "";
        static public NewPositionForm			m_oNewPositionForm = null;
        static public AuthenticationForm		m_oAuthenticationForm = null;
        static public Form			m_oSpeshalForm = null;
        static public NewOrderForm			m_oNewOrderForm = null;
        static public NewOCOOrderForm			m_oNewOCOOrderForm = null;
        static public NewIDOrderForm			m_oNewIDOrderForm = null;
        static public Custumisation ApplicationCustumisation = new Custumisation();
        static public bool				m_bExit = false;

        static public Config				m_config;
        static public CLocalization			m_oLocalization;

        static Thread								mQuoteThread;
        static Thread								mDataThread;
        static Thread								mDealerThread;
        static Thread								mNewsThread;
        static Thread								mAuthentificationFormThread;

 
        static ManualResetEvent						m_QuotesServerEvent;
        static ManualResetEvent						m_DataServerEvent;
        static ManualResetEvent						m_DealerServerEvent;
        static ManualResetEvent						m_NewsServerEvent;

        static public ManualResetEvent					m_oAuthentificationFormEndDialogEvent;

        delegate void AuthentificationFormCloseDelegate();

        /// <summary>
        /// The form was created on the authentication thread, so Close is marshalled to that thread
        /// through Invoke; closing ends its ShowDialog and so ends that thread.
        /// </summary>
        static void AuthentificationFormClose()
        {
            if (m_oAuthenticationForm != null)
            {
                m_oAuthenticationForm.Invoke(new AuthentificationFormCloseDelegate(m_oAuthenticationForm.Close));
                m_oAuthenticationForm = null;
            }
        }

        [MTAThread]
        static void Main()
        {
            try
            {
                m_oEncoding=Encoding.GetEncoding(1251);
                
                Log ("------------------------------------------------------------");
                Log ("------------------------------------------------------------");
                Log ("Start session SolraFen v." + BrameRo.Properties.Resources.Version);
                m_oMainForm = new MainForm();

                m_config = Config.Instance ;
                
                m_oLocalization = CLocalization.Instance ;
                
                m_bExit = false;
                m_QuotesServerEvent = new ManualResetEvent(false);
                m_DataServerEvent = new ManualResetEvent(false);
                m_DealerServerEvent = new ManualResetEvent(false);
                m_NewsServerEvent = new ManualResetEvent(false);
                m_oAuthentificationFormEndDialogEvent = new ManualResetEvent(false);
                
                mAuthentificationFormThread = new Thread(AuthentificationFormThread);
                mAuthentificationFormThread.Start();

                // Blocks until this event is signalled; the form's bOKStatus and credentials are
                // read only after that.
                m_oAuthentificationFormEndDialogEvent.WaitOne();
                if (m_oAuthenticationForm.bOKStatus == true)
                {
                    m_config.Login = m_oAuthenticationForm.sLogin;
                    LANGUAGE language = LANGUAGE.ENGLISH;
                    if (Config.LanguageID == 1)
                        language = LANGUAGE.RUSSIAN;

                    m_oClient = new CClient(language);
                    m_oClient.CreateAccount(m_oAuthenticationForm.sLogin, m_oAuthenticationForm.sPassword); //Создание подключения
                    ConnMgr.EstablishConnection();

                    mQuoteThread = new Thread(QuotesServerThread); //запуск потоков
                    mQuoteThread.Start();
                    
                    mDealerThread = new Thread(DealerServerThread);
                    mDealerThread.Start();

                   
                        mDataThread = new Thread(DataServerThread);
                        mDataThread.Start();
                    

                    mNewsThread = new Thread(NewsServerThread);
                    mNewsThread.Start();
                    
                    // The news server event is not waited on, so the main window can open before
                    // news login completes.
                    m_QuotesServerEvent.WaitOne(); // ожидания пока все подключатся
                    m_DealerServerEvent.WaitOne();
                    m_DataServerEvent.WaitOne();

                    // An account of this type does not start its own data server connection;
                    // instead the data server reuses the dealer server's socket.
                    if (m_oClient.oAccount.nType == ACCOUNT_TYPE.CHGK)
                    {
                        m_oDataServer.m_oSocket = m_oDealerServer.m_oSocket;
                    }

                    m_oMainForm.CreateForm();
                    AuthentificationFormClose();


                    // Blocks until the main window closes; everything below is the shutdown path.
                    System.Windows.Forms.Application.Run(m_oMainForm);		
                    if (m_oMainForm.m_oGraphic != null)
                    {
                        m_oMainForm.m_oGraphic.m_oSymbol.Save();

                    }


                    // The data server is stopped only for accounts where DataServerThread actually
                    // started it.
                    if (m_oDataServer != null && m_oClient.oAccount.nType != ACCOUNT_TYPE.CHGK) m_oDataServer.Stop();
                    if (m_oDealerServer != null) m_oDealerServer.Stop();
                    if (m_oQuotesServer != null) m_oQuotesServer.Stop();
                    if (m_oNewsServer != null) m_oNewsServer.Stop();
                    if (m_oHistoryServer != null) m_oHistoryServer.Stop();

                    m_config.Save();


                }
                // Exit kills the process, so the background server threads need not be joined; the
                // failed-login path also ends here.
                Exit();
            }
            catch (System.Exception e)
            {
                ExceptionMessage(e);
            }
        }

        static void AuthentificationFormThread()
        {
            m_oAuthenticationForm = new AuthenticationForm();

            m_oAuthenticationForm.ShowDialog();
        }

        /// <summary>
        /// Shows a modal error and then ends the whole process; it does not return to the caller.
        /// </summary>
        public static void ShowErrorForm(string sName, string sMessage)
        {
            m_oSpeshalForm = new BrameRo.Forms.ErrorForm(sName, sMessage);
            m_oSpeshalForm.ShowDialog();
            m_oSpeshalForm = null;
            Exit();
        }
        delegate void ShowMainFormDelegate();

        /// <summary>
        /// Hides the main window while the modal password dialog runs. Failures to touch the window
        /// are ignored so the dialog still opens.
        /// </summary>
        public static void ShowChangePWDForm()
        {
            try
            {
                m_oMainForm.Visible = false;
            }
            catch { }
            m_oSpeshalForm = new BrameRo.Forms.ChangePasswordForm();
            m_oSpeshalForm.ShowDialog();
            m_oSpeshalForm = null;
            try
            {
                // The main window belongs to Main's thread: before Application.Run it has no
                // handle yet and Run shows it; once running, it is shown there through Invoke.
                if (m_oMainForm.IsHandleCreated)
                    m_oMainForm.Invoke(new ShowMainFormDelegate(m_oMainForm.Show));
            }
            catch { }
        }

        static void QuotesServerThread()
        {
            // The history server is started here but its login is not awaited; only quotes login
            // gates m_QuotesServerEvent.
            m_oHistoryServer = new CHistoryServer();
            m_oHistoryServer.Start();

            m_oQuotesServer = new CQuotesServer();
            m_oQuotesServer.Start();
            m_oQuotesServer.m_oServerLoginedEvent.WaitOne();
            m_QuotesServerEvent.Set();
        }

        /// <summary>
        /// The data server object is created for every account so later code can reference it, but
        /// it is started and awaited only when it has its own connection; the event is signalled in
        /// both cases, so Main never blocks on it.
        /// </summary>
        static void DataServerThread()
        {
            m_oDataServer = new CDataServer(m_oClient.oAccount);
            if (m_oClient.oAccount.nType != ACCOUNT_TYPE.CHGK)
            {
                m_oDataServer.Start();
                m_oDataServer.m_oServerLoginedEvent.WaitOne();
            }
            m_DataServerEvent.Set();
        }

        static void DealerServerThread()
        {
            m_oDealerServer = new CDealerServer(m_oClient.oAccount);
            m_oDealerServer.Start();
            m_oDealerServer.m_oServerLoginedEvent.WaitOne();
            m_DealerServerEvent.Set();
        }

        public static void NewsServerThread()
        {
            m_oNewsServer = new CNewsServer(m_oClient.oAccount);
            m_oNewsServer.Start();
            m_oNewsServer.m_oServerLoginedEvent.WaitOne();
            m_NewsServerEvent.Set();
        }

        /// <summary>
        /// Converts a compact stamp counted in days from a fixed epoch plus minutes into the day;
        /// for example nDate 3 and nTime 90 give the epoch plus three days, 01:30. If the addition
        /// overflows, it logs and returns the epoch with whatever was added before the failure.
        /// </summary>
        public static DateTime IDSTimeToDateTime(UInt16 nDate, UInt16 nTime)
        {
            DateTime time = new DateTime(2000, 1, 1, 0, 0, 0);
            try
            {
                time = time.AddDays(nDate);
                time = time.AddMinutes(nTime);
            }
            catch (System.ArgumentOutOfRangeException e)
            {
                Program.ExceptionMessage(e);
            }
            return time;
        }

        /// <summary>
        /// Reverse of IDSTimeToDateTime: whole days since the epoch, and minutes of the time of day
        /// with seconds truncated, so 14:05:59 gives 845.
        /// </summary>
        public static void DateTimeToIDSTime(DateTime oDateTime, out UInt16 nDate, out UInt16 nTime)
        {
            DateTime time = new DateTime(2000, 1, 1, 0, 0, 0);
            TimeSpan span = oDateTime - time;
            nDate = (UInt16)span.Days;
            span = oDateTime.TimeOfDay;
            nTime = (UInt16)span.TotalMinutes;
        }

        /// <summary>
        /// Serializes writers from all threads so lines from concurrent calls do not interleave or
        /// clash on the file.
        /// </summary>
        static object m_logFileLock = new object();

        /// <summary>
        /// Appends a timestamped line to a log file in the directory of the running module, opening
        /// and closing the file on each call.
        /// </summary>
        public static void Log(string sText)
        {
            lock (m_logFileLock)
            {
                String sDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                
                using (StreamWriter sw = new StreamWriter(sDir + "\\BrameRo.log", true))
                {
                    sw.WriteLine(DateTime.Now + " " + sText);
                }
            }
        }

        public static void ExceptionMessage(System.Exception e)
        {
            string sTemp = "";
            string[] arFrames = e.StackTrace.Split('\n');
            foreach (string sPart in arFrames)
            {
                string[] arWords = sPart.Split(' ');
                if (arWords.Length >= 2)
                {
                    string sString = arWords[arWords.Length - 1];
                    int nLineNumber = 0;
                    try
                    {
                        nLineNumber = int.Parse(sString);
                        string sFile = arWords[arWords.Length - 2];
                        sFile = sFile.Substring(sFile.LastIndexOf('\\') + 1);
                        sTemp = sTemp + "- " + sFile + " " + nLineNumber + " ";
                    }
                    catch (System.Exception) { }
                }
            }
            string sFilteredMassage = e.ToString();
            // Keeps only the text before the first colon of ToString, which is the exception type
            // name, so the message is dropped from the log.
            sFilteredMassage = sFilteredMassage.Substring(0, sFilteredMassage.IndexOf(':'));
            Program.Log(sFilteredMassage + " " + sTemp);
        }

        /// <summary>
        /// Parses with a fixed en-US culture so '.' is accepted as the decimal separator whatever
        /// the system culture is.
        /// </summary>
        public static bool IsNumber(String sText)
        {
            bool bErr = false;
            try
            {
                float.Parse(sText, NumberStyles.Float, new CultureInfo("en-US"));
            }
            catch (System.Exception) { bErr = true; }
            if (bErr == true) return false;
            return true;
        }

        /// <summary>
        /// Linear lookup keyed on name and field together; a miss creates an instrument with eight
        /// periods, caches it, and returns it. An empty name returns null without touching the
        /// cache.
        /// </summary>
        public static CQuotesInstrument GetInstrument(string sName, char cField)
        {
            if (sName == "") return null;
            CQuotesInstrument oInstrument = null;
            foreach (CQuotesInstrument oCs in  m_arQuotesInstruments) // кэш инструментов
            {
                if (oCs.sName == sName && oCs.cField == cField)
                {
                    oInstrument = oCs;
                    break;
                }
            }
            if (oInstrument == null) // если не нашли - создадим
            {
                oInstrument = new CQuotesInstrument();
                oInstrument.sName = sName;
                oInstrument.cField = cField;
                
                // добавить все символы котировки
                oInstrument.AddSymbol("M1");
                oInstrument.AddSymbol("M5");
                oInstrument.AddSymbol("M10");
                oInstrument.AddSymbol("H");
                oInstrument.AddSymbol("H3");
                oInstrument.AddSymbol("D");
                oInstrument.AddSymbol("M");
                oInstrument.AddSymbol("Y");

                m_arQuotesInstruments.Add(oInstrument);
            }

            return oInstrument;
        }

        /// <summary>
        /// 0 means no prompt is open; the Interlocked swap lets only one thread show the prompt at
        /// a time.
        /// </summary>
        static int m_nDisconnectPromptBusy = 0;
        static public bool ShowLoseInternetMessage()
        {
            // A concurrent caller gets false at once without waiting for the user's answer.
            if (Interlocked.Exchange(ref m_nDisconnectPromptBusy, 1) == 0)
            {
                Log("DealerServer: Internet connection failed");
                if (MessageBox.Show(Custumisation.AllLang[Config.LanguageID].DisconnectMessage
                    , "BrameRo", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
                {
                    Log("DealerServer: User exit");
                    m_bExit = true;
                    Exit();
                    return false;
                }
                else
                {
                    Log("DealerServer: User retry");
                    // The flag is cleared only after the reconnect attempt, so failures reported
                    // during the reconnect do not raise a second prompt.
                    ConnMgr.EstablishConnection();
                    Interlocked.Exchange(ref m_nDisconnectPromptBusy, 0);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Ends the process immediately after logging; code after a call to Exit does not run.
        /// </summary>
        public static void Exit()
        {
            Log("Stop session");
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Requires a non-empty name, since GetInstrument returns null for an empty one.
        /// </summary>
        public static CSymbol GetSymbol(string sName, char cField, string sPeriod)
        {
            return GetInstrument(sName, cField).GetSymbol(sPeriod);
        }

    }
	
}
