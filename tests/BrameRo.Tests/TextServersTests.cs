/*
 * Tests the client's quotes, history and news servers, each started alone. They run against the
 * stub broker from StubSession, or against CTestServer, a scripted listener that plays the server
 * side line by line for replies the stub doesn't give. Session opens the stub and creates the
 * client account but starts no server. Each test then starts the one server it checks and waits on
 * that server's login event, or on its private m_nState read through State. The checks cover quote
 * precision and ticks against the stub's market, a list reply split mid-line, reconnecting after a
 * cut history reply, candles for every period, news history, extended text, and reloading news
 * when settings change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrokerStub;
using Xunit;

namespace BrameRo.Tests
{
    /// <summary>
    /// The client's quotes, history and news servers against the stand-in, each brought up alone
    /// the way SignIn does.
    /// </summary>
    public class TextServersTests
    {
        /// <summary>
        /// The account is created, but no server is started. The quote instruments are cleared so
        /// that subscriptions left by earlier tests don't carry over.
        /// </summary>
        static StubSession Session(string sLogin)
        {
            StubSession oSession = new StubSession();
            Program.m_oClient = new CClient(LANGUAGE.RUSSIAN);
            Program.m_oClient.CreateAccount(sLogin, "demo");
            Program.m_arQuotesInstruments.Clear();
            return oSession;
        }

        static string State(CServer oServer)
        {
            // Reads the concrete server's private m_nState field. ToString gives the enum name,
            // such as "READY".
            return oServer.GetType().GetField("m_nState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oServer).ToString();
        }

        /// <summary>
        /// Plays a quotes or history server on a loopback port, for replies the stand-in doesn't
        /// give. Made after the session, it is disposed first: it ends the session's client (as
        /// the session's end does), then closes.
        /// </summary>
        sealed class CTestServer : CPlainListener
        {
            /// <summary>
            /// Reads from the most recently accepted connection and is replaced on each Accept.
            /// </summary>
            StreamReader m_oReader;

            public CTestServer(string sKind) : base(sKind)
            {
            }

            /// <summary>
            /// Takes the client's next connection and signs it in: greeting, USER, OPT block.
            /// </summary>
            public void Accept()
            {
                // Fails after ten seconds if the client never connects.
                Task<Socket> oAccept = m_oListener.AcceptSocketAsync();
                Assert.True(oAccept.Wait(10000), "a connection");
                m_arSockets.Add(oAccept.Result);
                // The receive timeout makes a missing line end Read with an error instead of
                // hanging the test.
                oAccept.Result.ReceiveTimeout = 10000;
                m_oReader = new StreamReader(new NetworkStream(oAccept.Result), Encoding.ASCII);
                // The handshake order matters: greeting, then wait for USER and answer OK, then
                // read up to the "." that ends the option block and answer OK.
                Send("OK test server\r\n");
                Read("USER");
                Send("OK\r\n");
                Read(".");
                Send("OK\r\n");
            }

            /// <summary>
            /// Reads the client's lines up to one whose first word is sWord.
            /// </summary>
            public void Read(string sWord)
            {
                // Lines with other first words are skipped. A null line means the client closed
                // the connection, which fails the assertion.
                string sLine;
                do
                    sLine = m_oReader.ReadLine();
                while (sLine != null && sLine.Split(' ')[0] != sWord);
                Assert.True(sLine != null, "line " + sWord);
            }

            public void Send(string sText)
            {
                // Send and Close act on the latest socket, so after a reconnect they reach the new
                // connection.
                m_arSockets.Last().Send(Encoding.ASCII.GetBytes(sText));
            }

            public void Close()
            {
                m_arSockets.Last().Close();
            }
        }

        [Fact]
        public void QuoteListGetsTicks()
        {
            using (StubSession oSession = Session("1001"))
            {
                List<string> arSaved = Program.m_config.arSubscribedInstruments;
                // Only EUR's 'B' quotes are subscribed.
                Program.m_config.arSubscribedInstruments = new List<string> { "EUR B" };
                try
                {
                    Program.m_oQuotesServer = new CQuotesServer();
                    Program.m_oQuotesServer.Start();
                    Assert.True(Program.m_oQuotesServer.m_oServerLoginedEvent.WaitOne(10000), "quotes login");
                    // Precision comes from the quote list's reply, where JPY has 2 digits.
                    Assert.Equal(2, Program.GetInstrument("JPY", 'A').nPrecisionDigits);
                    CQuotesInstrument oInstrument = Program.GetInstrument("EUR", 'B');
                    Assert.True(oInstrument.bIsSubscribed);
                    // The snapshot sets the first value, a tick the second.
                    StubSession.WaitFor(() => oInstrument.bValidLastValue, "a tick after the snapshot");
                    CStubInstrument oEUR = oSession.m_oStub.m_oData.GetInstrument("EUR");
                    // Compares the tick with the stub market's bid at the tick's own time, to four
                    // decimal places.
                    Assert.Equal(oSession.m_oStub.m_oMarket.GetBid(oEUR, oInstrument.dtValueTime), oInstrument.fValue, 4);
                }
                finally
                {
                    Program.m_config.arSubscribedInstruments = arSaved;
                }
            }
        }

        [Fact]
        public void QuoteListInChunksAndTicksBeforeTheChart()
        {
            using (StubSession oSession = Session("1001"))
            using (CTestServer oServer = new CTestServer("TickerServer"))
            {
                List<string> arSaved = Program.m_config.arSubscribedInstruments;
                Program.m_config.arSubscribedInstruments = new List<string> { "AAA B", "BBB B" };
                try
                {
                    CQuotesServer oQuotes = Program.m_oQuotesServer = new CQuotesServer();
                    oQuotes.Start();
                    oServer.Accept();
                    // Each list line ends with the instrument's digits, so AAA gets 2 and BBB gets
                    // 3.
                    oServer.Read("LIST");
                    // The list comes in two pieces, split inside a line.
                    oServer.Send("OK\r\nAAA AB FX AAA 2\r\nBB");
                    // The pause makes the client read the first piece on its own, so it must join
                    // "BB" with the rest of the line.
                    Thread.Sleep(300);
                    oServer.Send("B AB FX BBB 3\r\n.\r\n");
                    Assert.True(oQuotes.m_oServerLoginedEvent.WaitOne(10000), "quotes login");
                    Assert.Equal(2, Program.GetInstrument("AAA", 'B').nPrecisionDigits);
                    Assert.Equal(3, Program.GetInstrument("BBB", 'B').nPrecisionDigits);
                    // After login, the reads follow the client's request order: the REQU block
                    // ended by ".", then ELST, then STAR. The scripted replies come in between.
                    oServer.Read("REQU");
                    oServer.Read(".");
                    oServer.Send("OK\r\n");
                    oServer.Read("ELST");
                    oServer.Send("AAA B\r\nBBB B\r\n.\r\n");
                    oServer.Read("STAR");
                    // No main window yet: each tick of the block still sets its instrument.
                    oServer.Send("AAA B 10:00:00 01/01/2020 1.5 1\r\nBBB B 10:00:00 01/01/2020 2.5 1\r\n");
                    // 2.5 is exact as a float, so the equality holds once the second tick is
                    // applied.
                    StubSession.WaitFor(() => Program.GetInstrument("BBB", 'B').fValue == 2.5f, "the second tick");
                }
                finally
                {
                    Program.m_config.arSubscribedInstruments = arSaved;
                }
            }
        }

        [Fact]
        public void HistoryReplyCutOffReconnects()
        {
            using (StubSession oSession = Session("1001"))
            using (CTestServer oServer = new CTestServer("HistoryServer"))
            {
                // The HistoryServer ports now point at the test listener.
                CHistoryServer oHistory = Program.m_oHistoryServer = new CHistoryServer();
                oHistory.Start();
                oServer.Accept();
                StubSession.WaitFor(() => State(oHistory) == "READY", "history login");
                // Requests 100 hourly candles for CHF 'B'.
                oHistory.RequestData(Program.GetSymbol("CHF", 'B', "H"), 100);
                oServer.Read("HISN");
                oServer.Read(".");
                // The reply opens with one candle but has no closing "." before the socket closes.
                // The client must reconnect, sign in again and get back to READY.
                oServer.Send("OK\r\nCHF B H 10:00:00 01/01/2020 1 1 1 1 1\r\n");
                oServer.Close();
                oServer.Accept();
                StubSession.WaitFor(() => State(oHistory) == "READY", "history login again");
            }
        }

        [Fact]
        public void HistoryCandlesLandInTheSymbol()
        {
            using (StubSession oSession = Session("1001"))
            {
                CHistoryServer oHistory = Program.m_oHistoryServer = new CHistoryServer();
                oHistory.Start();
                StubSession.WaitFor(() => State(oHistory) == "READY", "history login");
                CStubInstrument oCHF = oSession.m_oStub.m_oData.GetInstrument("CHF");
                // Each of the eight periods is requested in turn, once the previous reply has
                // finished.
                foreach (string sPeriod in new[] { "M1", "M5", "M10", "H", "H3", "D", "M", "Y" })
                {
                    CSymbol oSymbol = Program.GetSymbol("CHF", 'B', sPeriod);
                    DateTime dtAsked = DateTime.Now;
                    oSymbol.RequestData(100);
                    // Waiting for READY as well makes sure the server is free for the next
                    // period's request.
                    StubSession.WaitFor(() => oSymbol.m_arData.Count > 0 && State(oHistory) == "READY", sPeriod + " candles");
                    // Entries whose open is float.MinValue are left out before counting.
                    List<CCandle> arCandles = oSymbol.m_arData.Cast<CCandle>().Where(o => o.fOpen != float.MinValue).ToList();
                    Assert.Equal(100, arCandles.Count);
                    for (int i = 1; i < arCandles.Count; i++)
                        Assert.True(arCandles[i - 1].dtDateTime < arCandles[i].dtDateTime, sPeriod + " in time order");
                    // A candle's time is its end: the newest is the running one.
                    Assert.True(arCandles[98].dtDateTime <= DateTime.Now && arCandles[99].dtDateTime > dtAsked, sPeriod + " newest is running");
                    // A candle's time marks its end, so the second candle covers the span from the
                    // first candle's time to its own.
                    CCandleData oSecond = oSession.m_oStub.m_oMarket.GetCandle(oCHF, 'B', arCandles[0].dtDateTime, arCandles[1].dtDateTime);
                    Assert.Equal(oSecond.fHigh, arCandles[1].fHigh, 4);
                    Assert.Equal(oSecond.fLow, arCandles[1].fLow, 4);
                }
                // Three-hour candles start on hours divisible by three, for example 03:00 or
                // 06:00.
                Assert.Equal(0, Program.GetSymbol("CHF", 'B', "H3").m_arData.Cast<CCandle>().First().dtDateTime.Hour % 3);
            }
        }

        [Fact]
        public void NewsHistoryAndExtendedTextArrive()
        {
            using (StubSession oSession = Session("demo"))
            {
                CNewsServer oNews = Program.m_oNewsServer = new CNewsServer(Program.m_oClient.oAccount);
                oNews.Start();
                StubSession.WaitFor(() => State(oNews) == "NEWS_STREAM", "news history");
                // Expected: the stub's items that are not in the future, newest first, limited to
                // NewsHistoryLenght.
                List<CStubNews> arExpected = oSession.m_oStub.m_oData.arNews.Where(o => o.dtTime <= DateTime.Now)
                    .OrderByDescending(o => o.dtTime).Take(Program.m_config.NewsHistoryLenght).ToList();
                Assert.Equal(arExpected.Select(o => o.nID), oNews.m_arNews.Select(o => o.nID));
                // A list item's text is its headline.
                Assert.Equal(arExpected[0].sHeadline, oNews.m_arNews[0].sText);
                CNews oExtended = oNews.m_arNews.First(o => o.bExtended);
                // The extended text is fetched from the server into m_sExtendedNews, after which
                // the server returns to streaming.
                oNews.ShowExtendedNews(oExtended);
                string sText = oSession.m_oStub.m_oData.arNews.Find(o => o.nID == oExtended.nID).sText;
                StubSession.WaitFor(() => oNews.m_sExtendedNews.Contains(sText), "extended text");
                StubSession.WaitFor(() => State(oNews) == "NEWS_STREAM", "the stream again");
                // A plain item's text is opened from the main window's thread, as a click does.
                CNews oPlain = oNews.m_arNews.First(o => !o.bExtended);
                // Registered as Program.m_oMainForm. Single then requires exactly one MessageForm
                // to be showing the plain item's text.
                Program.m_oMainForm = new MainForm();
                try
                {
                    oNews.ShowExtendedNews(oPlain);
                    MessageForm oForm = Application.OpenForms.OfType<MessageForm>().Single();
                    Assert.Equal(oPlain.sText, oForm.Controls[0].Text);
                    oForm.Close();
                }
                finally
                {
                    Program.m_oMainForm.Dispose();
                    Program.m_oMainForm = null;
                }
            }
        }
        [Fact]
        public void NewsSettingsReloadTheList()
        {
            using (StubSession oSession = Session("demo"))
            using (MainForm oForm = new MainForm())
            {
                // Saved and restored because the config is shared.
                int nSaved = Program.m_config.NewsHistoryLenght;
                CNewsServer oNews = Program.m_oNewsServer = new CNewsServer(Program.m_oClient.oAccount);
                try
                {
                    oNews.Start();
                    StubSession.WaitFor(() => State(oNews) == "NEWS_STREAM", "news history");
                    oForm.UpdateNewsList();
                    Program.m_config.NewsHistoryLenght = 3;
                    // The server reloads its history with the new length, so the test waits for
                    // exactly three items and the stream state.
                    oNews.OnChangeProperties();
                    StubSession.WaitFor(() => oNews.m_arNews.Count == 3 && State(oNews) == "NEWS_STREAM", "3 news items");
                    oForm.UpdateNewsList();
                    ListView oList = (ListView)typeof(MainForm).GetField("newsListView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oForm);
                    // The list rows must follow m_arNews in order.
                    Assert.Equal(oNews.m_arNews.Select(o => o.sText), oList.Items.Cast<ListViewItem>().Select(o => o.SubItems[1].Text));
                }
                finally
                {
                    Program.m_config.NewsHistoryLenght = nSaved;
                }
            }
        }
    }
}
