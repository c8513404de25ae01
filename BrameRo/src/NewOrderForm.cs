using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace BrameRo
{
	/// <summary>
	/// Pending order: a new one is placed, or the order handed to SetOrderAsDefault is changed or
	/// removed.
	/// </summary>
	public class NewOrderForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ComboBox comboBox5;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox comboBox3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.Label CurrentBidLabel;
		private System.Windows.Forms.Label CurrentAskLabel;
		private CultureInfo m_oCulture = new CultureInfo("en-US");
		/// <summary>
		/// The order being changed or removed; null while a new one is placed.
		/// </summary>
		private COrder m_oOrder;

		/// <summary>
		/// The lot sizes the lot boxes of the order forms offer.
		/// </summary>
		internal static readonly object[] m_arLots = new object[] {
			"0.001", "0.002", "0.003", "0.004", "0.005", "0.006", "0.007", "0.008", "0.009",
			"0.010", "0.020", "0.030", "0.040", "0.050", "0.060", "0.070", "0.080", "0.090",
			"0.100", "0.200", "0.300", "0.400", "0.500", "0.600", "0.700", "0.800", "0.900",
			"1.000", "2.000", "3.000", "4.000", "5.000", "6.000", "7.000", "8.000", "9.000", "10.000"};

		public NewOrderForm()
		{
			InitializeComponent();
			label8.Text = Program.m_oLocalization.sOrder;
			label7.Text = Program.m_oLocalization.sInstrument;
			label1.Text = Program.m_oLocalization.sLot;
			label3.Text = Program.m_oLocalization.sOrderType;
			label4.Text = Program.m_oLocalization.sPrice;
			menuItem1.Text = Program.m_oLocalization.sPlace;
			menuItem3.Text = Program.m_oLocalization.sRemove;
			label6.Text = Program.m_oLocalization.sWaitingConfirmation;
			menuItem2.Text = Program.m_oLocalization.sCancel;
			comboBox1.SelectedIndex = 0;
			comboBox3.SelectedIndex = 0;
			UpdateForm();
			label6.Hide();
		}

		public void UpdateForm()
		{
			FillInstruments(comboBox5);
		}

		/// <summary>
		/// Fills an order form's instrument list while it differs from the known instruments, so
		/// an open form keeps the user's choices.
		/// </summary>
		internal static void FillInstruments(ComboBox oInstruments)
		{
			if (oInstruments.Items.Count > 0 && oInstruments.Items.Count == Program.m_oDataServer.m_arInstruments.Count) return;
			oInstruments.Items.Clear();
			foreach (CInstrument oInstrument in Program.m_oDataServer.m_arInstruments)
			{
				oInstruments.Items.Add(oInstrument.sName);
			}
			if (oInstruments.Items.Count > 0)
			{
				oInstruments.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// With an order, the form shows it and offers Change and Remove; with null it places a new
		/// one.
		/// </summary>
		public void SetOrderAsDefault(COrder oOrder)
		{
			m_oOrder = oOrder;
			if (oOrder == null) return;
			comboBox5.Text = oOrder.oInstrument.sName;
			comboBox1.Text = Math.Abs(oOrder.fLot).ToString("F3", m_oCulture);
			comboBox3.SelectedIndex = oOrder.fLot < 0 ? 1 : 0;
			textBox1.Text = oOrder.fCorrectPrice.ToString("F" + oOrder.oInstrument.nPrecisionDigits, m_oCulture);
			menuItem1.Text = Program.m_oLocalization.sChange;
			menuItem3.Visible = true;
		}

		/// <summary>
		/// A confirm hides the form and unlocks it; a reject leaves it open for another try.
		/// </summary>
		public void OnConfirmOrderReceive()
		{
			this.Hide();
			SetWaiting(false);
		}

		public void OnRejectOrderReceive()
		{
			SetWaiting(false);
		}

		/// <summary>
		/// While a request waits for its answer the inputs are locked and the waiting label takes
		/// the place of the quote labels; a disabled menuItem1 marks the request as pending.
		/// </summary>
		private void SetWaiting(bool bWaiting)
		{
			comboBox5.Enabled = comboBox1.Enabled = comboBox3.Enabled = textBox1.Enabled = !bWaiting;
			menuItem1.Enabled = menuItem3.Enabled = !bWaiting;
			label6.Visible = bWaiting;
			CurrentBidLabel.Visible = CurrentAskLabel.Visible = !bWaiting;
		}

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			CInstrument oInstrument = Program.m_oDataServer.GetInstrument(comboBox5.Text);
			if (oInstrument == null) return;

			float fLot = float.Parse(comboBox1.Text, m_oCulture);
			if (!Program.m_oDataServer.IsLotValid(fLot))
			{
				MessageBox.Show(string.Format(m_oCulture, Program.m_oLocalization.sInvalidLot, Program.m_oDataServer.m_fMinLot, Program.m_oDataServer.m_fMaxLot));
				return;
			}
			// Index 1 is SELL, which travels as a negative lot.
			if (comboBox3.SelectedIndex == 1) fLot = -fLot;
			float fPrice = float.Parse(textBox1.Text, NumberStyles.Float, m_oCulture);

			if (m_oOrder == null)
			{
				Program.m_oDealerServer.AddOrder(oInstrument, fLot, fPrice);
			}
			else
			{
				Program.m_oDealerServer.ReplaceOrder(m_oOrder, oInstrument, fLot, fPrice);
			}
			SetWaiting(true);
		}

		private void menuItem3_Click(object sender, System.EventArgs e)
		{
			Program.m_oDealerServer.DelOrder(m_oOrder);
			SetWaiting(true);
		}

		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			// With no request pending, Cancel closes the form. Otherwise it withdraws the request
			// and unlocks the inputs.
			if (menuItem1.Enabled)
			{
				Close();
			}
			else
			{
				Program.m_oDealerServer.CancelRequest();
				SetWaiting(false);
			}
		}

		public string sCurrentInstrumentName
		{
			get
			{
				return comboBox5.Text;
			}
		}

		public void SetCurrentInstrumentData(CQuotesInstrument oInstrument)
		{
			SetQuoteLabels(oInstrument, CurrentBidLabel, CurrentAskLabel, label6.Visible);
		}

		/// <summary>
		/// Paints a tick into the bid or the ask label of an order form, unless a request is
		/// pending, and subscribes both sides of an instrument that isn't subscribed yet.
		/// </summary>
		internal static void SetQuoteLabels(CQuotesInstrument oInstrument, Label oBidLabel, Label oAskLabel, bool bWaiting)
		{
			if (!bWaiting && oInstrument.bIsSubscribed && oInstrument.bValidValue)
			{
				string sValue = oInstrument.fValue.ToString("F" + oInstrument.nPrecisionDigits, new CultureInfo("en-US"));
				if (oInstrument.cField == 'B' || oInstrument.cField == 'L')
				{
					oBidLabel.Text = "Bid: " + sValue;
				}
				else
				{
					oAskLabel.Text = "Ask: " + sValue;
				}
			}
			if (!oInstrument.bIsSubscribed)
			{
				Program.m_oQuotesServer.SubscribeInstrument(oInstrument.sName, 'A');
				Program.m_oQuotesServer.SubscribeInstrument(oInstrument.sName, 'B');
				Program.m_oQuotesServer.UpdateInstrumentsData();
				Program.m_oMainForm.UpdateSubscribedInstrument();
			}
		}

		private void OnInstrumentNameChanged(object sender, System.EventArgs e)
		{
			// The labels are cleared so no quote of the previous instrument stays; GetInstrument
			// gives null only for an empty name.
			CurrentBidLabel.Text = ""; CurrentAskLabel.Text = "";
			if (comboBox5.Text == "") return;
			SetCurrentInstrumentData(Program.GetInstrument(comboBox5.Text, 'A'));
			SetCurrentInstrumentData(Program.GetInstrument(comboBox5.Text, 'B'));
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.comboBox5 = new System.Windows.Forms.ComboBox();
			this.label7 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.comboBox3 = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.label8 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.CurrentBidLabel = new System.Windows.Forms.Label();
			this.CurrentAskLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// comboBox5
			// 
			this.comboBox5.Location = new System.Drawing.Point(74, 44);
			this.comboBox5.Name = "comboBox5";
			this.comboBox5.Size = new System.Drawing.Size(83, 22);
			this.comboBox5.TabIndex = 1;
			this.comboBox5.TextChanged += new System.EventHandler(this.OnInstrumentNameChanged);
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(6, 46);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(66, 20);
			this.label7.Text = "Instrument";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(9, 72);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 20);
			this.label1.Text = "Lot";
			// 
			// comboBox1
			// 
			this.comboBox1.Items.AddRange(m_arLots);
			this.comboBox1.Location = new System.Drawing.Point(1, 94);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(71, 22);
			this.comboBox1.TabIndex = 2;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(63, 72);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(70, 20);
			this.label3.Text = "Order type";
			// 
			// comboBox3
			// 
			this.comboBox3.Items.Add("BUY");
			this.comboBox3.Items.Add("SELL");
			this.comboBox3.Location = new System.Drawing.Point(74, 93);
			this.comboBox3.Name = "comboBox3";
			this.comboBox3.Size = new System.Drawing.Size(50, 22);
			this.comboBox3.TabIndex = 3;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(136, 72);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(37, 20);
			this.label4.Text = "Price";
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(127, 95);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(48, 22);
			this.textBox1.TabIndex = 4;
			this.textBox1.Text = "0.0000";
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			this.mainMenu1.MenuItems.Add(this.menuItem3);
			this.mainMenu1.MenuItems.Add(this.menuItem2);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "Place";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Text = "Remove";
			this.menuItem3.Visible = false;
			this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Text = "Cancel";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// label8
			// 
			this.label8.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.label8.Location = new System.Drawing.Point(3, 0);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(163, 35);
			this.label8.Text = "Order";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(19, 152);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(137, 20);
			this.label6.Text = "Waiting for confirmation...";
			// 
			// CurrentBidLabel
			// 
			this.CurrentBidLabel.Location = new System.Drawing.Point(7, 152);
			this.CurrentBidLabel.Name = "CurrentBidLabel";
			this.CurrentBidLabel.Size = new System.Drawing.Size(78, 28);
			// 
			// CurrentAskLabel
			// 
			this.CurrentAskLabel.Location = new System.Drawing.Point(91, 152);
			this.CurrentAskLabel.Name = "CurrentAskLabel";
			this.CurrentAskLabel.Size = new System.Drawing.Size(79, 28);
			// 
			// NewOrderForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.comboBox5);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.comboBox3);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.comboBox1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.CurrentBidLabel);
			this.Controls.Add(this.CurrentAskLabel);
			this.Menu = this.mainMenu1;
			this.Name = "NewOrderForm";
			this.Text = "BrameRo";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
