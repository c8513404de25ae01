/*
 * Runs the client side of the trading data server link. It picks and connects to a primary or
 * secondary endpoint, logs in, pings every 10 seconds and parses each received frame into the
 * shared CAccount and instrument lists. Every frame, in both directions, is an id byte, a
 * little-endian ushort payload length, the payload and the id repeated as a trailer. Start must
 * run before any send, and received data reaches the UI only through Invoke on
 * Program.m_oMainForm. Socket failures and framing errors go through Reconnect, which closes the
 * socket and calls Start again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using BrameRo.Properties;
using BrameRo.Servers;

namespace BrameRo
{
    public class CDataServer : CServer
    {
        /// <summary>
        /// Each delegate wraps a parameterless main-form method so that a socket thread can pass it
        /// to Control.Invoke.
        /// </summary>
        private delegate void UpdateFormDelegate();
        private delegate void CloseMainFormDelegate();
        private delegate void ReportReceivedDelegate();
        private delegate void ShowDealerMessageDelegate();
        private delegate void ShowAccountRestrictsFormDelegate();
        public static ManualResetEvent ConnectDone = new ManualResetEvent(false);
		/// <summary>
		/// Overwritten field by field when an ntServerVersionInfo frame arrives; until then it
		/// holds the values given here.
		/// </summary>
		public CVersion m_version = new CVersion(1,0,0,1);




        private CAccount m_oAccount;
        /// <summary>
        /// Header id of the frame being parsed, kept so the trailing id byte can be compared with
        /// it once the payload has been read.
        /// </summary>
        private PACKET_ID m_nPacketID;

        /// <summary>
        /// Filled by ntInstr frames and searched by the GetInstrument overloads; each ntInstr frame
        /// replaces the whole list.
        /// </summary>
        public List<CInstrument> m_arInstruments;
        /// <summary>
        /// ntInstrInfo rows are appended without clearing first, so each such frame adds to this
        /// list.
        /// </summary>
        public List<CInstrumentInfo> m_arInstrumentInfos;

        public float m_fMinLot;
        /// <summary>
        /// Single.MaxValue, like a zero minimum, means no limit; IsLotValid skips the range check
        /// while both defaults stand, and ntMaxMinLotNlf sets both.
        /// </summary>
        public float m_fMaxLot = Single.MaxValue;

        public CDataServer(CAccount oAccount)
        {
            m_oAccount = oAccount;
            m_arInstruments = new List<CInstrument>();
            m_arInstrumentInfos = new List<CInstrumentInfo>();
        }

        /// <summary>
        /// Static, so it is shared by every instance; Start, Stop and Reconnect dispose the old
        /// timer before a new one is made.
        /// </summary>
        static System.Threading.Timer m_oKeepAliveTicker;

        /// <summary>
        /// Runs only when the garbage collector finalizes the object; Stop is the explicit way to
        /// end the timer and the socket.
        /// </summary>
        ~CDataServer()
        {
            if (m_oKeepAliveTicker != null)
            {
                m_oKeepAliveTicker.Dispose();
            }
            if (m_oSocket != null && m_oSocket.Connected)
            {
                m_oSocket.Close();
            }
        }

        /// <summary>
        /// Receive callbacks run on pool threads, where InvokeRequired is true, so the refresh is
        /// marshalled onto the form's UI thread; Invoke waits until the form has run it.
        /// </summary>
        private void UpdateForm()
        {
            if (Program.m_oMainForm != null && Program.m_oMainForm.InvokeRequired)
            {
                Program.m_oMainForm.Invoke(new UpdateFormDelegate(Program.m_oMainForm.UpdateForm));
            }
        }

        /// <summary>
        /// After the close has run on the UI thread, the global reference is cleared, so the other
        /// helpers here stop sending calls to it.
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
        /// The form reads the text from Program.m_sDealerMessage, which the ntMessage case sets
        /// just before calling this.
        /// </summary>
        private void ShowDealerMessageForm()
        {
            if (Program.m_oMainForm != null && Program.m_oMainForm.InvokeRequired)
            {
                Program.m_oMainForm.Invoke(new ShowDealerMessageDelegate(Program.m_oMainForm.ShowDealerMessage));
            }
        }

        /// <summary>
        /// Shows the restricts that the ntRestricts case has just put into the account's
        /// m_arRectricts.
        /// </summary>
        private void ShowAccountRestrictsForm()
        {
            if (Program.m_oMainForm != null && Program.m_oMainForm.InvokeRequired)
            {
                Program.m_oMainForm.Invoke(new ShowAccountRestrictsFormDelegate(Program.m_oMainForm.ShowAccountRestrictsForm));
            }
        }

        /// <summary>
        /// Handles one completed receive by parsing every frame in the buffer and then re-arming
        /// BeginReceive with the same StateObject. A zero-byte read, a socket error, a failed
        /// top-up or a trailer mismatch ends parsing and calls Reconnect. The receive is then not
        /// re-armed here; Start arms a new one when Reconnect runs it.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            StateObject oState = (StateObject)ar.AsyncState;
            try
            {
                // If the socket is no longer connected, the callback ends and no further receive
                // is started on it.
                if (!oState.m_oSocket.Connected)
                {
                    return;
                }
                int nRecv = oState.m_oSocket.EndReceive(ar);
                // Zero bytes means the peer closed the connection.
                if (nRecv == 0)
                {
                    Reconnect(oState.m_oSocket);
                    return;
                }

                if (nRecv > 0)
                {
                    // The bytes are copied into a growable stream so that more can be appended
                    // from the socket; nRecv marks the end of the valid data in it.
                    MemoryStream oStream = new MemoryStream();
                    BinaryReader oReader = new BinaryReader(oStream);
                    oStream.Write(oState.m_arBuffer, 0, nRecv);
                    oStream.Seek(0, SeekOrigin.Begin);

                    while (oReader.BaseStream.Position < nRecv)
                    {
                        // The stream is topped up, as below, until the 3-byte header is present.
                        if (!TopUp(oReader.BaseStream, ref nRecv, 3))
                        {
                            Reconnect(oState.m_oSocket);
                            return;
                        }
                        PACKET_ID nPacketID = (PACKET_ID)oReader.ReadByte();
                        m_nPacketID = nPacketID;
                        // The length counts payload bytes only, not the 3-byte header or the
                        // trailing id byte.
                        ushort nPacketLength = oReader.ReadUInt16();
                        if (nPacketID != PACKET_ID.ntReport)//не читать всю посылку, если это рапорт
                        {
                            // Tops the stream up with blocking reads until the whole payload and
                            // the trailing id byte are present. A closed connection is
                            // reconnected. This reads from m_oSocket, not oState.m_oSocket; the
                            // two are the same only while no reconnect has replaced the socket.
                            if (!TopUp(oReader.BaseStream, ref nRecv, nPacketLength + 1))
                            {
                                Reconnect(oState.m_oSocket);
                                return;
                            }
                        }
                        switch (nPacketID)
                        {
                            // The reason byte indexes the localized reason list, and an index
                            // outside it is only logged. Either way the login waiter is released
                            // and the application exits; because m_bExit is set, Reconnect does
                            // nothing afterwards.
                            case PACKET_ID.ntLoginReject:
                                int nLoginRejectReason = oReader.ReadByte();
                                m_oAccount.IsLogined = false;
                                if (nLoginRejectReason < 0 || nLoginRejectReason >= Program.m_oLocalization.arsLoginRejectReasons.Count)
                                {
                                    Program.Log("DataServer receive ntLoginReject. Code unknown: " + nLoginRejectReason);
                                }
                                else
                                {
                                    if (!Program.m_bExit)
                                    {
                                        MessageBox.Show(Program.m_oLocalization.arsLoginRejectReasons[nLoginRejectReason]);
                                        Program.Log("DataServer receive ntLoginReject: " + (LOGIN_REJECT_REASON)(byte)nLoginRejectReason);
                                    }
                                }

                                m_oServerLoginedEvent.Set();
                                Program.m_bExit = true;
                                Program.Exit();
                                break;

                            // The login id is stored, the waiter on m_oServerLoginedEvent is
                            // released, and ntInit and then ntTerminalInfo are sent, in that
                            // order.
                            case PACKET_ID.ntLoginAccept:
                                m_oAccount.nLoginID = oReader.ReadUInt16();
                                m_oAccount.IsLogined = true;
                                m_oServerLoginedEvent.Set();
                                Init();
                                SendTerminalInfo();
                                break;

                            // A server ping is answered at once with ntPingResponse.
                            case PACKET_ID.ntPing:
                                OnPing();
                                break;
                            case PACKET_ID.ntInstrInfo:
                                // Each row is 15 bytes: a 7-byte zero-padded name and four 16-bit
                                // fields. A 45-byte payload gives 3 rows.
                                int nRows = nPacketLength / 15;
                                for (int i = 0; i < nRows; i++)
                                {
                                    string sInstrumentName = Program.m_oEncoding.GetString(oReader.ReadBytes(7), 0, 7).TrimEnd('\0');
                                    ushort nSpread = oReader.ReadUInt16();
                                    short nLongSwap = oReader.ReadInt16();
                                    short nShortSwap = oReader.ReadInt16();
                                    ushort nPipsPrice = oReader.ReadUInt16();

                                    CInstrumentInfo oInstrumentInfo = new CInstrumentInfo(sInstrumentName, nSpread, nLongSwap, nShortSwap, nPipsPrice);
                                    m_arInstrumentInfos.Add(oInstrumentInfo);
                                }
                                break;

                            case PACKET_ID.ntUserInfo:
                                ushort nFirmID = oReader.ReadUInt16();
                                // The payload is a 2-byte firm id, a 4-byte deposit and then the
                                // group name filling the rest; a 16-byte payload leaves 10 bytes
                                // of name.
                                m_oAccount.fDeposit = oReader.ReadSingle();
                                m_oAccount.sGroupName = Program.m_oEncoding.GetString(oReader.ReadBytes(nPacketLength - 2 - 4), 0, nPacketLength - 2 - 4);
                                UpdateForm();
                                break;

							case PACKET_ID.ntLinkedOrdersExNlf:
								// The order list is replaced, not merged. Each row is 28 bytes: id
								// 4, instrument 1, lot 4, price 4, type 1, state 1, date 2, time
								// 2, two linked ids of 4 each and the SLTP type 1.
								m_oAccount.m_arOrders.Clear();
								int nOrders = nPacketLength / 28;
								for(int i = 0; i < nOrders; i++)
								{
									COrder oOrder = new COrder();
									oOrder.nID = (int)oReader.ReadUInt32();
									oOrder.nIstrumentID = oReader.ReadByte();
									// Lots travel as hundredths, so a wire value of 150 becomes
									// 1.5. The price is taken as a raw unsigned integer and is not
									// scaled here.
									oOrder.fLot = oReader.ReadSingle()/100;
									oOrder.fPrice = oReader.ReadUInt32();
									oOrder.nTypeID = oReader.ReadByte();
									oOrder.nState = (ORDER_STATE)oReader.ReadByte();
                                    ushort nDate = oReader.ReadUInt16();
                                    ushort nTime = oReader.ReadUInt16();
                                    // Date and time arrive as two ushorts, which
                                    // Program.IDSTimeToDateTime combines.
                                    oOrder.dtDateTime = Program.IDSTimeToDateTime(nDate, nTime);
									oOrder.nLinkedOrder1ID = (int)oReader.ReadUInt32();
									oOrder.nLinkedOrder2ID = (int)oReader.ReadUInt32();
									oOrder.nSLTPType = (ORDER_SLTP_TYPE)oReader.ReadByte();
									m_oAccount.m_arOrders.Add(oOrder);
								}
								// Sorting runs once, after all rows are in and before the form
								// redraws.
								m_oAccount.SortOrderList();
								UpdateForm();
								break;

							case PACKET_ID.ntPositions2:
								// Rows are 13 bytes: instrument 1, lot 4, and rate and full profit
								// as floats of 4 each. AddPosition keeps only the first row for an
								// instrument.
								m_oAccount.m_arPositions.Clear();
								int nPositions2 = nPacketLength / 13;
								for(int i = 0; i < nPositions2; i++)
								{
									CPosition oPosition = new CPosition();
									oPosition.nInstrumentID = oReader.ReadByte();
									oPosition.fLot = oReader.ReadSingle()/100;
									oPosition.fRate = oReader.ReadSingle();
									oPosition.fFullProfit = oReader.ReadSingle();
									m_oAccount.AddPosition(oPosition);
								}
								UpdateForm();
								break;

							case PACKET_ID.ntPositionsNlf:
								// Rows are 9 bytes with no profit field, and the rate is a raw
								// unsigned integer; a 27-byte payload gives 3 positions.
								m_oAccount.m_arPositions.Clear();
								int nPositions = nPacketLength / 9;
								for(int i = 0; i < nPositions; i++)
								{
									CPosition oPosition = new CPosition();
									oPosition.nInstrumentID = oReader.ReadByte();
									oPosition.fLot = oReader.ReadSingle()/100;
									oPosition.fRate = oReader.ReadUInt32();
									m_oAccount.AddPosition(oPosition);
								}
								UpdateForm();
								break;

							case PACKET_ID.ntPositionsExNlf:
								// Same 13-byte layout as ntPositions2, except that the rate is
								// read as an unsigned integer.
								m_oAccount.m_arPositions.Clear();
								int nPositionsEx = nPacketLength / 13;
								for(int i = 0; i < nPositionsEx; i++)
								{
									CPosition oPosition = new CPosition();
									oPosition.nInstrumentID = oReader.ReadByte();
									oPosition.fLot = oReader.ReadSingle()/100;
									oPosition.fRate = oReader.ReadUInt32();
									oPosition.fFullProfit = oReader.ReadSingle();
									m_oAccount.AddPosition(oPosition);
								}
								UpdateForm();
								break;

							case PACKET_ID.ntChangePosNlf:
								// The payload is order id 2, instrument 1, lot 4 and price 2
								// bytes. Frames for an instrument missing from m_arInstruments
								// change nothing.
								ushort nOrderID1 = oReader.ReadUInt16();
								int nInstrumentID1 = oReader.ReadByte();
								float fLot1 = oReader.ReadSingle();
								ushort nPrice1 = oReader.ReadUInt16();
								CInstrument oInstrument1 = GetInstrument(nInstrumentID1);
								if (oInstrument1 != null)
								{
									// A nonzero lot creates or updates the instrument's position
									// with lot/100 and the price; a zero lot means the position is
									// gone, and it is removed.
									if (fLot1 != 0)
									{
										CPosition oPosition = m_oAccount.GetPosition(oInstrument1);
										if (oPosition == null)
										{
											oPosition = new CPosition();
											m_oAccount.AddPosition(oPosition);
										}
										oPosition.nInstrumentID = nInstrumentID1;
										oPosition.fLot = fLot1/100;
										oPosition.fRate = nPrice1;
									}
									else
									{
										CPosition oPosition = m_oAccount.GetPosition(oInstrument1);
										if (oPosition != null)
										{
											m_oAccount.DeletePosition(oPosition);
										}
									}
									// Positions may have changed, so the quote subscription for
									// position instruments is requested again before the form
									// redraws.
									m_oAccount.SubscribePositionsInstruments();
									UpdateForm();
								}
								break;

							case PACKET_ID.ntChangePos2:
								// Same as ntChangePosNlf, except that the rate arrives as a float.
								ushort nOrderID2 = oReader.ReadUInt16();
								int nInstrumentID2 = oReader.ReadByte();
								float fLot2 = oReader.ReadSingle();
								float fRate = oReader.ReadSingle();
								CInstrument oInstrument2 = GetInstrument(nInstrumentID2);
								if (oInstrument2 != null)
								{
									if (fLot2 != 0)
									{
										CPosition oPosition = m_oAccount.GetPosition(oInstrument2);
										if (oPosition == null)
										{
											oPosition = new CPosition();
											m_oAccount.AddPosition(oPosition);
										}
										oPosition.nInstrumentID = nInstrumentID2;
										oPosition.fLot = fLot2/100;
										oPosition.fRate = fRate;
									}
									else
									{
										CPosition oPosition = m_oAccount.GetPosition(oInstrument2);
										if (oPosition != null)
										{
											m_oAccount.DeletePosition(oPosition);
										}
									}
									m_oAccount.SubscribePositionsInstruments();
									UpdateForm();
								}
								break;
							case PACKET_ID.ntMessage:
								// The whole payload is the dealer's message text, decoded with
								// Program.m_oEncoding.
								string sMessage = Program.m_oEncoding.GetString(oReader.ReadBytes(nPacketLength), 0, nPacketLength);
								Program.m_sDealerMessage = sMessage;
								ShowDealerMessageForm();
								break;

							case PACKET_ID.ntMaxMinLotNlf:
								// Both limits come in hundredths, like lots: 10 on the wire is
								// 0.1.
								m_fMinLot = oReader.ReadSingle()/100;
								m_fMaxLot = oReader.ReadSingle()/100;
								break;

							case PACKET_ID.ntInstr:
								m_arInstruments.Clear();
								// The instrument list is replaced. Rows are 19 bytes: name 7,
								// sXQuote 7, divisor 2, nReverse 1, precision digits 1 and id 1,
								// so a 38-byte payload gives 2 instruments.
								int nRow = nPacketLength / 19;
								for (int i = 0; i < nRow; i++)
								{
									CInstrument oInstrument = new CInstrument();
									oInstrument.sName = Program.m_oEncoding.GetString(oReader.ReadBytes(7), 0, 7).TrimEnd('\0');
									oInstrument.sXQuote = Program.m_oEncoding.GetString(oReader.ReadBytes(7), 0, 7).TrimEnd('\0');
									oInstrument.nDivisor = oReader.ReadUInt16();
									oInstrument.nReverse = oReader.ReadByte();
									oInstrument.nPrecisionDigits = oReader.ReadByte();
									oInstrument.nID = oReader.ReadByte();
									m_arInstruments.Add(oInstrument);
								}
								// The instrument list has just changed, so position subscriptions
								// and the quotes server's instrument data are updated before the
								// form redraws.
								m_oAccount.SubscribePositionsInstruments();
								Program.m_oQuotesServer.UpdateInstrumentsData();
								UpdateForm();
								break;

							case PACKET_ID.ntChangeDepo:
								// The payload is a 2-byte firm id followed by the new deposit as a
								// float.
								ushort nFirmID1 = oReader.ReadUInt16();
								m_oAccount.fDeposit = oReader.ReadSingle();
								UpdateForm();
								break;

							case PACKET_ID.ntNeedClose_AnotherLogon:
								// MessageBox.Show is modal and holds this receive thread until the
								// user closes it; only then is the main form closed.
								MessageBox.Show(Program.m_oLocalization.sNeedCloseAnotherLogon);
								CloseMainForm();
								break;

							case PACKET_ID.ntRestricts:
								// Rows are 8 bytes: instrument 1, lot as a signed short in
								// hundredths, type 1 and a deposit float 4. A type byte with no
								// matching case leaves nType at its default.
								m_oAccount.m_arRectricts.Clear();
								int nCount = nPacketLength / 8;
								for (int i = 0; i < nCount; i++)
								{
									CRestrict oRestrict = new CRestrict();
									oRestrict.nInstrumentID = oReader.ReadByte();
									// A wire value of -250 gives -2.5.
									oRestrict.fLot = oReader.ReadInt16()/100f;
									byte nRestrictType = oReader.ReadByte();
									switch (nRestrictType)
									{
										case (byte)RESTRICT_TYPE.rstrMaxLotOper:
											oRestrict.nType = RESTRICT_TYPE.rstrMaxLotOper ;
											break;
										case (byte)RESTRICT_TYPE.rstrMaxLotPos:
											oRestrict.nType = RESTRICT_TYPE.rstrMaxLotPos;
											break;
										case (byte)RESTRICT_TYPE.rstrMaxLotAll:
											oRestrict.nType = RESTRICT_TYPE.rstrMaxLotAll;
											break;
										case (byte)RESTRICT_TYPE.rstrMinLot:
											oRestrict.nType = RESTRICT_TYPE.rstrMinLot ;
											break;
										case (byte)RESTRICT_TYPE.rstrMaxLosPos:
											oRestrict.nType = RESTRICT_TYPE.rstrMaxLosPos;
											break;
										case (byte)RESTRICT_TYPE.rstrMaxLosAll:
											oRestrict.nType = RESTRICT_TYPE.rstrMaxLosAll;
											break;
										case (byte)RESTRICT_TYPE.rstrMaxProfPos:
											oRestrict.nType = RESTRICT_TYPE.rstrMaxProfPos ;
											break;
										case (byte)RESTRICT_TYPE.rstrMaxProfAll:
											oRestrict.nType = RESTRICT_TYPE.rstrMaxProfAll;
											break;
										case (byte)RESTRICT_TYPE.rstrIstrProhibit:
											oRestrict.nType = RESTRICT_TYPE.rstrIstrProhibit;
											break;
									}
									oRestrict.fDeposit = oReader.ReadSingle();
									m_oAccount.m_arRectricts.Add(oRestrict);
								}
								ShowAccountRestrictsForm();
								break;

							case PACKET_ID.ntChangeDepoConfirm:
								MessageBox.Show(Program.m_oLocalization.sDepositChanged);
								break;

							case PACKET_ID.ntNeedLogin:
								// The server asks for credentials again, so the same login frame
								// that Start sends is sent again.
								UserLogin();
								break;

							case PACKET_ID.ntUserSpecalCondition:
                                // The payload is firm id 2, a float read into fIgnore, the
                                // WORK_STATION byte, a ushort text length and then UTF-16
                                // characters.
                                ushort nFirmID2 = oReader.ReadUInt16();
                                float fIgnore = oReader.ReadSingle();
                                WORK_STATION nWorkStation = (WORK_STATION)oReader.ReadByte();
                                ushort nMessageLength = oReader.ReadUInt16();
                                string sConditionText = new string(' ', 0);
                                try
                                {
                                    // One character is read before the loop and nMessageLength/2
                                    // inside it, so a length of 6 yields 4 characters. Any read
                                    // exception is swallowed, and the text read up to then is
                                    // kept.
                                    sConditionText = new string((char)oReader.ReadUInt16(), 1);
                                    for (int i = 0; i < nMessageLength / 2; i++)
                                    {
                                        sConditionText += (char)oReader.ReadUInt16();
                                    }
                                }
                                catch
                                {
                                }
                                // WORK needs no action here. A blocked account shows the text in
                                // an error form, and a required change opens the password form.
                                switch (nWorkStation)
                                {
                                    case WORK_STATION.BLOCKED_USER:
                                        Program.ShowErrorForm("Счет заблокирован", sConditionText);
                                        break;

                                    case WORK_STATION.NEED_TO_CHANGE_PWD:
                                        Program.ShowChangePWDForm();
                                        break;
                                }
								break;

							case PACKET_ID.ntServerVersionInfo:
								  // 10 bytes in all: three 16-bit parts and a 32-bit build.
								  m_version.m_major = oReader.ReadInt16();
						          m_version.m_minor = oReader.ReadInt16();
						          m_version.m_release = oReader.ReadInt16();
						          m_version.m_build = oReader.ReadInt32();
								break;

                            default:
                                // Unknown ids are logged and their payload is skipped, so the
                                // trailer byte is read from the right place.
                                Program.Log("Data server receive packetID=" + nPacketID);
                                oReader.ReadBytes(nPacketLength);
                                break;
                        }
                        // The trailer must repeat the id saved in m_nPacketID; a mismatch means
                        // the stream is out of step, so parsing stops and the link is reconnected.
                        nPacketID = (PACKET_ID)oReader.ReadByte();
                        if (nPacketID != m_nPacketID)
                        {
                            throw new Exception("Read packet error");
                        }
                    }
                }
            }
            catch (SocketException)
            {
                // Socket errors from the receive lead straight to a reconnect, with no message
                // shown.
                Reconnect(oState.m_oSocket);
                return;
            }
            catch (Exception oException)
            {
                // The rest of the buffer is lost and the next receive could start inside a
                // frame, so the link is started again, in step.
                Program.ExceptionMessage(oException);
                Reconnect(oState.m_oSocket);
                return;
            }
            try
            {
                if (!oState.m_oSocket.Connected)
                {
                    return;
                }
                // The receive is re-armed after every buffer that parsed, so the link keeps
                // listening.
                oState.m_oSocket.BeginReceive(oState.m_arBuffer, 0, StateObject.m_nBufferSize, SocketFlags.None, ReceiveCallback, oState);
            }
            catch (SocketException)
            {
                Reconnect(oState.m_oSocket);
                return;
            }
            catch (Exception oException)
            {
                Program.ExceptionMessage(oException);
            }
        }
        
        /// <summary>
        /// The empty frame is id, zero length and id again, 4 bytes in all.
        /// </summary>
        private void OnPing()
        {
            try
            {
                PACKET_ID nPacketID = PACKET_ID.ntPingResponse;
                ushort nPacketLength = 0;
                MemoryStream oStream = new MemoryStream();
                BinaryWriter oPackerWriter = new BinaryWriter(oStream);
                oPackerWriter.Write((byte)nPacketID);
                oPackerWriter.Write(nPacketLength);
                oPackerWriter.Write((byte)nPacketID);
                SendBuffer(oStream);
            }
            catch (Exception oException)
            {
                Program.ExceptionMessage(oException);
            }
        }

        /// <summary>
        /// Sent right after login is accepted, as an empty 4-byte frame with the same shape as the
        /// ping reply.
        /// </summary>
        public void Init()
        {
            try
            {
                PACKET_ID nPacketID = PACKET_ID.ntInit;
                ushort nPacketLength = 0;
                MemoryStream oStream = new MemoryStream();
                BinaryWriter oPackerWriter = new BinaryWriter(oStream);
                oPackerWriter.Write((byte)nPacketID);
                oPackerWriter.Write(nPacketLength);
                oPackerWriter.Write((byte)nPacketID);
                SendBuffer(oStream);
            }
            catch (Exception oException)
            {
                Program.ExceptionMessage(oException);
            }
        }

        /// <summary>
        /// The version string from resources is sent as UTF-16, after one format byte set to
        /// tfMOBILE.
        /// </summary>
        public void SendTerminalInfo()
        {
            try
            {
                PACKET_ID nPacketID = PACKET_ID.ntTerminalInfo;
                string sInfo = Resources.Version;
                System.Text.Encoding utfEncoder = System.Text.Encoding.Unicode;
                byte[] utfBytes = utfEncoder.GetBytes(sInfo);
                // The length counts the format byte plus two bytes per UTF-16 character; for
                // example, a 5-character version string gives 11.
                ushort nPacketLength = (ushort)(sInfo.Length * 2 + 1);
                byte nFormatID = (byte)TERMINAL_FORMAT.tfMOBILE;
                MemoryStream oStream = new MemoryStream();
                BinaryWriter oPackerWriter = new BinaryWriter(oStream);
                oPackerWriter.Write((byte)nPacketID);
                oPackerWriter.Write(nPacketLength);
                oPackerWriter.Write(nFormatID);
                oPackerWriter.Write(utfBytes);
                oPackerWriter.Write((byte)nPacketID);
                SendBuffer(oStream);
            }
            catch (Exception oException)
            {
                Program.ExceptionMessage(oException);
            }
        }

        /// <summary>
        /// The payload is the protocol version byte, the language byte and the first sData.Length
        /// bytes of the encrypted login and password joined by a space; the length field counts
        /// those two bytes plus that count. Returns false when building the frame throws; send
        /// failures are handled inside SendBuffer.
        /// </summary>
        private bool UserLogin()
        {
            try
            {
                PACKET_ID nPacketID = PACKET_ID.ntLogin182;
                byte nProtocolVersion = 22;
                byte[] arBuffer = new byte[200];
                byte nLanguageID = (byte)m_oAccount.language;
                string sData = m_oAccount.sLogin + " " + m_oAccount.sPassword;
                arBuffer = Encrypt(Program.m_oEncoding.GetBytes(sData));
                ushort nPacketLength = (ushort)(2 + sData.Length);
                MemoryStream oStream = new MemoryStream();
                BinaryWriter oPackerWriter = new BinaryWriter(oStream);

                oPackerWriter.Write((byte)nPacketID);
                oPackerWriter.Write(nPacketLength);
                oPackerWriter.Write(nProtocolVersion);
                oPackerWriter.Write(nLanguageID);
                oPackerWriter.Write(arBuffer, 0, sData.Length);
                oPackerWriter.Write((byte)nPacketID);
                SendBuffer(oStream);
                return true;
            }
            catch (Exception oException)
            {
                Program.ExceptionMessage(oException);
            }
            return false;
        }

        /// <summary>
        /// Order matters: the socket is connected before the login frame is sent, and the receive
        /// is armed last with a StateObject bound to this socket. Reconnect uses that socket to
        /// tell a stale callback from the current link. Exceptions are shown and swallowed.
        /// </summary>
        public override void Start()
        {
            try
            {
                Connect();
                UserLogin();
                StateObject oState = new StateObject();
                oState.m_oSocket = m_oSocket;
                if (m_oKeepAliveTicker != null)
                {
                    m_oKeepAliveTicker.Dispose();
                    m_oKeepAliveTicker = null;
                }                
                // The first ping goes out after 10 seconds, then one every 10 seconds, on a timer
                // thread.
                m_oKeepAliveTicker = new System.Threading.Timer(KeepAliveCallback, null, 10000, 10000);
                m_oSocket.BeginReceive(oState.m_arBuffer, 0, StateObject.m_nBufferSize, SocketFlags.None, ReceiveCallback, oState);
            }
            catch (Exception oException)
            {
                Program.ExceptionMessage(oException);
            }
        }

        /// <summary>
        /// The timer is stopped before the socket closes, and Shutdown is called only on a socket
        /// that is still connected.
        /// </summary>
        public override void Stop()
        {
            if (m_oKeepAliveTicker != null)
            {
                m_oKeepAliveTicker.Dispose();
                m_oKeepAliveTicker = null;
            }
            if (m_oSocket != null && m_oSocket.Connected)
            {
                m_oSocket.Shutdown(SocketShutdown.Receive);
                m_oSocket.Close();
            }
        }

        /// <summary>
        /// Held for the whole reconnect, including the blocking Connect inside Start.
        /// </summary>
        private readonly object m_oReconnectLock = new object();

        /// <summary>
        /// Recurses into Start and then Connect, which loops until it gets a connection; it does
        /// nothing once the exit flag is set, or once another thread has replaced the failed socket
        /// (the keep-alive timer and the receive can see the same drop). Start catches its own
        /// errors.
        /// </summary>
        private void Reconnect(Socket oFailedSocket)
        {
            lock (m_oReconnectLock)
            {
                if (Program.m_bExit || oFailedSocket != m_oSocket)
                    return;
                Program.Log("Data server reconnect");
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
                catch (Exception) { }
                // Start replaces m_oSocket, so any caller that was waiting on the lock with the
                // old socket fails the identity check and returns.
                Start();
            }
        }

        /// <summary>
        /// Sends an empty ntRefresh frame; any reply arrives through ReceiveCallback.
        /// </summary>
        public void Refresh()
        {
            try
            {
                PACKET_ID nPacketID = PACKET_ID.ntRefresh;
                ushort nPacketLength = 0;
                MemoryStream oStream = new MemoryStream();
                BinaryWriter oPackerWriter = new BinaryWriter(oStream);
                oPackerWriter.Write((byte)nPacketID);
                oPackerWriter.Write(nPacketLength);
                oPackerWriter.Write((byte)nPacketID);
                SendBuffer(oStream);
            }
            catch (Exception oException)
            {
                Program.ExceptionMessage(oException);
            }                     
        }

        /// <summary>
        /// A linear search that returns the first instrument with that id, or null when none
        /// matches, including before any ntInstr frame has filled the list.
        /// </summary>
        public CInstrument GetInstrument(int nInstrumentID)
        {
            foreach (CInstrument oInstrument in m_arInstruments)
            {
                if (nInstrumentID == oInstrument.nID) return oInstrument;
            }
            return null;
        }

        /// <summary>
        /// An exact, case-sensitive match on the name as trimmed when read from ntInstr; null when
        /// not found.
        /// </summary>
        public CInstrument GetInstrument(string sName)
        {
            foreach (CInstrument oInstrument in m_arInstruments)
            {
                if (sName == oInstrument.sName) return oInstrument;
            }
            return null;
        }

        /// <summary>
        /// Sends an empty ntPing frame; a failed send goes through SendBuffer's reconnect.
        /// </summary>
        public void KeepAliveCallback(object stateInfo)
        {
            try
            {
                PACKET_ID nPacketID = PACKET_ID.ntPing;
                ushort nPacketLength = 0;
                MemoryStream oStream = new MemoryStream();
                BinaryWriter oPackerWriter = new BinaryWriter(oStream);
                oPackerWriter.Write((byte)nPacketID);
                oPackerWriter.Write(nPacketLength);
                oPackerWriter.Write((byte)nPacketID);
                SendBuffer(oStream);
            }
            catch (Exception oException)
            {
                Program.ExceptionMessage(oException);
            }          
        }

        /// <summary>
        /// Blocks until connected. Each pass resolves the account type's primary and secondary
        /// hosts into one endpoint list, ignoring DNS failures, then tries endpoints in random
        /// order and drops each that fails. It returns true once a probe succeeds; when the list
        /// runs out, the socket is closed and the pass repeats. The only other way out is the
        /// thread abort while the application is exiting.
        /// </summary>
        protected override bool Connect()
        {
            while (true)
            {
                 m_arHostEndPoints.Clear();

                string sIP;
                int nPort;                          
                switch (m_oAccount.nType)
                {
                    case ACCOUNT_TYPE.VIRTUAL:
                        sIP = Program.m_config.VirtualDataServerPrimaryIP;
                        nPort = Program.m_config.VirtualDataServerPrimaryIPPort;
                        break;
                    case ACCOUNT_TYPE.BUKA:
                        sIP = Program.m_config.RealFBDataServerPrimaryIP;
                        nPort = Program.m_config.RealFBDataServerPrimaryIPPort;
                        break;
                    default: //REAL
                        sIP = Program.m_config.RealDataServerPrimaryIP;
                        nPort = Program.m_config.RealDataServerPrimaryIPPort;
                        break;
                }
                try
                {
                    IPHostEntry hostInfo = Dns.GetHostEntry(sIP);
                    foreach (IPAddress address in hostInfo.AddressList)
                    {
                        IPEndPoint primaryHostEndPoint = new IPEndPoint(address, nPort);
                        m_arHostEndPoints.Add(primaryHostEndPoint);
                    }
                }
                catch (Exception) { }

                switch (m_oAccount.nType)
                {
                    case ACCOUNT_TYPE.VIRTUAL:
                        sIP = Program.m_config.VirtualDataServerSecondaryIP;
                        nPort = Program.m_config.VirtualDataServerSecondaryIPPort;
                        break;
                    case ACCOUNT_TYPE.BUKA:
                        sIP = Program.m_config.RealFBDataServerSecondaryIP;
                        nPort = Program.m_config.RealFBDataServerSecondaryIPPort;
                        break;
                    default: //REAL
                        sIP = Program.m_config.RealDataServerSecondaryIP;
                        nPort = Program.m_config.RealDataServerSecondaryIPPort;
                        break;
                }                               
                try
                {
                    IPHostEntry hostInfo = Dns.GetHostEntry(sIP);
                    foreach (IPAddress address in hostInfo.AddressList)
                    {
                        IPEndPoint secondaryHostEndPoint = new IPEndPoint(address, nPort);
                        m_arHostEndPoints.Add(secondaryHostEndPoint);
                    }
                }
                catch (Exception) { }

                // With no endpoint resolved, the lose-internet prompt repeats every 5 seconds
                // until it returns true; the pass then tries no endpoint and the outer loop
                // resolves again.
                if (m_arHostEndPoints.Count == 0)
                {
                    while (!Program.ShowLoseInternetMessage())
                    {
                        if (Program.m_bExit)
                        {
                            Thread.CurrentThread.Abort();
                            return false;
                        }
                        Thread.Sleep(5000);
                    }
                }

                // Create a TCP/IP socket.
                m_oSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                Random rand = new Random();
                while (m_arHostEndPoints.Count > 0)
                {
                    // Picks any remaining endpoint with equal chance; each failed endpoint is
                    // removed, so each is tried at most once per pass.
                    int nIndex = rand.Next(0, m_arHostEndPoints.Count);                    
                    // Connect to the remote endpoint.
                    IPEndPoint hostEndPoint = m_arHostEndPoints[nIndex];
                    try
                    {
                        m_oSocket.Connect(hostEndPoint);
                    }
                    catch (Exception)
                    {
                        Program.Log("Data server connect failed " + hostEndPoint.Address.ToString() + ":" + hostEndPoint.Port.ToString());
                        m_arHostEndPoints.Remove(hostEndPoint);
                        continue;
                    }
                    while (true)
                    {
                        try
                        {
                            // A zero-length send probes the connected socket. WouldBlock and
                            // non-socket exceptions are retried in 100 ms steps, and any other
                            // socket error drops the endpoint.
                            byte[] data = new byte[1];
                            m_oSocket.Send(data, 0, SocketFlags.None);

                            if (m_oSocket.Connected)
                            {
                                Program.Log("Data server connected " + hostEndPoint.Address.ToString() + ":" + hostEndPoint.Port.ToString());
                                return true;
                            }
                        }
                        catch (SocketException se)
                        {
                            if (se.NativeErrorCode == (int)SocketError.WouldBlock)
                            {
                                Thread.Sleep(100);
                            }
                            else
                            {
                                Program.Log("Data server connect failed " + hostEndPoint.Address.ToString() + ":" + hostEndPoint.Port.ToString());
                                m_arHostEndPoints.Remove(hostEndPoint);
                                break;
                            }
                        }
                        catch (Exception)
                        {
                            Thread.Sleep(100);
                        }
                    }
                }
                // No endpoint took this socket, and the next pass makes a new one.
                m_oSocket.Close();
            }
        }

        /// <summary>
        /// GetBuffer can be longer than the data, so Length bounds the send. A null socket goes
        /// through Reconnect, where both sides of the identity check are null, so it goes on to
        /// Start. A SocketException also reconnects, and the frame being sent is not retried.
        /// </summary>
        private void SendBuffer(MemoryStream mStream)
        {
            if (m_oSocket == null)
            {
                Reconnect(m_oSocket);
            }
            try
            {
                m_oSocket.Send(mStream.GetBuffer(), (int)mStream.Length, SocketFlags.None);
            }            
            catch (SocketException)
            {
                Reconnect(m_oSocket);
            }
            catch (Exception oException)
            {
                Program.ExceptionMessage(oException);
            }
        }

        /// <summary>
        /// The payload is the new deposit as one 4-byte float.
        /// </summary>
        public void ChangeDeposit(float fNewDeposit)
        {
            try
            {
                PACKET_ID nPacketID = PACKET_ID.ntChDepo;
                ushort nPacketLength = 1 * sizeof(float);

                MemoryStream oStream = new MemoryStream();
                BinaryWriter oPackerWriter = new BinaryWriter(oStream);
                oPackerWriter.Write((byte)nPacketID);
                oPackerWriter.Write(nPacketLength);
                oPackerWriter.Write(fNewDeposit);
                oPackerWriter.Write((byte)nPacketID);
                SendBuffer(oStream);
            }
            catch (Exception oException)
            {
                Program.ExceptionMessage(oException);
            }            
        }

        /// <summary>
        /// The payload is the date and time as two ushorts from Program.DateTimeToIDSTime, 4 bytes
        /// in all.
        /// </summary>
        public void RequestReport(DateTime dateTime)
        {
            try
            {
                PACKET_ID nPacketID = PACKET_ID.ntBriefReport;
                ushort nPacketLength = 2 * sizeof(ushort);
                MemoryStream oStream = new MemoryStream();
                BinaryWriter oPackerWriter = new BinaryWriter(oStream);
                oPackerWriter.Write((byte)nPacketID);
                oPackerWriter.Write(nPacketLength);
                ushort tmDate = 0, tmTime = 0;
                Program.DateTimeToIDSTime(dateTime, out tmDate, out tmTime);
                oPackerWriter.Write(tmDate);
                oPackerWriter.Write(tmTime);
                oPackerWriter.Write((byte)nPacketID);
                SendBuffer(oStream);
            }
            catch (Exception oException)
            {
                Program.ExceptionMessage(oException);
            }
        }

        /// <summary>
        /// Compares the absolute lot with m_fMinLot and m_fMaxLot, with a 0.00001 tolerance at both
        /// ends, and only once a limit has been received. With limits 0.1 and 10, a lot of -0.05
        /// fails because 0.05 - 0.1 = -0.05. A lot of 10.000001 passes because it exceeds the
        /// maximum by less than the tolerance.
        /// </summary>
        public bool IsLotValid(float fLot)
        {
            if (fLot < 0)
            {
                fLot = -fLot;
            }
            if (m_fMinLot > 0 || m_fMaxLot < Single.MaxValue)
            {
                if (fLot - m_fMinLot < -.00001f || (m_fMaxLot - fLot < -.00001f))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The caller chooses the packet id. Old and new passwords are joined with a carriage
        /// return and encrypted, and the first sData.Length encrypted bytes make up the whole
        /// payload.
        /// </summary>
        public void ChangePassword(string sOldPassword, string sNewPassword,PACKET_ID nPacketID)
        {
            try
            {
                byte[] arBuffer = new byte[1000];
                string sData = sOldPassword + '\r' + sNewPassword;
                arBuffer = Encrypt(Program.m_oEncoding.GetBytes(sData));
                ushort nPacketLength = (ushort)(sData.Length);
                MemoryStream oStream = new MemoryStream();
                BinaryWriter oPackerWriter = new BinaryWriter(oStream);

                oPackerWriter.Write((byte)nPacketID);
                oPackerWriter.Write(nPacketLength);
                oPackerWriter.Write(arBuffer, 0, sData.Length);
                oPackerWriter.Write((byte)nPacketID);
                SendBuffer(oStream);
            }
            catch (Exception oException)
            {
                Program.ExceptionMessage(oException);
            }
        }

        /// <summary>
        /// Read from ntUserSpecalCondition frames; WORK has no case in that switch, so it triggers
        /// nothing.
        /// </summary>
        public enum WORK_STATION : byte
        {
            WORK = 0, NEED_TO_CHANGE_PWD = 1, BLOCKED_USER = 2
        }
    }
}
