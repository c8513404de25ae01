/*
 * Runs a client for a line-based text news protocol over TCP. It connects to one of two configured
 * servers, then steps through a greeting, login, option, history and live-stream exchange inside
 * an asynchronous receive callback. The current step is kept in m_nState: each reply is read
 * according to that state, which then advances and sends the next command, so the commands go out
 * in the order USER, OPT, LOPT, HISN, STAR. Parsed items are kept in m_arNews, and the main window
 * is asked to redraw through Invoke. Fetching extended text and changing options interrupt the
 * stream with STOP and resume it after the reply, while a closed connection or socket error leads
 * to Reconnect, which resets the state and starts over.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Globalization;
using System.Collections.Generic;

namespace BrameRo
{
    /// <summary>
    /// Start, Stop and Connect override base members; every other member here serves the
    /// receive-driven exchange.
    /// </summary>
    public class CNewsServer : CServer
    {
        /// <summary>
        /// Its nType decides which USER command is sent after the greeting.
        /// </summary>
        private CAccount        m_oAccount              = null;
		/// <summary>
		/// Item whose extended text is being fetched; ShowExtendedNews sets it, and the
		/// GET_EXTENDED_STOP and GET_EXTENDED cases read its nID.
		/// </summary>
		private CNews			m_oGetExtendedNews;

        /// <summary>
        /// Step of the exchange, used by ReceiveCallback to decide what a reply means;
        /// NOT_CONNECTED, USER_NOT_LOGINED, SET_OPT_BAD and READY have no case there, so replies
        /// arriving in those states are only stored and the next receive is started.
        /// </summary>
        private enum SERVER_STATE
        {
            CONNECT = 0,
            NOT_CONNECTED,
            CONNECTED,
            USER_NOT_LOGINED,
            USER_LOGINED,
            SET_OPT_OK,
            SET_OPT_BAD,
            GET_HISN,
            READY,
            STOP_NEWS_STREAM,
            NEWS_STREAM,
            QUIT,
			GET_EXTENDED_STOP,
			GET_EXTENDED
        }

        /// <summary>
        /// Filled and changed by ReceiveCallback on the socket callback thread; HISN replaces it
        /// and the stream edits it by item ID.
        /// </summary>
        public List<CNews>      m_arNews                = null;
        /// <summary>
        /// Text for the news form: either the trimmed GET reply or, for items without extended
        /// text, the item's own text.
        /// </summary>
        public string           m_sExtendedNews         = "";

        /// <summary>
        /// Static, so one timer is shared by all instances; every place that stops it disposes it
        /// and sets it to null, so later checks see null.
        /// </summary>
        static private Timer            m_oKeepAliveTicker      = null;

        /// <summary>
        /// Starts at CONNECT so that the first data received, the server greeting, is handled by
        /// the CONNECT case.
        /// </summary>
        private SERVER_STATE    m_nState                        = SERVER_STATE.CONNECT;
        /// <summary>
        /// Greeting text from its fourth character on; not read anywhere else in this class.
        /// </summary>
        private string          m_sServerIdentificationString   = null;
        /// <summary>
        /// Taken from the max-headers line of the LOPT reply; not read anywhere else in this class.
        /// </summary>
        private int             m_nMaxHeaders                   = 0;
        
        /// <summary>
        /// Holds only the first decoded chunk of each callback, before any extra synchronous reads
        /// are appended to the local copy.
        /// </summary>
        public string m_sReceiveBuffer;

        /// <summary>
        /// True after STAR has been sent; StartNewsStream and StopNewsStream check it so STAR and
        /// STOP are not sent twice, and Reconnect and OnChangeProperties clear it.
        /// </summary>
        private bool            m_bIsStarted                    = false;

        /// <summary>
        /// Does no network work; the connection is made by Start.
        /// </summary>
        public CNewsServer(CAccount oAccount)
        {
            m_oAccount              = oAccount;
            m_bIsStarted            = false;
            m_arNews                = new List<CNews>();
        }

        ~CNewsServer()
        {
        }

        delegate void UpdateNewsListDelegate();
        /// <summary>
        /// Only acts when called off the window's thread: with no window, or on its own thread,
        /// nothing is redrawn. Invoke blocks until the window's UpdateNewsList has finished.
        /// </summary>
        private void UpdateNewsList()
        {
            if (Program.m_oMainForm != null && Program.m_oMainForm.InvokeRequired)
            {
                Program.m_oMainForm.Invoke(new UpdateNewsListDelegate(Program.m_oMainForm.UpdateNewsList));
            }
        }

        delegate void ShowNewsFormDelegate();
        /// <summary>
        /// Same marshalling as UpdateNewsList; it is called from the socket callback thread after
        /// the extended text has been stored.
        /// </summary>
        private void ShowNewsForm()
        {
            if (Program.m_oMainForm != null && Program.m_oMainForm.InvokeRequired)
            {
                Program.m_oMainForm.Invoke(new ShowNewsFormDelegate(Program.m_oMainForm.ShowNewsForm));
            }
        }

        /// <summary>
        /// Every command ends with CR LF and is encoded as ASCII. After a socket error a reconnect
        /// starts, except for QUIT, so a failing QUIT during shutdown does not open a new
        /// connection; other errors are only reported.
        /// </summary>
        private void SendString(string sData)
        {
            try
            {
                sData += "\r\n";

                byte[] arSendBuffer = Encoding.ASCII.GetBytes(sData);
                m_oSocket.Send(arSendBuffer, sData.Length, SocketFlags.None);
            }
            catch (SocketException e)
            {
                if (sData != "QUIT\r\n")
                {
                    Reconnect();
                }
            }
            catch (Exception e)
            {
                Program.ExceptionMessage(e);
            }
        }

        /// <summary>
        /// Completion handler for each BeginReceive: it decodes the chunk, acts on it by state, and
        /// at the end starts the next receive, so only one receive is pending at a time.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            StateObject state = (StateObject)ar.AsyncState;

            try
            {
                if (state.m_oSocket.Connected == true)
                {
                    Int32 nBytes = state.m_oSocket.EndReceive(ar);

                    // Zero bytes means the peer closed the connection; Reconnect starts its own
                    // receive, so this one returns without re-arming.
                    if (nBytes == 0)
                    {
                        Reconnect();
                        return;
                    }
                    else
                    {
                        if (nBytes > 0)
                        {
                            // The chunk is decoded with the program's shared encoding, not ASCII,
                            // so item text can hold characters that commands cannot.
                            string sData = Program.m_oEncoding.GetString(state.m_arBuffer, 0, nBytes);

                            m_sReceiveBuffer = sData;

                            switch (m_nState)
                            {
                                // A greeting containing OK anywhere counts as success.
                                // Substring(3) drops the first three characters, so "OK srv\r\n"
                                // stores "srv\r\n".
                                case SERVER_STATE.CONNECT:
                                {
                                    if (sData.IndexOf("OK") > -1)
                                    {
                                        m_nState = SERVER_STATE.CONNECTED;

                                        m_sServerIdentificationString = sData.Substring(3);

                                        // REAL and BUKA accounts get the first USER line, and all
                                        // other types get the anonymous one.
                                        if (m_oAccount.nType == ACCOUNT_TYPE.REAL ||
                                            m_oAccount.nType == ACCOUNT_TYPE.BUKA)	SendString("USER real 123");
                                        else											SendString("USER anonymous 123");
                                    }
                                    else if (sData.IndexOf("BAD") > -1)
                                    {
                                        m_nState = SERVER_STATE.NOT_CONNECTED;
                                    }
                                    break;
                                }

                                case SERVER_STATE.CONNECTED:
                                {
                                    // Login reply. For LanguageID 1 the option follows the two
                                    // news flags: both true gives rus_eng, English only gives eng,
                                    // and any other case, including both false, gives rus. Every
                                    // other language ID gets eng.
                                    if (sData.IndexOf("OK") > -1)
                                    {
                                        m_nState = SERVER_STATE.USER_LOGINED;

                                        if (Config.LanguageID == 1)
                                        {
                                            if ( Program.m_config.EnglishNews && Program.m_config.RussianNews)	SendString("OPT language=rus_eng");
                                            else if (Program.m_config.EnglishNews)								SendString("OPT language=eng");
                                            else																SendString("OPT language=rus");
                                        }
                                        else
                                        {
                                            SendString("OPT language=eng");
                                        }
                                    }
                                    else if (sData.IndexOf("BAD") > -1)
                                    {
                                        m_nState = SERVER_STATE.USER_NOT_LOGINED;
                                    }
                                    break;
                                }

                                case SERVER_STATE.USER_LOGINED:
                                {
                                    // The OPT reply. Any earlier timer is disposed first, so only
                                    // one keeps sending HELO; the new one first fires after 10 s,
                                    // then every 10 s.
                                    if (sData.IndexOf("OK") > -1)
                                    {
                                        if (m_oKeepAliveTicker != null)
                                        {
                                            m_oKeepAliveTicker.Dispose();
                                            m_oKeepAliveTicker = null;
                                        }
                                        m_oKeepAliveTicker = new Timer(this.KeepAliveCallback, null, 10 * 1000, 10 * 1000);

                                        m_nState = SERVER_STATE.SET_OPT_OK;

                                        SendString("LOPT");
                                    }
                                    else if (sData.IndexOf("BAD") > -1)
                                    {
                                        m_nState = SERVER_STATE.SET_OPT_BAD;
                                    }
                                    break;
                                }

                                case SERVER_STATE.SET_OPT_OK:
                                {
                                    // LOPT reply lines are name=value pairs. Substring drops each
                                    // line's last character, the CR, so "max-headers=50\r" gives
                                    // the name max-headers and the value 50. The "." and "OK"
                                    // lines are skipped.
                                    string[] arLines = sData.Split(new char[] {'\n'});
                                    foreach (string sLine in arLines)
                                    {
                                        if (sLine.Length > 0)
                                        {
                                            string sParam = sLine.Substring(0, sLine.Length - 1);
                                            if (sParam != "." && sParam != "OK")
                                            {
                                                string[] arParams = sParam.Split(new char[] {'='});
                                                string sName = arParams[0];
                                                string sValue = arParams[1];

                                                if (sName == "max-headers")     m_nMaxHeaders = Convert.ToInt32(sValue);
                                            }
                                        }
                                    }

                                    // Signalled once the options are read, before the history is
                                    // requested.
                                    m_oServerLoginedEvent.Set();

                                    // Asks for the configured number of history items; the reply
                                    // is handled in the GET_HISN case.
                                    SendString("HISN " + Program.m_config.NewsHistoryLenght.ToString());
                                    m_nState = SERVER_STATE.GET_HISN;
                                    break;
                                }

                                case SERVER_STATE.NEWS_STREAM:
                                {
                                    // One receive can end partway through a reply, so more data is
                                    // read synchronously on this thread until the text ends with
                                    // CR LF. Zero bytes means the peer closed, so Reconnect runs
                                    // and this callback ends without re-arming.
                                    while (sData.Length < 2 || sData[sData.Length - 1] != 0x0A || sData[sData.Length - 2] != 0x0D)
                                    {
                                        byte[] arBuffer = new byte[5000];
                                        Int32 nReceiveBytes = m_oSocket.Receive(arBuffer);
                                        if (nReceiveBytes == 0)
                                        {
                                            Reconnect();
                                            return;
                                        }
                                        sData += Program.m_oEncoding.GetString(arBuffer, 0, nReceiveBytes);
                                    }

                                    string[] arLines = sData.Split(new char[] {'\n'});
                                    foreach (string sLine in arLines)
                                    {
                                        if (sLine.Length > 0)
                                        {
                                            string sParam = sLine.Substring(0, sLine.Length - 1);
                                            if (sParam != "." && sParam != "OK")
                                            {
                                                // A stream line holds an operation letter at index
                                                // 0, a 34-character header at indexes 2 to 35, and
                                                // text from index 36 up to the final CR. For a
                                                // 50-character line, Substring(36, 13) takes indexes
                                                // 36 to 48, and index 49 is the CR.
                                                char cOperation = sLine[0];
                                                string sHeader = sLine.Substring(2, 34);
                                                string sText = sLine.Substring(36, sLine.Length - 37);

                                                // Header fields are separated by spaces: ID, time,
                                                // date, red flag and extended flag. A flag is true
                                                // only when its value is 1.
                                                string[] arHeaderFields = sHeader.Split(new char[] {' '});
                                                Int32 nID = Convert.ToInt32(arHeaderFields[0]);
                                                string sTime = arHeaderFields[1];
                                                string sDate = arHeaderFields[2];
                                                bool bRed = false;
                                                if (Convert.ToInt32(arHeaderFields[3]) == 1)      bRed = true;
                                                bool bExtended = false;
                                                if (Convert.ToInt32(arHeaderFields[4]) == 1)      bExtended = true;
                                                // Date and time are joined and parsed with ru-RU
                                                // culture rules.
                                                CultureInfo provider = new CultureInfo("ru-RU");
                                                DateTime dt = Convert.ToDateTime(sDate + " " + sTime, provider);
                                                switch (cOperation)
                                                {
                                                case 'I':
                                                {
                                                    // New items go to the front of the list.
                                                    m_arNews.Insert(0, new CNews(nID, sText, dt, bRed, bExtended));
                                                }
                                                break;

                                                case 'D':
                                                {
                                                    // Deletion by ID.
                                                    CNews oNews = GetNewsByID(nID);
                                                    m_arNews.Remove(oNews);
                                                }
                                                break;

                                                case 'U':
                                                {
                                                    // Updates the item in place; an ID not in the list
                                                    // is ignored.
                                                    CNews oNews = GetNewsByID(nID);
                                                    if (oNews != null)
                                                    {
                                                        oNews.sText = sText;
                                                        oNews.dtDateTime = dt;
                                                        oNews.bRed = bRed;
                                                        oNews.bExtended = bExtended;
                                                    }
                                                }
                                                break;
                                                }
                                            }
                                        }
                                    }
                                    // One redraw per chunk, after all its lines are applied.
                                    UpdateNewsList();
                                    break;
                                }

                                case SERVER_STATE.GET_HISN:
                                {
                                    // Same framing rule as the stream: read until the history
                                    // reply ends with CR LF.
                                    while (sData.Length < 2 || sData[sData.Length - 1] != 0x0A || sData[sData.Length - 2] != 0x0D)
                                    {
                                        byte[] arBuffer = new byte[5000];
                                        Int32 nReceiveBytes = m_oSocket.Receive(arBuffer);
                                        if (nReceiveBytes == 0)
                                        {
                                            Reconnect();
                                            return;
                                        }
                                        sData += Program.m_oEncoding.GetString(arBuffer, 0, nReceiveBytes);
                                    }

                                    // History replaces the whole list. Its lines have no operation
                                    // letter, so the header starts at index 0 and the text at 35,
                                    // with length minus 36 leaving out the final CR. Items are
                                    // added in the order received.
                                    m_arNews.Clear();
                                    string[] arLines = sData.Split(new char[] {'\n'});
                                    foreach (string sLine in arLines)
                                    {
                                        if (sLine.Length > 0)
                                        {
                                            string sParam = sLine.Substring(0, sLine.Length - 1);
                                            if (sParam != "." && sParam != "OK")
                                            {
                                                string sHeader = sLine.Substring(0, 34);
                                                string sText = sLine.Substring(35, sLine.Length - 36);

                                                string[] arHeaderFields = sHeader.Split(new char[] {' '});
                                                Int32 nID = Convert.ToInt32(arHeaderFields[0]);
                                                string sTime = arHeaderFields[1];
                                                string sDate = arHeaderFields[2];

                                                bool bRed = false;
                                                if (Convert.ToInt32(arHeaderFields[3]) == 1)      bRed = true;
                                                bool bExtended = false;
                                                if (Convert.ToInt32(arHeaderFields[4]) == 1)      bExtended = true;

                                                CultureInfo provider = new CultureInfo("ru-RU");
                                                DateTime dt = Convert.ToDateTime(sDate + " " + sTime, provider);

                                                m_arNews.Add(new CNews(nID, sText, dt, bRed, bExtended));
                                            }
                                        }
                                    }
                                    UpdateNewsList();

                                    // READY lasts only until StartNewsStream, which sends STAR if
                                    // needed and moves to NEWS_STREAM.
                                    m_nState = SERVER_STATE.READY;

                                    StartNewsStream();
                                    break;
                                }

                                case SERVER_STATE.STOP_NEWS_STREAM:
                                {
                                    // The STOP reply. A reply without OK throws before the state
                                    // is set; the outer catch reports it, the state stays
                                    // STOP_NEWS_STREAM, and the next receive is still started.
                                    if (sData.IndexOf("OK") > -1)
                                    {
                                        m_bIsStarted = false;
                                    }
                                    else
                                    {
                                        throw new Exception("STOP ERROR");
                                    }
                                    m_nState = SERVER_STATE.READY;
                                    break;
                                }

                                case SERVER_STATE.GET_EXTENDED_STOP:
                                {
                                    // Once the stream has stopped, the extended text of the chosen
                                    // item is requested by its ID.
                                    if (sData.IndexOf("OK") > -1)
                                    {
                                        m_bIsStarted = false;
                                    }
                                    else
                                    {
                                        throw new Exception("STOP ERROR");
                                    }
                                    m_nState = SERVER_STATE.GET_EXTENDED;
                                    SendString("GET " + m_oGetExtendedNews.nID.ToString());
                                    break;
                                }

                                case SERVER_STATE.GET_EXTENDED:
                                {
                                    // The GET reply can span several receives, so it is read until
                                    // it ends with CR LF.
                                    while (sData.Length < 2 || sData[sData.Length - 1] != 0x0A || sData[sData.Length - 2] != 0x0D)
                                    {
                                        byte[] arBuffer = new byte[5000];
                                        Int32 nReceiveBytes = m_oSocket.Receive(arBuffer);
                                        if (nReceiveBytes == 0)
                                        {
                                            Reconnect();
                                            return;
                                        }
                                        sData += Program.m_oEncoding.GetString(arBuffer, 0, nReceiveBytes);
                                    }

                                    {
                                        int nIndex;

                                        // Keeps the text from the first occurrence of the ID, then
                                        // from the next CR LF on, and removes the literal
                                        // four-character sequences backslash r backslash n. For
                                        // example, "42 h\r\na\\r\\nb\r\n" with ID 42 becomes
                                        // "\r\nab\r\n".
                                        nIndex = sData.IndexOf(m_oGetExtendedNews.nID.ToString());
                                        sData = sData.Substring(nIndex, sData.Length - nIndex);

                                        nIndex = sData.IndexOf("\r\n");
                                        sData = sData.Substring(nIndex, sData.Length - nIndex);

                                        sData = sData.Replace("\\r\\n", "");
                                        m_sExtendedNews = sData;
                                    }
                                    // The form is shown first, then the stream is resumed; STAR is
                                    // sent again because the STOP reply cleared m_bIsStarted.
                                    ShowNewsForm();

                                    m_nState = SERVER_STATE.READY;
                                    StartNewsStream();
                                    break;
                                }

                                // Reached after Stop sent STOP while the stream was running. When
                                // OK arrives, QUIT goes out and the socket is closed; the QUIT
                                // state also stops the receive below from being started again.
                                case SERVER_STATE.QUIT:
                                {
                                    if (m_oKeepAliveTicker != null)
                                    {
                                        m_oKeepAliveTicker.Dispose();
                                        m_oKeepAliveTicker = null;
                                    }

                                    if (sData.IndexOf("OK") > -1)
                                    {
                                        SendString("QUIT");
                                        m_oSocket.Shutdown(SocketShutdown.Receive);
                                        m_oSocket.Close();
                                    }
                                    else
                                    {
                                        throw new Exception("STOP ERROR");
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (SocketException e)
            {
                // Socket errors lead to Reconnect, which starts its own receive, so returning here
                // avoids a second pending receive.
                Reconnect();
                return;
            }
            catch (Exception e)
            {
                // Other failures, such as a malformed line or a bad STOP reply, are only reported,
                // and control falls through so the connection keeps reading.
                Program.ExceptionMessage(e);
            }

            try
            {
                // No new receive is started after QUIT, so the closing socket is not read again.
                if (m_nState != SERVER_STATE.QUIT)
                {
                    if (state.m_oSocket.Connected == true)
                    {
                        // The same state object and buffer are reused for every receive on this
                        // connection.
                        state.m_oSocket.BeginReceive(state.m_arBuffer, 0, StateObject.m_nBufferSize, 0,
                        new AsyncCallback(ReceiveCallback), state);
                    }
                }
            }
            catch (SocketException e)
            {
                Reconnect();
            }
        }

        /// <summary>
        /// Linear search by ID; returns null when no item matches.
        /// </summary>
        private CNews GetNewsByID(Int32 nNewsID)
        {
            foreach (CNews oNews in m_arNews)
            {
                if (oNews.nID == nNewsID)
                {
                    return oNews;
                }
            }
            return null;
        }

        /// <summary>
        /// Marks the client's account as logged in. STAR is sent only if the stream is not already
        /// running, but the state is set to NEWS_STREAM in either case.
        /// </summary>
        private void StartNewsStream()
        {
            try
            {
                Program.m_oClient.oAccount.IsLogined    = true;
                if (m_bIsStarted == false)
                {
                    SendString("STAR");
                    m_bIsStarted = true;
                }
                m_nState = SERVER_STATE.NEWS_STREAM;
            }
            catch (Exception e)
            {
                Program.ExceptionMessage(e);
            }
        }

        /// <summary>
        /// Sends STOP only if the stream is running, and lets the STOP_NEWS_STREAM case handle the
        /// reply.
        /// </summary>
        private void StopNewsStream()
        {
            try
            {
                if (m_bIsStarted == true)
                {
                    SendString("STOP");
                    m_nState = SERVER_STATE.STOP_NEWS_STREAM;
                }
            }
            catch (Exception e)
            {
                Program.ExceptionMessage(e);
            }
        }

        /// <summary>
        /// Connect returns only after a connection is made, so the first receive is always started
        /// on a live socket; m_nState must already be CONNECT, as it is at construction and after
        /// Reconnect.
        /// </summary>
        public override void Start()
        {
            try
            {
                Connect();

                StateObject state = new StateObject();
                state.m_oSocket = m_oSocket;
                m_oSocket.BeginReceive(state.m_arBuffer, 0, StateObject.m_nBufferSize, 0,
                    new AsyncCallback(ReceiveCallback), state);
            }
            catch (Exception e)
            {
                Program.ExceptionMessage(e);
            }
        }

        /// <summary>
        /// While the stream runs, QUIT is put off: STOP is sent and the QUIT case sends QUIT when
        /// the OK arrives. Otherwise QUIT is sent and the socket closed at once. The keep-alive
        /// timer is disposed first in both cases.
        /// </summary>
        public override void Stop()
        {
            try
            {
                if (m_oKeepAliveTicker != null)
                {
                    m_oKeepAliveTicker.Dispose();
                    m_oKeepAliveTicker = null;
                }

                if(m_oSocket != null)
                {
                    if (m_bIsStarted == true)
                    {
                        SendString("STOP");
                        m_nState = SERVER_STATE.QUIT;
                    }
                    else
                    {
                        SendString("QUIT");
                        m_oSocket.Shutdown(SocketShutdown.Receive);
                        m_oSocket.Close();
                    }
                }
            }
            catch (Exception e)
            {
                Program.ExceptionMessage(e);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread every 10 s; a send failure here goes through SendString and
        /// can start a reconnect.
        /// </summary>
        public void KeepAliveCallback(Object stateInfo)
        {
            SendString("HELO");
        }

        /// <summary>
        /// Does nothing once the program is exiting. Errors from closing are ignored, since the
        /// socket may already be closed. The state and started flag are reset so the greeting and
        /// STAR are handled again, and Start blocks until a new connection is made.
        /// </summary>
        private void Reconnect()
        {
            if (Program.m_bExit == false)
            {
                Program.Log("News server reconnect");
                try
                {
                    if (m_oKeepAliveTicker != null)
                    {
                        m_oKeepAliveTicker.Dispose();
                        m_oKeepAliveTicker = null;
                    }

                    m_oSocket.Shutdown(SocketShutdown.Receive);
                    m_oSocket.Close();
                }
                catch (Exception) {}
                m_nState            = SERVER_STATE.CONNECT;
                m_bIsStarted        = false;
                Start();
            }
        }

        /// <summary>
        /// Each outer pass rebuilds the endpoint list from the primary and secondary hosts; a
        /// lookup failure on one still leaves the other's addresses. Endpoints are tried at random
        /// and dropped when they fail; once the list is empty the outer loop starts again. It
        /// returns true only after a probe send succeeds on a connected socket.
        /// </summary>
        protected override bool Connect()
        {
            while (true)
            {
                m_arHostEndPoints.Clear();

                string sAddress     = Program.m_config.NewsServerPrimaryIP;
                Int32 nPort         = Program.m_config.NewsServerPrimaryIPPort;
                try
                {
                    // Dns.GetHostEntry accepts either a host name or an address string; every
                    // address it returns becomes an endpoint on the configured port.
                    IPHostEntry oHostEntry = Dns.GetHostEntry(sAddress);
                    foreach (IPAddress oAddress in oHostEntry.AddressList)
                    {
                        IPEndPoint oEndPoint    = new IPEndPoint(oAddress, nPort);
                        m_arHostEndPoints.Add(oEndPoint);
                    }
                }
                catch (Exception e)
                {
                }

                sAddress    = Program.m_config.NewsServerSecondaryIP;
                nPort       = Program.m_config.NewsServerSecondaryIPPort;
                try
                {
                    IPHostEntry oHostEntry = Dns.GetHostEntry(sAddress);
                    foreach (IPAddress oAddress in oHostEntry.AddressList)
                    {
                        IPEndPoint oEndPoint    = new IPEndPoint(oAddress, nPort);
                        m_arHostEndPoints.Add(oEndPoint);
                    }
                }
                catch (Exception e)
                {
                }

                // With no endpoints, ShowLoseInternetMessage is retried every 5 s until it returns
                // true, or the thread is aborted when the program is exiting. The empty list then
                // skips the connect loop, and the outer loop resolves the hosts again.
                if (m_arHostEndPoints.Count == 0)
                {
                    while (Program.ShowLoseInternetMessage() == false)
                    {
                        if (Program.m_bExit == true)
                        {
                            Thread.CurrentThread.Abort();
                            return false;
                        }

                        Thread.Sleep(5000);
                    }
                }

                // The previous attempt's socket is closed before a new one is made.
                if (m_oSocket != null) m_oSocket.Close();
                // One socket is created per outer pass, after any earlier one is closed.
                m_oSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                while( m_arHostEndPoints.Count > 0 )
                {
                    Random oRnd             = new Random();
                    // The index is uniform over the endpoints still left, so each attempt can pick
                    // any remaining host.
                    int nIndex              = oRnd.Next(0, m_arHostEndPoints.Count);
                    IPEndPoint oEndPoint    = m_arHostEndPoints[nIndex];
                    try
                    {
                        m_oSocket.Connect(oEndPoint);
                    }
                    catch (Exception e)
                    {
                        Program.Log("News server connect failed " + oEndPoint.Address.ToString() + ":" + oEndPoint.Port.ToString());
                        m_arHostEndPoints.Remove(oEndPoint);
                        continue;
                    }

                    while (true)
                    {
                        try
                        {
                            // A zero-length send checks the connection. WouldBlock means try again
                            // after 100 ms, any other socket error drops the endpoint, and other
                            // exceptions wait 100 ms and probe again.
                            byte[] arBuffer     = new byte[1];
                            m_oSocket.Send(arBuffer, 0, SocketFlags.None);

                            if (m_oSocket.Connected == true)
                            {
                                Program.Log("News server connected " + oEndPoint.Address.ToString() + ":" + oEndPoint.Port.ToString());
                                return true;
                            }
                        }
                        catch (SocketException oException)
                        {
                            if (oException.NativeErrorCode == (int)SocketError.WouldBlock)
                            {
                                Thread.Sleep(100);
                                continue;
                            }
                            else
                            {
                                Program.Log("News server connect failed " + oEndPoint.Address.ToString() + ":" + oEndPoint.Port.ToString());
                                m_arHostEndPoints.Remove(oEndPoint);
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Thread.Sleep(100);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Items with extended text are fetched through a STOP then GET exchange and shown when the
        /// reply arrives; other items show their own text at once.
        /// </summary>
        public void ShowExtendedNews(CNews oNews)
        {
			if (oNews.bExtended)
			{
                // The state and the item are set before STOP goes out: its reply may be handled
                // on the socket thread at once.
	            m_nState = SERVER_STATE.GET_EXTENDED_STOP;
                m_oGetExtendedNews = oNews;
	            SendString("STOP");
			}
			else
			{
				m_sExtendedNews = oNews.sText;
				// Called on the main window's thread (a click), so the form opens there directly.
	            Program.m_oMainForm.ShowNewsForm();
			}
        }

        /// <summary>
        /// STOP is sent with the state set to CONNECTED, so its OK reply is read as a login reply.
        /// OPT, LOPT and HISN then run again with the current settings, the list is reloaded, and
        /// STAR is sent again because m_bIsStarted was cleared.
        /// </summary>
        public void OnChangeProperties()
        {
            m_bIsStarted = false;
            m_nState = SERVER_STATE.CONNECTED;
            SendString("STOP");
        }
    }
}
