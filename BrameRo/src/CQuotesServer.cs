/*
 * Keeps a TCP session with a quotes server and turns its line-based text replies into instrument
 * values for the rest of the program. Start connects and arms an asynchronous receive.
 * ReceiveCallback then runs a state machine held in m_nState: the greeting leads to the USER
 * login, the OPT block, the LIST catalogue, a REQU/ELST snapshot of the subscribed instruments and
 * finally the STAR tick stream. Each reply is matched to its request by the state alone, so the
 * state is set together with each request and the next chunk is read under it. Socket failures go
 * to Reconnect, which resets the state and calls Start again. Main-form refreshes are marshalled
 * onto the form's own thread.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System;
using System.Globalization;
using BrameRo.LogicMehanic;
using System.Windows.Forms;

namespace BrameRo
{
    /// <summary>
    /// Uses m_oSocket, m_arHostEndPoints and m_oServerLoginedEvent without declaring them, so they
    /// come from CServer.
    /// </summary>
    public class CQuotesServer:CServer
    {
        /// <summary>
        /// Current protocol step; ReceiveCallback reads it to decide how to interpret the next
        /// chunk of server text.
        /// </summary>
        private SERVER_STATE m_nState;
        private delegate void CloseMainFormDelegate();
        private delegate void UpdateFormDelegate();
        private delegate void UpdatePositionsDelegate();
        private delegate void UpdateSubscribedInstrumentDelegate();
        private delegate void TickReceivedDelegate();
        /// <summary>
        /// Greeting text from the CONNECT reply, minus its first three characters.
        /// </summary>
        private string m_sServerIdentificationString;
        /// <summary>
        /// True from the moment STAR is sent until a STOP reply is accepted or Reconnect runs; it
        /// decides whether STOP must go out before a new REQU.
        /// </summary>
        private bool m_bIsStarted;
        /// <summary>
        /// Static, so one HELO timer is shared by every instance; it is replaced on each OPT
        /// acknowledgement and disposed on QUIT, Stop and Reconnect.
        /// </summary>
        static System.Threading.Timer m_oKeepAliveTicker;
        /// <summary>
        /// Holds the first chunk of the latest callback only, not the text that ReceiveUntil
        /// appends afterwards.
        /// </summary>
        public string m_sReceiveBuffer;
        /// <summary>
        /// Set to the last instrument updated by a stream, LAST or ELST line.
        /// </summary>
        public CQuotesInstrument m_oLastChangedInstrument;
        public CQuotesInstrument mRequestedInstrument;
        /// <summary>
        /// Entries ("name field") already sent in a REQU on this connection; Reconnect clears it so
        /// that every configured subscription is requested again.
        /// </summary>
        private List<string> m_arSubscribedInstruments = new List<string>();
        public CTickHistory mTickHistory;

        public ManualResetEvent mTickHistoryEvent;
        public ManualResetEvent mLastHistoryEvent;

        /// <summary>
        /// en-US culture used by ParseTickHistory, so values are read with '.' as the decimal
        /// separator whatever the machine culture is.
        /// </summary>
        private CultureInfo mCulture;
        public List<String> arTickGraphField;
        public int miTickHistorySize;

        /// <summary>
        /// Steps of the protocol; a reply is interpreted by the step the connection is in, not by
        /// its own content.
        /// </summary>
        private enum SERVER_STATE
        {
            CONNECT,
            NOT_CONNECTED,
            CONNECTED,
            USER_NOT_LOGINED,
            USER_LOGINED,
            SET_OPT_OK,
            SET_OPT_BAD,
            READY,
            QUOTES_STREAM,
            STOP_QUOTES_STREAM,
            SUBSCRIBE_INSTRUMENTS,
            LAST,
            QUIT,
            GET_LAST,
            ELST,
            GET_ELST,
        }

        /// <summary>
        /// Starts in CONNECT so that the first received chunk is read as the server greeting.
        /// </summary>
        public CQuotesServer()
		{
            m_nState=SERVER_STATE.CONNECT;
			m_bIsStarted=false;
			mTickHistory = null;
			mTickHistoryEvent = new ManualResetEvent(false);
			mLastHistoryEvent = new ManualResetEvent(false);
			arTickGraphField = new List<String>();
            mCulture = new CultureInfo("en-US", true);
            miTickHistorySize = 3;
        }

		~CQuotesServer()
		{
		}

        /// <summary>
        /// Runs the chart's TickReceived on the main form's thread, and only when called from
        /// another thread, as it is from the receive callback; Invoke waits until the handler
        /// returns.
        /// </summary>
        public void TickReceived()
        {
			try 
			{
				if (Program.m_oMainForm != null && Program.m_oMainForm.InvokeRequired){
					if (Program.m_oMainForm.m_oGraphic != null){
						Program.m_oMainForm.Invoke(new TickReceivedDelegate(Program.m_oMainForm.m_oGraphic.TickReceived));
					}
				}
			}catch(System.Exception oException){
				Program.ExceptionMessage(oException);
			}
        }

        /// <summary>
        /// Same marshalling as TickReceived: it does nothing when already on the UI thread or when
        /// no main form exists, and it blocks the network thread until the form's handler returns.
        /// </summary>
        private void UpdateForm()
        {
            if (Program.m_oMainForm != null && Program.m_oMainForm.InvokeRequired)
            {
                Program.m_oMainForm.Invoke(new UpdateFormDelegate(Program.m_oMainForm.UpdateForm));
            }
        }



        private void UpdatePositions()
        {
            if (Program.m_oMainForm != null && Program.m_oMainForm.InvokeRequired)
            {
                Program.m_oMainForm.Invoke(new UpdatePositionsDelegate(Program.m_oMainForm.UpdatePositions));
            }
        }

        private void UpdateSubscribedInstrument()
        {
            if (Program.m_oMainForm != null && Program.m_oMainForm.InvokeRequired)
            {
                Program.m_oMainForm.Invoke(new UpdateSubscribedInstrumentDelegate(Program.m_oMainForm.UpdateSubscribedInstrument));
            }
        }

        /// <summary>
        /// Closes the form on its own thread, then clears the global reference so that later
        /// marshalling calls see null and skip.
        /// </summary>
        private void CloseMainForm()
        {
            if (Program.m_oMainForm != null && Program.m_oMainForm.InvokeRequired)
            {
                Program.m_oMainForm.Invoke(new CloseMainFormDelegate(Program.m_oMainForm.Close));
                Program.m_oMainForm = null;
            }
        }

        /// <summary>
        /// Sends one protocol line; the CRLF terminator is added here, so callers pass bare
        /// commands.
        /// </summary>
        private void SendString(string sData)
        {
            try
			{
                sData+="\r\n";
                byte[] arData=System.Text.Encoding.ASCII.GetBytes(sData);
                // sData.Length equals the byte count because ASCII encoding gives one byte per
                // character; for example "HELO\r\n" is 6 bytes.
                m_oSocket.Send(arData, sData.Length, SocketFlags.None);
            }catch (System.Net.Sockets.SocketException){
				// A failing QUIT already ends the session, so only the other commands trigger a
				// reconnect.
				if(sData!="QUIT\r\n"){
                    Reconnect();
                }
            }
			catch(System.Exception oException){
				Program.ExceptionMessage(oException);
			}
        }

        /// <summary>
        /// Reads on synchronously until the text ends with sEnd. If the peer closes, it reconnects
        /// and gives false; the caller then returns without re-arming the asynchronous receive,
        /// because Reconnect starts a new one.
        /// </summary>
        private bool ReceiveUntil(ref string sData, string sEnd)
        {
            // Each pass blocks on a synchronous Receive of up to 5000 bytes on the callback's
            // thread; the ordinal check matches the terminator byte for byte.
            while (!sData.EndsWith(sEnd, StringComparison.Ordinal))
            {
                byte[] arBuffer = new byte[5000];
                int nBytesRead = m_oSocket.Receive(arBuffer);
                if (nBytesRead == 0)
                {
                    Reconnect();
                    return false;
                }
                sData += Encoding.ASCII.GetString(arBuffer, 0, nBytesRead);
            }
            return true;
        }

        /// <summary>
        /// Handles one asynchronous receive. It decodes the chunk, acts on it according to
        /// m_nState, then re-arms the receive at the bottom, unless a branch returned, the state is
        /// QUIT or the socket is no longer connected.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            StateObject so = (StateObject)ar.AsyncState;
            try
            {
                // Completes the read begun in Start or at the bottom of this method; zero bytes
                // means the peer closed, and Reconnect then owns the next receive.
                int nBytesRead = so.m_oSocket.EndReceive(ar);
                if (nBytesRead == 0)
                {
                    Reconnect();
                    return;
                }
                if (nBytesRead > 0)
                {
                    string sData=Encoding.ASCII.GetString(so.m_arBuffer, 0, nBytesRead);
                    m_sReceiveBuffer=sData;

                    // Используется для разделения дробной и целой части в числах, получаемых от сервера.
                    System.Globalization.CultureInfo usCulture = new System.Globalization.CultureInfo("en-US", true);

                    // The state before this chunk is kept because the branches below change
                    // m_nState, and the tails of the LAST and ELST branches test where they came
                    // from.
                    SERVER_STATE nPrevState = m_nState;
                    switch (nPrevState)
                    {
                        case SERVER_STATE.CONNECT:
                            // Substring search over the whole chunk, so "OK" anywhere in the text
                            // counts as success.
                            if (sData.IndexOf("OK") > -1)
                            {
                                m_nState = SERVER_STATE.CONNECTED;
                                // Drops the first three characters; for a greeting of the form "OK
                                // text" that leaves just the text.
                                m_sServerIdentificationString = sData.Substring(3);
                                SendString("USER anonymous " + Program.m_oClient.oAccount.sLogin);
                            }
                            else if (sData.IndexOf("BAD") > -1)
                            {
                                m_nState = SERVER_STATE.NOT_CONNECTED;
                            }
                            break;
                        case SERVER_STATE.CONNECTED:
                            if (sData.IndexOf("OK") > -1)
                            {
                                m_nState = SERVER_STATE.USER_LOGINED;
                                // The option block is OPT, one key=value per line, then a lone
                                // "."; its single reply is handled in the USER_LOGINED branch.
                                SendString("OPT");
                                SendString("protocol-version=0.6");
                                SendString("keepalive=0");
                                SendString(".");
                            }
                            else if (sData.IndexOf("BAD") > -1)
                            {
                                m_nState = SERVER_STATE.USER_NOT_LOGINED;
                            }
                            break;
                        case SERVER_STATE.USER_LOGINED:
                            if (sData.IndexOf("OK") > -1)
                            {
                                // Новое соедниение мы инициализируем новый тиккер поддержания активного состояния
                                if(m_oKeepAliveTicker != null)
                                {
                                    m_oKeepAliveTicker.Dispose();
                                    m_oKeepAliveTicker = null;
                                }
                                // First HELO after 10 s, then one every 10 s, sent from a
                                // thread-pool thread through SendString.
                                m_oKeepAliveTicker = new System.Threading.Timer(new TimerCallback(KeepAliveCallback), null, 10000, 10000);
                                m_nState = SERVER_STATE.SET_OPT_OK;
                                // LIST asks for the instrument catalogue that the SET_OPT_OK
                                // branch parses.
                                SendString("LIST");
                            }
                            else if (sData.IndexOf("BAD") > -1)
                            {
                                m_nState = SERVER_STATE.SET_OPT_BAD;
                            }
                            break;
                        case SERVER_STATE.SET_OPT_OK:
                            // The list can arrive over several receives, so this keeps reading
                            // until the text ends with its "." line.
                            if (!ReceiveUntil(ref sData, ".\r\n"))
                                return;
                            string[] arData = sData.Split('\n');
                            foreach (string sLine in arData)
                            {
                                if (sLine.Length != 0)
                                {
                                    // Splitting on '\n' leaves a trailing '\r' on each line, which
                                    // this removes; for example "ABC AB FX Text 4\r" becomes "ABC
                                    // AB FX Text 4".
                                    string sRecord = sLine.Substring(0, sLine.Length - 1);
                                    if (sRecord != "." && sRecord != "OK")
                                    {
                                        string[] arLineValues = sRecord.Split(' ');
                                        // Catalogue lines need a name, field letters, type,
                                        // description and precision; the description is taken as
                                        // one token without spaces.
                                        if (arLineValues.Length < 5)
                                        {
                                            continue;
                                        }
                                        string sName = arLineValues[0];
                                        string sFields = arLineValues[1];
                                        // Each letter of the second token is a separate quote
                                        // field, so "AB" yields two instruments, (name,'A') and
                                        // (name,'B'); letter 'M' yields none.
                                        foreach (char cField in sFields.ToCharArray())
                                        {
                                            if (cField != 'M')
                                            {
                                                CQuotesInstrument oInstrument = Program.GetInstrument(sName, cField);
                                                oInstrument.sType = arLineValues[2];
                                                oInstrument.sDescription = arLineValues[3];
                                                // A non-numeric precision throws here; the general
                                                // catch below reports it, the rest of the catalogue
                                                // is skipped and the state stays SET_OPT_OK.
                                                oInstrument.nPrecisionDigits = System.Convert.ToInt32(arLineValues[4]);
                                                oInstrument.nInfoSource = INSTRUMENT_INFO_SOURCE.SERVER;
                                                // Restores the subscribed flag from the saved
                                                // config, whose entries have the form "name field",
                                                // for example "ABC A".
                                                foreach (string sKey in Program.m_config.arSubscribedInstruments)
                                                {
                                                    string sValue = oInstrument.sName + " " + oInstrument.cField;
                                                    if (sKey == sValue)
                                                    {
                                                        oInstrument.bIsSubscribed = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Signals login to waiters on the base-class event; moving to READY
                            // lets UpdateInstrumentsData send the REQU for the saved
                            // subscriptions.
                            m_oServerLoginedEvent.Set();
                            Program.m_oClient.oAccount.IsLogined = true;
                            m_nState = SERVER_STATE.READY;
                            UpdateInstrumentsData();
                            break;
                        // A non-OK reply throws; the general catch below reports it and the
                        // receive is re-armed with the state unchanged.
                        case SERVER_STATE.STOP_QUOTES_STREAM:
                            if (sData.IndexOf("OK") > -1)
                            {
                                m_bIsStarted=false;
                                m_nState = SERVER_STATE.READY;
                            }else{
								throw new Exception("STOP ERROR");
							}
                            break;
                        // Reached after UpdateInstrumentsData sent STOP during streaming. When the
                        // STOP reply arrives the stream is marked stopped and
                        // UpdateInstrumentsData runs again, this time sending REQU; chunks without
                        // OK, such as ticks still in flight, are ignored.
                        case SERVER_STATE.SUBSCRIBE_INSTRUMENTS:
                            if (m_bIsStarted)
                            {
                                if (sData.IndexOf("OK") > -1)
                                {
                                    m_bIsStarted = false;
                                    m_nState = SERVER_STATE.READY;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            UpdateInstrumentsData();
                            break;
                        // REQU acknowledged: ask for the LAST snapshot, which the LAST branch
                        // parses.
                        case SERVER_STATE.GET_LAST:
							if (sData.IndexOf("OK") > -1){
								m_nState = SERVER_STATE.LAST;
								SendString("LAST");
							}else{
								throw new Exception("REQU ERROR");
							}
                            break;
                        // REQU acknowledged: ask for the extended snapshot, which the ELST branch
                        // parses.
                        case SERVER_STATE.GET_ELST:
							if (sData.IndexOf("OK") > -1){
								m_nState = SERVER_STATE.ELST;
								SendString("ELST");
							}else{
								throw new Exception("REQU ERROR");
							}
                            break;
                        case SERVER_STATE.QUOTES_STREAM:
                        case SERVER_STATE.LAST:
                            // A snapshot or stream block can arrive over several receives, so
                            // reading goes on until the text ends in CR LF, and the split below
                            // never sees a half line.
                            if (!ReceiveUntil(ref sData, "\r\n"))
                                return;
                            string[] arLines = sData.Split('\n');
                            foreach (string sLine in arLines)
                            {
                                if (sLine.Length != 0)
                                {
                                    string sRecord = sLine.Substring(0, sLine.Length - 1);
                                    if (sRecord != "." && sRecord != "OK")
                                    {
										// Получим данные инструмента
                                        string[] arLineValues = sRecord.Split(' ');
                                        // Stream and LAST lines have six tokens: name, field,
                                        // time, date, value and tick volume; lines of any other
                                        // length are skipped.
                                        if (arLineValues.Length == 6 && arLineValues[1].Length > 0)
                                        {
                                            string sName = arLineValues[0];
                                            string sField = arLineValues[1];
                                            CQuotesInstrument oInstrument = Program.GetInstrument( sName, sField[ 0 ] );
                                            // The date (token 3) goes before the time (token 2);
                                            // the quoted separators make '/' and ':' literal, so
                                            // the null provider's current culture does not change
                                            // the format.
                                            oInstrument.dtValueTime = System.DateTime.ParseExact(arLineValues[3] + " " + arLineValues[2],"dd'/'MM'/'yyyy' 'HH':'mm':'ss", null);
                                            // The value and the tick volume are parsed with the
                                            // en-US culture, so a '.' decimal separator is expected
                                            // whatever the machine culture is.
                                            oInstrument.fValue = float.Parse(arLineValues[4],usCulture);
                                            oInstrument.fTickVolume = float.Parse(arLineValues[5],usCulture);
                                            m_oLastChangedInstrument = oInstrument;

											// Если пришел тик инструмента, выбранного на графике, пополним Массив тиков для анализованного инструмента
                                            if (Program.m_oMainForm != null && Program.m_oMainForm.m_oGraphic != null &&
                                                sName == Program.m_oMainForm.m_oGraphic.m_oSymbol.oInstrument.sName &&
                                                oInstrument.cField == Program.m_oMainForm.m_oGraphic.m_oSymbol.oInstrument.cField)
                                            {
                                                // Copies the tick into the instrument's own
                                                // mTickHistory list before the chart is notified.
                                                CTickHistory oTickHistory = new CTickHistory();
                                                oTickHistory.cField = sField[0];
                                                oTickHistory.dtValueTime = oInstrument.dtValueTime;
                                                oTickHistory.fValue = oInstrument.fValue;
                                                oTickHistory.sName = sName;
                                                oTickHistory.fVolume = float.Parse(arLineValues[5],usCulture);
												oInstrument.mTickHistory.Add(oTickHistory);
												TickReceived();
                                            }
                                        }
                                    }
                                }
                            }
                            // The UI refresh runs once per chunk, after all of its lines have been
                            // applied.
                            UpdatePositions();
                            UpdateSubscribedInstrument();
                            // After a LAST snapshot this starts or resumes the tick stream; while
                            // streaming the state is left as it is.
                            if (nPrevState != SERVER_STATE.QUOTES_STREAM) { m_nState = SERVER_STATE.READY; StartQuotesStream(); }
                            break;
						case SERVER_STATE.ELST:
                            if (!ReceiveUntil(ref sData, "\r\n"))
                                return;
                            string[] arELines = sData.Split('\n');
                            foreach (string sLine in arELines)
                            {
                                if (sLine.Length != 0)
                                {
                                    string sRecord = sLine.Substring(0, sLine.Length - 1);
                                    if (sRecord != "." && sRecord != "OK")
                                    {
                                        string[] arLineValues = sRecord.Split(' ');
                                        // Only name and field are required. Each later token is
                                        // parsed in its own try, so a short or malformed line
                                        // still updates what it can. Layout: 3 time, 4 date, 5
                                        // open, 6 high, 7 low, 8 value, 10/11 high time/date,
                                        // 12/13 low time/date.
                                        if (arLineValues.Length < 2 || arLineValues[1].Length == 0)
                                        {
                                            continue;
                                        }
                                        string sName = arLineValues[0];
										string sField = arLineValues[1];
                                        CQuotesInstrument oInstrument = Program.GetInstrument(sName, sField[0]);
                                        try{
											oInstrument.dtValueTime = System.DateTime.ParseExact(arLineValues[4] + " " + arLineValues[3], "dd'/'MM'/'yyyy' 'HH':'mm':'ss", null);
                                        }catch(System.Exception){}
                                        try{
											oInstrument.fValue = float.Parse(arLineValues[8],usCulture);
                                        }catch(System.Exception){}
                                        try{
											oInstrument.fOpen = float.Parse(arLineValues[5],usCulture);
											oInstrument.fHigh = float.Parse(arLineValues[6],usCulture);
											oInstrument.fLow = float.Parse(arLineValues[7],usCulture);
                                        }catch(System.Exception){}
                                        try{
											oInstrument.dtHighValueTime = System.DateTime.ParseExact(arLineValues[11] + " " + arLineValues[10], "dd'/'MM'/'yyyy' 'HH':'mm':'ss", null);
											oInstrument.dtLowValueTime = System.DateTime.ParseExact(arLineValues[13] + " " + arLineValues[12], "dd'/'MM'/'yyyy' 'HH':'mm':'ss", null);
                                        }catch(System.Exception){}
                                        m_oLastChangedInstrument = oInstrument;
                                    }
                                }
                            }
                            UpdatePositions();
                            UpdateSubscribedInstrument();
                            // In this branch nPrevState is always ELST, so after each ELST block
                            // the state becomes READY and StartQuotesStream sends STAR if the
                            // stream is not running.
                            if (nPrevState != SERVER_STATE.QUOTES_STREAM) { m_nState = SERVER_STATE.READY; StartQuotesStream(); }
                            break;
                        // Entered when Stop has sent STOP during streaming: the STOP reply
                        // triggers the QUIT here, and returning skips re-arming the receive.
                        case SERVER_STATE.QUIT:
							// Прекращаем поддерживать активное состояния соединения с сервером
							if(m_oKeepAliveTicker != null)
							{
								m_oKeepAliveTicker.Dispose();
								m_oKeepAliveTicker = null;
							}
                            SendString("QUIT");
                            m_oSocket.Shutdown(SocketShutdown.Receive);
                            return;
                    }
                }
            }
			catch (System.Net.Sockets.SocketException){
				Reconnect();
				return;
            }
			catch (System.Exception oException){
				Program.ExceptionMessage(oException);
			}
			try{
				// Re-arms on the same StateObject buffer; a QUIT state or a disconnected socket
				// ends the receive loop.
				if (m_nState != SERVER_STATE.QUIT && so.m_oSocket.Connected)
				{
					so.m_oSocket.BeginReceive(so.m_arBuffer, 0, StateObject.m_nBufferSize, 0, new AsyncCallback(ReceiveCallback), so);
				}
			}catch(SocketException){
				Reconnect();
			}
        }

        /// <summary>
        /// Sends STAR at most once until m_bIsStarted is cleared; the state is set to QUOTES_STREAM
        /// either way.
        /// </summary>
        private void StartQuotesStream()
        {
			if(m_bIsStarted == false){
				Program.Log( "StartQuotesStream() send STAR:" );
                SendString("STAR");
				m_bIsStarted = true;
			}
			m_nState = SERVER_STATE.QUOTES_STREAM;
        }
        
        /// <summary>
        /// Its reply is read in the STOP_QUOTES_STREAM branch, which clears m_bIsStarted; nothing
        /// is sent when the stream is not running.
        /// </summary>
        private void StopQuotesStream()
        {
            if (m_bIsStarted)
            {
                SendString("STOP");
                m_nState = SERVER_STATE.STOP_QUOTES_STREAM;
            }
        }

        /// <summary>
        /// Names starting with '.' use fields 'L' and 'P' in place of 'A' and 'B'; for example
        /// (".X",'A') becomes (".X",'L'). An empty name throws IndexOutOfRangeException at
        /// sName[0].
        /// </summary>
        public void SubscribeInstrument(string sName, char cField)
        {
            if (sName[0] == '.' && cField == 'A')
            {
                cField = 'L';
            }
            if (sName[0] == '.' && cField == 'B')
            {
                cField = 'P';
            }
			CQuotesInstrument oInstrument = Program.GetInstrument(sName, cField);
            oInstrument.bIsSubscribed = true;
            string sValue = sName + " " + cField;
            // The duplicate check keeps each "name field" entry in the config list once; nothing
            // is sent to the server here, since UpdateInstrumentsData does that.
            foreach (string sKey in Program.m_config.arSubscribedInstruments)
            {
                if (sKey == sValue)
                {
                    return;
                }
            }
            Program.m_config.arSubscribedInstruments.Add(sValue);
        }

        /// <summary>
        /// Subscribes fields 'A' and 'B' of each instrument and of its cross quote, if it has one.
        /// </summary>
        public void SubscribeInstruments(List<CInstrument> arInstruments)
        {
            foreach (CInstrument oInstrument in arInstruments)
                foreach (string sName in new string[] { oInstrument.sName, oInstrument.sXQuote.Trim() })
                    if (sName != "")
                    {
                        SubscribeInstrument(sName, 'A');
                        SubscribeInstrument(sName, 'B');
                    }
        }

        /// <summary>
        /// Same '.' field mapping as SubscribeInstrument; it removes the config entry only, leaving
        /// m_arSubscribedInstruments and the server side as they are.
        /// </summary>
        public void UnsubscribeInstrument(string sName, char cField)
        {
            if (sName[0] == '.' && cField == 'A')
            {
                cField = 'L';
            }
            if (sName[0] == '.' && cField == 'B')
            {
                cField = 'P';
            }
            CQuotesInstrument oInstrument = Program.GetInstrument(sName, cField);
            oInstrument.bIsSubscribed = false;
            Program.m_config.arSubscribedInstruments.Remove(sName + " " + cField);
        }

        /// <summary>
        /// Works out which configured subscriptions have not yet been sent on this connection and
        /// requests them. During streaming it first sends STOP and leaves the REQU to the
        /// SUBSCRIBE_INSTRUMENTS branch. Otherwise it sends REQU, one "name field" line each, then
        /// ".", and the reply moves through GET_ELST to ELST.
        /// </summary>
        public void UpdateInstrumentsData()
        {
            try
            {
                List<string> arSubscribeSet = new List<string>();
                foreach (string sSubscribedInstrument in Program.m_config.arSubscribedInstruments)
                {
                    // Linear search, where i reaching Count means not yet sent; for example config
                    // {"A X","B X"} with sent {"A X"} gives the set {"B X"}.
                    int i = 0;
                    for (i = 0; i < m_arSubscribedInstruments.Count; i++)
                    {
                        if (m_arSubscribedInstruments[i] == sSubscribedInstrument)
                        {
                            break;
                        }
                    }
                    if (i == m_arSubscribedInstruments.Count) arSubscribeSet.Add(sSubscribedInstrument);
                }
                if (arSubscribeSet.Count > 0)
                {
                    // In any other state a reply is pending, so nothing is sent; the entries are
                    // picked up when READY after login or the SUBSCRIBE_INSTRUMENTS branch calls
                    // this again.
                    if (m_nState == SERVER_STATE.QUOTES_STREAM || m_nState == SERVER_STATE.READY)
                    {
                        if (Program.m_arQuotesInstruments.Count > 0)
                        {
							if (m_bIsStarted){
								m_nState = SERVER_STATE.SUBSCRIBE_INSTRUMENTS;
								SendString( "STOP" );
							} else {
								m_nState = SERVER_STATE.GET_ELST;
								SendString("REQU");
								foreach (string sInstrument in arSubscribeSet)
								{
									SendString(sInstrument);
									// Recorded as sent before any reply arrives, so an entry is
									// requested again only after Reconnect clears the list.
									m_arSubscribedInstruments.Add(sInstrument);
								}
								SendString(".");
								UpdateSubscribedInstrument();
							}
                        }
                    }
                }
            }
            catch (System.Exception oException)
            {
                Program.ExceptionMessage(oException);
           }
        }

        /// <summary>
        /// Returns the value most recently stored for this name and field by a stream or LAST line
        /// or an ELST snapshot.
        /// </summary>
        public float GetInstrumentData(string sName, char cField)
        {
            CQuotesInstrument oInstrument = Program.GetInstrument(sName, cField);
            return oInstrument.fValue;
        }

        /// <summary>
        /// Connect blocks until a socket is connected; the first asynchronous receive then starts
        /// the state machine from its current state, which Reconnect sets to CONNECT.
        /// </summary>
        public override void Start()
        {
            try
			{
                Connect();
                StateObject oClientState = new StateObject();
                oClientState.m_oSocket = m_oSocket;
                m_oSocket.BeginReceive(oClientState.m_arBuffer, 0, StateObject.m_nBufferSize, 0, new AsyncCallback(ReceiveCallback), oClientState);
            }catch(System.Exception oException){
				Program.ExceptionMessage(oException);
			}
        }

        /// <summary>
        /// During streaming only STOP is sent and the state is set to QUIT, so the QUIT and the
        /// receive shutdown follow in ReceiveCallback when the STOP reply arrives; otherwise QUIT
        /// is sent at once.
        /// </summary>
        public override void Stop()
        {

			try
			{	
				// Прекращаем поддерживать активное состояния соединения с сервером
				if(m_oKeepAliveTicker != null)
				{
					m_oKeepAliveTicker.Dispose();
					m_oKeepAliveTicker = null;
				}

				if (m_oSocket != null)
				{
					if (m_bIsStarted)
					{
						SendString( "STOP" );
						m_nState = SERVER_STATE.QUIT;
					}
					else 
					{
						SendString( "QUIT" );
						m_oSocket.Shutdown(SocketShutdown.Receive);
					} 
				}
			}
			catch (System.Exception oException)
			{	
				Program.ExceptionMessage(oException);
			}
		}

        /// <summary>
        /// Timer callback on a thread-pool thread; HELO goes through SendString, so a socket error
        /// here also triggers Reconnect.
        /// </summary>
        public void KeepAliveCallback(object stateInfo)
        {
            SendString("HELO");
        }

        /// <summary>
        /// Clearing the sent list first makes the next READY resend a REQU for every configured
        /// subscription. Close errors are ignored and Start then reconnects and arms a new receive;
        /// nothing happens while the program is exiting.
        /// </summary>
        private void Reconnect()
        {
            m_arSubscribedInstruments.Clear();
            if (!Program.m_bExit)
            {
                try
                {
                    // Прекращаем поддерживать активное состояния соединения с сервером
                    if(m_oKeepAliveTicker != null)
                    {
                        m_oKeepAliveTicker.Dispose();
                        m_oKeepAliveTicker = null;
                    }
                    m_oSocket.Shutdown(SocketShutdown.Receive);
                    m_oSocket.Close();
                }
                catch(Exception){}
                m_nState = SERVER_STATE.CONNECT;
                m_bIsStarted = false;
                Start();
            }
        }
		
		public void ResetTickEvent()
		{
			// Replaces the event with a fresh unsignaled instance instead of resetting it; code
			// holding the old reference still sees the old one.
			mTickHistoryEvent = new System.Threading.ManualResetEvent(false);
		}

        /// <summary>
        /// Loops until a connection works and then returns true. Each pass resolves the primary,
        /// secondary and third configured hosts, collects every address with its port, and tries
        /// them in random order, dropping each one that fails; once all are dropped it resolves
        /// again.
        /// </summary>
        protected override bool Connect()
        {
			while (true) // Пока не соединимся
			{
				m_arHostEndPoints.Clear();
				string sHost = Program.m_config.TickerServerPrimaryIP;
				int iPort = Program.m_config.TickerServerPrimaryIPPort;
				try
				{
					// A host that fails to resolve is skipped silently, and the other two still
					// contribute endpoints.
					IPHostEntry hostEntry = Dns.GetHostEntry(sHost);
					foreach (IPAddress address in hostEntry.AddressList)
					{
						IPEndPoint ipe = new IPEndPoint(address, iPort);
						m_arHostEndPoints.Add(ipe);
					}
				}
				catch (System.Exception){}
				sHost = Program.m_config.TickerServerSecondaryIP;
				iPort = Program.m_config.TickerServerSecondaryIPPort;
				try
				{
					IPHostEntry hostEntry = Dns.GetHostEntry(sHost);
					foreach (IPAddress address in hostEntry.AddressList)
					{
						IPEndPoint ipe = new IPEndPoint(address, iPort);
						m_arHostEndPoints.Add(ipe);
					}
				}
				catch (System.Exception){}
				sHost = Program.m_config.TickerServerThirdIP;
				iPort = Program.m_config.TickerServerThirdIPPort;
				try
				{
					IPHostEntry hostEntry = Dns.GetHostEntry(sHost);
					foreach (IPAddress address in hostEntry.AddressList)
					{
						IPEndPoint ipe = new IPEndPoint(address, iPort);
						m_arHostEndPoints.Add(ipe);
					}
				}
				catch (System.Exception){}
				if (m_arHostEndPoints.Count == 0)
				{
					// With no endpoint the lose-internet message is shown every 5 s until it
					// returns true, after which the outer loop resolves again; on exit the thread
					// is aborted.
					while (!Program.ShowLoseInternetMessage())
					{
						if (Program.m_bExit) { Thread.CurrentThread.Abort(); return false; }
						Thread.Sleep(5000);
					}
				}
				// IPv4 socket, so only InterNetwork addresses from DNS can connect; a connect to
				// any other address throws and that endpoint is removed.
				m_oSocket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				while (m_arHostEndPoints.Count > 0)
				{
					// Random pick among what is left; for example with 4 endpoints nIndex is 0 to
					// 3.
					Random oRandom = new Random();
					int nIndex = oRandom.Next(0, m_arHostEndPoints.Count);
					IPEndPoint oEndPoint = m_arHostEndPoints[nIndex];
					try
					{
						m_oSocket.Connect(oEndPoint);
					}
					catch (System.Exception){
						Program.Log("Quotes server connect failed " + oEndPoint.Address.ToString() + ":" + oEndPoint.Port.ToString());
						m_arHostEndPoints.Remove(oEndPoint);
						continue;
					}
					while (true)
					{
						try
						{
							byte[] arBuffer = new byte[1];
							// A zero-byte send probes the new connection before success is
							// reported.
							m_oSocket.Send(arBuffer, 0, SocketFlags.None);
							if (m_oSocket.Connected)
							{
								Program.Log("Quotes server connected " + oEndPoint.Address.ToString() + ":" + oEndPoint.Port.ToString());
								return true;
							}
						}
						catch (System.Net.Sockets.SocketException oException)
						{
							// WouldBlock (Winsock 10035) is retried after 100 ms instead of dropping the
							// endpoint.
							if (oException.NativeErrorCode == (int)SocketError.WouldBlock)
							{
								System.Threading.Thread.Sleep(100);
								continue;
							}
							Program.Log("Quotes server connect failed " + oEndPoint.Address.ToString() + ":" + oEndPoint.Port.ToString());
							m_arHostEndPoints.Remove(oEndPoint);
							break;
						}
						catch (System.Exception){
							// Any other error retries the same endpoint after 100 ms.
							Thread.Sleep(100);
						}
					}
				}
			}
        }

		/*
		 *	Парсит сообщения от сервера.
		 */
		public CTickHistory ParseTickHistory(string sData)
		{
			// Parses one "name field time date value" line into a CTickHistory, keeping only the
			// first letter of the field token; a missing or malformed token is logged and null is
			// returned.
			CTickHistory oTickHistory = null;
			string[] arFields = sData.Split(' ');			
			try
			{
				string sName = arFields[0];
				string sField = arFields[1];
				DateTime dtTime = System.DateTime.ParseExact(arFields[3] + " " + arFields[2],"dd'/'MM'/'yyyy' 'HH':'mm':'ss", null);
				string sValue = arFields[4];

				oTickHistory = new CTickHistory();
				oTickHistory.sName = sName;
				oTickHistory.cField = sField[ 0 ];
				oTickHistory.dtValueTime = dtTime;
				oTickHistory.fValue = float.Parse(sValue, mCulture);
			}catch(Exception oException){
				Program.ExceptionMessage(oException);
				Program.Log("ParseTickHistory() format Exception:" + sData + "|");
			}
			
			return oTickHistory;
		}
    }
}
