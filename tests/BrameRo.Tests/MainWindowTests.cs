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
    }
}
