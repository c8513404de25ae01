/*
 * Runs a line-based TCP client that fetches candle history for symbols and feeds it into them.
 * Connect picks a random reachable address from three configured hosts. An asynchronous receive
 * chain then drives a state machine: greeting, USER login, OPT, then READY, where a 10-second HELO
 * timer starts. RequestData either sends a HISN (bar count) or HIST (date range) command at once
 * when READY, or queues it. Each reply is parsed into candles, the main form is notified, and the
 * next queued request is sent. The state and both queues are shared between the receive thread and
 * callers, guarded by one lock, and any socket failure leads to Reconnect, which resets the state
 * and starts over.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Globalization;
using System.Windows.Forms;

namespace BrameRo
{
    public class CHistoryServer: CServer
    {
        /// <summary>
        /// NOT_CONNECTED, USER_NOT_LOGINED and SET_OPT_BAD have no case in the receive switch, so
        /// once one is set, later replies do nothing until a reconnect resets the state to CONNECT.
        /// </summary>
        enum SERVER_STATE { CONNECT, NOT_CONNECTED, CONNECTED, USER_NOT_LOGINED, USER_LOGINED, SET_OPT_BAD, READY, REQUEST, QUIT };
        SERVER_STATE m_nState;
        string m_sServerIdentificationString;
        /// <summary>
        /// Holds only the latest chunk read, overwritten on every read; for a multi-read reply it
        /// keeps the first chunk, not the assembled text.
        /// </summary>
        public string m_sReceiveBuffer;

        /// <summary>
        /// Pending request lines waiting for READY; this list also serves as the lock object for
        /// both queues and the state.
        /// </summary>
        private List<string> m_arsHisnRequests = new List<string>();
        private List<string> m_arsHistRequests = new List<string>();
        /// <summary>
        /// Static, so there is one ticker per process; each new login disposes the previous ticker
        /// before creating another.
        /// </summary>
        static System.Threading.Timer m_oKeepAliveTicker;

        private delegate void HistoryDataReceivedDelegate();
        /// <summary>
        /// Marshals the notification onto the form's thread with a blocking Invoke; when the form
        /// is null or no invoke is required, nothing is called.
        /// </summary>
        private void HistoryDataReceived()
        {
            if (Program.m_oMainForm != null && Program.m_oMainForm.InvokeRequired)
            {
                Program.m_oMainForm.Invoke(new HistoryDataReceivedDelegate(Program.m_oMainForm.HistoryDataReceived));
            }
        }

        /// <summary>
        /// Starting in CONNECT makes the first reply count as the server greeting; Connect later
        /// replaces this socket with a new one.
        /// </summary>
        public CHistoryServer()
        {
            m_nState = SERVER_STATE.CONNECT;
            m_oSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }
        ~CHistoryServer()
        {
        }
        /// <summary>
        /// Every command is one CRLF-terminated ASCII line, so "HISN" goes out as the 6 bytes
        /// "HISN\r\n"; the character count equals the byte count because ASCII encodes one byte per
        /// character.
        /// </summary>
        private void SendString(string sData)
        {
            try
            {
                sData += "\r\n";
                byte[] data = Encoding.ASCII.GetBytes(sData);
                m_oSocket.Send(data, sData.Length, SocketFlags.None);
            }
            catch (SocketException)
            {
                // A failed QUIT does not reconnect, so shutting down cannot start a new
                // connection.
                if (sData != "QUIT\r\n") Reconnect();
            }
            catch (Exception e)
            {
                Program.ExceptionMessage(e);
            }
        }
        /// <summary>
        /// Each completed read advances the state machine, may send one queued request, and then
        /// re-arms the next read, which forms a chain of reads on the same StateObject.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            StateObject so = (StateObject)ar.AsyncState;
            try
            {
                if (so.m_oSocket.Connected)
                {
                    // A result of 0 means the peer closed the connection gracefully.
                    int iBytesRead = so.m_oSocket.EndReceive(ar);
                    if (iBytesRead == 0)
                    {
                        Reconnect();
                        return;
                    }
                    if (iBytesRead > 0)
                    {
                        string sResult = Encoding.ASCII.GetString(so.m_arBuffer, 0, iBytesRead);
                        m_sReceiveBuffer = sResult;
                        // en-US makes float.Parse accept '.' as the decimal separator whatever the
                        // machine's locale.
                        CultureInfo ci = new CultureInfo("en-US", true);
                        switch (m_nState)
                        {
                            case SERVER_STATE.CONNECT:
                                // OK is matched anywhere in the chunk, and BAD is checked only
                                // when no OK is found.
                                if (sResult.IndexOf("OK") > -1)
                                {
                                    m_nState = SERVER_STATE.CONNECTED;
                                    // Drops the first three characters, so "OK Server\r\n" stores
                                    // "Server\r\n".
                                    m_sServerIdentificationString = sResult.Substring(3);
                                    SendString("USER anonymous " + Program.m_oClient.oAccount.sLogin);
                                }
                                else
                                    if (sResult.IndexOf("BAD") > -1)
                                    {
                                        m_nState = SERVER_STATE.NOT_CONNECTED;
                                    }
                                break;
                            case SERVER_STATE.CONNECTED:
                                if (sResult.IndexOf("OK") > -1)
                                {
                                    m_nState = SERVER_STATE.USER_LOGINED;
                                    // Options are sent as a block: the command line, one parameter
                                    // line per option, then a line holding only ".". HISN and HIST
                                    // use the same framing.
                                    SendString("OPT");
                                    SendString("keepalive=0");
                                    SendString(".");
                                }
                                else
                                    if (sResult.IndexOf("BAD") > -1)
                                    {
                                        m_nState = SERVER_STATE.USER_NOT_LOGINED;
                                    }
                                break;
                            case SERVER_STATE.USER_LOGINED:
                                if (sResult.IndexOf("OK") > -1)
                                {
                                    // The ticker is disposed before the new one is created, so a
                                    // re-login does not leave two timers sending HELO.
                                    if (m_oKeepAliveTicker != null)
                                    {
                                        m_oKeepAliveTicker.Dispose();
                                        m_oKeepAliveTicker = null;
                                    }
                                    // The first HELO is sent 10 s after login, then every 10 s, on
                                    // a thread-pool thread.
                                    m_oKeepAliveTicker = new System.Threading.Timer(new TimerCallback(KeepAliveCallback),
                                               null, 10000, 10000);
                                    m_nState = SERVER_STATE.READY;
                                }
                                else
                                    if (sResult.IndexOf("BAD") > -1)
                                    {
                                        m_nState = SERVER_STATE.SET_OPT_BAD;
                                    }
                                break;
                            case SERVER_STATE.REQUEST:
                                // A chunk that is only the acknowledgment leaves the state in
                                // REQUEST; the data arrive in later reads, and the lock block
                                // below sends nothing while the state is not READY.
                                if (sResult == "OK\r\n")
                                {
                                    m_nState = SERVER_STATE.REQUEST;
                                    break;
                                }
                                // A reply may arrive split across reads, so this keeps reading
                                // synchronously until the buffer ends with ".\r\n", blocking this
                                // callback thread until the terminator arrives. If the peer closes,
                                // it reconnects and returns, as on a zero-byte read above.
                                while (sResult.Length < 3 || !(sResult[sResult.Length - 1] == '\n'
                                    && sResult[sResult.Length - 2] == '\r'
                                    && sResult[sResult.Length - 3] == '.'))
                                {
                                    Byte[] arRecvBuffer = new Byte[5000];
                                    int iRecvBytes = m_oSocket.Receive(arRecvBuffer);
                                    if (iRecvBytes == 0)
                                    {
                                        Reconnect();
                                        return;
                                    }
                                    sResult += Encoding.ASCII.GetString(arRecvBuffer, 0, iRecvBytes);
                                }
                                // Each line keeps its trailing '\r', which the Substring below
                                // removes, and the empty element after the final '\n' is skipped
                                // by the length check.
                                string[] arLines = sResult.Split(new Char[] { '\n' });
                                ArrayList arCandles = new ArrayList();
                                CSymbol oSymbol = null;

                                foreach (string sLine in arLines)
                                {
                                    if (sLine.Length == 0) continue;
                                    string sRecord = sLine.Substring(0, sLine.Length - 1);
                                    if (sRecord == ".") continue;
                                    if (sRecord == "OK") continue;
                                    string[] arLineValues = sRecord.Split(new Char[] { ' ' });

                                    // Only 10-field records are parsed: instrument, field, period,
                                    // time, date, open, high, low, close, volume. Other lines are
                                    // ignored.
                                    if (arLineValues.Length == 10)
                                    {
                                        string sInstrument = arLineValues[0];
                                        string sField = arLineValues[1];
                                        string sPeriod = arLineValues[2];

                                        // oSymbol is reassigned on each record, so all candles of
                                        // the reply are added to the symbol looked up for the last
                                        // parsed record.
                                        oSymbol = Program.GetSymbol(sInstrument, sField[0], sPeriod);

                                        CCandle oCandle = new CCandle();
                                        // The date and time fields are swapped into date-first
                                        // order. Quoted separators stop the current culture from
                                        // replacing '/' and ':'; a mismatch throws
                                        // FormatException, which the general catch reports.
                                        oCandle.dtDateTime = DateTime.ParseExact(arLineValues[4] + " " + arLineValues[3],
                                            "dd'/'MM'/'yyyy' 'HH':'mm':'ss", null);
                                        oCandle.fOpen = float.Parse(arLineValues[5], ci);
                                        oCandle.fHigh = float.Parse(arLineValues[6], ci);
                                        oCandle.fLow = float.Parse(arLineValues[7], ci);
                                        oCandle.fClose = float.Parse(arLineValues[8], ci);
                                        oCandle.nVolume = Convert.ToInt32(arLineValues[9]);
                                        // Inserting at the front reverses arrival order, so
                                        // records A, B, C are added to the symbol as C, B, A.
                                        arCandles.Insert(0, oCandle);
                                    }
                                }
                                if (oSymbol != null)
                                {
                                    foreach (CCandle oCandle in arCandles)
                                    {
                                        oSymbol.AddCandle(oCandle, true);
                                    }
                                    oSymbol.UpdateEmptyFreeSpaceCandles();
                                }
                                // Setting READY before the lock block below lets the next queued
                                // request go out on this same read.
                                m_nState = SERVER_STATE.READY;
                                HistoryDataReceived();
                                break;
                            case SERVER_STATE.QUIT:
                                // QUIT returns before the re-arm step, so no further read is
                                // started.
                                if (m_oKeepAliveTicker != null)
                                {
                                    m_oKeepAliveTicker.Dispose();
                                    m_oKeepAliveTicker = null;
                                }
                                SendString("QUIT");
                                m_oSocket.Shutdown(SocketShutdown.Receive);
                                return;
                        }
                        // Once idle again, one queued request is sent: a HISN first, else a HIST.
                        // RequestData runs on other threads, so the state and the queues are
                        // read and changed under the same lock as there.
                        lock (m_arsHisnRequests)
                        {
                            if (m_nState == SERVER_STATE.READY)
                                if (so.m_oSocket.Connected)
                                {
                                    if (m_arsHisnRequests.Count > 0)
                                    {
                                        string sRequest = m_arsHisnRequests[0];
                                        m_arsHisnRequests.RemoveAt(0);
                                        SendString("HISN");
                                        SendString(sRequest);
                                        SendString(".");
                                        m_nState = SERVER_STATE.REQUEST;
                                    }
                                    else if (m_arsHistRequests.Count > 0)
                                    {
                                        string sRequest = m_arsHistRequests[0];
                                        m_arsHistRequests.RemoveAt(0);
                                        SendString("HIST");
                                        SendString(sRequest);
                                        SendString(".");
                                        m_nState = SERVER_STATE.REQUEST;
                                    }
                                }
                        }
                    }
                }
            }
            catch (SocketException)
            {
                // Start inside Reconnect arms a new receive chain, so this one returns instead of
                // re-arming.
                Reconnect();
                return;
            }
            catch (Exception e)
            {
                // Non-socket errors, such as a parse failure, are reported, and execution falls
                // through to re-arm the read.
                Program.ExceptionMessage(e);
            }
            try
            {
                // Receiving is re-armed after every read, including reads that ended in a
                // non-socket exception.
                if (m_nState != SERVER_STATE.QUIT && so.m_oSocket.Connected)
                    so.m_oSocket.BeginReceive(so.m_arBuffer, 0, StateObject.m_nBufferSize, 0,
                        new AsyncCallback(ReceiveCallback), so);
            }
            catch (SocketException)
            {
                Reconnect();
            }
        }
        /// <summary>
        /// Connect blocks until a connection is made, then the first asynchronous read is armed
        /// with a fresh StateObject. When Reconnect calls this, the calling thread does the
        /// blocking.
        /// </summary>
        public override void Start()
        {
            try
            {
                Connect();
                StateObject so = new StateObject();
                so.m_oSocket = m_oSocket;
                m_oSocket.BeginReceive(so.m_arBuffer, 0, StateObject.m_nBufferSize, 0,
                    new AsyncCallback(ReceiveCallback), so);
            }
            catch (Exception e)
            {
                Program.ExceptionMessage(e);
            }
        }
        /// <summary>
        /// The ticker is stopped first so no HELO is sent after QUIT; only the receive side is shut
        /// down, and the socket is not closed here.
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
                if (m_oSocket != null)
                {
                    SendString("QUIT");
                    m_oSocket.Shutdown(SocketShutdown.Receive);
                }
	        }
	        catch (Exception e)
	        {
                Program.ExceptionMessage(e);
	        }
        }
        /// <summary>
        /// Any send failure here may trigger Reconnect on the timer's thread-pool thread.
        /// </summary>
        public void KeepAliveCallback(Object stateInfo)
        {
            SendString("HELO");
        }
        /// <summary>
        /// Errors while tearing down the old socket are ignored, since it may already be broken.
        /// The queues are not cleared, so queued requests are sent once READY is reached again.
        /// </summary>
        private void Reconnect()
        {
            if (Program.m_bExit) return;
            Program.Log("History server reconnect");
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
            catch (Exception)
            {
            }

            m_nState = SERVER_STATE.CONNECT;
            Start();
        }
        /// <summary>
        /// Loops until a connection succeeds. Each pass resolves all three configured hosts into
        /// endpoints, tries them in random order, and drops each one that fails; when all are
        /// dropped, the next pass resolves again.
        /// </summary>
        protected override bool Connect()
        {
            while (true)
            {
                // Cleared on each pass so endpoints from an earlier pass are not duplicated.
                m_arHostEndPoints.Clear();
                string sRootServer;
                int nPort;
                sRootServer = Program.m_config.HistoryServerPrimaryIP;
                nPort = Program.m_config.HistoryServerPrimaryIPPort;
                try
                {
                    // A host that fails to resolve adds no endpoints; the other hosts are still
                    // tried.
                    IPHostEntry IPHost = Dns.GetHostEntry(sRootServer);
                    foreach (IPAddress ipaddr in IPHost.AddressList)
                    {
                        IPEndPoint ipe = new IPEndPoint(ipaddr, nPort);
                        m_arHostEndPoints.Add(ipe);
                    }
                }
                catch (Exception)
                {
                }
                sRootServer = Program.m_config.HistoryServerSecondaryIP;
                nPort = Program.m_config.HistoryServerSecondaryIPPort;
                try
                {
                    IPHostEntry IPHost = Dns.GetHostEntry(sRootServer);
                    foreach (IPAddress ipaddr in IPHost.AddressList)
                    {
                        IPEndPoint ipe = new IPEndPoint(ipaddr, nPort);
                        m_arHostEndPoints.Add(ipe);
                    }
                }
                catch (Exception)
                {
                }
                sRootServer = Program.m_config.HistoryServerThirdIP;
                nPort = Program.m_config.HistoryServerThirdIPPort;
                try
                {
                    IPHostEntry IPHost = Dns.GetHostEntry(sRootServer);
                    foreach (IPAddress ipaddr in IPHost.AddressList)
                    {
                        IPEndPoint ipe = new IPEndPoint(ipaddr, nPort);
                        m_arHostEndPoints.Add(ipe);
                    }
                }
                catch (Exception)
                {
                }
                if (m_arHostEndPoints.Count == 0)
                {
                    // Keeps waiting in 5-second steps while the message call returns false; the
                    // thread is aborted if the program is exiting. The empty list then skips the
                    // endpoint loop, and the outer loop resolves again.
                    while (!Program.ShowLoseInternetMessage())
                    {
                        if (Program.m_bExit)
                        {
                            System.Threading.Thread.CurrentThread.Abort();
                            return false;
                        }
                        System.Threading.Thread.Sleep(5000);
                    }
                }
                // One socket per pass, reused for each endpoint tried in that pass.
                m_oSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                while (m_arHostEndPoints.Count > 0)
                {
                    Random oRnd = new Random();
                    // Picks uniformly among the remaining endpoints; with 4 left, the index is 0
                    // to 3.
                    int nIndex = oRnd.Next(0, m_arHostEndPoints.Count);
                    IPEndPoint oEndPoint = m_arHostEndPoints[nIndex];
                    try
                    {
                        m_oSocket.Connect(oEndPoint);
                    }
                    catch (Exception)
                    {
                        Program.Log("History server connect failed " + oEndPoint.Address.ToString() + ":" + oEndPoint.Port.ToString());
                        m_arHostEndPoints.Remove(oEndPoint);
                        continue;
                    }
                    while (true)
                    {
                        try
                        {
                            byte[] data = new byte[1];
                            // A zero-byte send checks that the connection is usable. WouldBlock is
                            // retried after 100 ms; any other socket error drops this endpoint.
                            m_oSocket.Send(data, 0, SocketFlags.None);
                            if (m_oSocket.Connected)
                            {
                                Program.Log("History server connected " + oEndPoint.Address.ToString() + ":" + oEndPoint.Port.ToString());
                                return true;
                            }
                        }
                        catch (SocketException oException)
                        {
                            // WouldBlock means the connection is not yet ready, so the send is
                            // retried after a short wait.
                            if (oException.NativeErrorCode == (int)SocketError.WouldBlock)
                            {
                                Thread.Sleep(100);
                                continue;
                            }
                            else
                            {
                                Program.Log("History server connect failed " + oEndPoint.Address.ToString() + ":" + oEndPoint.Port.ToString());
                                m_arHostEndPoints.Remove(oEndPoint);
                                break;
                            }
                        }
                        catch (Exception)
                        {
                            // Any other error is retried on the same endpoint after 100 ms.
                            Thread.Sleep(100);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds a count request such as "ABC C 60 100" (instrument, field character, period, bar
        /// count). The request is sent as HISN at once when READY; otherwise it is queued behind
        /// earlier HISN requests.
        /// </summary>
        public void RequestData(CSymbol oSymbol, int nDataCount)
        {
            string sCommand = oSymbol.oInstrument.sName + " "
                + oSymbol.oInstrument.cField + " "
                + oSymbol.sPeriod + " " + nDataCount.ToString();
            // The state is set before sending, so that a quick reply is handled in REQUEST. The
            // lock keeps the receive callback from sending a queued request at the same time.
            lock (m_arsHisnRequests)
            {
                if (m_nState == SERVER_STATE.READY)
                {
                    m_nState = SERVER_STATE.REQUEST;
                    SendString("HISN");
                    SendString(sCommand);
                    SendString(".");
                }
                else
                {
                    m_arsHisnRequests.Add(sCommand);
                }
            }
        }
        /// <summary>
        /// Builds a range request whose two times are written "HH:mm:ss dd/MM/yyyy". HIST requests
        /// are queued separately and sent only when the HISN queue is empty.
        /// </summary>
        public void RequestData(CSymbol oSymbol, DateTime dtFrom, DateTime dtTo)
        {
            string sCommand = oSymbol.oInstrument.sName + " "
                + oSymbol.oInstrument.cField + " "
                + oSymbol.sPeriod + " "
                + dtFrom.ToString("HH':'mm':'ss' 'dd'/'MM'/'yyyy") + " "
                + dtTo.ToString("HH':'mm':'ss' 'dd'/'MM'/'yyyy");
            // The state is set before sending, so that a quick reply is handled in REQUEST. The
            // lock keeps the receive callback from sending a queued request at the same time.
            lock (m_arsHisnRequests)
            {
                if (m_nState == SERVER_STATE.READY)
                {
                    m_nState = SERVER_STATE.REQUEST;
                    SendString("HIST");
                    SendString(sCommand);
                    SendString(".");
                }
                else
                {
                    m_arsHistRequests.Add(sCommand);
                }
            }
        }
    }
}
