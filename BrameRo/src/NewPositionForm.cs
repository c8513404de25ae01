/*
 * Dialog for a market deal: the user picks an instrument and lot, requests a price, and then has a
 * limited time to buy or sell at the quoted ask and bid. The two menu items act as a state
 * machine; their current texts decide whether menuItem1 requests a quote or buys and whether
 * menuItem2 cancels or sells. OnPriceReceive switches to the quote view and starts a timer whose
 * tick, like a buy, a sell or cancelling a pending request, restores the request view through
 * ResetButtonState. While no quote is shown, SetCurrentInstrumentData keeps live bid and ask
 * labels current and subscribes to the instrument's quotes when needed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace BrameRo
{
	/// <summary>
	/// Summary description for NewPositionForm.
	/// </summary>
	public class NewPositionForm : System.Windows.Forms.Form
	{
		#region Variables
		System.ComponentModel.IContainer components;
		private MainMenu mainMenu1;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.ComboBox comboBox2;
		private Timer m_oRequestValidTimer;
		private Label label3;
		private MenuItem menuItem1;
		private MenuItem menuItem2;
		private PictureBox pictureBox2;
		private PictureBox pictureBox1;
		private Label label4;
		private Label label5;
		private Label CurrentBidLabel;
		private Label CurrentAskLabel;
        private Label label1;
        private Label label2;
		
		/// <summary>
		/// Fixed US culture, so lot text such as 0.001 parses with a dot and prices are formatted
		/// the same way whatever the device culture.
		/// </summary>
		CultureInfo m_oCulture= new CultureInfo("en-US");
		#endregion
		

		#region NewPositionForm
		/// <summary>
		/// Replaces the designer's texts with localized ones, fills the lists and starts in request
		/// view with the quote widgets hidden.
		/// </summary>
		public NewPositionForm()
		{
			InitializeComponent();

			label3.Text = Program.m_oLocalization.sDeal;
			label1.Text = Program.m_oLocalization.sInstrument;
			label2.Text = Program.m_oLocalization.sLot;
			menuItem1.Text = Program.m_oLocalization.sRequestPrice;
			menuItem2.Text = Program.m_oLocalization.sCancel;

			UpdateForm();

			//Форма рыночной сделки
			pictureBox1.Hide();
			pictureBox2.Hide();
			label4.Hide();
			label5.Hide();
		}
		#endregion
		
		
		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion

		#region InitializeComponent
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BrameRo.NewPositionForm));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBox2 = new System.Windows.Forms.ComboBox();
            this.m_oRequestValidTimer = new System.Windows.Forms.Timer();
            this.label3 = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.CurrentBidLabel = new System.Windows.Forms.Label();
            this.CurrentAskLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem2);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "Запрос";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "Отмена";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 55);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(61, 20);
            this.label1.Text = "Instrument";
            // 
            // comboBox1
            // 
            this.comboBox1.Location = new System.Drawing.Point(75, 53);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(87, 22);
            this.comboBox1.TabIndex = 1;
            this.comboBox1.TextChanged += new System.EventHandler(this.OnInstrumentNameChanged);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 83);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(61, 20);
            this.label2.Text = "Lot";
            // 
            // comboBox2
            // 
            this.comboBox2.Items.Add("0.001");
            this.comboBox2.Items.Add("0.002");
            this.comboBox2.Items.Add("0.003");
            this.comboBox2.Items.Add("0.004");
            this.comboBox2.Items.Add("0.005");
            this.comboBox2.Items.Add("0.006");
            this.comboBox2.Items.Add("0.007");
            this.comboBox2.Items.Add("0.008");
            this.comboBox2.Items.Add("0.009");
            this.comboBox2.Items.Add("0.010");
            this.comboBox2.Items.Add("0.020");
            this.comboBox2.Items.Add("0.030");
            this.comboBox2.Items.Add("0.040");
            this.comboBox2.Items.Add("0.050");
            this.comboBox2.Items.Add("0.060");
            this.comboBox2.Items.Add("0.070");
            this.comboBox2.Items.Add("0.080");
            this.comboBox2.Items.Add("0.090");
            this.comboBox2.Items.Add("0.100");
            this.comboBox2.Items.Add("0.200");
            this.comboBox2.Items.Add("0.300");
            this.comboBox2.Items.Add("0.400");
            this.comboBox2.Items.Add("0.500");
            this.comboBox2.Items.Add("0.600");
            this.comboBox2.Items.Add("0.700");
            this.comboBox2.Items.Add("0.800");
            this.comboBox2.Items.Add("0.900");
            this.comboBox2.Items.Add("1.000");
            this.comboBox2.Items.Add("2.000");
            this.comboBox2.Items.Add("3.000");
            this.comboBox2.Items.Add("4.000");
            this.comboBox2.Items.Add("5.000");
            this.comboBox2.Items.Add("6.000");
            this.comboBox2.Items.Add("7.000");
            this.comboBox2.Items.Add("8.000");
            this.comboBox2.Items.Add("9.000");
            this.comboBox2.Items.Add("10.000");
            this.comboBox2.Location = new System.Drawing.Point(75, 81);
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.Size = new System.Drawing.Size(87, 22);
            this.comboBox2.TabIndex = 1;
            // 
            // m_oRequestValidTimer
            // 
            this.m_oRequestValidTimer.Tick += new System.EventHandler(this.RequestValidCallback);
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            this.label3.Location = new System.Drawing.Point(57, 14);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(63, 21);
            this.label3.Text = "Сделка";
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new System.Drawing.Point(99, 159);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(15, 9);
            this.pictureBox2.Visible = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(12, 159);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(15, 9);
            this.pictureBox1.Visible = false;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(33, 157);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(54, 23);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(120, 157);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(50, 23);
            // 
            // CurrentBidLabel
            // 
            this.CurrentBidLabel.Location = new System.Drawing.Point(7, 122);
            this.CurrentBidLabel.Name = "CurrentBidLabel";
            this.CurrentBidLabel.Size = new System.Drawing.Size(78, 34);
            // 
            // CurrentAskLabel
            // 
            this.CurrentAskLabel.Location = new System.Drawing.Point(91, 122);
            this.CurrentAskLabel.Name = "CurrentAskLabel";
            this.CurrentAskLabel.Size = new System.Drawing.Size(79, 34);
            // 
            // NewPositionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.CurrentBidLabel);
            this.Controls.Add(this.CurrentAskLabel);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.comboBox2);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.label1);
            this.Menu = this.mainMenu1;
            this.Name = "NewPositionForm";
            this.Text = "BrameRo";
            this.ResumeLayout(false);

		}
		#endregion

		#region UpdateForm
		/// <summary>
		/// The list is filled only while it differs from the known instruments, so an open form
		/// keeps the user's choices. Lot index 0 is "0.001", the smallest size offered.
		/// </summary>
		public void UpdateForm()
		{
			// Only the count is compared, so a list with the same number of names is kept as it
			// is.
			if (comboBox1.Items.Count > 0 && comboBox1.Items.Count == Program.m_oDataServer.m_arInstruments.Count) return;
			comboBox1.Items.Clear();
			foreach (CInstrument oInstrument in Program.m_oDataServer.m_arInstruments)
			{
				comboBox1.Items.Add(oInstrument.sName);
			}
			if(Program.m_oDataServer.m_arInstruments.Count>0)
			{
				comboBox1.SelectedIndex = 0;
			}
			// Every refill also resets the lot to the first item.
			comboBox2.SelectedIndex = 0;
		}
		#endregion

		#region OnPriceReceive
		public void OnPriceReceive()
		{
			CInstrument oInstrument = Program.m_oDataServer.GetInstrument(comboBox1.Text);
			
			comboBox1.Enabled = false;
			comboBox2.Enabled = false;

			CurrentAskLabel.Hide();
			CurrentBidLabel.Hide();

			label4.Show();
			label5.Show();
			// Ask goes to label4 and bid to label5; with 4 precision digits the format is F4,
			// giving text such as 1.2345.
			label4.Text = oInstrument.fAsk.ToString("F"+oInstrument.nPrecisionDigits.ToString(), m_oCulture);
			label5.Text = oInstrument.fBid.ToString("F"+oInstrument.nPrecisionDigits.ToString(), m_oCulture);

			// menuItem1 turns from the request item into Buy and menuItem2 from Cancel into Sell;
			// the click handlers branch on these texts.
			menuItem1.Enabled = true;
			menuItem1.Text = Program.m_oLocalization.sBuy;
			menuItem2.Text = Program.m_oLocalization.sSell;

			// The quote's validity is given in seconds; 5 becomes a 5000 ms interval.
			m_oRequestValidTimer.Interval = oInstrument.nValidTime*1000;
			m_oRequestValidTimer.Enabled = true;

			pictureBox1.Show();
			pictureBox2.Show();
		}
		#endregion

		#region RequestValidCallback
		/// <summary>
		/// The first tick means the quote has expired; the timer is stopped so it acts only once.
		/// </summary>
		public void RequestValidCallback(object sender, EventArgs e)
		{
			ResetButtonState();

			m_oRequestValidTimer.Enabled = false;
		}
		#endregion

		#region ResetButtonState
		/// <summary>
		/// Undoes OnPriceReceive: live labels shown, quote widgets hidden, lists unlocked and the
		/// menu texts set back to request and cancel.
		/// </summary>
		private void ResetButtonState()
		{		
			CurrentAskLabel.Show();
			CurrentBidLabel.Show();

			menuItem1.Text = Program.m_oLocalization.sRequestPrice;
			menuItem1.Enabled = true;

			comboBox1.Enabled = true;
			comboBox2.Enabled = true;

			menuItem2.Text = Program.m_oLocalization.sCancel;

			//Форма рыночной сделки
			pictureBox1.Hide();
			pictureBox2.Hide();
			label4.Hide();
			label5.Hide();
		}
		#endregion

		#region SetPositionAsDefault
		/// <summary>
		/// 
		/// </summary>
		/// <param name="oPosition"></param>
		public void SetPositionAsDefault(CPosition oPosition)
		{
			// A changed text raises TextChanged, which refreshes the live bid and ask for this
			// instrument.
			comboBox1.Text = oPosition.oInstrument.sName;
			// The lot's sign is dropped, and the text uses the form's culture so menuItem1_Click
			// can parse it back.
			comboBox2.Text = Math.Abs(oPosition.fLot).ToString(m_oCulture);
		}
		#endregion

		#region menuItem1_Click
		private void menuItem1_Click(object sender, EventArgs e)
		{
			CInstrument oInstrument;
			float fLot;

			// Text still equal to the request caption means no quote is showing, so one is
			// requested; otherwise the item reads Buy.
			if(menuItem1.Text==Program.m_oLocalization.sRequestPrice)
			{
				oInstrument = Program.m_oDataServer.GetInstrument(comboBox1.Text);
				if(oInstrument==null)
				{
					return;
				}
				// A lot that won't parse is refused here; Buy and Sell read the same locked text.
				if(!Program.IsNumber(comboBox2.Text))
				{
					MessageBox.Show(Program.m_oLocalization.arsRejectReasons[0]);
					return;
				}

				comboBox1.Enabled = false;
				comboBox2.Enabled = false;

				menuItem1.Enabled = false;

				fLot = float.Parse(comboBox2.Text, m_oCulture);

				Program.m_oDealerServer.RequestQuote(oInstrument, fLot);
			}
			else
			{
				// Stops the expiry timer and returns the form to request view before the buy is
				// sent and the form closes.
				m_oRequestValidTimer.Enabled = false;

				ResetButtonState();

				oInstrument = Program.m_oDataServer.GetInstrument(comboBox1.Text);
				if(oInstrument==null)
				{
					return;
				}

				fLot = float.Parse(comboBox2.Text, m_oCulture);

				Program.m_oDealerServer.Buy(oInstrument, fLot);

				Close();
			}
		}
		#endregion

		#region menuItem2_Click
		private void menuItem2_Click(object sender, EventArgs e)
		{
			//Cancel
			if(menuItem2.Text==Program.m_oLocalization.sCancel)
			{
				// With no request pending Cancel closes the form. menuItem1 is disabled while a
				// request is pending, and Cancel then withdraws it.
				if(menuItem1.Enabled)
				{
					Close();
				}
				else
				{
					m_oRequestValidTimer.Enabled = false;

					ResetButtonState();
					Program.m_oDealerServer.CancelRequest();
				}				
			}
			//Market
			else
			{
				m_oRequestValidTimer.Enabled = false;
				
				ResetButtonState();
				
				CInstrument oInstrument = Program.m_oDataServer.GetInstrument(comboBox1.Text);
				if(oInstrument==null)
				{
					return;
				}

				float fLot = float.Parse(comboBox2.Text, m_oCulture);

				Program.m_oDealerServer.Sell(oInstrument, fLot);

				Close();
			}
		}
		#endregion

		#region sCurrentInstrumentName
		public string sCurrentInstrumentName{
			get {
				return comboBox1.Text;
			}
		}
		#endregion
		
		#region SetCurrentInstrumentData
		public void SetCurrentInstrumentData(CQuotesInstrument oInstrument)
		{
			// While label4 is visible a quote is on screen, so live prices are not written over
			// it; the subscription check below still runs.
			if(!label4.Visible)
			{
				if(oInstrument.bIsSubscribed && oInstrument.bValidValue)
				{
					// Fields 'B' and 'L' update the bid label; every other field, such as 'A' or
					// 'P', updates the ask label.
					if(oInstrument.cField=='B' || oInstrument.cField=='L')
					{
						CurrentBidLabel.Text = @"Bid: "+oInstrument.fValue.ToString("F"+oInstrument.nPrecisionDigits.ToString(),m_oCulture);
					}
					else
					{
						CurrentAskLabel.Text =@"Ask: "+oInstrument.fValue.ToString("F"+oInstrument.nPrecisionDigits.ToString(), m_oCulture);;
					}
				}
			}

			// An unsubscribed instrument gets ask and bid subscriptions, a quotes refresh and a
			// main-form update; this call shows no price for it, since the label update above
			// requires bIsSubscribed.
			if(!oInstrument.bIsSubscribed)
			{
				//Запрашиваем цены для данного инструмента в CurrentBidLabel и CurrentAskLabel
				Program.m_oQuotesServer.SubscribeInstrument(oInstrument.sName, 'A');
				Program.m_oQuotesServer.SubscribeInstrument(oInstrument.sName, 'B');

				Program.m_oQuotesServer.UpdateInstrumentsData();

				Program.m_oMainForm.UpdateSubscribedInstrument();
			}
		}
		#endregion

		#region OnInstrumentNameChanged
		private void OnInstrumentNameChanged(object sender, EventArgs e)
		{
			// Old prices are cleared first, so a name with no quotes leaves both labels blank.
			CurrentBidLabel.Text = "";
			CurrentAskLabel.Text = "";
			
			CQuotesInstrument oInstrument = null;
			
			// Ask comes from field 'A', or from 'P' when there is no 'A' entry; bid below comes
			// from 'B', or from 'L'.
			oInstrument = Program.GetInstrument(sCurrentInstrumentName, 'A');
			if(oInstrument==null)
			{
				oInstrument = Program.GetInstrument(sCurrentInstrumentName, 'P');
			}
			if(oInstrument!=null)
			{
				SetCurrentInstrumentData(oInstrument);
			}
			
			oInstrument = Program.GetInstrument(sCurrentInstrumentName, 'B');
			if(oInstrument==null)
			{
				oInstrument = Program.GetInstrument(sCurrentInstrumentName, 'L');
			}
			if(oInstrument!=null)
			{
				SetCurrentInstrumentData(oInstrument);
			}			
		}
		#endregion
	}
}
