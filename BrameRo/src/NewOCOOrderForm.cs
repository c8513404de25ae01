/*
 * Collects one instrument and two orders, each with a lot, a BUY or SELL direction and a price,
 * and sends them together in one AddOCOOrder call. Placing locks every input and shows the waiting
 * label. The inputs are unlocked again by OnConfirmOCOOrderReceive, by OnRejectOCOOrderReceive or
 * by Cancel. menuItem1.Enabled serves as the pending flag, and label6.Visible decides whether
 * quotes are painted. Bid and ask labels follow the selected instrument through
 * OnInstrumentNameChanged and SetCurrentInstrumentData, which also subscribes instruments that
 * aren't yet subscribed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace BrameRo
{
	public class NewOCOOrderForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ComboBox comboBox2;
		private System.Windows.Forms.ComboBox comboBox4;
		private System.Windows.Forms.TextBox textBox2;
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
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.Label CurrentBidLabel;
        private Label CurrentAskLabel;
        /// <summary>
        /// Shared by the lot and price parsing in menuItem1_Click and by the quote formatting in
        /// SetCurrentInstrumentData, so both read and write '.' as the decimal mark.
        /// </summary>
        private CultureInfo m_oCulture = new CultureInfo("en-US");

		public NewOCOOrderForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			label8.Text = Program.m_oLocalization.sOCOOrders;
			label7.Text = Program.m_oLocalization.sInstrument;
			label1.Text = Program.m_oLocalization.sLot;
			label3.Text = Program.m_oLocalization.sOrderType;
			label4.Text = Program.m_oLocalization.sPrice;
			menuItem1.Text = Program.m_oLocalization.sPlace;
			label6.Text = Program.m_oLocalization.sWaitingConfirmation;
			menuItem2.Text = Program.m_oLocalization.sCancel;
			UpdateForm();
			// This runs after UpdateForm so that the selection events cannot leave the waiting
			// label visible.
			label6.Hide();
		}

        /// <summary>
        /// Rebuilds the instrument list and resets all five boxes to their first items. Example:
        /// with 3 known instruments and 3 listed, it returns untouched. If the server now knows 4,
        /// the list is rebuilt and the boxes go back to the first instrument, lot 0.001 and BUY for
        /// both orders.
        /// </summary>
        public void UpdateForm()
        {            
            // An open form keeps its list and the user's choices: it is filled only while its list
            // differs from the known instruments.
            if (comboBox5.Items.Count > 0 && comboBox5.Items.Count == Program.m_oDataServer.m_arInstruments.Count) return;
            // The old list is dropped, and with it whatever instrument the user had chosen.
            comboBox5.Items.Clear();
            foreach (CInstrument oInstrument in Program.m_oDataServer.m_arInstruments)
            {
                comboBox5.Items.Add(oInstrument.sName);
            }
            // With no instruments, nothing is selected in the instrument box. The other four boxes
            // always have designer items, so index 0 is valid for them.
            if (Program.m_oDataServer.m_arInstruments.Count > 0) {
                // Selecting an item changes the box text, which raises OnInstrumentNameChanged and
                // loads that instrument's quotes.
                comboBox5.SelectedIndex = 0;
            }
            comboBox1.SelectedIndex = 0;
            comboBox2.SelectedIndex = 0;
            comboBox3.SelectedIndex = 0;
            comboBox4.SelectedIndex = 0;
        }

        /// <summary>
        /// On a confirm the form is hidden, not closed, and its inputs are unlocked again for the
        /// next use. A reject leaves it open so the same entries can be changed and resent.
        /// </summary>
        public void OnConfirmOCOOrderReceive()
	    {
	        this.Hide();
	        menuItem1.Enabled = true;
	        label6.Hide();
            CurrentAskLabel.Show();
            CurrentBidLabel.Show();
            textBox1.Enabled = true;
            textBox2.Enabled = true;
            comboBox1.Enabled = true;
            comboBox2.Enabled = true;
            comboBox3.Enabled = true;
            comboBox4.Enabled = true;
            comboBox5.Enabled = true;
        }
 	    public void OnRejectOCOOrderReceive()
	    {
	        // Re-enabling Place clears the pending flag, so a later Cancel closes the form instead
	        // of calling CancelRequest.
	        menuItem1.Enabled = true;
	        label6.Hide();
            CurrentAskLabel.Show();
            CurrentBidLabel.Show();
            textBox1.Enabled = true;
            textBox2.Enabled = true;
            comboBox1.Enabled = true;
            comboBox2.Enabled = true;
            comboBox3.Enabled = true;
            comboBox4.Enabled = true;
            comboBox5.Enabled = true;
	    }

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			// A name typed into the box that matches no instrument gives null here, and the click
			// then does nothing without any message.
			CInstrument oInstrument = Program.m_oDataServer.GetInstrument(comboBox5.Text);
			if (oInstrument == null) return;
			
			// Lots and prices are parsed with en-US, so "0.100" reads the same whatever the device
			// locale is. Text that won't parse is refused before any order is sent.
			if (!Program.IsNumber(comboBox1.Text) || !Program.IsNumber(comboBox2.Text) || !Program.IsNumber(textBox1.Text) || !Program.IsNumber(textBox2.Text))
			{
				// The first reject reason is reused as the message for input that isn't a number.
				MessageBox.Show(Program.m_oLocalization.arsRejectReasons[0]);
				return;
			}
			// Lots use float.Parse's default styles, which accept a thousands separator. The
			// prices below use NumberStyles.Float, which does not.
			float fLot1 = float.Parse(comboBox1.Text, m_oCulture);
			float fLot2 = float.Parse(comboBox2.Text, m_oCulture);
			
			// Index 1 is SELL, so direction travels as the lot's sign: SELL at 0.500 is sent as
			// -0.5 and BUY as +0.5.
			if (comboBox3.SelectedIndex == 1) fLot1 = -fLot1;
			if (comboBox4.SelectedIndex == 1) fLot2 = -fLot2;
			
			float fPrice1 = float.Parse(textBox1.Text, NumberStyles.Float, m_oCulture);
			float fPrice2 = float.Parse(textBox2.Text, NumberStyles.Float, m_oCulture);
			
			// No result comes back from this call. The outcome arrives later through
			// OnConfirmOCOOrderReceive or OnRejectOCOOrderReceive.
			Program.m_oDealerServer.AddOCOOrder(oInstrument, fLot1, fLot2, fPrice1, fPrice2);
	        // Until a confirm, reject or cancel arrives, a disabled Place item marks a request as
	        // pending. menuItem2_Click relies on this flag.
	        menuItem1.Enabled = false;
	        label6.Show();
    	    
	        // The quote labels sit where the waiting label is drawn, so they are hidden while it
	        // shows.
	        CurrentAskLabel.Hide();
            CurrentBidLabel.Hide();
    	    
	        // Locking the inputs keeps the values on screen equal to the ones that were sent while
	        // the request is pending.
	        textBox1.Enabled = false;
            textBox2.Enabled = false;
            comboBox1.Enabled = false;
            comboBox2.Enabled = false;
            comboBox3.Enabled = false;
            comboBox4.Enabled = false;
            comboBox5.Enabled = false;
		}

		private void menuItem2_Click(object sender, System.EventArgs e)
		{
		    // With no request pending, Cancel closes the form. Otherwise it withdraws the request
		    // and unlocks the inputs for editing.
		    if (menuItem1.Enabled)
		    {
		        Close();
		    }
		    else
		    {
		        // The inputs keep the values that were sent, so the user can edit them and place
		        // again.
		        Program.m_oDealerServer.CancelRequest();
		        menuItem1.Enabled = true;
		        label6.Hide();

		        CurrentAskLabel.Show();
		        CurrentBidLabel.Show();

		        textBox1.Enabled = true;
		        textBox2.Enabled = true;
		        comboBox1.Enabled = true;
		        comboBox2.Enabled = true;
		        comboBox3.Enabled = true;
		        comboBox4.Enabled = true;
		        comboBox5.Enabled = true;
		    }
		}
		
		/// <summary>
		/// Gives the box text as it stands, which can be a partly typed name that matches no
		/// instrument.
		/// </summary>
		public string sCurrentInstrumentName
		{
		    get
		    {
		        return comboBox5.Text;
		    }
		}

		/// <summary>
		/// Takes one quote field at a time. B or L goes to the bid label, and any other field, such
		/// as A or P, goes to the ask label. Example: fValue 1.23456 with nPrecisionDigits 4 shows
		/// "Bid: 1.2346".
		/// </summary>
		public void SetCurrentInstrumentData(CQuotesInstrument oInstrument)
		{
		    // Quotes are not painted while a request awaits confirmation, because the labels are
		    // hidden then.
		    if (!label6.Visible)
		    {
		        if (oInstrument.bIsSubscribed && oInstrument.bValidValue)
                {
                    if (oInstrument.cField == 'B' || oInstrument.cField == 'L')
	                {
	                    CurrentBidLabel.Text = "Bid: " + oInstrument.fValue.ToString("F" + oInstrument.nPrecisionDigits, m_oCulture);
	                }
	                else
	                {
	                    CurrentAskLabel.Text = "Ask: " + oInstrument.fValue.ToString("F" + oInstrument.nPrecisionDigits, m_oCulture);
	                }
                }
		    }
		    // An instrument that isn't subscribed gets both its A and B feeds requested. The main
		    // form's list is then refreshed so it shows the new subscription.
		    if (!oInstrument.bIsSubscribed)
		    {
		        Program.m_oQuotesServer.SubscribeInstrument(oInstrument.sName, 'A');
                Program.m_oQuotesServer.SubscribeInstrument(oInstrument.sName, 'B');
                Program.m_oQuotesServer.UpdateInstrumentsData();
                Program.m_oMainForm.UpdateSubscribedInstrument();
		    }
		}

        /// <summary>
        /// Bound to TextChanged, so it runs on every keystroke as well as on a selection. While a
        /// name is only partly typed, both lookups find nothing and both labels stay blank.
        /// </summary>
        private void OnInstrumentNameChanged(object sender, System.EventArgs e)
        {
            // Both labels are cleared first, so no quote from the previous instrument is left
            // showing.
            CurrentBidLabel.Text = ""; CurrentAskLabel.Text = "";

            CQuotesInstrument oInstrument = null; string sCurrentInstrumentName=comboBox5.Text;
            // The ask label takes the A field, falling back to P. The bid label takes B, falling
            // back to L. Either lookup may find nothing, and then that label stays blank.
            oInstrument = Program.GetInstrument(sCurrentInstrumentName, 'A');
            if (oInstrument == null)
            {
                oInstrument = Program.GetInstrument(sCurrentInstrumentName, 'P');
            }
            if (oInstrument != null)
            {
                // A quote that isn't yet subscribed paints nothing here. Instead it triggers the
                // subscription in SetCurrentInstrumentData.
                SetCurrentInstrumentData(oInstrument);
            }
            oInstrument = Program.GetInstrument(sCurrentInstrumentName, 'B');
            if (oInstrument == null)
            {
                oInstrument = Program.GetInstrument(sCurrentInstrumentName, 'L');
            }
            if (oInstrument != null)
            {
                SetCurrentInstrumentData(oInstrument);
            }
        
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Held components are released only on an explicit dispose. A finalizer call passes
			// false, and then only the base form cleanup runs.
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
            this.comboBox2 = new System.Windows.Forms.ComboBox();
            this.comboBox4 = new System.Windows.Forms.ComboBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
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
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.label8 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.CurrentBidLabel = new System.Windows.Forms.Label();
            this.CurrentAskLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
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
            this.comboBox2.Location = new System.Drawing.Point(1, 119);
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.Size = new System.Drawing.Size(71, 22);
            this.comboBox2.TabIndex = 8;
            // 
            // comboBox4
            // 
            this.comboBox4.Items.Add("BUY");
            this.comboBox4.Items.Add("SELL");
            this.comboBox4.Location = new System.Drawing.Point(75, 118);
            this.comboBox4.Name = "comboBox4";
            this.comboBox4.Size = new System.Drawing.Size(50, 22);
            this.comboBox4.TabIndex = 12;
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(127, 121);
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(48, 22);
            this.textBox2.TabIndex = 13;
            this.textBox2.Text = "0.0000";
            // 
            // comboBox5
            // 
            this.comboBox5.Location = new System.Drawing.Point(74, 44);
            this.comboBox5.Name = "comboBox5";
            this.comboBox5.Size = new System.Drawing.Size(83, 22);
            this.comboBox5.TabIndex = 20;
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
            this.label1.Text = "Лот";
            // 
            // comboBox1
            // 
            this.comboBox1.Items.Add("0.001");
            this.comboBox1.Items.Add("0.002");
            this.comboBox1.Items.Add("0.003");
            this.comboBox1.Items.Add("0.004");
            this.comboBox1.Items.Add("0.005");
            this.comboBox1.Items.Add("0.006");
            this.comboBox1.Items.Add("0.007");
            this.comboBox1.Items.Add("0.008");
            this.comboBox1.Items.Add("0.009");
            this.comboBox1.Items.Add("0.010");
            this.comboBox1.Items.Add("0.020");
            this.comboBox1.Items.Add("0.030");
            this.comboBox1.Items.Add("0.040");
            this.comboBox1.Items.Add("0.050");
            this.comboBox1.Items.Add("0.060");
            this.comboBox1.Items.Add("0.070");
            this.comboBox1.Items.Add("0.080");
            this.comboBox1.Items.Add("0.090");
            this.comboBox1.Items.Add("0.100");
            this.comboBox1.Items.Add("0.200");
            this.comboBox1.Items.Add("0.300");
            this.comboBox1.Items.Add("0.400");
            this.comboBox1.Items.Add("0.500");
            this.comboBox1.Items.Add("0.600");
            this.comboBox1.Items.Add("0.700");
            this.comboBox1.Items.Add("0.800");
            this.comboBox1.Items.Add("0.900");
            this.comboBox1.Items.Add("1.000");
            this.comboBox1.Items.Add("2.000");
            this.comboBox1.Items.Add("3.000");
            this.comboBox1.Items.Add("4.000");
            this.comboBox1.Items.Add("5.000");
            this.comboBox1.Items.Add("6.000");
            this.comboBox1.Items.Add("7.000");
            this.comboBox1.Items.Add("8.000");
            this.comboBox1.Items.Add("9.000");
            this.comboBox1.Items.Add("10.000");
            this.comboBox1.Location = new System.Drawing.Point(1, 94);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(71, 22);
            this.comboBox1.TabIndex = 8;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(63, 72);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(70, 20);
            this.label3.Text = "Тип ордера";
            // 
            // comboBox3
            // 
            this.comboBox3.Items.Add("BUY");
            this.comboBox3.Items.Add("SELL");
            this.comboBox3.Location = new System.Drawing.Point(74, 93);
            this.comboBox3.Name = "comboBox3";
            this.comboBox3.Size = new System.Drawing.Size(50, 22);
            this.comboBox3.TabIndex = 12;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(136, 72);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(37, 20);
            this.label4.Text = "Цена";
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(127, 95);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(48, 22);
            this.textBox1.TabIndex = 13;
            this.textBox1.Text = "0.0000";
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem2);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "Установить";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "Отмена";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // label8
            // 
            this.label8.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            this.label8.Location = new System.Drawing.Point(3, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(163, 35);
            this.label8.Text = "Взаимоотменяемые ордера";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(19, 152);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(137, 20);
            this.label6.Text = "Ждите подтверждение...";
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
            // NewOCOOrderForm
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
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.comboBox3);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.comboBox4);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboBox2);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.CurrentBidLabel);
            this.Controls.Add(this.CurrentAskLabel);
            this.Menu = this.mainMenu1;
            this.Name = "NewOCOOrderForm";
            this.Text = "BrameRo";
            this.ResumeLayout(false);

		}
		#endregion
	}
}
