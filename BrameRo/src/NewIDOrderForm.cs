/*
 * Builds an If-Done request from three rows of lot, side and price on the instrument named in
 * comboBox7, and sends it through Program.m_oDealerServer.AddIDOrder. After sending, SetWaiting
 * locks the inputs until OnConfirmIDOrderReceive or OnRejectIDOrderReceive is called, or until
 * Cancel withdraws the request. The enabled state of menuItem1 doubles as the pending flag that
 * Cancel reads. Instrument lists and quote labels come from shared helpers on NewOrderForm, and
 * lots and prices are parsed with the en-US culture.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace BrameRo
{
	/// <summary>
	/// If-Done orders: an opening order and two orders that become active once it is done, all on
	/// one instrument.
	/// </summary>
	public class NewIDOrderForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ComboBox comboBox7;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.ComboBox comboBox4;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox comboBox2;
		private System.Windows.Forms.ComboBox comboBox5;
		private System.Windows.Forms.TextBox textBox2;
		private System.Windows.Forms.ComboBox comboBox3;
		private System.Windows.Forms.ComboBox comboBox6;
		private System.Windows.Forms.TextBox textBox3;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.Label CurrentBidLabel;
		private System.Windows.Forms.Label CurrentAskLabel;
		/// <summary>
		/// A fixed culture makes a dot the decimal separator whatever the device's regional
		/// settings.
		/// </summary>
		private CultureInfo m_oCulture = new CultureInfo("en-US");

		public NewIDOrderForm()
		{
			InitializeComponent();
			label8.Text = Program.m_oLocalization.sIfDoneOrders;
			label7.Text = Program.m_oLocalization.sInstrument;
			label1.Text = Program.m_oLocalization.sLot;
			label3.Text = Program.m_oLocalization.sOrderType;
			label4.Text = Program.m_oLocalization.sPrice;
			label2.Text = Program.m_oLocalization.sOpeningOrder;
			label5.Text = Program.m_oLocalization.sIfDone;
			menuItem1.Text = Program.m_oLocalization.sPlace;
			label6.Text = Program.m_oLocalization.sWaitingConfirmation;
			menuItem2.Text = Program.m_oLocalization.sCancel;
			// Index 0 selects the first entry of NewOrderForm.m_arLots and BUY in each of the
			// three rows.
			comboBox1.SelectedIndex = comboBox2.SelectedIndex = comboBox3.SelectedIndex = 0;
			comboBox4.SelectedIndex = comboBox5.SelectedIndex = comboBox6.SelectedIndex = 0;
			UpdateForm();
			// The designer leaves label6 visible, so it is hidden here and the form starts ready
			// for input with the quote labels showing.
			label6.Hide();
		}

		public void UpdateForm()
		{
			NewOrderForm.FillInstruments(comboBox7);
		}

		/// <summary>
		/// A confirm hides the form and unlocks it; a reject leaves it open for another try.
		/// </summary>
		public void OnConfirmIDOrderReceive()
		{
			this.Hide();
			SetWaiting(false);
		}

		public void OnRejectIDOrderReceive()
		{
			SetWaiting(false);
		}

		/// <summary>
		/// While the request waits for its answer the inputs are locked and the waiting label takes
		/// the place of the quote labels; a disabled menuItem1 marks the request as pending.
		/// </summary>
		private void SetWaiting(bool bWaiting)
		{
			comboBox7.Enabled = comboBox1.Enabled = comboBox2.Enabled = comboBox3.Enabled = !bWaiting;
			comboBox4.Enabled = comboBox5.Enabled = comboBox6.Enabled = !bWaiting;
			textBox1.Enabled = textBox2.Enabled = textBox3.Enabled = menuItem1.Enabled = !bWaiting;
			label6.Visible = bWaiting;
			CurrentBidLabel.Visible = CurrentAskLabel.Visible = !bWaiting;
		}

		/// <summary>
		/// The lot of a row, negative when its side is SELL (index 1).
		/// </summary>
		private float GetLot(ComboBox oLotBox, ComboBox oSideBox)
		{
			float fLot = float.Parse(oLotBox.Text, m_oCulture);
			// Example: lot text 0.5 with SELL gives -0.5; with BUY it gives 0.5.
			return oSideBox.SelectedIndex == 1 ? -fLot : fLot;
		}

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			CInstrument oInstrument = Program.m_oDataServer.GetInstrument(comboBox7.Text);
			// When GetInstrument returns null, Place does nothing and the inputs stay unlocked.
			if (oInstrument == null) return;

			// The rows go in as opening order, first If-Done order and second If-Done order, each
			// as a signed lot, followed by the three prices in the same order. A text that
			// float.Parse cannot read throws while the arguments are built, so AddIDOrder is not
			// called and the form is not locked.
			Program.m_oDealerServer.AddIDOrder(oInstrument,
				GetLot(comboBox1, comboBox4), GetLot(comboBox2, comboBox5), GetLot(comboBox3, comboBox6),
				float.Parse(textBox1.Text, NumberStyles.Float, m_oCulture),
				float.Parse(textBox2.Text, NumberStyles.Float, m_oCulture),
				float.Parse(textBox3.Text, NumberStyles.Float, m_oCulture));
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
				// This is the raw typed or selected text, which may name no known instrument.
				return comboBox7.Text;
			}
		}

		public void SetCurrentInstrumentData(CQuotesInstrument oInstrument)
		{
			NewOrderForm.SetQuoteLabels(oInstrument, CurrentBidLabel, CurrentAskLabel, label6.Visible);
		}

		private void OnInstrumentNameChanged(object sender, System.EventArgs e)
		{
			// The labels are cleared so no quote of the previous instrument stays; GetInstrument
			// gives null only for an empty name.
			CurrentBidLabel.Text = ""; CurrentAskLabel.Text = "";
			if (comboBox7.Text == "") return;
			// Quotes are looked up with both 'A' and 'B', and each result is passed to the labels
			// in turn.
			SetCurrentInstrumentData(Program.GetInstrument(comboBox7.Text, 'A'));
			SetCurrentInstrumentData(Program.GetInstrument(comboBox7.Text, 'B'));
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
			this.comboBox7 = new System.Windows.Forms.ComboBox();
			this.label7 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.comboBox4 = new System.Windows.Forms.ComboBox();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.comboBox2 = new System.Windows.Forms.ComboBox();
			this.comboBox5 = new System.Windows.Forms.ComboBox();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.comboBox3 = new System.Windows.Forms.ComboBox();
			this.comboBox6 = new System.Windows.Forms.ComboBox();
			this.textBox3 = new System.Windows.Forms.TextBox();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.label8 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.CurrentBidLabel = new System.Windows.Forms.Label();
			this.CurrentAskLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// comboBox7
			// 
			this.comboBox7.Location = new System.Drawing.Point(74, 20);
			this.comboBox7.Name = "comboBox7";
			this.comboBox7.Size = new System.Drawing.Size(83, 22);
			this.comboBox7.TabIndex = 1;
			this.comboBox7.TextChanged += new System.EventHandler(this.OnInstrumentNameChanged);
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(6, 22);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(66, 20);
			this.label7.Text = "Instrument";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(9, 43);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 16);
			this.label1.Text = "Lot";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(63, 43);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(70, 16);
			this.label3.Text = "Order type";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(136, 43);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(37, 16);
			this.label4.Text = "Price";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(3, 58);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(170, 14);
			this.label2.Text = "Opening order";
			// 
			// comboBox1
			// 
			this.comboBox1.Items.AddRange(NewOrderForm.m_arLots);
			this.comboBox1.Location = new System.Drawing.Point(1, 72);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(71, 22);
			this.comboBox1.TabIndex = 2;
			// 
			// comboBox4
			// 
			this.comboBox4.Items.Add("BUY");
			this.comboBox4.Items.Add("SELL");
			this.comboBox4.Location = new System.Drawing.Point(74, 72);
			this.comboBox4.Name = "comboBox4";
			this.comboBox4.Size = new System.Drawing.Size(50, 22);
			this.comboBox4.TabIndex = 3;
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(127, 72);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(48, 22);
			this.textBox1.TabIndex = 4;
			this.textBox1.Text = "0.0000";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(3, 96);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(170, 14);
			this.label5.Text = "If Done";
			// 
			// comboBox2
			// 
			this.comboBox2.Items.AddRange(NewOrderForm.m_arLots);
			this.comboBox2.Location = new System.Drawing.Point(1, 110);
			this.comboBox2.Name = "comboBox2";
			this.comboBox2.Size = new System.Drawing.Size(71, 22);
			this.comboBox2.TabIndex = 5;
			// 
			// comboBox5
			// 
			this.comboBox5.Items.Add("BUY");
			this.comboBox5.Items.Add("SELL");
			this.comboBox5.Location = new System.Drawing.Point(74, 110);
			this.comboBox5.Name = "comboBox5";
			this.comboBox5.Size = new System.Drawing.Size(50, 22);
			this.comboBox5.TabIndex = 6;
			// 
			// textBox2
			// 
			this.textBox2.Location = new System.Drawing.Point(127, 110);
			this.textBox2.Name = "textBox2";
			this.textBox2.Size = new System.Drawing.Size(48, 22);
			this.textBox2.TabIndex = 7;
			this.textBox2.Text = "0.0000";
			// 
			// comboBox3
			// 
			this.comboBox3.Items.AddRange(NewOrderForm.m_arLots);
			this.comboBox3.Location = new System.Drawing.Point(1, 134);
			this.comboBox3.Name = "comboBox3";
			this.comboBox3.Size = new System.Drawing.Size(71, 22);
			this.comboBox3.TabIndex = 8;
			// 
			// comboBox6
			// 
			this.comboBox6.Items.Add("BUY");
			this.comboBox6.Items.Add("SELL");
			this.comboBox6.Location = new System.Drawing.Point(74, 134);
			this.comboBox6.Name = "comboBox6";
			this.comboBox6.Size = new System.Drawing.Size(50, 22);
			this.comboBox6.TabIndex = 9;
			// 
			// textBox3
			// 
			this.textBox3.Location = new System.Drawing.Point(127, 134);
			this.textBox3.Name = "textBox3";
			this.textBox3.Size = new System.Drawing.Size(48, 22);
			this.textBox3.TabIndex = 10;
			this.textBox3.Text = "0.0000";
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem1);
			this.mainMenu1.MenuItems.Add(this.menuItem2);
			// 
			// menuItem1
			// 
			this.menuItem1.Text = "Place";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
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
			this.label8.Size = new System.Drawing.Size(163, 20);
			this.label8.Text = "If Done orders";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(19, 158);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(137, 20);
			this.label6.Text = "Waiting for confirmation...";
			// 
			// CurrentBidLabel
			// 
			this.CurrentBidLabel.Location = new System.Drawing.Point(7, 158);
			this.CurrentBidLabel.Name = "CurrentBidLabel";
			this.CurrentBidLabel.Size = new System.Drawing.Size(78, 20);
			// 
			// CurrentAskLabel
			// 
			this.CurrentAskLabel.Location = new System.Drawing.Point(91, 158);
			this.CurrentAskLabel.Name = "CurrentAskLabel";
			this.CurrentAskLabel.Size = new System.Drawing.Size(79, 20);
			// 
			// NewIDOrderForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.comboBox7);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.comboBox1);
			this.Controls.Add(this.comboBox4);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.comboBox2);
			this.Controls.Add(this.comboBox5);
			this.Controls.Add(this.textBox2);
			this.Controls.Add(this.comboBox3);
			this.Controls.Add(this.comboBox6);
			this.Controls.Add(this.textBox3);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.CurrentBidLabel);
			this.Controls.Add(this.CurrentAskLabel);
			this.Menu = this.mainMenu1;
			this.Name = "NewIDOrderForm";
			this.Text = "BrameRo";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
