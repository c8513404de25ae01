/*
 * Keeps a TCP session with a dealer server for one account. Start connects to a randomly chosen
 * endpoint resolved from the account type's primary and secondary hosts, sends the login, starts a
 * 10-second ping timer and arms an asynchronous receive. Every frame, in and out, is an id byte, a
 * little-endian 16-bit payload size, the payload, and the id byte again. ReceiveCallback parses
 * frames, updates the shared account, instrument and order data, and hands UI work to open forms
 * through Control.Invoke or message boxes. Every sender builds its frame in memory and goes
 * through SendBuffer, and socket failures go to Reconnect, which serialises restarts under a lock.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Security.Cryptography;
using CustumisationsS;
using BrameRo.Servers;

namespace BrameRo
{
    /// <summary>
    /// Code here runs on three kinds of thread: ReceiveCallback on I/O completion threads,
    /// KeepAliveCallback on a timer thread, and the public send methods on whatever thread calls
    /// them. All of them write through SendBuffer and recover through Reconnect. The class also
    /// writes into Program.m_oDataServer's instrument lists and into m_oAccount.
    /// </summary>
    public class CDealerServer : CServer
    {
	/// <summary>
	/// Written as the first payload byte of the login frame that UserLogin builds, right after the
	/// size field.
	/// </summary>
	public byte nProtocolVersion = 22;
	public CVersion m_version = new CVersion(1, 0, 0, 1);

        /// <summary>
        /// Static, so one timer slot is shared by every instance. Start disposes any existing timer
        /// before creating a fresh one. Stop, Reconnect and the finalizer dispose it and set the
        /// field to null.
        /// </summary>
        private static System.Threading.Timer m_oKeepAliveTicker;

        /// <summary>
        /// Its type, login, password and language choose the servers and credentials. Incoming
        /// packets fill in its deposit, orders, positions and restrictions.
        /// </summary>
        private CAccount m_oAccount;


        /// <summary>
        /// Marks a pending Buy or Sell. It is set when a deal is sent and cleared by ntBoughtNlf,
        /// ntSoldNlf or ntReject. While it is non-null, each login accept sends the same deal
        /// again, so a deal cut off by a reconnect is repeated after the new login.
        /// </summary>
        private CInstrument m_oBuySellRequestInstrument;
        /// <summary>
        /// Lot and side of the pending deal, read together with m_oBuySellRequestInstrument when
        /// the login accept case sends the deal again.
        /// </summary>
        private float m_fBuySellRequestLot;
        private bool m_bBuySellRequestIsBuy;

        /// <summary>
        /// Id from the header of the frame being parsed. After the payload, ReceiveCallback reads
        /// the trailing byte and throws if it differs from this value.
        /// </summary>
        private PACKET_ID m_nPacketID;
        // Для reject 6 мобильного терминала учет того, не был ли он вызван   
        // внешними действиями вроде клика на кнопку маркет (bug 728)
        private bool m_bRejectAfterDealEnable = true;

        /// <summary>
        /// Parameterless void delegate types used only to wrap form methods for Control.Invoke.
        /// Each UI helper below creates one around its target method.
        /// </summary>
        private delegate void CloseMainFormDelegate();
        private delegate void OnConfirmIDOrderReceiveDelegate();
        private delegate void OnConfirmOCOOrderReceiveDelegate();
        private delegate void OnConfirmOrderReceiveDelegate();
        private delegate void OnPriceReceiveDelegate();
        private delegate void OnRejectIDOrderReceiveDelegate();
        private delegate void OnRejectOCOOrderReceiveDelegate();
        private delegate void OnRejectOrderReceiveDelegate();
        private delegate void ReportReceivedDelegate();
		private delegate void ShowAccountRestrictsFormDelegate();
        private delegate void ShowDealerMessageDelegate();
        private delegate void UpdateFormDelegate();

        /// <summary>
        /// Only stores the account; nothing is connected or sent until Start is called.
        /// </summary>
        public CDealerServer(CAccount oAccount)
        {
            m_oAccount = oAccount;
        }

        /// <summary>
        /// Runs on the finalizer thread. It disposes the static timer and closes the socket only
        /// while the socket still reports Connected, so a socket that is already closed leaves the
        /// timer as it is.
        /// </summary>
        ~CDealerServer()
        {
            if (m_oSocket != null)
            {
                if (m_oSocket.Connected)
                {
                    if (m_oKeepAliveTicker != null)
                    {
                        m_oKeepAliveTicker.Dispose();
                        m_oKeepAliveTicker = null;
                    }
                    m_oSocket.Close();
                }
            }
        }

        /// <summary>
        /// Like the other UI helpers, it runs the form method on the form's thread with
        /// Control.Invoke, which blocks the receive thread until the method returns. Nothing is
        /// called when the form is null or when InvokeRequired is false, which includes calls made
        /// on the UI thread itself.
        /// </summary>
        private void OnPriceReceive()
        {
            if (Program.m_oNewPositionForm != null)
            {
                if (Program.m_oNewPositionForm.InvokeRequired)
                {
                    Program.m_oNewPositionForm.Invoke(new OnPriceReceiveDelegate(Program.m_oNewPositionForm.OnPriceReceive));
                }
            }
        }

        /// <summary>
        /// Tells the pending-order form about a confirmation. The ntConfirmAddNlf,
        /// ntConfirmReplaceNlf and ntConfirmRemove cases call it before they read their payload.
        /// </summary>
        private void OnConfirmOrderReceive()
        {
            if (Program.m_oNewOrderForm != null)
            {
                if (Program.m_oNewOrderForm.InvokeRequired)
                {
                    Program.m_oNewOrderForm.Invoke(new OnConfirmOrderReceiveDelegate(Program.m_oNewOrderForm.OnConfirmOrderReceive));
                }
            }
        }

        /// <summary>
        /// Confirmation hook for the OCO order form, driven by the ntConfirmOCONlf case before its
        /// payload is read.
        /// </summary>
        private void OnConfirmOCOOrderReceive()
        {
            if (Program.m_oNewOCOOrderForm != null)
            {
                if (Program.m_oNewOCOOrderForm.InvokeRequired)
                {
                    Program.m_oNewOCOOrderForm.Invoke(new OnConfirmOCOOrderReceiveDelegate(Program.m_oNewOCOOrderForm.OnConfirmOCOOrderReceive));
                }
            }
        }

        /// <summary>
        /// Confirmation hook for the if-done order form, driven by the ntConfirmIfDoneNlf case
        /// before its payload is read.
        /// </summary>
        private void OnConfirmIDOrderReceive()
        {
            if (Program.m_oNewIDOrderForm != null)
            {
                if (Program.m_oNewIDOrderForm.InvokeRequired)
                {
                    Program.m_oNewIDOrderForm.Invoke(new OnConfirmIDOrderReceiveDelegate(Program.m_oNewIDOrderForm.OnConfirmIDOrderReceive));
                }
            }
        }

        /// <summary>
        /// Reject hook for the pending-order form. ntRejectOrder calls it before reading the reason
        /// byte, so the form hears of the reject even when the reason code is unknown and only
        /// logged.
        /// </summary>
        private void OnRejectOrderReceive()
        {
            if (Program.m_oNewOrderForm != null)
            {
                if (Program.m_oNewOrderForm.InvokeRequired)
                {
                    Program.m_oNewOrderForm.Invoke(new OnRejectOrderReceiveDelegate(Program.m_oNewOrderForm.OnRejectOrderReceive));
                }
            }
        }

        /// <summary>
        /// Reject hook for the OCO form, called by ntRejectOCO before its reason byte is checked.
        /// </summary>
        private void OnRejectOCOOrderReceive()
        {
            if (Program.m_oNewOCOOrderForm != null)
            {
                if (Program.m_oNewOCOOrderForm.InvokeRequired)
                {
                    Program.m_oNewOCOOrderForm.Invoke(new OnRejectOCOOrderReceiveDelegate(Program.m_oNewOCOOrderForm.OnRejectOCOOrderReceive));
                }
            }
        }

        /// <summary>
        /// Reject hook for the if-done form, called by ntRejectIfDone before its reason byte is
        /// checked.
        /// </summary>
        private void OnRejectIDOrderReceive()
        {
            if (Program.m_oNewIDOrderForm != null)
            {
                if (Program.m_oNewIDOrderForm.InvokeRequired)
                {
                    Program.m_oNewIDOrderForm.Invoke(new OnRejectIDOrderReceiveDelegate(Program.m_oNewIDOrderForm.OnRejectIDOrderReceive));
                }
            }
        }

        /// <summary>
        /// Closes the main form on its own thread, then clears Program.m_oMainForm. Later calls to
        /// UpdateForm, ShowDealerMessageForm and ShowAccountRestrictsForm then find it null and do
        /// nothing.
        /// </summary>
        private void CloseMainForm()
        {
            if (Program.m_oMainForm != null)
            {
                if (Program.m_oMainForm.InvokeRequired)
                {
                    Program.m_oMainForm.Invoke(new CloseMainFormDelegate(Program.m_oMainForm.Close));
                    Program.m_oMainForm = null;
                }
            }
        }

        /// <summary>
        /// Asks the main form to redraw. The packets that change deposit, orders, positions or the
        /// instrument list call it after their data is stored.
        /// </summary>
        private void UpdateForm()
        {
            if (Program.m_oMainForm != null)
            {
                if (Program.m_oMainForm.InvokeRequired)
                {
                    Program.m_oMainForm.Invoke(new UpdateFormDelegate(Program.m_oMainForm.UpdateForm));
                }
            }
        }

        /// <summary>
        /// Displays Program.m_sDealerMessage. The ntMessage and ntNotWorkTime cases set that string
        /// just before they call this.
        /// </summary>
        private void ShowDealerMessageForm()
        {
            if (Program.m_oMainForm != null)
            {
                if (Program.m_oMainForm.InvokeRequired)
                {
                    Program.m_oMainForm.Invoke(new ShowDealerMessageDelegate(Program.m_oMainForm.ShowDealerMessage));
                }
            }
        }

        /// <summary>
        /// Shows the restrictions that the ntRestricts case has just loaded into
        /// m_oAccount.m_arRectricts.
        /// </summary>
        private void ShowAccountRestrictsForm()
        {
            if (Program.m_oMainForm != null)
            {
                if (Program.m_oMainForm.InvokeRequired)
                {
                    Program.m_oMainForm.Invoke(new ShowAccountRestrictsFormDelegate(Program.m_oMainForm.ShowAccountRestrictsForm));
                }
            }
        }


        /// <summary>
        /// Completion for each asynchronous receive. It parses every frame in the received bytes,
        /// then arms the next receive with the same StateObject. Each case must read exactly nSize
        /// payload bytes, because the byte after them is read as the trailer. For example, ntPrice
        /// reads 1+2+2+2+1 = 8 bytes, so an 8-byte payload leaves the stream on the trailer.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            StateObject oState = (StateObject)ar.AsyncState;

            try
            {
                // After Stop or Reconnect closes this socket, Connected is false. The callback
                // then skips parsing and, further down, does not arm another receive on it.
                if (oState.m_oSocket.Connected)
                {
                    int nCountRecived = oState.m_oSocket.EndReceive(ar);
                    // EndReceive returns zero when the peer has closed the connection in order, so
                    // the link is rebuilt instead of read.
                    if (nCountRecived == 0)
                    {
                        Reconnect(oState.m_oSocket);
                        return;
                    }

                    if (nCountRecived > 0)
                    {
                        // A new stream is built for each callback and BinaryReader reads it
                        // little-endian. No bytes are kept between callbacks, so a frame that
                        // spans receives depends on TopUp bringing in the rest.
                        MemoryStream mStream = new MemoryStream();
                        BinaryReader binReader = new BinaryReader(mStream);

                        mStream.Write(oState.m_arBuffer, 0, nCountRecived);
                        mStream.Seek(0, SeekOrigin.Begin);

                        // nCountRecived goes to TopUp by reference, so this bound moves with
                        // whatever bytes it adds. The loop ends once the read position reaches the
                        // last byte held.
                        while (binReader.BaseStream.Position < nCountRecived)
                        {
                            // Tops up, as below, until the 3-byte header is present.
                            if (!TopUp(binReader.BaseStream, ref nCountRecived, 3))
                            {
                                Reconnect(oState.m_oSocket);
                                return;
                            }
                            PACKET_ID nPacketID = (PACKET_ID)binReader.ReadByte();
                            m_nPacketID = nPacketID;
                            // The size counts payload bytes only. For a 9-byte payload the whole
                            // frame is 1 + 2 + 9 + 1 = 13 bytes.
                            UInt16 nSize = binReader.ReadUInt16();
                            // Tops up until the payload and the trailing id byte are present.
                            if (!TopUp(binReader.BaseStream, ref nCountRecived, nSize + 1))
                            {
                                Reconnect(oState.m_oSocket);
                                return;
                            }
                            switch (nPacketID)
                            {
                                case PACKET_ID.ntInstrInfo:
                                    {
                                        // Each record is 7 name bytes plus four 16-bit fields, 7 +
                                        // 2*4 = 15 bytes, so a 45-byte payload gives 3 records.
                                        // The list is not cleared, so a repeated packet appends
                                        // the same entries again.
                                        int nCount = nSize / 15;
                                        for (int i = 0; i < nCount; i++)
                                        {
                                            // Names are fixed 7-byte fields padded with NUL
                                            // characters, which TrimEnd removes from the end of
                                            // the text.
                                            string sName = Program.m_oEncoding.GetString(binReader.ReadBytes(7), 0, 7).TrimEnd('\0');
                                            UInt16 nSpread = binReader.ReadUInt16();
                                            Int16 nLongSwap = binReader.ReadInt16();
                                            Int16 nShortSwap = binReader.ReadInt16();
                                            UInt16 nPipsPrice = binReader.ReadUInt16();
                                            CInstrumentInfo oInstrumentInfo =
                                                new CInstrumentInfo(sName, nSpread, nLongSwap,
                                                                    nShortSwap, nPipsPrice);
                                            // The info goes to the shared data server list, not to
                                            // m_oAccount.
                                            Program.m_oDataServer.m_arInstrumentInfos.Add(oInstrumentInfo);
                                        }
                                        break;
                                    }
                                case PACKET_ID.ntUserInfo:
                                    // The payload is 2 skipped bytes, a float deposit, then the
                                    // group name in the remaining nSize - 6 bytes; a 16-byte
                                    // payload leaves 10 name bytes. A payload shorter than 6 bytes
                                    // makes the count negative, ReadBytes throws, and the generic
                                    // catch reconnects.
                                    binReader.ReadUInt16();
                                    m_oAccount.fDeposit = binReader.ReadSingle();

                                    m_oAccount.sGroupName = Program.m_oEncoding.GetString(binReader.ReadBytes(nSize - 2 - 4), 0, nSize - 2 - 4);

                                    UpdateForm();
                                    break;

                                case PACKET_ID.ntChangeOrder:
                                    {
                                        // Reads 2+1+4+2+4+1+1+2+2 = 19 bytes. The lot arrives in
                                        // hundredths, so a raw 150 becomes 1.5. The price stays
                                        // the raw 16-bit value and is not divided by any
                                        // instrument divisor.
                                        binReader.ReadUInt16();
                                        int nInstrumentID = binReader.ReadByte();
                                        float fLot = binReader.ReadSingle();
                                        fLot = fLot / 100;
                                        UInt16 nPrice = binReader.ReadUInt16();
                                        int nOrderID = (int)binReader.ReadUInt32();
                                        int nTypeID = binReader.ReadByte();
                                        ORDER_STATE nState = (ORDER_STATE)binReader.ReadByte();
                                        UInt16 nDate = binReader.ReadUInt16();
                                        UInt16 nTime = binReader.ReadUInt16();
                                        DateTime oDateTime = Program.IDSTimeToDateTime(nDate, nTime);

                                        // Orders are matched by their 32-bit id. A lot of zero
                                        // removes a known order and is ignored for an unknown id.
                                        // Any other lot updates the existing order in place, or
                                        // creates a new one and appends it.
                                        COrder oOrder = m_oAccount.GetOrder(nOrderID);
                                        //Если отмена (ордер нон лот = 0) 
                                        if (fLot == 0)
                                        {
                                            if (oOrder != null)
                                            {
                                                m_oAccount.DeleteOrder(oOrder);
                                            }
                                        }
                                        else
                                        {
                                            bool bAdd = false;
                                            //если ордер меняем то просто заменяем его 
                                            if (oOrder == null)
                                            {
                                                oOrder = new COrder();
                                                bAdd = true;
                                            }


                                            oOrder.nID = nOrderID;
                                            oOrder.nIstrumentID = nInstrumentID;
                                            oOrder.fLot = fLot;
                                            oOrder.fPrice = nPrice;
                                            oOrder.nState = nState;
                                            oOrder.dtDateTime = oDateTime;

                                            // Here the one type byte goes to nSLTPType, while
                                            // ntLinkedOrdersExNlf carries separate nTypeID and
                                            // nSLTPType bytes.
                                            oOrder.nSLTPType = (ORDER_SLTP_TYPE)nTypeID;
                                            if (bAdd)
                                            {
                                                m_oAccount.m_arOrders.Add(oOrder);
                                            }
                                        }
                                        // The list is sorted again after every change, including a
                                        // removal or an ignored cancel, and then the main form
                                        // redraws.
                                        m_oAccount.SortOrderList();
                                        UpdateForm();

                                    }

                                    break;

                                case PACKET_ID.ntMessage:
                                    {
                                        // The whole payload is the message text in
                                        // Program.m_oEncoding. An empty payload gives an empty
                                        // message that is still shown.
                                        string sDealerMessage =
                                            Program.m_oEncoding.GetString(binReader.ReadBytes(nSize), 0, nSize);
                                        Program.m_sDealerMessage = sDealerMessage;
                                        ShowDealerMessageForm();
                                        break;
                                    }

        		    case PACKET_ID.ntLinkedOrdersExNlf:
		            {

				// A full snapshot: the order list is emptied and rebuilt, so any order missing
				// from this packet disappears. Each record is 4+1+4+4+1+1+2+2+4+4+1 = 28 bytes, so
				// a 56-byte payload gives 2 orders.
				m_oAccount.m_arOrders.Clear();

				int nOrder = nSize / 28;

				for (int i = 0; i < nOrder; i++)
				{
					COrder oOrder = new COrder();

					oOrder.nID = (int)binReader.ReadUInt32();
					oOrder.nIstrumentID = binReader.ReadByte();
					oOrder.fLot = binReader.ReadSingle();
                    oOrder.fLot /= 100;
					// Unlike ntChangeOrder, the price here is a 32-bit field. It is stored raw,
					// without dividing by the instrument divisor.
					oOrder.fPrice = binReader.ReadUInt32();
					oOrder.nTypeID = binReader.ReadByte();
					oOrder.nState = (ORDER_STATE)binReader.ReadByte();

					UInt16 nDate = binReader.ReadUInt16();
					UInt16 nTime = binReader.ReadUInt16();
					oOrder.dtDateTime = Program.IDSTimeToDateTime(nDate, nTime);

					oOrder.nLinkedOrder1ID = (int)binReader.ReadUInt32();
					oOrder.nLinkedOrder2ID = (int)binReader.ReadUInt32();
            		oOrder.nSLTPType = (ORDER_SLTP_TYPE)binReader.ReadByte();

					m_oAccount.m_arOrders.Add(oOrder);
				}

				m_oAccount.SortOrderList();
				UpdateForm();

		            }
			break;

                        case PACKET_ID.ntPositionsNlf:
                            {

                                // A snapshot of positions. Each record is a 1-byte instrument, a
                                // float lot in hundredths and a 32-bit rate, 9 bytes in all, so 27
                                // bytes give 3 positions. The list is cleared first, so positions
                                // not listed vanish.
                                m_oAccount.m_arPositions.Clear();

                                int nPositions = nSize / 9;

                                for (int i = 0; i < nPositions; i++)
                                {
                                    CPosition oPosition = new CPosition();

                                    oPosition.nInstrumentID = binReader.ReadByte();
                                    oPosition.fLot = binReader.ReadSingle();
                                    oPosition.fLot /= 100;
                                    oPosition.fRate = binReader.ReadUInt32();

                                    m_oAccount.AddPosition(oPosition);
                                }

                                break;
                            }
	      		case PACKET_ID.ntPositionsExNlf:
		            {
				// Same snapshot as ntPositionsNlf with a float full profit after the rate, 13
				// bytes per record, so a 26-byte payload yields 2 positions. This case does not
				// redraw the form.
				m_oAccount.m_arPositions.Clear();

				int nPositions = nSize / 13;

				for (int i = 0; i < nPositions; i++)
				{
					CPosition oPosition = new CPosition();

					oPosition.nInstrumentID = binReader.ReadByte();
					oPosition.fLot = binReader.ReadSingle();
                    oPosition.fLot /= 100;
					oPosition.fRate = binReader.ReadUInt32();
					oPosition.fFullProfit = binReader.ReadSingle();

					m_oAccount.AddPosition(oPosition);
				}

			break;
		            }

                        case PACKET_ID.ntChangePosNlf:
                            {
                                // Reads 2+1+4+2 = 9 bytes. The zero test uses the raw lot before
                                // it is divided by 100. If the instrument id is not found, the
                                // payload is still consumed but the account and form are left
                                // unchanged.
                                binReader.ReadUInt16();
                                int nInstrumentID = binReader.ReadByte();
                                float fLot = binReader.ReadSingle();
                                UInt16 nPrice = binReader.ReadUInt16();

                                CInstrument oInstrument = Program.m_oDataServer.GetInstrument(nInstrumentID);
                                if (oInstrument != null)
                                {
                                    if (fLot != 0)
                                    {
                                        //ищем его и если не находим создаем 
                                        CPosition oPosition = m_oAccount.GetPosition(oInstrument);
                                        if (oPosition == null)
                                        {
                                            oPosition = new CPosition();
                                            // AddPosition keeps one position per instrument id, so the id is set first.
                                            oPosition.nInstrumentID = nInstrumentID;
                                            m_oAccount.AddPosition(oPosition);
                                        }

                                        oPosition.nInstrumentID = nInstrumentID;
                                        oPosition.fLot = fLot;
                                        oPosition.fLot /= 100;
                                        oPosition.fRate = nPrice;
                                    }
                                    //если ноль ЛОТ то это закрытие позиции 
                                    else
                                    {
                                        CPosition oPosition = m_oAccount.GetPosition(oInstrument);
                                        if (oPosition != null)
                                        {
                                            m_oAccount.DeletePosition(oPosition);
                                        }
                                    }
                                    // Subscriptions are refreshed from the account's positions
                                    // after both an open or change and a close.
                                    m_oAccount.SubscribePositionsInstruments();
                                    
                                    UpdateForm();
                                }

                                break;
                            }
            		case PACKET_ID.ntNotWorkTime:
		            {
				// Placeholder {0} of the localized text receives the server's text wrapped in line
				// breaks, and {1} receives a blank line. The result goes through the same dealer
				// message form as ntMessage.
				string sDealerMessage = Program.m_oEncoding.GetString(binReader.ReadBytes(nSize), 0, nSize);
				sDealerMessage = string.Format(Program.m_oLocalization.sNotWorkTime, "\r\n" + sDealerMessage + "\r\n", "\r\n\r\n");
				Program.m_sDealerMessage = sDealerMessage;
				ShowDealerMessageForm();
				break;
		            }

		        case PACKET_ID.ntMaxMinLotNlf:
        		    {
                        //делим на 100 так как память выделена  под целое а преобразуем в дробное 
				Program.m_oDataServer.m_fMinLot = binReader.ReadSingle() / 100;
			    	Program.m_oDataServer.m_fMaxLot = binReader.ReadSingle() / 100;
				break;
		            }

			case PACKET_ID.ntChangeDepoConfirm:
		            {
				// Nothing is read here, so the frame must carry nSize zero for the trailer check
				// to match.
				MessageBox.Show(Program.m_oLocalization.sDepositChanged);
				break;
		            }

                        case PACKET_ID.ntServerVersionInfo:
                            {
                                // Reads 2+2+2+4 = 10 bytes: three 16-bit parts and a 32-bit build,
                                // which replace the defaults in m_version.
                                m_version.m_major = binReader.ReadInt16();
                                m_version.m_minor = binReader.ReadInt16();
                                m_version.m_release = binReader.ReadInt16();
                                m_version.m_build = binReader.ReadInt32();
                                break;
                            }

                        case PACKET_ID.ntLoginAccept:
                        case PACKET_ID.ntLoginAcceptCHGK:
                            {
                                // Login succeeded. The 16-bit login id is kept because later order
                                // and deal frames carry it, and then m_oServerLoginedEvent is set.
                                m_oAccount.nLoginID = binReader.ReadUInt16();
                                m_oAccount.IsLogined = true;

                                m_oServerLoginedEvent.Set();

                                // Buy and Sell store the request again when they run, so the deal
                                // stays pending until a deal packet or ntReject clears it.
                                if (m_oBuySellRequestInstrument != null)
                                {
                                    if (m_bBuySellRequestIsBuy)
                                    {
                                        Buy(m_oBuySellRequestInstrument, m_fBuySellRequestLot);
                                    }
                                    else
                                    {
                                        Sell(m_oBuySellRequestInstrument, m_fBuySellRequestLot);
                                    }
                                }
                                // Terminal info is sent on every login accept, including each one
                                // that follows a reconnect.
                                SendTerminalInfo();
                                break;
                            }
                        case PACKET_ID.ntBoughtNlf:
                        case PACKET_ID.ntSoldNlf:
                            {
                                // A completed deal clears the pending request and allows
                                // after-deal reject messages again. The case reads 1+2+2+4 = 9
                                // bytes.
                                m_oBuySellRequestInstrument = null;
                                m_bRejectAfterDealEnable = true;
                                int nInstrumentID = binReader.ReadByte(); int nIgnore = binReader.ReadUInt16();
                                UInt16 nQuoteID = binReader.ReadUInt16();
                                float fLot = binReader.ReadSingle();
                                CInstrument oInstrument = Program.m_oDataServer.GetInstrument(nInstrumentID);
                                if (oInstrument != null)
                                {
                                    // The lot is multiplied by 10000 for the message, so a raw 0.5
                                    // shows as 5000. The price is the quote divided by the
                                    // divisor, so quote 12345 with divisor 10000 shows 1.2345.
                                    fLot *= 10000;
                                    string sMessage;
                                    float fPrice = (float)nQuoteID / oInstrument.nDivisor;
                                    if (nPacketID == PACKET_ID.ntBoughtNlf)
                                    {
                                        sMessage = string.Format(Program.m_oLocalization.sYouBought, fLot.ToString(), oInstrument.sName, fPrice);
                                    }
                                    else
                                    {
                                        sMessage = string.Format(Program.m_oLocalization.sYouSold, fLot.ToString(), oInstrument.sName, fPrice);
                                    }
                                    // MessageBox.Show is modal and blocks this receive thread
                                    // until the user closes it, so no further frames are parsed in
                                    // the meantime.
                                    MessageBox.Show(sMessage);
                                    // This case leaves m_oAccount's positions as they are; it only
                                    // refreshes subscriptions and the quotes server's instrument
                                    // data.
                                    m_oAccount.SubscribePositionsInstruments();
                                    
                                    Program.m_oQuotesServer.UpdateInstrumentsData();
                                }
                                break;
                            }

		        case PACKET_ID.ntConfirmAddNlf:
        		    {
				// The form hook runs before the 2+1+2+1+4 = 10 payload bytes are read. Reading
				// those fields moves the stream to the trailer.
				OnConfirmOrderReceive();

				UInt16 nOrderID = binReader.ReadUInt16(); int nIgnore2 = binReader.ReadByte();
				UInt16 nInstrumentID = binReader.ReadUInt16();
				int nTypeID = binReader.ReadByte(); float fLot = binReader.ReadSingle();
				MessageBox.Show(Program.m_oLocalization.sOrderPlaced);

			    	break;
		            }

 	        	case PACKET_ID.ntConfirmReplaceNlf:
		            {
				// Reads 2+4+2+4+1 = 13 bytes in full so that the trailer check lines up.
				OnConfirmOrderReceive();

				UInt16 nNewOrderID = binReader.ReadUInt16(); UInt32 nIgnore = binReader.ReadUInt32();
				UInt16 nOldOrderID = binReader.ReadUInt16();
				float fNewLot = binReader.ReadSingle(); int nTypeID = binReader.ReadByte();
				MessageBox.Show(Program.m_oLocalization.sOrderChanged);

				break;
                    	    }

                        case PACKET_ID.ntConfirmOCONlf:
                            {
                                // Two order ids, each with a type byte, then a float: 2+1+2+1+4 =
                                // 10 bytes.
                                OnConfirmOCOOrderReceive();

                                UInt16 nOrderID1 = binReader.ReadUInt16();
                                int nTypeID1 = binReader.ReadByte();
                                UInt16 nOrderID2 = binReader.ReadUInt16();
                                int nTypeID2 = binReader.ReadByte();
                                float fFictive = binReader.ReadSingle();

                                MessageBox.Show(Program.m_oLocalization.sOCOOrdersPlaced);

                                break;
                            }

                        case PACKET_ID.ntConfirmIfDoneNlf:
                            {
                                // Same 10-byte layout as the OCO confirmation, reported to the
                                // if-done form.
                                OnConfirmIDOrderReceive();

                                UInt16 nOrderID1 = binReader.ReadUInt16();
                                int nTypeID1 = binReader.ReadByte();
                                UInt16 nOrderID2 = binReader.ReadUInt16();
                                int nTypeID2 = binReader.ReadByte();
                                float fFictive = binReader.ReadSingle();

                                MessageBox.Show(Program.m_oLocalization.sIfDoneOrdersPlaced);

                                break;
                            }

                        case PACKET_ID.ntLoginReject:
                            {
                                // The reason byte indexes the localized login reject texts, and a
                                // code past the end is only logged. Either way the login event is
                                // set and the program exits; m_bExit then makes any later
                                // Reconnect return at once.
                                Byte nReason = binReader.ReadByte();
                                m_oAccount.IsLogined = false;

                                if ((nReason < 0) || (nReason >= Program.m_oLocalization.arsLoginRejectReasons.Count))
                                {
                                    Program.Log("DealerServer receive ntLoginReject. Code unknown: " + nReason.ToString());
                                }
                                else
                                {
                                    // No box is shown once the program is already exiting, for
                                    // example when a reject arrives during shutdown.
                                    if (!Program.m_bExit)
                                    {
                                        MessageBox.Show(Program.m_oLocalization.arsLoginRejectReasons[nReason]);
                                        Program.Log("DealerServer receive ntLoginReject: " + ((LOGIN_REJECT_REASON)nReason).ToString());
                                    }
                                }

                                m_oServerLoginedEvent.Set();
                                Program.m_bExit = true;
                                Program.Exit();

                                break;
                            }

                        case PACKET_ID.ntReject:
                            {
                                // Any reject ends the pending deal, so the next login accept will
                                // not send it again.
                                REJECT_REASON nReason = (REJECT_REASON)binReader.ReadByte();
                                m_oBuySellRequestInstrument = null;

                                // An unknown code is logged and allows after-deal rejects again,
                                // without showing a message box.
                                if ((int)nReason >= Program.m_oLocalization.arsRejectReasons.Count)
                                {
                                    m_bRejectAfterDealEnable = true;
                                    Program.Log("DealerServer receive ntReject. Code unknown: " + ((int)nReason).ToString());
                                    break;
                                }

                                // The localized text is formatted and stored back in the same
                                // slot, so its placeholder is filled on the first such reject.
                                // Later rejects show the text already formatted.
                                if (nReason == REJECT_REASON.rrCompetRestr)
                                {
                                    Program.m_oLocalization.arsRejectReasons[(int)nReason] = string.Format(Program.m_oLocalization.arsRejectReasons[(int)nReason], Custumisation.AllLang[Config.LanguageID].qsNameSiteForexAddress);
                                }
                                // After-deal rejects are shown only while m_bRejectAfterDealEnable
                                // is true. Buy and Sell set it to false after sending, so these
                                // rejects are dropped until a deal packet, an unknown code or a
                                // different reject sets it true again.
                                if (nReason == REJECT_REASON.rrAfterDeal)
                                {
                                    if (!m_bRejectAfterDealEnable)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        MessageBox.Show(Program.m_oLocalization.arsRejectReasons[(int)nReason]);
                                    }
                                }
                                else
                                {
                                    m_bRejectAfterDealEnable = true;
                                    MessageBox.Show(Program.m_oLocalization.arsRejectReasons[(int)nReason]);
                                }
                                break;
                            }
                        case PACKET_ID.ntRejectOrder:
                            {
                                // Follows the ntReject pattern without the pending-deal and
                                // after-deal handling: the order form is told first, then the
                                // reason text is shown.
                                OnRejectOrderReceive();
                                REJECT_REASON nReason = (REJECT_REASON)binReader.ReadByte();
                                if ((int)nReason >= Program.m_oLocalization.arsRejectReasons.Count)
                                {
                                    Program.Log("DealerServer receive ntRejectOrder. Code unknown: " + ((int)nReason).ToString());
                                    break;
                                }
                                if (nReason == REJECT_REASON.rrCompetRestr)
                                {
                                    Program.m_oLocalization.arsRejectReasons[(int)nReason] = string.Format(Program.m_oLocalization.arsRejectReasons[(int)nReason], Custumisation.AllLang[Config.LanguageID].qsNameSiteForexAddress);
                                }
                                MessageBox.Show(Program.m_oLocalization.arsRejectReasons[(int)nReason]);

                                break;
                            }
                        case PACKET_ID.ntRejectRestr:
                            {
                                // The restriction type byte indexes arsRestrictsType. An
                                // out-of-range value is logged without any message.
                                Int32 nType = binReader.ReadByte();
                                if (nType >= Program.m_oLocalization.arsRestrictsType.Count)
                                {
                                    Program.Log("DealerServer receive ntRejectRestr. Code unknown: " + nType.ToString());
                                    break;
                                }
                                // For type 19 the reject reason text at the same index is
                                // formatted in place with the site address. The message shown
                                // still comes from arsRestrictsType.
                                if (nType == 19)
                                {
                                    Program.m_oLocalization.arsRejectReasons[nType] = string.Format(Program.m_oLocalization.arsRejectReasons[nType], Custumisation.AllLang[Config.LanguageID].qsNameSiteForexAddress);
                                }
                                MessageBox.Show(Program.m_oLocalization.sRejectRestrictMessage + " " + Program.m_oLocalization.arsRestrictsType[nType]);
                                break;
                            }
                        case PACKET_ID.ntRejectOCO:
                            {
                                OnRejectOCOOrderReceive();
                                REJECT_REASON nReason = (REJECT_REASON)binReader.ReadByte();
                                if ((int)nReason >= Program.m_oLocalization.arsRejectReasons.Count)
                                {
                                    Program.Log("DealerServer receive ntRejectOCO. Code unknown: " + ((int)nReason).ToString());
                                    break;
                                }
                                if (nReason == REJECT_REASON.rrCompetRestr)
                                {
                                    Program.m_oLocalization.arsRejectReasons[(int)nReason] = string.Format(Program.m_oLocalization.arsRejectReasons[(int)nReason], Custumisation.AllLang[Config.LanguageID].qsNameSiteForexAddress);
                                }
                                MessageBox.Show(Program.m_oLocalization.arsRejectReasons[(int)nReason]);

                                break;
                            }
                        case PACKET_ID.ntRejectIfDone:
                            {
                                OnRejectIDOrderReceive();
                                REJECT_REASON nReason = (REJECT_REASON)binReader.ReadByte();
                                if ((int)nReason >= Program.m_oLocalization.arsRejectReasons.Count)
                                {
                                    Program.Log("DealerServer receive ntRejectIfDone. Code unknown: " + ((int)nReason).ToString());
                                    break;
                                }
                                if (nReason == REJECT_REASON.rrCompetRestr)
                                {
                                    Program.m_oLocalization.arsRejectReasons[(int)nReason] = string.Format(Program.m_oLocalization.arsRejectReasons[(int)nReason], Custumisation.AllLang[Config.LanguageID].qsNameSiteForexAddress);
                                }
                                MessageBox.Show(Program.m_oLocalization.arsRejectReasons[(int)nReason]);

                                break;
                            }
                        case PACKET_ID.ntConfirmRemove:
                            {
                                OnConfirmOrderReceive();

                                // Reads 2+4 = 6 bytes after the order form has been told.
                                Int32 nOrderID = binReader.ReadUInt16(); Int32 nIgnore = (int)binReader.ReadUInt32();
                                MessageBox.Show(Program.m_oLocalization.sOrderRemoved);
                                break;
                            }

            		case PACKET_ID.ntPasswordChangedFailed:
		            {
				// The failure reason reuses the login reject texts. Unknown codes are only logged.
				LOGIN_REJECT_REASON nReason = (LOGIN_REJECT_REASON)binReader.ReadByte();
				if ((int)nReason >= Program.m_oLocalization.arsLoginRejectReasons.Count)
				{
					Program.Log("DealerServer receive ntPasswordChangedFailed. Code unknown: " + ((int)nReason).ToString());
					break;
				}
				MessageBox.Show(Program.m_oLocalization.arsLoginRejectReasons[(int)nReason]);
				break;
		            }

		        case PACKET_ID.ntPasswordChanged:
        		    {
				// No payload is read here, so the frame must have nSize zero.
				MessageBox.Show(Program.m_oLocalization.sPasswordChanged);
				break;
		            }

                        case PACKET_ID.ntNeedLogin:
                            {
                                // UserLogin sends the login frame again on the current socket.
                                UserLogin();

                                break;
                            }

                        case PACKET_ID.ntNeedClose_AnotherLogon:
                            {
                                // The box appears first and blocks this thread; after it closes,
                                // the main form is closed on its own thread.
                                MessageBox.Show(Program.m_oLocalization.sNeedCloseAnotherLogon);
                                CloseMainForm();
                                break;
                            }

                        case PACKET_ID.ntPing:
                            {
                                // A server ping is answered at once with an empty ntPingResponse
                                // frame.
                                OnPing();
                                break;
                            }
                        case PACKET_ID.ntGetRequest:
                            {
                                // The payload is skipped so that the stream stays aligned for the
                                // trailer.
                                binReader.ReadBytes(nSize);
                                break;
                            }
                        case PACKET_ID.ntPrice:
                            {
                                // Reads 1+2+2+2+1 = 8 bytes. Bid and ask are integer quotes
                                // divided by the divisor, so with divisor 100 a bid of 15075
                                // becomes 150.75. Prices for instruments that are not found are
                                // consumed and dropped.
                                byte nInstrumentID = binReader.ReadByte();
                                Int32 nIgnore = binReader.ReadUInt16();
                                float fBid = binReader.ReadUInt16();
                                float fAsk = binReader.ReadUInt16();
                                byte nValidTime = binReader.ReadByte();
                                CInstrument oInstrument = Program.m_oDataServer.GetInstrument(nInstrumentID);
                                if (oInstrument != null)
                                {
                                    oInstrument.fBid = fBid / oInstrument.nDivisor;
                                    oInstrument.fAsk = fAsk / oInstrument.nDivisor;
                                    oInstrument.nValidTime = nValidTime;
                                    OnPriceReceive();
                                }
                                break;
                            }
                        case PACKET_ID.ntRestricts:
                            {
                                // Each restriction is 1+2+1+4 = 8 bytes, so 24 bytes give 3, and
                                // the list is cleared first. Lots are signed hundredths, so 250
                                // becomes 2.5 and -250 becomes -2.5.
                                int nCount = nSize / 8;
                                m_oAccount.m_arRectricts.Clear();
                                for (int i = 0; i < nCount; i++)
                                {
                                    CRestrict oRestrict = new CRestrict();
                                    oRestrict.nInstrumentID = binReader.ReadByte();
                                    oRestrict.fLot = binReader.ReadInt16() / 100f;
                                    // A type byte that matches no RESTRICT_TYPE value leaves nType
                                    // as the new CRestrict had it, and the record is still added.
                                    switch (binReader.ReadByte())
                                    {
                                        case (byte)RESTRICT_TYPE.rstrMaxLotOper: oRestrict.nType = RESTRICT_TYPE.rstrMaxLotOper; break;
                                        case (byte)RESTRICT_TYPE.rstrMaxLotPos: oRestrict.nType = RESTRICT_TYPE.rstrMaxLotPos; break;
                                        case (byte)RESTRICT_TYPE.rstrMaxLotAll: oRestrict.nType = RESTRICT_TYPE.rstrMaxLotAll; break;
                                        case (byte)RESTRICT_TYPE.rstrMinLot: oRestrict.nType = RESTRICT_TYPE.rstrMinLot; break;
                                        case (byte)RESTRICT_TYPE.rstrMaxLosPos: oRestrict.nType = RESTRICT_TYPE.rstrMaxLosPos; break;
                                        case (byte)RESTRICT_TYPE.rstrMaxLosAll: oRestrict.nType = RESTRICT_TYPE.rstrMaxLosAll; break;
                                        case (byte)RESTRICT_TYPE.rstrMaxProfPos: oRestrict.nType = RESTRICT_TYPE.rstrMaxProfPos; break;
                                        case (byte)RESTRICT_TYPE.rstrMaxProfAll: oRestrict.nType = RESTRICT_TYPE.rstrMaxProfAll; break;
                                        case (byte)RESTRICT_TYPE.rstrIstrProhibit: oRestrict.nType = RESTRICT_TYPE.rstrIstrProhibit; break;
                                    }
                                    oRestrict.fDeposit = binReader.ReadSingle();
                                    m_oAccount.m_arRectricts.Add(oRestrict);
                                }
                                ShowAccountRestrictsForm();
                                break;
                            }
                        case PACKET_ID.ntChangeDepo:
                            {
                                // Reads 2+4 = 6 bytes: a skipped word, then the new deposit.
                                Int16 nIgnore = binReader.ReadInt16();
                                m_oAccount.fDeposit = binReader.ReadSingle();
                                UpdateForm();
                                break;
                            }

                        case PACKET_ID.ntInstr:
                            {
                                // Replaces the instrument list. Each record is a 7-byte name, a
                                // 7-byte cross quote name, a 16-bit divisor and three bytes, 19
                                // bytes in all, so 57 bytes give 3. Cases that call GetInstrument
                                // skip their work when it returns null.
                                Program.m_oDataServer.m_arInstruments.Clear();
                                int nCount = nSize / 19;
                                for (int i = 0; i < nCount; i++)
                                {
                                    CInstrument oInstrument = new CInstrument();
                                    oInstrument.sName = Program.m_oEncoding.GetString(binReader.ReadBytes(7), 0, 7).TrimEnd('\0');
                                    oInstrument.sXQuote = Program.m_oEncoding.GetString(binReader.ReadBytes(7), 0, 7).TrimEnd('\0');
                                    oInstrument.nDivisor = binReader.ReadUInt16();
                                    oInstrument.nReverse = binReader.ReadByte();
                                    oInstrument.nPrecisionDigits = binReader.ReadByte();
                                    oInstrument.nID = binReader.ReadByte();
                                    Program.m_oDataServer.m_arInstruments.Add(oInstrument);
                                }
                                // Once the list is rebuilt, position subscriptions, the quotes
                                // server's instrument data and the main form are all refreshed
                                // from it.
                                m_oAccount.SubscribePositionsInstruments();
                                
                                Program.m_oQuotesServer.UpdateInstrumentsData();
                                UpdateForm();
                                break;
                            }
                        default:
                            {
                                // Unknown ids are logged and their payload skipped, which keeps
                                // the stream on the trailer byte.
                                Program.Log("Dealer server receive packetID=" + nPacketID.ToString());
                                binReader.ReadBytes(nSize);
                                break;
                            }
                            }
                            // The trailer must repeat the header id. A mismatch means the payload
                            // was read with the wrong length, and the exception reaches the
                            // generic catch below.
                            nPacketID = (PACKET_ID)binReader.ReadByte();
                            if (nPacketID != m_nPacketID)
                            {
                                throw (new Exception("Read packet error"));
                            }
                        }
                    }
                }
            }
            catch (SocketException)
            {
                // A socket error while ending the receive rebuilds the link. Returning here means
                // no receive is armed on the failed socket.
                Reconnect(oState.m_oSocket);
                return;
            }
            catch (Exception error)
            {
                // The rest of the buffer is lost and the next receive could start inside a
                // frame, so the link is started again, in step.
                Program.ExceptionMessage(error);
                Reconnect(oState.m_oSocket);
                return;
            }

            // многие сервера сразу начинают слать данные и  BeginReceive вызывается всегда в это событие
            try
            {
                if (oState.m_oSocket.Connected)
                {
                    // The next receive is armed only after every frame in this buffer is handled,
                    // so only one receive is outstanding per socket.
                    oState.m_oSocket.BeginReceive(oState.m_arBuffer, 0,
                                            StateObject.m_nBufferSize, SocketFlags.None,
                                            new AsyncCallback(ReceiveCallback), oState);
                }
            }
            catch (SocketException)
            {
                // A failure to arm the receive also rebuilds the link, because otherwise no more
                // data would be read from this socket.
                Reconnect(oState.m_oSocket);            
            }
            catch (Exception error)
            {
                Program.ExceptionMessage(error);
            }

        }

        /// <summary>
        /// Reply frame with an empty payload: id, size 0 and id, four bytes in all.
        /// </summary>
        private void OnPing()
        {
            try
            {
                PACKET_ID nPacketID = PACKET_ID.ntPingResponse;
                UInt16 nSize = 0;

                MemoryStream mStream = new MemoryStream();
                BinaryWriter binWriter = new BinaryWriter(mStream);

                binWriter.Write((byte)nPacketID);
                binWriter.Write(nSize);

                binWriter.Write((byte)nPacketID);

                SendBuffer(mStream);
            }
            catch (Exception error)
            {
                Program.ExceptionMessage(error);
            }
        }

        /// <summary>
        /// Builds the login frame. nSize is the credential length plus 2 for the protocol version
        /// and language bytes. For login abc and password xyz, the string is 7 characters, so nSize
        /// is 9 and the frame is 13 bytes. Returns false only when building the frame throws, since
        /// SendBuffer handles its own errors.
        /// </summary>
        private bool UserLogin()
        {
            try
            {
                PACKET_ID nPacketID = PACKET_ID.ntLogin182;
                byte[] arBuffer = new Byte[200];
                byte nLanguage = (byte)m_oAccount.language;
                string sTempStr = m_oAccount.sLogin + " " + m_oAccount.sPassword;

                // The write below takes sTempStr.Length bytes from the Encrypt result, which is
                // the same count added into nSize.
                arBuffer = Encrypt(Program.m_oEncoding.GetBytes(sTempStr));

                UInt16 nSize = (UInt16)(sTempStr.Length + 2);

                MemoryStream mStream = new MemoryStream();
                BinaryWriter binWriter = new BinaryWriter(mStream);

                binWriter.Write((byte)nPacketID);
                binWriter.Write(nSize);

                binWriter.Write(nProtocolVersion);
                binWriter.Write(nLanguage);

                binWriter.Write(arBuffer, 0, sTempStr.Length);
                // терминатор пакета
                binWriter.Write((byte)nPacketID);

                SendBuffer(mStream);
                return true;
            }
            catch (Exception error)
            {
                Program.ExceptionMessage(error);
            }
            return false;
        }

        /// <summary>
        /// Connect blocks until a socket is connected. The login is sent before the first receive
        /// is armed, and the old timer is disposed before a new one pings every 10 s, starting 10 s
        /// from now. Errors are reported and not rethrown, which lets Reconnect call this from
        /// inside its lock.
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
                m_oKeepAliveTicker = new System.Threading.Timer(new TimerCallback(KeepAliveCallback), null,
                    10000, 10000);
                // Each callback reads at most StateObject.m_nBufferSize bytes into the state's
                // buffer.
                m_oSocket.BeginReceive(oState.m_arBuffer, 0, StateObject.m_nBufferSize, SocketFlags.None,
                new AsyncCallback(ReceiveCallback), oState);

            }
            catch (Exception error)
            {
                Program.ExceptionMessage(error);
            }
        }

        /// <summary>
        /// Stops the ping timer, then shuts down and closes a connected socket. The pending receive
        /// then sees Connected false and ends without arming another receive.
        /// </summary>
        public override void Stop()
        {
            if (m_oKeepAliveTicker != null)
            {
                m_oKeepAliveTicker.Dispose();
                m_oKeepAliveTicker = null;
            }
            if (m_oSocket != null)
            {
                if (m_oSocket.Connected)
                {
                    m_oSocket.Shutdown(SocketShutdown.Receive);
                    m_oSocket.Close();
                }
            }

        }

        /// <summary>
        /// The payload is 7 bytes: the instrument id, the 16-bit login id and the lot as a float in
        /// hundredths, so lot 0.5 is sent as 50.
        /// </summary>
        public void RequestQuote(CInstrument oInstrument, float fLot)
        {
            try
            {
                // новый вырезанный пакет мобилы
                PACKET_ID nPacketID = PACKET_ID.ntRequestNlf;
                UInt16 nSize = 7;

                MemoryStream mStream = new MemoryStream();
                BinaryWriter binWriter = new BinaryWriter(mStream);

                binWriter.Write((byte)nPacketID);
                binWriter.Write(nSize);
                binWriter.Write((byte)oInstrument.nID);
                binWriter.Write((UInt16)m_oAccount.nLoginID);
                binWriter.Write(fLot * 100);

                binWriter.Write((byte)nPacketID);

                SendBuffer(mStream);
            }
                catch (Exception error)
            {
                Program.ExceptionMessage(error);
            }
        }

        /// <summary>
        /// The payload is only the 16-bit login id, 2 bytes.
        /// </summary>
        public void CancelRequest()
        {
            try
            {
                // новый вырезанный пакет мобилы
                PACKET_ID nPacketID = PACKET_ID.ntCancelRequest;
                UInt16 nSize = 2;

                MemoryStream mStream = new MemoryStream();
                BinaryWriter binWriter = new BinaryWriter(mStream);

                binWriter.Write((byte)nPacketID);
                binWriter.Write(nSize);
                binWriter.Write((UInt16)m_oAccount.nLoginID);
                binWriter.Write((byte)nPacketID);

                SendBuffer(mStream);
            }
            catch (Exception error)
            {
                Program.ExceptionMessage(error);
            }
        }

        /// <summary>
        /// Common send path for every outgoing frame. A null socket goes through Reconnect, where
        /// null equals null, so Start builds a socket before the send. GetBuffer returns the
        /// stream's internal array, which can be longer than the data, so only Length bytes are
        /// sent.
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
                // The current socket is passed, so a reconnect already done on the receive or
                // timer thread is not repeated.
                Reconnect(m_oSocket);
            }
            catch (Exception error)
            {
                Program.ExceptionMessage(error);
            }
        }

        /// <summary>
        /// Stores the deal as pending before sending, so a login accept after a reconnect sends it
        /// again. The payload is 1+2+2+4 = 9 bytes. The price is the ask in integer units, so ask
        /// 1.2345 with divisor 10000 gives 12345. A product above 65535 makes Convert.ToUInt16
        /// throw; the catch reports it and nothing is sent.
        /// </summary>
        public void Buy(CInstrument oInstrument, float fLot)
        {
            try
            {
                m_oBuySellRequestInstrument = oInstrument;
                m_fBuySellRequestLot = fLot;
                m_bBuySellRequestIsBuy = true;
                UInt16 nPrice = System.Convert.ToUInt16(Math.Round(oInstrument.fAsk * oInstrument.nDivisor));
                // новый вырезанный пакет мобилы
                PACKET_ID nPacketID = PACKET_ID.ntBuyNlf;
                UInt16 nSize = 9;

                MemoryStream mStream = new MemoryStream();
                BinaryWriter binWriter = new BinaryWriter(mStream);

                binWriter.Write((byte)nPacketID);
                binWriter.Write(nSize);
                binWriter.Write((byte)oInstrument.nID);
                binWriter.Write((UInt16)m_oAccount.nLoginID);
                binWriter.Write(nPrice);
                binWriter.Write(fLot * 100);

                binWriter.Write((byte)nPacketID);

                SendBuffer(mStream);

                // Set after the send, so an after-deal reject that follows this deal is not shown;
                // see the ntReject case.
                m_bRejectAfterDealEnable = false;

            }
            catch (Exception error)
            {
                Program.ExceptionMessage(error);
            }
        }


        /// <summary>
        /// Mirror of Buy that uses the bid price and ntSellNlf. The same 9-byte payload and
        /// pending-deal bookkeeping apply.
        /// </summary>
        public void Sell(CInstrument oInstrument, float fLot)
        {
            try
            {
                m_oBuySellRequestInstrument = oInstrument;
                m_fBuySellRequestLot = fLot;
                m_bBuySellRequestIsBuy = false;
                UInt16 nPrice = System.Convert.ToUInt16(Math.Round(oInstrument.fBid * oInstrument.nDivisor));
                // новый вырезанный пакет мобилы
                PACKET_ID nPacketID = PACKET_ID.ntSellNlf;
                UInt16 nSize = 9;

                MemoryStream mStream = new MemoryStream();
                BinaryWriter binWriter = new BinaryWriter(mStream);

                binWriter.Write((byte)nPacketID);
                binWriter.Write(nSize);
                binWriter.Write((byte)oInstrument.nID);
                binWriter.Write((UInt16)m_oAccount.nLoginID);
                binWriter.Write(nPrice);
                binWriter.Write(fLot * 100);

                binWriter.Write((byte)nPacketID);

                SendBuffer(mStream);

                m_bRejectAfterDealEnable = false;
            }
            catch (Exception error)
            {
                Program.ExceptionMessage(error);
            }
        }


        /// <summary>
        /// Runs on a thread-pool thread every 10 s and sends an empty ntPing frame. A failed send
        /// reconnects through SendBuffer, and Reconnect disposes this timer before Start creates
        /// the next one.
        /// </summary>
        public void KeepAliveCallback(object stateInfo)
        {
            try
            {
                PACKET_ID nPacketID = PACKET_ID.ntPing;
                UInt16 nSize = 0;

                MemoryStream mStream = new MemoryStream();
                BinaryWriter binWriter = new BinaryWriter(mStream);

                binWriter.Write((byte)nPacketID);
                binWriter.Write(nSize);

                binWriter.Write((byte)nPacketID);

                SendBuffer(mStream);
            }
            catch (Exception error)
            {
                Program.ExceptionMessage(error);
            }
        }

        /// <summary>
        /// Serialises Reconnect calls from the receive callback, the timer thread and the senders.
        /// </summary>
        private readonly object m_oReconnectLock = new object();

        // The keep-alive timer and the receive can see the same drop: the first one reconnects,
        // and the other, waiting for it, then finds its socket replaced and returns. A drop of the
        // new socket, seen while the first still finishes, is reconnected after it. Start catches
        // its own errors.
        private void Reconnect(Socket oFailedSocket)
        {
            lock (m_oReconnectLock)
            {
                if (Program.m_bExit || oFailedSocket != m_oSocket)
                    return;
                Program.Log("Dealer server reconnect");
                try
                {
                    if (m_oKeepAliveTicker != null)
                    {
                        m_oKeepAliveTicker.Dispose();
                        m_oKeepAliveTicker = null;
                    }
                    // Shutdown or Close can throw on a broken or null socket, and the empty catch
                    // lets Start run anyway.
                    m_oSocket.Shutdown(SocketShutdown.Receive);
                    m_oSocket.Close();
                }
                catch (Exception)
                {
                }
                Start();
            }
        }

	/// <summary>
	/// Loops until a socket is connected and then returns true. Each pass resolves the account
	/// type's primary and secondary hosts into one endpoint list, tries endpoints in random order
	/// and drops each one that fails. When all of them fail, the socket is closed and resolution
	/// starts again.
	/// </summary>
	protected override bool Connect()
	{
                while (true)
                {
                    m_arHostEndPoints.Clear();
                    string sDns;
                    int nPort;

                    // VIRTUAL, BUKA and CHGK accounts each read their own config entries. Every
                    // other type uses the RealDealerServer settings.
                    switch (m_oAccount.nType)
                    {
                        case ACCOUNT_TYPE.VIRTUAL:
                            sDns = Program.m_config.VirtualDealerServerPrimaryIP;
                            nPort = Program.m_config.VirtualDealerServerPrimaryIPPort;
                            break;
                        case ACCOUNT_TYPE.BUKA:
                            sDns = Program.m_config.RealFBDealerServerPrimaryIP;
                            nPort = Program.m_config.RealFBDealerServerPrimaryIPPort;
                            break;
                        case ACCOUNT_TYPE.CHGK:
                            sDns = Program.m_config.CHGKDealerServerPrimaryIP;
                            nPort = Program.m_config.CHGKDealerServerPrimaryIPPort;
                            break;
                        default:
                            sDns = Program.m_config.RealDealerServerPrimaryIP;
                            nPort = Program.m_config.RealDealerServerPrimaryIPPort;
                            break;
                    }

                    // Резолвим адреса серваков, но при этом не выходим с ошибкой если не получилось, а пытаемся использовать сервак дублер
                    try
                    {
                        // Every address the name resolves to becomes an endpoint with the same
                        // port. A failed lookup adds nothing and moves on.
                        IPHostEntry hostEntry = Dns.GetHostEntry(sDns);
                        for (int i = 0; i < hostEntry.AddressList.Length; i++)
                        {
                            IPEndPoint oEndPoint = new IPEndPoint(hostEntry.AddressList[i], nPort);
                            m_arHostEndPoints.Add(oEndPoint);
                        }

                    }
                    catch (Exception)
                    {
                    }

                    // The secondary host is added to the same list, so both hosts share in the
                    // random choice below.
                    switch (m_oAccount.nType)
                    {
                        case ACCOUNT_TYPE.VIRTUAL:
                            sDns = Program.m_config.VirtualDealerServerSecondaryIP;
                            nPort = Program.m_config.VirtualDealerServerSecondaryIPPort;
                            break;
                        case ACCOUNT_TYPE.BUKA:
                            sDns = Program.m_config.RealFBDealerServerSecondaryIP;
                            nPort = Program.m_config.RealFBDealerServerSecondaryIPPort;
                            break;
                        case ACCOUNT_TYPE.CHGK:
                            sDns = Program.m_config.CHGKDealerServerSecondaryIP;
                            nPort = Program.m_config.CHGKDealerServerSecondaryIPPort;
                            break;
                        default:
                            sDns = Program.m_config.RealDealerServerSecondaryIP;
                            nPort = Program.m_config.RealDealerServerSecondaryIPPort;
                            break;
                    }

                    // Резолвим адреса серваков, но при этом не выходим с ошибкой если не получилось, а пытаемся использовать сервак дублер
                    try
                    {
                        IPHostEntry hostEntry = Dns.GetHostEntry(sDns);
                        for (int i = 0; i < hostEntry.AddressList.Length; i++)
                        {
                            IPEndPoint oEndPoint = new IPEndPoint(hostEntry.AddressList[i], nPort);
                            m_arHostEndPoints.Add(oEndPoint);
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // With no endpoints at all, ShowLoseInternetMessage is called every 5 s until
                    // it returns true. The pass then finds the list empty, closes the new socket
                    // and resolves again.
                    if (m_arHostEndPoints.Count == 0)
                    {
                        while (!Program.ShowLoseInternetMessage())
                        {
                            // When the program is exiting, the calling thread is aborted instead
                            // of waiting for the network.
                            if (Program.m_bExit)
                            {
                                Thread.CurrentThread.Abort();
                                return false;
                            }
                            Thread.Sleep(5000);
                        }
                    }

                    // Создаем сокет на который будут приходить данные
                    m_oSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                    while (m_arHostEndPoints.Count > 0)
                    {
                        // A random index spreads connections over the resolved addresses. A failed
                        // connect removes that endpoint, and the loop picks again from the ones
                        // left.
                        Random oRand = new Random();
                        int nIndex = oRand.Next(0, m_arHostEndPoints.Count);
                        IPEndPoint oEndPoint = m_arHostEndPoints[nIndex];
                        try
                        {
                            m_oSocket.Connect(oEndPoint);
                        }
                        catch (Exception)
                        {
                            Program.Log("Dealer server connect failed " + oEndPoint.Address.ToString() + ":" + oEndPoint.Port.ToString());
                            m_arHostEndPoints.Remove(oEndPoint);
                            continue;
                        }

                        while (true)
                        {
                            try
                            {
                                // A zero-byte send checks the connection. WouldBlock is retried
                                // every 100 ms, any other socket error drops the endpoint, and any
                                // other exception is retried.
                                byte[] arBuffer = new Byte[1];
                                m_oSocket.Send(arBuffer, 0, SocketFlags.None);

                                // When the send succeeds but Connected is false, the inner loop
                                // sends again until one of the outcomes above occurs.
                                if (m_oSocket.Connected)
                                {
                                    Program.Log("Dealer server connected " + oEndPoint.Address.ToString() + ":" + oEndPoint.Port.ToString());
                                    return true;
                                }
                            }
                             catch (SocketException oException)
                            {
                                if (oException.NativeErrorCode == (int)SocketError.WouldBlock)
                                {
                                    Thread.Sleep(100);
                                }
                                else
                                {
                                    Program.Log("Dealer server connect failed " + oEndPoint.Address.ToString() + ":" + oEndPoint.Port.ToString());
                                    m_arHostEndPoints.Remove(oEndPoint);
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

    //ADD ORDER
        public void AddOrder(CInstrument oInstrument, float fLot, float fPrice)
        {
            // The payload is 2+1+2+1+4 = 10 bytes: login id, instrument id, price in integer
            // units, a zero flag byte and the lot in hundredths. Price 1.25 with divisor 100 is
            // sent as 125.
            try
            {
                // всегда нон лот
                byte nIsNonLot = 0;

                // новый вырезанный пакет мобилы
                PACKET_ID nPacketID = PACKET_ID.ntAddOrderNlf;
                UInt16 nSize = 10;
                MemoryStream mStream = new MemoryStream();
                BinaryWriter binWriter = new BinaryWriter(mStream);

                binWriter.Write((byte)nPacketID);
                binWriter.Write(nSize);
                binWriter.Write((UInt16)m_oAccount.nLoginID);
                binWriter.Write((byte)oInstrument.nID);
                binWriter.Write((UInt16)Math.Round(fPrice * oInstrument.nDivisor));
                binWriter.Write(nIsNonLot);
                binWriter.Write(fLot * 100);
                binWriter.Write((byte)nPacketID);
                SendBuffer(mStream);
            }
            catch (Exception error)
            {
                Program.ExceptionMessage(error);
            }
        }

        //DEL ORDER*******************************************************************************
        public void DelOrder(COrder oOrder)
        {
            // The payload is the 16-bit login id and the 32-bit order id, 6 bytes. This method
            // leaves m_oAccount unchanged; the list is updated by the ntChangeOrder and
            // ntLinkedOrdersExNlf cases.
            try
            {
                PACKET_ID nPacketID = PACKET_ID.ntDelOrder;
                UInt16 nSize = 6;

                MemoryStream mStream = new MemoryStream();
                BinaryWriter binWriter = new BinaryWriter(mStream);

                binWriter.Write((byte)nPacketID);
                binWriter.Write(nSize);
                binWriter.Write((UInt16)m_oAccount.nLoginID);
                binWriter.Write((UInt32)oOrder.nID);
                binWriter.Write((byte)nPacketID);

                SendBuffer(mStream);
            }
            catch (Exception error)
            {
                Program.ExceptionMessage(error);
            }

        }

        //REPLACE ORDER**********************************************************
        public void ReplaceOrder(COrder oOrder, CInstrument oInstrument, float fLot, float fPrice)
        {
            // The payload is 2+4+2+4+1 = 13 bytes, with the instrument id last, unlike AddOrder
            // where it follows the login id.
            try
            {
                 // новый вырезанный пакет мобилы
                PACKET_ID nPacketID = PACKET_ID.ntReplaceOrderNlf;
                UInt16 nSize = 13;
                MemoryStream mStream = new MemoryStream();
                BinaryWriter binWriter = new BinaryWriter(mStream);

                binWriter.Write((byte)nPacketID);
                binWriter.Write(nSize);
                binWriter.Write((UInt16)m_oAccount.nLoginID);
                binWriter.Write((UInt32)oOrder.nID);
                binWriter.Write((UInt16)Math.Round(fPrice * oInstrument.nDivisor));
                binWriter.Write(fLot * 100);
                binWriter.Write((byte)oInstrument.nID);
                binWriter.Write((byte)nPacketID);
                SendBuffer(mStream);
            }
            catch (Exception error)
            {
                Program.ExceptionMessage(error);
            }
        }

        //ADD OCO ORDER
        public void AddOCOOrder(CInstrument oInstrument, float fLot1, float fLot2, float fPrice1, float fPrice2)
        {
            // Two price-and-lot pairs for one instrument: 2+1+(2+4)*2 = 15 bytes.
            try
            {
                // новый вырезанный пакет мобилы
                PACKET_ID nPacketID = PACKET_ID.ntAddOCONlf;
                UInt16 nSize = 15;
                MemoryStream mStream = new MemoryStream();
                BinaryWriter binWriter = new BinaryWriter(mStream);

                binWriter.Write((byte)nPacketID);
                binWriter.Write(nSize);
                binWriter.Write((UInt16)m_oAccount.nLoginID);
                binWriter.Write((byte)(oInstrument.nID));
                binWriter.Write((UInt16)Math.Round(fPrice1 * oInstrument.nDivisor));
                binWriter.Write(fLot1 * 100);
                binWriter.Write((UInt16)Math.Round(fPrice2 * oInstrument.nDivisor));
                binWriter.Write(fLot2 * 100);

                binWriter.Write((byte)nPacketID);

                SendBuffer(mStream);
            }
            catch (Exception error)
            {
                Program.ExceptionMessage(error);
            }
        }

        public void AddIDOrder(CInstrument oInstrument, float fOpenOrderLot,
            float fIDOrder1Lot, float fIDOrder2Lot,
            float fOpenOrderPrice,
            float fIDOrder1Price, float fIDOrder2Price)
        {
            // An opening order plus two follow-up orders, each a 16-bit price and a float lot:
            // 2+1+(2+4)*3 = 21 bytes. The parameters list the three lots before the three prices,
            // but the frame pairs each price with its own lot.
            try
            {
                // новый вырезанный пакет мобилы
                PACKET_ID nPacketID = PACKET_ID.ntAddIfDoneNlf;
                UInt16 nSize = 21;
                MemoryStream mStream = new MemoryStream();
                BinaryWriter binWriter = new BinaryWriter(mStream);

                binWriter.Write((byte)nPacketID);
                binWriter.Write(nSize);
                binWriter.Write((UInt16)m_oAccount.nLoginID);
                binWriter.Write((byte)(oInstrument.nID));
                binWriter.Write((UInt16)Math.Round(fOpenOrderPrice * oInstrument.nDivisor));
                binWriter.Write(fOpenOrderLot * 100);
                binWriter.Write((UInt16)Math.Round(fIDOrder1Price * oInstrument.nDivisor));
                binWriter.Write(fIDOrder1Lot * 100);
                binWriter.Write((UInt16)Math.Round(fIDOrder2Price * oInstrument.nDivisor));
                binWriter.Write(fIDOrder2Lot * 100);

                binWriter.Write((byte)nPacketID);

                SendBuffer(mStream);
            }
            catch (Exception error)
            {
                Program.ExceptionMessage(error);
            }
        }

        //CLEAR DONE ORDER*****************************************************************
        public void RemoveDoneOrder(COrder oOrder)
        {
            // Same 6-byte layout as DelOrder, sent under the ntClearOrder id.
            try
            {
                PACKET_ID nPacketID = PACKET_ID.ntClearOrder;
                UInt16 nSize = 6;

                MemoryStream mStream = new MemoryStream();
                BinaryWriter binWriter = new BinaryWriter(mStream);

                binWriter.Write((byte)nPacketID);
                binWriter.Write(nSize);
                binWriter.Write((UInt16)m_oAccount.nLoginID);
                binWriter.Write((UInt32)oOrder.nID);
                binWriter.Write((byte)nPacketID);

                SendBuffer(mStream);
            }
            catch (Exception error)
            {
                Program.ExceptionMessage(error);
            }

        }

        //CHANGE PASSWORD
        public void ChangePassword(string sOldPassword, string sNewPassword, PACKET_ID nPacketID)
        {
            // Joins the old and new passwords with a carriage return, encrypts them and sends them
            // under the caller's packet id. The size is the string length, so passwords ab and cd
            // make a 5-character string and nSize 5.
            try
            {
                byte[] arBuffer = new Byte[1000];
                string sTempStr = sOldPassword + "\r" + sNewPassword;
                arBuffer = Encrypt(Program.m_oEncoding.GetBytes(sTempStr));
                UInt16 nSize = (UInt16)(sTempStr.Length);

                MemoryStream mStream = new MemoryStream();
                BinaryWriter binWriter = new BinaryWriter(mStream);

                binWriter.Write((byte)nPacketID);
                binWriter.Write(nSize);
                binWriter.Write(arBuffer, 0, sTempStr.Length);
                binWriter.Write((byte)nPacketID);

                SendBuffer(mStream);
            }
            catch (Exception error)
            {
                Program.ExceptionMessage(error);
            }
        }

        //INIT***********************************************************************
        public void Init()
        {
            // Sends an empty ntInit frame, 4 bytes in all.
            try
            {
                PACKET_ID nPacketID = PACKET_ID.ntInit;
                UInt16 nSize = 0;
                MemoryStream mStream = new MemoryStream();
                BinaryWriter binWriter = new BinaryWriter(mStream);

                binWriter.Write((byte)nPacketID);
                binWriter.Write(nSize);

                binWriter.Write((byte)nPacketID);

                SendBuffer(mStream);
            }
            catch (Exception error)
            {
                Program.ExceptionMessage(error);
            }

        }

        /// Посылаем информацию о терминале на сервер
        public void SendTerminalInfo()
        {
            // Called after each login accept. The payload is one format byte followed by the
            // version string in UTF-16, two bytes per character, so a 5-character version gives 10
            // bytes and nSize 11.
            try
            {
                PACKET_ID nPacketID = PACKET_ID.ntTerminalInfo;
                // Версия терминала
                String sVersion = BrameRo.Properties.Resources.Version;
                // Пишем версию в буффер
                var encoding = System.Text.Encoding.Unicode;
                byte[] verBuf = encoding.GetBytes(sVersion);
                UInt16 nSize = (UInt16) (sVersion.Length*2 + 1);

                // Формат клиента
                Byte formatID = (byte) TERMINAL_FORMAT.tfMOBILE;
                MemoryStream mStream = new MemoryStream();
                BinaryWriter binWriter = new BinaryWriter(mStream);

                binWriter.Write((byte)nPacketID);
                binWriter.Write(nSize);
                binWriter.Write(formatID);
                binWriter.Write(verBuf);

                binWriter.Write((byte)nPacketID);
                SendBuffer(mStream);
            }
            catch (Exception error)
            {
                Program.ExceptionMessage(error);
            }
        }
    }
}
