/*
 * Tests for the four dealing forms, each built by reflection from its type. The constructor sets
 * up Program's shared config and localization. It also builds a data server holding EUR and GBP,
 * with both their 'A' and 'B' quotes already subscribed. The helpers create a form, find a control
 * among the form's direct children, and call a private handler with a null sender. The tests check
 * that UpdateForm keeps a form's lists and choices, that a tick reaches the open form of its
 * instrument, that a non-numeric entry is refused, and that cancelling during a price request
 * withdraws it.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace BrameRo.Tests
{
    public class DealingFormTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test and overwrites
        /// Program's static state. A test that then opens a StubSession replaces that state again.
        /// </summary>
        public DealingFormTests()
        {
            Program.m_config = Config.Instance;
            Program.m_oLocalization = CLocalization.Instance;
            CClient oClient = new CClient(LANGUAGE.RUSSIAN);
            oClient.CreateAccount("1234", "pw");
            CDataServer oDataServer = new CDataServer(oClient.oAccount);
            Program.m_oDataServer = oDataServer;
            foreach (string sName in new[] { "EUR", "GBP" })
            {
                // IDs count up from the current list size, so EUR gets 1 and GBP gets 2.
                oDataServer.m_arInstruments.Add(new CInstrument(sName, oDataServer.m_arInstruments.Count + 1));
                // Subscribed already, so choosing the instrument asks nothing of the quotes server.
                Program.GetInstrument(sName, 'A').bIsSubscribed = true;
                Program.GetInstrument(sName, 'B').bIsSubscribed = true;
            }
        }

        static Form Create(Type oFormType)
        {
            return (Form)Activator.CreateInstance(oFormType);
        }

        static Control Find(Form oForm, string sName)
        {
            // With false, only the form's top-level controls are searched. A missing name makes
            // [0] throw.
            return oForm.Controls.Find(sName, false)[0];
        }

        static void Click(Form oForm, string sHandler)
        {
            // Handlers are private instance methods with the (sender, EventArgs) signature, so
            // they are invoked with a null sender and EventArgs.Empty.
            oForm.GetType().GetMethod(sHandler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(oForm, new object[] { null, EventArgs.Empty });
        }

        [Theory]
        [InlineData(typeof(NewPositionForm), "comboBox1", "comboBox2")]
        [InlineData(typeof(NewOrderForm), "comboBox5", "comboBox1")]
        [InlineData(typeof(NewOCOOrderForm), "comboBox5", "comboBox1")]
        [InlineData(typeof(NewIDOrderForm), "comboBox7", "comboBox1")]
        public void OpenFormKeepsItsListAndChoicesAcrossUpdateForm(Type oFormType, string sInstrumentBox, string sLotBox)
        {
            using (Form oForm = Create(oFormType))
            {
                ComboBox oInstruments = (ComboBox)Find(oForm, sInstrumentBox);
                ComboBox oLots = (ComboBox)Find(oForm, sLotBox);
                // Index 1 is GBP, since the constructor added EUR first. The lot list's sixth
                // entry is expected to read "0.006".
                oInstruments.SelectedIndex = 1;
                oLots.SelectedIndex = 5;

                // UpdateForm is looked up on the concrete type, because the four forms are only
                // known here as Form.
                oFormType.GetMethod("UpdateForm").Invoke(oForm, null);

                // The refresh must neither duplicate nor reorder the items.
                Assert.Equal(new object[] { "EUR", "GBP" }, oInstruments.Items.Cast<object>());
                Assert.Equal("GBP", oInstruments.Text);
                Assert.Equal("0.006", oLots.Text);
            }
        }

        [Theory]
        [InlineData(typeof(NewPositionForm))]
        [InlineData(typeof(NewOrderForm))]
        [InlineData(typeof(NewOCOOrderForm))]
        [InlineData(typeof(NewIDOrderForm))]
        public void TickReachesOpenDealingFormOfItsInstrument(Type oFormType)
        {
            // The form shows the quote held when it opens; the tick below must reach it afterwards.
            Program.GetInstrument("EUR", 'B').fValue = 1.0000f;
            using (MainForm oMainForm = new MainForm())
            using (Form oForm = Create(oFormType))
            {
                // Registers the form in Program's field named "m_o" plus the type name, for
                // example m_oNewPositionForm, so the main form's tick dispatch can find it. The
                // finally block clears the field so later tests don't reach a disposed form.
                typeof(Program).GetField("m_o" + oFormType.Name).SetValue(null, oForm);
                try
                {
                    // Both quotes change. The assertions expect the form to show only EUR's new
                    // bid.
                    Program.GetInstrument("GBP", 'B').fValue = 1.2650f;
                    Program.GetInstrument("EUR", 'B').fValue = 1.0850f;

                    oMainForm.UpdateSubscribedInstrument();

                    // The bid is looked for as the whole text of a direct control, with four
                    // decimals.
                    string[] arTexts = oForm.Controls.Cast<Control>().Select(oControl => oControl.Text).ToArray();
                    Assert.Contains("Bid: 1.0850", arTexts);
                    Assert.DoesNotContain("Bid: 1.2650", arTexts);
                }
                finally
                {
                    typeof(Program).GetField("m_o" + oFormType.Name).SetValue(null, null);
                }
            }
        }

        [Theory]
        [InlineData(typeof(NewOCOOrderForm), "textBox2")]
        [InlineData(typeof(NewPositionForm), "comboBox2")]
        public void EntryThatIsNoNumberIsRefused(Type oFormType, string sBox)
        {
            using (StubSession oSession = new StubSession())
            using (Form oForm = Create(oFormType))
            {
                // The OCO form is given a valid first price, so the refusal can only come from the
                // entry under test.
                if (oFormType == typeof(NewOCOOrderForm))
                    Find(oForm, "textBox1").Text = "1.2";
                // "1,2x" is no number whichever decimal separator is in use.
                Find(oForm, sBox).Text = "1,2x";
                Click(oForm, "menuItem1_Click");
                // Fails after ten seconds unless a captured message box contains reject reason 0.
                // The matching text is then removed from the session's list.
                oSession.WaitForMessage(Program.m_oLocalization.arsRejectReasons[0]);
            }
        }

        [Fact]
        public void CancelWhileThePriceIsRequestedWithdrawsTheRequest()
        {
            using (StubSession oSession = new StubSession())
            {
                // false starts only the dealer and data servers.
                oSession.SignIn("1001", "demo", false);
                StubSession.WaitFor(() => Program.m_oDataServer.m_arInstruments.Count > 0, "instruments");
                using (Form oForm = Create(typeof(NewPositionForm)))
                {
                    CInstrument oInstrument = Program.m_oDataServer.GetInstrument(Find(oForm, "comboBox1").Text);
                    // With the ask zeroed, the first handler has no price and must request one.
                    // The second handler cancels while that request is pending.
                    oInstrument.fAsk = 0;
                    Click(oForm, "menuItem1_Click");
                    Click(oForm, "menuItem2_Click");
                    // The requested price still arrives after the cancel, which is what lets the
                    // test know the request was answered.
                    StubSession.WaitFor(() => oInstrument.fAsk > 0, "price");
                    // The dealer no longer holds the quote: reason 3, the price is no longer valid.
                    Program.m_oDealerServer.Buy(oInstrument, 1);
                    oSession.WaitForMessage(Program.m_oLocalization.arsRejectReasons[3]);
                }
            }
        }
    }
}
