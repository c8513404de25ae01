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
            return (ListView)typeof(MainForm).GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oForm);
        }

        [Fact]
        public void PositionsAndOrdersViewsShowTheAccount()
        {
            using (StubSession oSession = new StubSession())
            using (MainForm oForm = new MainForm())
            {
                CAccount oAccount = oSession.SignIn("1001", "demo", false);
                StubSession.WaitFor(() => Program.m_oDataServer.m_arInstruments.Count > 0 && oAccount.m_arOrders.Count == 2, "account data");
                oForm.UpdateForm();
                ListViewItem oPosition = List(oForm, "positionsListView").Items.Cast<ListViewItem>().Single();
                Assert.Equal(new[] { "EUR", "1.000" }, new[] { oPosition.SubItems[1].Text, oPosition.SubItems[2].Text });
                Assert.Equal(new[] { "EUR", "CHF" }, List(oForm, "ordersListView").Items.Cast<ListViewItem>().Select(o => o.SubItems[1].Text));
            }
        }

        [Fact]
        public void NewQuoteColumnsRebuildTheRows()
        {
            Program.m_config = Config.Instance;
            Program.m_oLocalization = CLocalization.Instance;
            List<int> arSaved = Program.m_config.arTickListViewColumns;
            Program.m_config.arTickListViewColumns = new List<int> { 1, 2, 3, 4 };
            Program.m_arQuotesInstruments.Clear();
            CQuotesInstrument oEUR = Program.GetInstrument("EUR", 'A');
            oEUR.bIsSubscribed = true;
            oEUR.fOpen = 1.0000f;
            oEUR.fValue = 1.0100f;
            try
            {
                using (MainForm oForm = new MainForm())
                {
                    oForm.UpdateSubscribedInstrument();
                    Program.m_config.arTickListViewColumns.Add((int)CPos.cpPercent);
                    oForm.mbCreateQuotesList = true;
                    oForm.UpdateSubscribedInstrument();
                    ListViewItem oRow = List(oForm, "ticksListView").Items.Cast<ListViewItem>().Single();
                    Assert.Equal("1.00", oRow.SubItems[5].Text);
                }
            }
            finally
            {
                oEUR.bIsSubscribed = false;
                Program.m_config.arTickListViewColumns = arSaved;
            }
        }
        [Fact]
        public void InstrumentsMenuSubscribesAndUnsubscribes()
        {
            Program.m_config = Config.Instance;
            List<string> arSaved = Program.m_config.arSubscribedInstruments;
            Program.m_config.arSubscribedInstruments = new List<string>();
            Program.m_arQuotesInstruments.Clear();
            try
            {
                using (StubSession oSession = new StubSession())
                using (MainForm oForm = new MainForm())
                {
                    oSession.SignIn("demo", "demo");
                    StubSession.WaitFor(() => Program.GetInstrument("CHF", 'B').bValidValue, "the position's quotes");
                    if (Program.m_config.arTickListViewColumns.Count == 0)
                        Program.m_config.arTickListViewColumns.AddRange(new[] { 1, 2, 3, 4 });
                    oForm.mbCreateQuotesList = true;
                    oForm.UpdateSubscribedInstrument();
                    oForm.UpdateInstrumentsMenu();
                    MenuItem oMenu = (MenuItem)typeof(MainForm).GetField("menuItem12", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oForm);
                    MenuItem oGBP = oMenu.MenuItems.Cast<MenuItem>().Single(o => o.Text == "GBP");
                    MenuItem oCHF = oMenu.MenuItems.Cast<MenuItem>().Single(o => o.Text == "CHF");
                    oGBP.PerformClick();
                    Assert.Contains("GBP A", Program.m_config.arSubscribedInstruments);
                    StubSession.WaitFor(() => Program.GetInstrument("GBP", 'A').bValidValue, "GBP quotes");
                    oGBP.PerformClick();
                    Assert.False(Program.GetInstrument("GBP", 'A').bIsSubscribed);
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
                StubSession.WaitFor(() => Program.m_oDataServer.m_arInstrumentInfos.Count == 5, "trading terms");
                using (InformationForm oForm = new InformationForm())
                {
                    oForm.UpdateForm();
                    ListView oList = oForm.Controls.OfType<ListView>().Single();
                    Assert.Equal(new[] { "EUR", "3", "-3", "1", "10" }, oList.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(o => o.Text));
                    Assert.Equal(5, oList.Items.Count);
                }
            }
        }
    }
}
