/*
 * Runs the client's dealer and data server objects against a local session (StubSession) and
 * checks what lands in the account, in the data server's lists and in the messages shown. Most
 * tests sign in through SignIn, get a quote with RequestPrice, call a CDealerServer or CDataServer
 * method, then poll with StubSession.WaitFor or WaitForMessage until the socket thread has applied
 * the reply. Everything is reached through Program's static fields, so helpers only work once a
 * session has set them. The framing tests put PlainServer in place of one server, so they can send
 * raw frames split or broken at chosen bytes. A frame is an id byte, a two-byte little-endian body
 * length, the body, and a trailer byte equal to the id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BrameRo.Tests
{
    /// <summary>
    /// The dealer and data servers of the client against the broker stand-in: sign-in, dealing
    /// and the settings they serve, seen through the account as the program joins them.
    /// </summary>
    public class DealerDataTests
    {
        /// <summary>
        /// Password of every demo account signed in here; PlainServer and the refusal cases use it
        /// too.
        /// </summary>
        const string PASSWORD = "demo";

        /// <summary>
        /// Signs in with the dealer and data servers and waits for the account data, whose last
        /// frame is the lot limits.
        /// </summary>
        static CAccount SignIn(StubSession oSession, string sLogin)
        {
            CAccount oAccount = oSession.SignIn(sLogin, PASSWORD, false);
            // The wait ends only when m_fMaxLot drops below float.MaxValue, which the lot limits
            // frame sets; since that frame comes last, the other account fields are filled by
            // then.
            StubSession.WaitFor(() => Program.m_oDataServer.m_fMaxLot < float.MaxValue, "account data");
            return oAccount;
        }

        static CInstrument Instrument(string sName)
        {
            return Program.m_oDataServer.GetInstrument(sName);
        }

        static CPosition Position(CAccount oAccount, CInstrument oInstrument)
        {
            // The array copy keeps the lookup off the live list. FirstOrDefault gives null when
            // the account holds no position in the instrument, which the deal tests poll for as
            // "closed".
            return oAccount.m_arPositions.ToArray().FirstOrDefault(o => o.nInstrumentID == oInstrument.nID);
        }

        /// <summary>
        /// Each call returns a fresh snapshot, so an index taken from one call may not match a
        /// later call's result.
        /// </summary>
        static COrder[] Orders(CAccount oAccount, CInstrument oInstrument)
        {
            // The copy is taken while the socket thread may remove an order, which can leave a
            // null at its end; the next poll reads the list again.
            return oAccount.m_arOrders.ToArray().Where(o => o != null && o.nIstrumentID == oInstrument.nID).ToArray();
        }

        /// <summary>
        /// Signs in with the first demo account and gets a price for the instrument sName.
        /// </summary>
        static CAccount SignInWithPrice(StubSession oSession, string sName, out CInstrument oInstrument, float fLot = 1)
        {
            // Always the first demo account, "1001".
            CAccount oAccount = SignIn(oSession, "1001");
            oInstrument = Instrument(sName);
            // The quote is asked for the lot the test will deal, e.g. 20 in the lot-limit test.
            RequestPrice(oInstrument, fLot);
            return oAccount;
        }

        static void RequestPrice(CInstrument oInstrument, float fLot)
        {
            // Clearing fAsk makes the wait below end only on a new quote. Without it, a price
            // already held would end the wait at once, and the second quote in the buy-then-sell
            // test would read a stale fBid.
            oInstrument.fAsk = 0;
            Program.m_oDealerServer.RequestQuote(oInstrument, fLot);
            StubSession.WaitFor(() => oInstrument.fAsk > 0, "price");
        }

        /// <summary>
        /// The fixed start of a message format, before its first placeholder.
        /// </summary>
        static string Start(string sFormat)
        {
            // For a format "Lot {0} done" this returns "Lot ". A format without '{' comes back
            // whole.
            return sFormat.Split('{')[0];
        }

        /// <summary>
        /// Sends the client's own login frame (CDealerServer.UserLogin) on a plain socket and
        /// returns the reply frame, leaving out the path of a refusal that ends the process.
        /// </summary>
        static byte[] LoginReply(string sLogin, string sPassword)
        {
            // A separate client and dealer object, not Program's, so this login does not use the
            // session's signed-in dealer socket.
            CClient oClient = new CClient(LANGUAGE.RUSSIAN);
            oClient.CreateAccount(sLogin, sPassword);
            CDealerServer oDealer = new CDealerServer(oClient.oAccount);
            using (Socket oSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                oSocket.ReceiveTimeout = 5000;
                oSocket.Connect("127.0.0.1", Program.m_config.VirtualDealerServerPrimaryIPPort);
                // The socket is set directly and Start is never called, so the test itself reads
                // the reply that UserLogin's frame draws.
                oDealer.m_oSocket = oSocket;
                // UserLogin is a non-public instance method, hence the reflection call with no
                // arguments.
                typeof(CDealerServer).GetMethod("UserLogin", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(oDealer, null);
                // Header is id, length low byte, length high byte. For a refusal {id, 1, 0,
                // reason, id} the length is 1, so 1 + 1 = 2 more bytes are read (body and
                // trailer), 5 in all.
                byte[] arHeader = Receive(oSocket, 3);
                return arHeader.Concat(Receive(oSocket, (arHeader[1] | arHeader[2] << 8) + 1)).ToArray();
            }
        }

        static byte[] Receive(Socket oSocket, int nCount)
        {
            byte[] arData = new byte[nCount];
            // Socket.Receive may return fewer bytes than asked, so it loops until nCount bytes are
            // in; a timeout throws after the 5-second ReceiveTimeout set by the callers.
            for (int n = 0; n < nCount;)
            {
                int nRead = oSocket.Receive(arData, n, nCount - n, SocketFlags.None);
                // Zero bytes means the peer closed; asserting stops an endless loop.
                Assert.True(nRead > 0, "connection closed");
                n += nRead;
            }
            return arData;
        }

        /// <summary>
        /// A plain listener in place of the data server (bData) or the dealer server of the first
        /// demo account, for frames that the stand-in always sends whole.
        /// </summary>
        sealed class PlainServer : CPlainListener
        {
            /// <summary>
            /// Account the client object writes into; the framing tests read fDeposit from it.
            /// </summary>
            public CAccount m_oAccount;

            public PlainServer(bool bData) : base(bData ? "VirtualDataServer" : "VirtualDealerServer")
            {
                CClient oClient = new CClient(LANGUAGE.RUSSIAN);
                oClient.CreateAccount("1001", PASSWORD);
                m_oAccount = oClient.oAccount;
                // The client's data or dealer object is created with this account and started;
                // Accept then waits for its connection, and Program's field points to it.
                if (bData)
                    (Program.m_oDataServer = new CDataServer(m_oAccount)).Start();
                else
                    (Program.m_oDealerServer = new CDealerServer(m_oAccount)).Start();
            }

            /// <summary>
            /// Takes the client's next connection and reads its login frame.
            /// </summary>
            public Socket Accept()
            {
                // Poll takes microseconds: 5,000,000 is 5 seconds, so a client that never connects
                // fails the test instead of blocking in AcceptSocket.
                Assert.True(m_oListener.Server.Poll(5000000, SelectMode.SelectRead), "the client connects");
                Socket oSocket = m_oListener.AcceptSocket();
                m_arSockets.Add(oSocket);
                // With Nagle's algorithm off, the pieces SendSplit writes go out as separate sends
                // rather than being merged.
                oSocket.NoDelay = true;
                oSocket.ReceiveTimeout = 5000;
                byte[] arHeader = Receive(oSocket, 3);
                // The login frame is read and dropped; no login reply is sent, and the tests go
                // straight to their own frames.
                Receive(oSocket, (arHeader[1] | arHeader[2] << 8) + 1);
                return oSocket;
            }
        }

        /// <summary>
        /// An ntChangeDepo frame, which both servers take: u16 ignored, f32 deposit.
        /// </summary>
        static byte[] DepositFrame(float fDeposit)
        {
            byte nID = (byte)PACKET_ID.ntChangeDepo;
            // Header {id, 6, 0}, then the ignored u16 {0, 0} and the 4 bytes of the float make the
            // 6-byte body, then the trailer id: 10 bytes. BitConverter uses the machine's byte
            // order.
            return new byte[] { nID, 6, 0, 0, 0 }.Concat(BitConverter.GetBytes(fDeposit)).Concat(new[] { nID }).ToArray();
        }

        static void SendSplit(Socket oSocket, byte[] arFirst, byte[] arSecond)
        {
            oSocket.Send(arFirst);
            // The pause lets the client's read see the first piece alone before the rest comes.
            Thread.Sleep(200);
            oSocket.Send(arSecond);
        }

        /// <summary>
        /// Runs once against each server object.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FramesSplitInsideTheHeaderOrBeforeTheTrailerAreReadWhole(bool bData)
        {
            using (new StubSession())
            using (PlainServer oServer = new PlainServer(bData))
            {
                Socket oSocket = oServer.Accept();
                byte[] arFrame = DepositFrame(1);
                // First case: 2 bytes, so the break falls inside the 3-byte header.
                SendSplit(oSocket, arFrame.Take(2).ToArray(), arFrame.Skip(2).ToArray());
                StubSession.WaitFor(() => oServer.m_oAccount.fDeposit == 1, "deposit 1");
                arFrame = DepositFrame(2);
                // Second case: all but the trailer, then the trailer together with a whole second
                // frame in one send, so the reader has to finish one frame and start the next
                // within the same read. Only deposit 3 is awaited, since deposit 2 may be
                // overwritten before a poll sees it.
                SendSplit(oSocket, arFrame.Take(arFrame.Length - 1).ToArray(), arFrame.Skip(arFrame.Length - 1).Concat(DepositFrame(3)).ToArray());
                StubSession.WaitFor(() => oServer.m_oAccount.fDeposit == 3, "deposit 3");
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ClosedMidFrameOrOutOfStepTheLinkIsStartedAgain(bool bData)
        {
            using (new StubSession())
            using (PlainServer oServer = new PlainServer(bData))
            {
                Socket oSocket = oServer.Accept();
                // Five bytes are the header plus the ignored u16, so the link closes in the middle
                // of the body.
                oSocket.Send(DepositFrame(1).Take(5).ToArray());
                Thread.Sleep(200);
                oSocket.Close();
                // A second connection here shows the client started the link again after the
                // close.
                oSocket = oServer.Accept();
                // A wrong trailer: what follows it can't be told from a frame.
                byte[] arFrame = DepositFrame(2);
                // Trailer 0 differs from the id byte, so the frame fails the trailer check.
                arFrame[arFrame.Length - 1] = 0;
                oSocket.Send(arFrame);
                // The third connection, after the bad trailer, is the one whose deposit 3 must
                // reach the account.
                oServer.Accept().Send(DepositFrame(3));
                StubSession.WaitFor(() => oServer.m_oAccount.fDeposit == 3, "deposit 3");
            }
        }

        /// <summary>
        /// Checks what the session serves for account "1001"; the assertions with a last argument
        /// compare to 4 decimal places.
        /// </summary>
        [Fact]
        public void SignInFillsInstrumentsPositionsOrdersAndDeposit()
        {
            using (StubSession oSession = new StubSession())
            {
                CAccount oAccount = SignIn(oSession, "1001");
                Assert.Equal(5, Program.m_oDataServer.m_arInstruments.Count);
                CInstrument oEUR = Instrument("EUR");
                Assert.Equal(10000, oEUR.nDivisor);
                Assert.Equal(1f, Position(oAccount, oEUR).fLot);
                Assert.Equal(1.08, Position(oAccount, oEUR).fCorrectRate, 4);
                COrder[] arOrders = oAccount.m_arOrders.ToArray();
                // The orders are indexed in the order the list holds them.
                Assert.Equal(2, arOrders.Length);
                Assert.Equal(ORDER_STATE.ACTIVE, arOrders[0].nState);
                Assert.Equal(0.85, arOrders[0].fCorrectPrice, 4);
                Assert.Equal(-0.5f, arOrders[1].fLot);
                Assert.Equal(10000f, oAccount.fDeposit);
                Assert.Equal("Demo USD", oAccount.sGroupName);
                Assert.Equal(0.1, Program.m_oDataServer.m_fMinLot, 4);
                Assert.Equal(10.0, Program.m_oDataServer.m_fMaxLot, 4);
            }
        }

        [Fact]
        public void ChgkAccountComesOverTheDealerAlone()
        {
            using (StubSession oSession = new StubSession())
            {
                // Account "012" in the CHGK group, whose data the test expects over the dealer
                // link.
                CAccount oAccount = SignIn(oSession, "012");
                Assert.Equal(5, Program.m_oDataServer.m_arInstruments.Count);
                Assert.Equal(8000f, oAccount.fDeposit);
                Assert.Equal("CHGK", oAccount.sGroupName);
                // The data object sends on the dealer's socket.
                Program.m_oDataServer.ChangeDeposit(9000);
                // The localized confirmation is awaited first, then the account field that the
                // reply sets.
                oSession.WaitForMessage(Program.m_oLocalization.sDepositChanged);
                StubSession.WaitFor(() => oAccount.fDeposit == 9000, "deposit");
            }
        }

        /// <summary>
        /// An unknown login gets the same reason as a wrong password; only the disabled account
        /// "1005" has its own reason.
        /// </summary>
        [Theory]
        [InlineData("1001", "wrong", LOGIN_REJECT_REASON.lrBadPassword)]
        [InlineData("nobody", PASSWORD, LOGIN_REJECT_REASON.lrBadPassword)]
        [InlineData("1005", PASSWORD, LOGIN_REJECT_REASON.lrAccountDisabled)]
        public void WrongSignInIsRefused(string sLogin, string sPassword, LOGIN_REJECT_REASON nReason)
        {
            using (new StubSession())
            {
                byte nID = (byte)PACKET_ID.ntLoginReject;
                // Expected refusal frame: id, body length 1, the reason byte, trailer id.
                Assert.Equal(new byte[] { nID, 1, 0, (byte)nReason, nID }, LoginReply(sLogin, sPassword));
            }
        }

        [Fact]
        public void AnotherLogonClosesTheFirstTerminal()
        {
            using (StubSession oSession = new StubSession())
            {
                SignIn(oSession, "1001");
                // The second login is accepted, and the already signed-in terminal must show
                // sNeedCloseAnotherLogon.
                Assert.Equal((byte)PACKET_ID.ntLoginAccept, LoginReply("1001", PASSWORD)[0]);
                oSession.WaitForMessage(Program.m_oLocalization.sNeedCloseAnotherLogon);
            }
        }

        [Fact]
        public void DealBuyThenSellOpensAndClosesAPosition()
        {
            using (StubSession oSession = new StubSession())
            {
                CAccount oAccount = SignInWithPrice(oSession, "GBP", out CInstrument oGBP);
                float fDeposit = oAccount.fDeposit;
                float fAsk = oGBP.fAsk;
                Program.m_oDealerServer.Buy(oGBP, 1);
                oSession.WaitForMessage(Start(Program.m_oLocalization.sYouBought));
                StubSession.WaitFor(() => Position(oAccount, oGBP) != null, "position opened");
                Assert.Equal(1f, Position(oAccount, oGBP).fLot);
                // A buy opens at the ask, so the position's rate is the ask the test read before
                // dealing.
                Assert.Equal(fAsk, Position(oAccount, oGBP).fCorrectRate, 4);

                // A fresh quote is needed because the sell closes at the bid, read after this
                // request.
                RequestPrice(oGBP, 1);
                float fBid = oGBP.fBid;
                Program.m_oDealerServer.Sell(oGBP, 1);
                oSession.WaitForMessage(Start(Program.m_oLocalization.sYouSold));
                StubSession.WaitFor(() => Position(oAccount, oGBP) == null, "position closed");
                // GBP is reversed: the profit is the move times 1,000,000 per lot.
                float fExpected = fDeposit + (fBid - fAsk) * 1000000f;
                StubSession.WaitFor(() => Math.Abs(oAccount.fDeposit - fExpected) < 1, "deposit " + fExpected + ", not " + oAccount.fDeposit);
            }
        }

        [Fact]
        public void LotOutsideTheLimitsIsRefusedWithItsReason()
        {
            using (StubSession oSession = new StubSession())
            {
                // A lot of 20 is above the maximum lot of 10 that the "1001" sign-in serves; the
                // quote is asked for that lot too.
                SignInWithPrice(oSession, "EUR", out CInstrument oEUR, 20);
                Program.m_oDealerServer.Buy(oEUR, 20);
                // Reason 2 of arsRejectReasons: the lot is not allowed.
                oSession.WaitForMessage(Program.m_oLocalization.arsRejectReasons[2]);
            }
        }

        [Fact]
        public void OrderIsPlacedChangedAndRemoved()
        {
            using (StubSession oSession = new StubSession())
            {
                CAccount oAccount = SignInWithPrice(oSession, "GBP", out CInstrument oGBP);
                // A buy limit 0.02 under the ask, rounded to 4 places, stays active here, unlike
                // the price above the ask in DoneOrderIsRemoved that gets done.
                float fPrice = (float)Math.Round(oGBP.fAsk - 0.02, 4);
                Program.m_oDealerServer.AddOrder(oGBP, 1, fPrice);
                oSession.WaitForMessage(Program.m_oLocalization.sOrderPlaced);
                StubSession.WaitFor(() => Orders(oAccount, oGBP).Length == 1, "order placed");
                COrder oOrder = Orders(oAccount, oGBP)[0];
                Assert.Equal(ORDER_STATE.ACTIVE, oOrder.nState);
                Assert.Equal(fPrice, oOrder.fCorrectPrice, 4);

                // Lot 2 and a price 0.001 lower; both changes are then checked.
                Program.m_oDealerServer.ReplaceOrder(oOrder, oGBP, 2, fPrice - 0.001f);
                oSession.WaitForMessage(Program.m_oLocalization.sOrderChanged);
                StubSession.WaitFor(() => Orders(oAccount, oGBP)[0].fLot == 2, "order changed");
                Assert.Equal(fPrice - 0.001f, Orders(oAccount, oGBP)[0].fCorrectPrice, 4);

                Program.m_oDealerServer.DelOrder(oOrder);
                oSession.WaitForMessage(Program.m_oLocalization.sOrderRemoved);
                // After DelOrder the order is still in the list with state CANCELLED, so index 0
                // stays valid.
                StubSession.WaitFor(() => Orders(oAccount, oGBP)[0].nState == ORDER_STATE.CANCELLED, "order cancelled");
            }
        }

        [Fact]
        public void DoneOrderIsRemoved()
        {
            using (StubSession oSession = new StubSession())
            {
                CAccount oAccount = SignInWithPrice(oSession, "GBP", out CInstrument oGBP);
                // A price 0.01 above the ask is done at once, opening a 1-lot position.
                Program.m_oDealerServer.AddOrder(oGBP, 1, oGBP.fAsk + 0.01f);
                oSession.WaitForMessage(Program.m_oLocalization.sOrderPlaced);
                StubSession.WaitFor(() => Orders(oAccount, oGBP).Any(o => o.nState == ORDER_STATE.DONE), "order done");
                Assert.Equal(1f, Position(oAccount, oGBP).fLot);
                // Only an order already DONE is passed; afterwards the list holds no GBP order.
                Program.m_oDealerServer.RemoveDoneOrder(Orders(oAccount, oGBP)[0]);
                StubSession.WaitFor(() => Orders(oAccount, oGBP).Length == 0, "order removed");
            }
        }

        [Fact]
        public void OcoOrderIsCancelledWhenTheOtherIsDone()
        {
            using (StubSession oSession = new StubSession())
            {
                CAccount oAccount = SignInWithPrice(oSession, "JPY", out CInstrument oJPY);
                // One order 0.5 above the ask gets done; the other, 5 under, is left to be
                // cancelled by the link.
                Program.m_oDealerServer.AddOCOOrder(oJPY, 1, 1, oJPY.fAsk + 0.5f, oJPY.fAsk - 5);
                oSession.WaitForMessage(Program.m_oLocalization.sOCOOrdersPlaced);
                // OrderBy sorts the enum by value, so the match holds only when DONE's value comes
                // before CANCELLED's.
                StubSession.WaitFor(() => Orders(oAccount, oJPY).Select(o => o.nState).OrderBy(n => n).SequenceEqual(new[] { ORDER_STATE.DONE, ORDER_STATE.CANCELLED }), "one done, one cancelled");
                Assert.All(Orders(oAccount, oJPY), o => Assert.Equal(ORDER_TYPE.ONE_CANCEL_ANOTHER, o.nTypeID));
                StubSession.WaitFor(() => Position(oAccount, oJPY) != null, "position");
            }
        }

        [Fact]
        public void IfDoneOrdersBecomeActiveWhenTheOpeningOrderIsDone()
        {
            using (StubSession oSession = new StubSession())
            {
                CAccount oAccount = SignInWithPrice(oSession, "JPY", out CInstrument oJPY);
                // An opening buy 0.5 above the ask, then two -1 lot orders at bid + 5 and bid + 6
                // that wait on it.
                Program.m_oDealerServer.AddIDOrder(oJPY, 1, -1, -1, oJPY.fAsk + 0.5f, oJPY.fBid + 5, oJPY.fBid + 6);
                oSession.WaitForMessage(Program.m_oLocalization.sIfDoneOrdersPlaced);
                StubSession.WaitFor(() =>
                {
                    COrder[] arOrders = Orders(oAccount, oJPY);
                    // Index 0 is taken as the opening order; the other two must be ON_ISSUE,
                    // active, and point to it through nLinkedOrder1ID.
                    return arOrders.Length == 3 && arOrders[0].nState == ORDER_STATE.DONE
                        && arOrders.Skip(1).All(o => o.nState == ORDER_STATE.ACTIVE && o.nTypeID == ORDER_TYPE.ON_ISSUE && o.nLinkedOrder1ID == arOrders[0].nID);
                }, "If-Done orders active");
            }
        }

        [Fact]
        public void PasswordChangeIsAcceptedOrRefused()
        {
            using (StubSession oSession = new StubSession())
            {
                SignIn(oSession, "1001");
                // A wrong old password is answered with the bad-password text of the login
                // refusals.
                Program.m_oDealerServer.ChangePassword("wrong", "next1", PACKET_ID.ntChangePassEx);
                oSession.WaitForMessage(Program.m_oLocalization.arsLoginRejectReasons[(int)LOGIN_REJECT_REASON.lrBadPassword]);
                Program.m_oDealerServer.ChangePassword(PASSWORD, "next1", PACKET_ID.ntChangePassEx);
                oSession.WaitForMessage(Program.m_oLocalization.sPasswordChanged);
                // The new password is read from the session's own account data, not from the
                // client.
                Assert.Equal("next1", oSession.m_oStub.m_oData.GetAccount("1001").sPassword);
            }
        }

        [Fact]
        public void DepositChangeReachesTheAccount()
        {
            using (StubSession oSession = new StubSession())
            {
                CAccount oAccount = SignIn(oSession, "1001");
                Program.m_oDataServer.ChangeDeposit(12345);
                oSession.WaitForMessage(Program.m_oLocalization.sDepositChanged);
                StubSession.WaitFor(() => oAccount.fDeposit == 12345, "deposit");
            }
        }

        [Fact]
        public void RestrictionsAndTheDealerMessageReachTheAccount()
        {
            using (StubSession oSession = new StubSession())
            {
                CAccount oAccount = SignIn(oSession, "1002");
                // Account "1002" is served three restrictions; m_arRectricts is polled until all
                // are in, then read in that order.
                StubSession.WaitFor(() => oAccount.m_arRectricts.Count == 3, "restrictions");
                CRestrict[] arRestricts = oAccount.m_arRectricts.ToArray();
                Assert.Equal(RESTRICT_TYPE.rstrMaxLotOper, arRestricts[0].nType);
                Assert.Equal(5f, arRestricts[0].fLot);
                Assert.Equal(RESTRICT_TYPE.rstrIstrProhibit, arRestricts[1].nType);
                Assert.Equal(3, arRestricts[1].nInstrumentID);
                Assert.Equal(RESTRICT_TYPE.rstrMaxLosAll, arRestricts[2].nType);
                Assert.Equal(500f, arRestricts[2].fDeposit);
                StubSession.WaitFor(() => Program.m_sDealerMessage.Contains("Welcome to the demo desk"), "dealer message");
                using (MainForm oMain = new MainForm())
                {
                    oMain.ShowAccountRestrictsForm();
                    // Single also checks that exactly one restrictions dialog is open.
                    AccountRestrictsForm oDialog = Application.OpenForms.OfType<AccountRestrictsForm>().Single();
                    // The dialog's controls' texts are joined so the restriction type name can be
                    // found in any one of them.
                    string sText = string.Join("\n", oDialog.Controls.Cast<Control>().Select(o => o.Text));
                    Assert.Contains(Program.m_oLocalization.arsRestrictsType[(int)RESTRICT_TYPE.rstrIstrProhibit], sText);
                    oDialog.Close();
                }
            }
        }

        [Fact]
        public void RestrictedDealAndOrderAreRefusedWithTheirTexts()
        {
            using (StubSession oSession = new StubSession())
            {
                SignIn(oSession, "1002");
                CInstrument oEUR = Instrument("EUR");
                // A lot of 6 is over the 5-lot maximum per operation that "1002" is served.
                RequestPrice(oEUR, 6);
                Program.m_oDealerServer.Buy(oEUR, 6);
                // The expected text is sRejectRestrictMessage, a space, then the name of the
                // restriction type.
                oSession.WaitForMessage(Program.m_oLocalization.sRejectRestrictMessage + " " + Program.m_oLocalization.arsRestrictsType[(int)RESTRICT_TYPE.rstrMaxLotOper]);
                Program.m_oDealerServer.AddOrder(Instrument("CHF"), 1, 0.8f);
                // Reason 19 (rrCompetRestr) is the one shown with the broker's site.
                oSession.WaitForMessage(CustumisationsS.Custumisation.AllLang[Config.LanguageID].qsNameSiteForexAddress);
            }
        }

        [Fact]
        public void NotWorkTimeTextIsTheDealerMessage()
        {
            using (StubSession oSession = new StubSession())
            {
                // Account "1006" is served the not-work-time text; the check takes the fixed start
                // of sNotWorkTime plus the session's own words.
                SignIn(oSession, "1006");
                StubSession.WaitFor(() => Program.m_sDealerMessage.StartsWith(Start(Program.m_oLocalization.sNotWorkTime)) && Program.m_sDealerMessage.Contains("The market is closed on weekends"), "not-work-time text");
            }
        }

        [Fact]
        public void ForcedPasswordChangeGoesThroughTheForm()
        {
            using (StubSession oSession = new StubSession())
            {
                SignIn(oSession, "1003");
                // The handle must exist before Invoke can run code on the form's thread.
                StubSession.WaitFor(() => Program.m_oSpeshalForm is Forms.ChangePasswordForm && Program.m_oSpeshalForm.IsHandleCreated, "password form");
                Form oForm = Program.m_oSpeshalForm;
                BindingFlags nFlags = BindingFlags.NonPublic | BindingFlags.Instance;
                // The text boxes and the OK handler are private, so they are reached by
                // reflection, and on the form's own thread since WinForms controls belong to it.
                oForm.Invoke((Action)(() =>
                {
                    foreach (string sBox in new[] { "textBoxPwd", "textBoxPwdCnfrm" })
                        ((TextBox)oForm.GetType().GetField(sBox, nFlags).GetValue(oForm)).Text = "fresh1";
                    oForm.GetType().GetMethod("menuItemOk_Click", nFlags).Invoke(oForm, new object[] { null, EventArgs.Empty });
                }));
                // Closing the form clears m_oSpeshalForm; after that the session must show
                // condition 0 and the new password for "1003".
                StubSession.WaitFor(() => Program.m_oSpeshalForm == null, "password form closed");
                StubSession.WaitFor(() => oSession.m_oStub.m_oData.GetAccount("1003").nCondition == 0, "condition cleared");
                Assert.Equal("fresh1", oSession.m_oStub.m_oData.GetAccount("1003").sPassword);
            }
        }

        [Fact]
        public void MainWindowIsLeftToMainsThreadByThePasswordForm()
        {
            // No session is made: only what ShowChangePWDForm reads from Program is set up.
            Program.m_oLocalization = CLocalization.Instance;
            Program.m_oMainForm = new MainForm();
            try
            {
                // As the data server's thread shows it during sign-in, before Application.Run.
                Thread oThread = new Thread(Program.ShowChangePWDForm);
                oThread.Start();
                StubSession.WaitFor(() => Program.m_oSpeshalForm != null && Program.m_oSpeshalForm.IsHandleCreated, "password form");
                // Close runs through Invoke on the form's thread, which lets that thread and the
                // join below finish.
                Program.m_oSpeshalForm.Invoke((Action)Program.m_oSpeshalForm.Close);
                Assert.True(oThread.Join(5000), "password form closed");
                // A window handle is bound to the thread that makes it; had the form's thread
                // created the main window's handle, that window would stop working once the thread
                // ended.
                Assert.False(Program.m_oMainForm.IsHandleCreated, "the main window was created on the form's thread");
            }
            finally
            {
                // Program's static main form is disposed and cleared so later tests start without
                // it.
                Program.m_oMainForm.Dispose();
                Program.m_oMainForm = null;
            }
        }
    }
}
