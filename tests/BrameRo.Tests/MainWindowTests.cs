/*
 * Tests for the main window and its companion forms. Views are filled from Program's shared state,
 * either after a StubSession sign-in or from OfflineAccount, which builds an account and a data
 * server with no servers running. Private list views and menu items are read by reflection, and
 * private handlers are called through Click. Every Config list a test changes is saved first and
 * restored in finally, because Config.Instance is shared by all tests in the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace BrameRo.Tests
{
    /// <summary>
    /// The main window's views, filled as the servers' handlers fill them.
    /// </summary>
    public class MainWindowTests
    {
        static ListView List(MainForm oForm, string sName)
        {
            // GetField returns null for an unknown name, so a misspelt view name fails with a
            // NullReferenceException.
            return (ListView)typeof(MainForm).GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oForm);
        }

        [Fact]
        public void PositionsAndOrdersViewsShowTheAccount()
        {
            using (StubSession oSession = new StubSession())
            using (MainForm oForm = new MainForm())
            {
                CAccount oAccount = oSession.SignIn("1001", "demo", false);
                // Waits for the instruments and both orders. The assertions below expect one EUR
                // position of lot 1.000 and orders on EUR and CHF.
                StubSession.WaitFor(() => Program.m_oDataServer.m_arInstruments.Count > 0 && oAccount.m_arOrders.Count == 2, "account data");
                oForm.UpdateForm();
                // Single fails unless there is exactly one row. Sub-item 1 holds the instrument
                // and sub-item 2 the lot, shown with three decimals.
                ListViewItem oPosition = List(oForm, "positionsListView").Items.Cast<ListViewItem>().Single();
                Assert.Equal(new[] { "EUR", "1.000" }, new[] { oPosition.SubItems[1].Text, oPosition.SubItems[2].Text });
                Assert.Equal(new[] { "EUR", "CHF" }, List(oForm, "ordersListView").Items.Cast<ListViewItem>().Select(o => o.SubItems[1].Text));
            }
        }

        [Fact]
        public void NewQuoteColumnsRebuildTheRows()
        {
            // No session is opened here, so the config and localization are set directly.
            Program.m_config = Config.Instance;
            Program.m_oLocalization = CLocalization.Instance;
            List<int> arSaved = Program.m_config.arTickListViewColumns;
            Program.m_config.arTickListViewColumns = new List<int> { 1, 2, 3, 4 };
            // Clearing the quote instruments leaves EUR as the only subscribed one, so the ticks
            // list has a single row.
            Program.m_arQuotesInstruments.Clear();
            CQuotesInstrument oEUR = Program.GetInstrument("EUR", 'A');
            oEUR.bIsSubscribed = true;
            // Open 1.0000 and value 1.0100 give (1.0100 − 1.0000) / 1.0000 × 100 = 1.00, which is
            // the percent text asserted below.
            oEUR.fOpen = 1.0000f;
            oEUR.fValue = 1.0100f;
            try
            {
                using (MainForm oForm = new MainForm())
                {
                    // The first update builds the list with the four configured columns.
                    oForm.UpdateSubscribedInstrument();
                    // Adding the percent column does not change the rows by itself. Setting
                    // mbCreateQuotesList makes the next update rebuild them, and only then does
                    // sub-item 5 exist.
                    Program.m_config.arTickListViewColumns.Add((int)CPos.cpPercent);
                    oForm.mbCreateQuotesList = true;
                    oForm.UpdateSubscribedInstrument();
                    ListViewItem oRow = List(oForm, "ticksListView").Items.Cast<ListViewItem>().Single();
                    Assert.Equal("1.00", oRow.SubItems[5].Text);
                }
            }
            finally
            {
                // Unsubscribing EUR again keeps it from showing up in later tests' quote lists.
                oEUR.bIsSubscribed = false;
                Program.m_config.arTickListViewColumns = arSaved;
            }
        }
        [Fact]
        public void InstrumentsMenuSubscribesAndUnsubscribes()
        {
            Program.m_config = Config.Instance;
            List<string> arSaved = Program.m_config.arSubscribedInstruments;
            // Starting from an empty list means the menu clicks are the only source of
            // subscriptions.
            Program.m_config.arSubscribedInstruments = new List<string>();
            Program.m_arQuotesInstruments.Clear();
            try
            {
                using (StubSession oSession = new StubSession())
                using (MainForm oForm = new MainForm())
                {
                    oSession.SignIn("demo", "demo");
                    // CHF's 'B' quotes are subscribed by sign-in alone, as the wait's label says
                    // they belong to the account's position.
                    StubSession.WaitFor(() => Program.GetInstrument("CHF", 'B').bValidValue, "the position's quotes");
                    // A config with no saved columns would build an empty ticks list, so four
                    // columns are supplied.
                    if (Program.m_config.arTickListViewColumns.Count == 0)
                        Program.m_config.arTickListViewColumns.AddRange(new[] { 1, 2, 3, 4 });
                    oForm.mbCreateQuotesList = true;
                    oForm.UpdateSubscribedInstrument();
                    oForm.UpdateInstrumentsMenu();
                    // menuItem12 holds one submenu item per instrument, each titled with the
                    // instrument's name.
                    MenuItem oMenu = (MenuItem)typeof(MainForm).GetField("menuItem12", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oForm);
                    MenuItem oGBP = oMenu.MenuItems.Cast<MenuItem>().Single(o => o.Text == "GBP");
                    MenuItem oCHF = oMenu.MenuItems.Cast<MenuItem>().Single(o => o.Text == "CHF");
                    // The first click subscribes GBP and records "GBP A" in the config. The wait
                    // that follows makes sure its quotes are flowing before the second click
                    // unsubscribes it.
                    oGBP.PerformClick();
                    Assert.Contains("GBP A", Program.m_config.arSubscribedInstruments);
                    StubSession.WaitFor(() => Program.GetInstrument("GBP", 'A').bValidValue, "GBP quotes");
                    oGBP.PerformClick();
                    Assert.False(Program.GetInstrument("GBP", 'A').bIsSubscribed);
                    // CHF was not ticked yet, so this click subscribes its 'A' quotes.
                    oCHF.PerformClick();
                    Assert.True(Program.GetInstrument("CHF", 'A').bIsSubscribed);
                }
            }
            finally
            {
                Program.m_config.arSubscribedInstruments = arSaved;
            }
        }

        [Fact]
        public void InformationListsTheTradingTerms()
        {
            using (StubSession oSession = new StubSession())
            {
                oSession.SignIn("1001", "demo", false);
                // Waits until all five trading-term records have arrived.
                StubSession.WaitFor(() => Program.m_oDataServer.m_arInstrumentInfos.Count == 5, "trading terms");
                using (InformationForm oForm = new InformationForm())
                {
                    oForm.UpdateForm();
                    ListView oList = oForm.Controls.OfType<ListView>().Single();
                    // The first row holds the instrument's name followed by its four terms.
                    Assert.Equal(new[] { "EUR", "3", "-3", "1", "10" }, oList.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(o => o.Text));
                    Assert.Equal(5, oList.Items.Count);
                }
            }
        }

        /// <summary>
        /// The sender is optional because menu_item_Click reads it, while the other handlers are
        /// given null.
        /// </summary>
        static void Click(Form oForm, string sHandler, object oSender = null)
        {
            oForm.GetType().GetMethod(sHandler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(oForm, new object[] { oSender, EventArgs.Empty });
        }

        /// <summary>
        /// An account with no servers running, whose first position has an instrument the data
        /// server doesn't know, so the positions view shows a row for the GBP position only.
        /// </summary>
        static CAccount OfflineAccount()
        {
            Program.m_config = Config.Instance;
            Program.m_oLocalization = CLocalization.Instance;
            Program.m_oClient = new CClient(LANGUAGE.RUSSIAN);
            Program.m_oClient.CreateAccount("1234", "pw");
            Program.m_oDataServer = new CDataServer(Program.m_oClient.oAccount);
            Program.m_oQuotesServer = new CQuotesServer();
            foreach (string sName in new[] { "EUR", "GBP" })
            {
                // IDs follow the list size, so EUR is 1 and GBP is 2.
                Program.m_oDataServer.m_arInstruments.Add(new CInstrument(sName, Program.m_oDataServer.m_arInstruments.Count + 1) { sXQuote = "" });
                // Marked as subscribed so that nothing tries to ask the unstarted quotes server
                // for them.
                Program.GetInstrument(sName, 'A').bIsSubscribed = true;
                Program.GetInstrument(sName, 'B').bIsSubscribed = true;
            }
            // No instrument has ID 9, so this position has no instrument. The position with ID 2
            // (GBP, lot 2) is the one expected to show.
            Program.m_oClient.oAccount.m_arPositions.Add(new CPosition { nInstrumentID = 9, fLot = 1 });
            Program.m_oClient.oAccount.m_arPositions.Add(new CPosition { nInstrumentID = 2, fLot = 2 });
            return Program.m_oClient.oAccount;
        }

        [Fact]
        public void PositionWithoutAnInstrumentLeavesTheMenusWorking()
        {
            OfflineAccount();
            List<string> arSaved = Program.m_config.arSubscribedInstruments;
            Program.m_config.arSubscribedInstruments = new List<string>();
            try
            {
                using (MainForm oForm = new MainForm())
                {
                    oForm.UpdateForm();
                    if (Program.m_config.arTickListViewColumns.Count == 0)
                        Program.m_config.arTickListViewColumns.AddRange(new[] { 1, 2, 3, 4 });
                    oForm.mbCreateQuotesList = true;
                    oForm.UpdateSubscribedInstrument();
                    ListView oList = List(oForm, "positionsListView");
                    // The list reports a selection once its window exists.
                    Assert.NotEqual(IntPtr.Zero, oList.Handle);
                    oList.Items[0].Selected = true;
                    // menuItem8's handler stores a new position form in
                    // Program.m_oNewPositionForm, prefilled from the selected row. The using block
                    // disposes that form after checking it shows GBP and lot 2.
                    Click(oForm, "menuItem8_Click");
                    using (Program.m_oNewPositionForm)
                        Assert.Equal(new[] { "GBP", "2" }, new[] { "comboBox1", "comboBox2" }.Select(s => Program.m_oNewPositionForm.Controls.Find(s, false)[0].Text));

                    // Unticking EUR, which no position with an instrument holds, unsubscribes it.
                    Click(oForm, "menu_item_Click", new MenuItem("EUR"));
                    Assert.False(Program.GetInstrument("EUR", 'A').bIsSubscribed);
                }
            }
            finally
            {
                // Clears the disposed form so that later tick dispatch does not reach it.
                Program.m_oNewPositionForm = null;
                Program.m_config.arSubscribedInstruments = arSaved;
            }
        }

        [Fact]
        public void NewsRowOpensItsOwnItem()
        {
            // The news server is created but never started. Items are put straight into its list.
            Program.m_oNewsServer = new CNewsServer(OfflineAccount());
            DateTime dtNow = DateTime.Now;
            List<CNews> arNews = Program.m_oNewsServer.m_arNews;
            arNews.Add(new CNews(1, "first", dtNow, false, false));
            try
            {
                using (MainForm oForm = Program.m_oMainForm = new MainForm())
                {
                    // The first fill shows the single item.
                    oForm.UpdateNewsList();
                    // Two items arrive in one reply, each put at the top of the collection.
                    arNews.Insert(0, new CNews(2, "second", dtNow.AddMinutes(1), false, false));
                    arNews.Insert(0, new CNews(3, "third", dtNow.AddMinutes(2), false, false));
                    // The second fill has to add both new items, which arrived ahead of the one
                    // already shown.
                    oForm.UpdateNewsList();
                    ListView oList = List(oForm, "newsListView");
                    Assert.NotEqual(IntPtr.Zero, oList.Handle);
                    // The last row is selected. The asserts require that this row's own item opens
                    // and that it is the only one marked read.
                    ListViewItem oRow = oList.Items[oList.Items.Count - 1];
                    oRow.Selected = true;
                    Click(oForm, "OnNewsListItemCheck");
                    Assert.Equal(oRow.SubItems[1].Text, Program.m_oNewsServer.m_sExtendedNews);
                    Assert.Equal(new[] { oRow.SubItems[1].Text }, arNews.Where(o => o.m_bReaded).Select(o => o.sText));
                }
            }
            finally
            {
                // Opening a plain item can leave a MessageForm open. ToArray copies the list
                // first, because disposing a form changes OpenForms.
                foreach (Form oForm in Application.OpenForms.OfType<MessageForm>().ToArray())
                    oForm.Dispose();
                Program.m_oMainForm = null;
                Program.m_oNewsServer = null;
            }
        }

        [Fact]
        public void ApplyInThePasswordSectionWaitsForTheNewPassword()
        {
            OfflineAccount();
            using (PropertiesForm oForm = new PropertiesForm())
            {
                // The Apply menu item, read by reflection so its enabled state can be checked.
                MenuItem oApply = (MenuItem)typeof(PropertiesForm).GetField("menuItem2", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oForm);
                // Appending "0" makes a change in another section before the switch.
                oForm.Controls.Find("NewsTextBox", false)[0].Text += "0";
                // After switching to the password section, Apply is expected to stay disabled
                // until a new password is entered, despite the earlier change.
                Click(oForm, "menuItem4_Click");
                Assert.False(oApply.Enabled);
            }
        }
    }
}
