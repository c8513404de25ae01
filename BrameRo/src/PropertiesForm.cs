/*
 * Runs a small settings window with three panes: news, password change and deposit change. The
 * panes are switched from a menu, and a submenu toggles the columns of the quotes list. Each pane
 * is shown by flipping the visibility of its own controls, and all panes share one soft key,
 * menuItem2. While its text is "OK" the key closes the form; any edit relabels it with the
 * localized apply text, and a press then saves the pane whose header label is visible. The deposit
 * box filters key presses and re-validates each text change, reverting to the last accepted text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;


namespace BrameRo
{
	public class PropertiesForm : Form
	{
		/// <summary>
		/// A fixed en-US culture makes parsing and formatting always use '.', matching
		/// m_cDecimalSeparator, whatever the device culture is.
		/// </summary>
		private System.Globalization.CultureInfo m_oCulture = new System.Globalization.CultureInfo("en-US");
		private string m_sLastValidDepositText = "0";
		private char m_cDecimalSeparator = '.';
		/// <summary>
		/// Set by ChangeDepoTextBox_KeyPress before the text changes and read by Revert when that
		/// change is rejected.
		/// </summary>
		private int m_nCaretCorrection;
		/// <summary>
		/// Template items, filled once; makeQuotesViewMenu builds fresh submenu items from them on
		/// every rebuild.
		/// </summary>
		List<CMenuItem> m_arQuoteColumnItems;

		private System.ComponentModel.IContainer components;
		private MainMenu mainMenu1;
		private MenuItem menuItem1;
		private MenuItem menuItem3;
		private MenuItem menuItem4;
		private MenuItem menuItem5;
		private MenuItem menuItem6;
		private MenuItem menuItem16;
		private MenuItem menuItem2;
		private Label LoadNewsCountLabel;
		private CheckBox checkBox2;
		private CheckBox checkBox1;
		private TextBox NewsTextBox;
		private Label NewsLabel;
		private TextBox NewPassTextBox2;
		private TextBox NewPassTextBox;
		private Label NewPassLabel2;
		private TextBox OldPassTextBox;
		private Label NewPassLabel;
		private Label ChangePassLabel;
		private Label OldPassLabel;
		private TextBox ChangeDepoTextBox;
		private Label ChangeDepoLabel;

		public PropertiesForm()
		{
			InitializeComponent();
			
			Text = Program.m_oLocalization.sIDSMSettings;
			NewsLabel.Text = Program.m_oLocalization.sNews;
			LoadNewsCountLabel.Text = Program.m_oLocalization.sCountOfLoadedNews;
			ChangePassLabel.Text = Program.m_oLocalization.sPasswordChanging;
			OldPassLabel.Text = Program.m_oLocalization.sOldPassword;
			NewPassLabel.Text = Program.m_oLocalization.sNewPassword;
			NewPassLabel2.Text = Program.m_oLocalization.sConfirmNewPassword;
			ChangeDepoLabel.Text = Program.m_oLocalization.sDepositChanging;
			menuItem1.Text = Program.m_oLocalization.sMenu;
			menuItem3.Text = Program.m_oLocalization.sNews;
			menuItem4.Text = Program.m_oLocalization.sPassword;
			menuItem5.Text = Program.m_oLocalization.sDeposit;
			menuItem16.Text = Program.m_oLocalization.sQuotesView;
			fillQuotesViewMenuItems();
			makeQuotesViewMenu();
			
			menuItem3.Checked = true;
            LoadNewsCountLabel.Visible = true;        
			ChangePassLabel.Visible = false;
            OldPassLabel.Visible = false;      
			NewsLabel.Visible = true;        
			NewPassLabel.Visible = false;        
			NewPassLabel2.Visible = false;        
			ChangeDepoLabel.Visible = false;

            NewsTextBox.Visible = true;
			NewPassTextBox.Visible = false;
			NewPassTextBox2.Visible = false;            
			OldPassTextBox.Visible = false;
			ChangeDepoTextBox.Visible = false;
		    checkBox1.Visible = true;
		    checkBox2.Visible = true;        
			
			checkBox1.Checked = Program.m_config.RussianNews;
			checkBox2.Checked = Program.m_config.EnglishNews;
			NewsTextBox.Text = Program.m_config.NewsHistoryLenght.ToString();
			// m_sLastValidDepositText holds the last accepted deposit text. Reverts and change detection compare
			// against it.
			m_sLastValidDepositText = Program.m_oClient.oAccount.fDeposit.ToString("0.00",m_oCulture);
			ChangeDepoTextBox.Text = m_sLastValidDepositText;
			
            // This must come after the text and check assignments above. Those fire TextChanged
            // and CheckStateChanged handlers that relabel the key as apply, so opening the form
            // would otherwise show a pending apply.
            menuItem2.Text = "OK";

			// The two news checkboxes are offered only when Config.LanguageID is 1. The pane
			// handlers repeat this check because they set the checkboxes visible again.
			if (Config.LanguageID != 1)
			{
                checkBox1.Hide();
                checkBox2.Hide();            
			}

            // Index 2 is the third submenu entry in InitializeComponent's order (menuItem3,
            // menuItem4, menuItem5, menuItem16), so this removes the deposit entry for accounts
            // that are not atOpen.
            if (Program.m_oClient.oAccount.nType != ACCOUNT_TYPES.atOpen)
            {
                menuItem1.MenuItems.RemoveAt(2);
            }            	
		}

		/// <summary>
		/// Parses the deposit box under en-US; any parse failure yields 0 rather than an exception.
		/// </summary>
		private float NewDeposit
		{
			get
			{
				try
				{
					return float.Parse(ChangeDepoTextBox.Text, m_oCulture);
				}
				catch
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Only the three pane entries carry the radio-style check; the quote-column items keep
		/// their own checks.
		/// </summary>
		private void ClearCheckedPropertyMenu()
		{
			menuItem3.Checked = false;
			menuItem4.Checked = false;
			menuItem5.Checked = false;
		}

		/// <summary>
		/// Shows the news pane. The key is re-enabled because the password pane may have left it
		/// disabled.
		/// </summary>
		private void menuItem3_Click(object sender, EventArgs e)
		{
			ClearCheckedPropertyMenu();
			menuItem3.Checked = true;
			
            LoadNewsCountLabel.Visible = true;        
			ChangePassLabel.Visible = false;
            OldPassLabel.Visible = false;      
			NewsLabel.Visible = true;        
			NewPassLabel.Visible = false;        
			NewPassLabel2.Visible = false;        
			ChangeDepoLabel.Visible = false;

            NewsTextBox.Visible = true;
			NewPassTextBox.Visible = false;
			NewPassTextBox2.Visible = false;            
			OldPassTextBox.Visible = false;
			ChangeDepoTextBox.Visible = false;
		    checkBox1.Visible = true;
		    checkBox2.Visible = true;

		    menuItem2.Enabled = true;
			
			if (Config.LanguageID != 1)
			{
                checkBox1.Hide();
                checkBox2.Hide();            
			}
		}

		private void menuItem4_Click(object sender, EventArgs e)
		{
			ClearCheckedPropertyMenu();
			menuItem4.Checked = true;
			
            LoadNewsCountLabel.Visible = false;        
			ChangePassLabel.Visible = true;
            OldPassLabel.Visible = true;      
			NewsLabel.Visible = false;        
			NewPassLabel.Visible = true;        
			NewPassLabel2.Visible = true;        
			ChangeDepoLabel.Visible = false;

            NewsTextBox.Visible = false;
			NewPassTextBox.Visible = true;
			NewPassTextBox2.Visible = true;            
			OldPassTextBox.Visible = true;
			ChangeDepoTextBox.Visible = false;
		    checkBox1.Visible = false;
		    checkBox2.Visible = false;        

		    // A key still reading OK only closes; Apply here follows the password boxes' rule.
		    menuItem2.Enabled = menuItem2.Text == "OK" || (NewPassTextBox.Text == NewPassTextBox2.Text && NewPassTextBox2.Text.Length != 0);
		}

		/// <summary>
		/// The deposit pane has no enable rule of its own, so the key is always enabled here.
		/// </summary>
		private void menuItem5_Click(object sender, EventArgs e)
		{
			ClearCheckedPropertyMenu();
			menuItem5.Checked = true;
			
            LoadNewsCountLabel.Visible = false;        
			ChangePassLabel.Visible = false;
            OldPassLabel.Visible = false;      
			NewsLabel.Visible = false;        
			NewPassLabel.Visible = false;        
			NewPassLabel2.Visible = false;        
			ChangeDepoLabel.Visible = true;

            NewsTextBox.Visible = false;
			NewPassTextBox.Visible = false;
			NewPassTextBox2.Visible = false;            
			OldPassTextBox.Visible = false;
			ChangeDepoTextBox.Visible = true;
		    checkBox1.Visible = false;
		    checkBox2.Visible = false;        
			
            menuItem2.Enabled = true;
		}

		/// <summary>
		/// Exactly one header label is visible at a time, so the visibility tests below pick the
		/// active pane. After a save the key returns to "OK", and the next press closes the form.
		/// </summary>
		private void menuItem2_Click(object sender, EventArgs e)
		{
			if (menuItem2.Text == "OK")
			{
				Close();
				return;
			}
			if (NewsLabel.Visible)
			{
				Program.m_config.RussianNews = checkBox1.Checked;
				Program.m_config.EnglishNews = checkBox2.Checked;
				try
				{
					Program.m_config.NewsHistoryLenght = Convert.ToInt32(NewsTextBox.Text);
				}
				catch (Exception)
				{
					// Writing the box fires NewsTextBox_TextChanged, which relabels the key as
					// apply; the "OK" assignment below must follow it.
					NewsTextBox.Text = "" + Program.m_config.NewsHistoryLenght;
				}
				if (Program.m_oNewsServer != null)
				{
					Program.m_oNewsServer.OnChangeProperties();
				}
				menuItem2.Text = "OK";
				return;
			}
			
			if (ChangePassLabel.Visible)
			{
				// Normally unreachable, because NewPassTextBox_TextChanged disables the key unless
				// both new boxes match.
				if (NewPassTextBox.Text != NewPassTextBox2.Text)
				{
					MessageBox.Show(Program.m_oLocalization.sErrorChangePassword);
					return;
				}
				
				string sOldPassword = OldPassTextBox.Text;
				string sNewPassword = NewPassTextBox.Text;
				// Clearing the boxes fires their TextChanged handlers, which relabel the key and
				// disable it because the confirm box is now empty. The two lines before the return
				// undo that, so they must stay after the clearing.
				OldPassTextBox.Text = "";
				NewPassTextBox.Text = "";
				NewPassTextBox2.Text = "";
				
				Program.m_oDealerServer.ChangePassword(sOldPassword, sNewPassword, PACKET_ID.ntChangePassEx);
				
				menuItem2.Text = "OK";
			    menuItem2.Enabled = true;				
				return;
			}
			
			if (ChangeDepoLabel.Visible)
			{
				Program.m_oDataServer.ChangeDeposit(NewDeposit);
				menuItem2.Text = "OK";
			}			
		}

		/// <summary>
		/// Typing the old password re-applies the same rule, so a change there cannot enable the
		/// key while the new passwords disagree.
		/// </summary>
		private void OldPassTextBox_TextChanged(object sender, EventArgs e)
		{
			NewPassTextBox_TextChanged(sender, e);
		}

		/// <summary>
		/// Enable rule example: "abc" and "abc" enables the key; "abc" and "ab" disables it; both
		/// empty also disables it, since the length test rejects that case.
		/// </summary>
		private void NewPassTextBox_TextChanged(object sender, EventArgs e)
		{
			menuItem2.Text = Program.m_oLocalization.sApply;
			if (NewPassTextBox.Text == NewPassTextBox2.Text && NewPassTextBox2.Text.Length!=0)
			{
				menuItem2.Enabled= true;
			}
			else
			{
				menuItem2.Enabled= false;
			}
		}

		private void NewPassTextBox2_TextChanged(object sender, EventArgs e)
		{
			NewPassTextBox_TextChanged(sender,e);
		}

		/// <summary>
		/// Any edit on the news pane marks a pending save; the two checkbox handlers below do the
		/// same.
		/// </summary>
		private void NewsTextBox_TextChanged(object sender, EventArgs e)
		{
			menuItem2.Text = Program.m_oLocalization.sApply;
		}

        private void checkBox1_CheckStateChanged_1(object sender, EventArgs e)
        {
            menuItem2.Text = Program.m_oLocalization.sApply;			
        }

        private void checkBox2_CheckStateChanged_1(object sender, EventArgs e)
        {
            menuItem2.Text = Program.m_oLocalization.sApply;			
        }

		/// <summary>
		/// Toggles this column id in the config list. Sorting after an add keeps the list in
		/// ascending id order whatever order the clicks came in. The submenu is rebuilt so the
		/// check marks follow the list, and the main form's flag is raised to rebuild its quotes
		/// list.
		/// </summary>
		private void menuItemRate_Click(object sender, System.EventArgs e)
		{
			CMenuItem oItem = (CMenuItem)sender;
			if(Program.m_config.arTickListViewColumns.Contains(oItem.Id))
				Program.m_config.arTickListViewColumns.Remove(oItem.Id);
			else
			{
				Program.m_config.arTickListViewColumns.Add(oItem.Id);			
				Program.m_config.arTickListViewColumns.Sort();
			}
			makeQuotesViewMenu();
			Program.m_oMainForm.mbCreateQuotesList = true;
		}

		/// <summary>
		/// Template order here fixes the order of the quotes-view submenu entries.
		/// </summary>
		private void fillQuotesViewMenuItems()
		{
			m_arQuoteColumnItems = new List<CMenuItem>();
			
			m_arQuoteColumnItems.Add(new CMenuItem((int)CPos.cpTime,Program.m_oLocalization.sTime));
			m_arQuoteColumnItems.Add(new CMenuItem((int)CPos.cpBid,Program.m_oLocalization.sBidLast));
			m_arQuoteColumnItems.Add(new CMenuItem((int)CPos.cpAsk,Program.m_oLocalization.sAsk));
			m_arQuoteColumnItems.Add(new CMenuItem((int)CPos.cpPercent,Program.m_oLocalization.sPercent));
			m_arQuoteColumnItems.Add(new CMenuItem((int)CPos.cpPrevRate1,Program.m_oLocalization.sPrevRate1));
			m_arQuoteColumnItems.Add(new CMenuItem((int)CPos.cpPrevRate2,Program.m_oLocalization.sPrevRate2));
			m_arQuoteColumnItems.Add(new CMenuItem((int)CPos.cpMaxRateTime,Program.m_oLocalization.sMaxRateTime));
			m_arQuoteColumnItems.Add(new CMenuItem((int)CPos.cpMinRateTime,Program.m_oLocalization.sMinRateTime));
			m_arQuoteColumnItems.Add(new CMenuItem((int)CPos.cpMaxRate,Program.m_oLocalization.sMaxRate));
			m_arQuoteColumnItems.Add(new CMenuItem((int)CPos.cpMinRate,Program.m_oLocalization.sMinRate));
			m_arQuoteColumnItems.Add(new CMenuItem((int)CPos.cpOpenRate,Program.m_oLocalization.sOpenRate));
		}

		/// <summary>
		/// Every call discards the old items and builds new ones, each with its own Click handler.
		/// An item is checked exactly when its id is in arTickListViewColumns.
		/// </summary>
		private void makeQuotesViewMenu()
		{
			menuItem16.MenuItems.Clear();
			foreach (CMenuItem oTemplate in m_arQuoteColumnItems)
			{
				CMenuItem oItem = new CMenuItem(oTemplate.Id,oTemplate.Text);
				oItem.Click+=new EventHandler(menuItemRate_Click);
				if(Program.m_config.arTickListViewColumns.Contains(oTemplate.Id))
					oItem.Checked = true;
				menuItem16.MenuItems.Add(oItem);
			}
		}

		/// <summary>
		/// Digit keys after the separator are rejected once two decimals exist, counting selected
		/// text as about to be replaced. Example: text "12.34", caret after the point, no
		/// selection: 5 - 2 - 0 = 3 &gt; 2, so the key is dropped. m_nCaretCorrection records whether the
		/// key inserts (-1) or is a control key (+1), so Revert can put the caret back where it
		/// was.
		/// </summary>
		private void ChangeDepoTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// -1 when the text has no separator yet.
			int nPointIndex = ChangeDepoTextBox.Text.IndexOf(m_cDecimalSeparator);
			// The separator is always let through. A second one gives text that fails float.Parse,
			// and ChangeDepoTextBox_TextChanged then reverts it.
			if (e.KeyChar == m_cDecimalSeparator)
			{
				m_nCaretCorrection = -1;
				e.Handled = false;
				return;
			}
			if (char.IsDigit(e.KeyChar))
			{
				if (nPointIndex >= 0)
				{
					if (ChangeDepoTextBox.SelectionStart > nPointIndex)
					{
						int i = ChangeDepoTextBox.Text.Length - nPointIndex;
						i -= ChangeDepoTextBox.SelectionLength;
						if (i > 2)
						{
							e.Handled = true;
							return;
						}
					}
				}
				m_nCaretCorrection = -1;
				e.Handled = false;
				return;
			}
			if (char.IsControl(e.KeyChar))
			{
				m_nCaretCorrection = 1;
				e.Handled = false;
				return;
			}
			// Both branches drop the key, so every character that is not a separator, digit or
			// control key is rejected.
			if (!Program.IsNumber(((TextBox)sender).Text))
			{
				e.Handled = true;
				return;
			}
			e.Handled = true;
		}

		private void ChangeDepoTextBox_TextChanged(object sender, EventArgs e)
		{	
			// Setting the text re-enters this handler with "0", which then passes the checks and
			// becomes the last valid text.
			if (ChangeDepoTextBox.Text.Length == 0)
			{
				ChangeDepoTextBox.Text = "0";
				return;
			}
			try
			{
                float.Parse(ChangeDepoTextBox.Text, m_oCulture);
            }
			catch 
			{
				// Text that does not parse under the en-US culture is thrown away in favour of the
				// last accepted text held in m_sLastValidDepositText.
				Revert(ChangeDepoTextBox.SelectionStart);
				return;
			}
			int nPointIndex = ChangeDepoTextBox.Text.IndexOf(m_cDecimalSeparator);
			if (nPointIndex >= 0)
			{
				// Example: "12.345" has the point at 2 and length 6, so 6 - 2 - 1 = 3 decimals and
				// the text is reverted. This also catches pasted text that KeyPress never saw.
				int nDecimals = ChangeDepoTextBox.Text.Length - nPointIndex-1;
				if (nDecimals > 2)
				{
					Revert(ChangeDepoTextBox.SelectionStart);
					return;
				}
			}
			// Values are clamped to 0..100000, for example "150000" becomes "100000". SetNewText
			// re-enters this handler with the clamped text, which then passes and is stored as the
			// last valid text.
			if (NewDeposit < 0)
			{
				SetNewText("0");
				return;
			}
			if (NewDeposit > 100000)
			{
				SetNewText("100000");
				return;
			}
			float fOldDeposit = 0;
			try
			{
				fOldDeposit = float.Parse(m_sLastValidDepositText, m_oCulture);
			}
			catch { }
			// A real change relabels the key as apply. A change back to the old value does not
			// restore "OK".
			if (Math.Abs(fOldDeposit - NewDeposit) > float.Epsilon)
			{
				menuItem2.Text = Program.m_oLocalization.sApply;
			}
			// m_sLastValidDepositText is updated only after all checks pass, so Revert always restores text that
			// parsed and was in range.
			m_sLastValidDepositText = ChangeDepoTextBox.Text;
		}

		private void ChangeDepoTextBox_LostFocus(object sender, EventArgs e)
		{
			// Normalises to two decimals when the box loses focus, e.g. "5" becomes "5.00".
			// Unparsable text becomes "0.00". The assignment re-runs the TextChanged validation.
			ChangeDepoTextBox.Text = NewDeposit.ToString("0.00",m_oCulture);
		}

		/// <summary>
		/// Caret offset: an insertion had already moved the caret one place right, so m_nCaretCorrection
		/// of -1 moves it back. A control key such as backspace had moved it left, so +1 restores
		/// it. The result is clamped into the restored text.
		/// </summary>
		private void Revert(int selectionStart)
		{
			// Reassigning re-fires TextChanged with text that already passed every check. Example:
			// typing '5' at the end of "12.34" leaves the caret at 6; 6 - 1 = 5, which reaches the
			// length 5 and is set to 5, the end of "12.34".
			ChangeDepoTextBox.Text = m_sLastValidDepositText;
			selectionStart += m_nCaretCorrection;
			if (selectionStart >= ChangeDepoTextBox.Text.Length)
			{
				selectionStart = m_sLastValidDepositText.Length;
			}
			else if (selectionStart < 0)
			{
				selectionStart = 0;
			}
			ChangeDepoTextBox.SelectionStart = selectionStart;
		}

		/// <summary>
		/// Replaces the text but keeps the caret where it was, clamped into the new text. Example:
		/// a caret at 6 in "150000" stays at 6 in "100000".
		/// </summary>
		private void SetNewText(string text)
		{
			int selectionStart = ChangeDepoTextBox.SelectionStart;
			
			ChangeDepoTextBox.Text = text;
			if (selectionStart > text.Length)
			{
				selectionStart = text.Length;
			}
			else if (selectionStart < 0)
			{
				selectionStart = 0;
			}
			ChangeDepoTextBox.SelectionStart = selectionStart;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds all controls of every pane, with the panes overlapping in the same area because
		/// only one is visible at a time. Password and deposit controls start hidden. The built-in
		/// Russian captions are overwritten by the constructor's localized texts, except the
		/// checkbox captions.
		/// </summary>
		private void InitializeComponent()
		{
			mainMenu1 = new MainMenu();
			menuItem1 = new MenuItem();
			menuItem3 = new MenuItem();
			menuItem4 = new MenuItem();
			menuItem5 = new MenuItem();
			menuItem16 = new MenuItem();
			menuItem2 = new MenuItem();
			menuItem6 = new MenuItem();
			LoadNewsCountLabel = new Label();
			checkBox2 = new CheckBox();
			checkBox1 = new CheckBox();
			NewsTextBox = new TextBox();
			NewsLabel = new Label();
			NewPassTextBox2 = new TextBox();
			NewPassTextBox = new TextBox();
			NewPassLabel2 = new Label();
			OldPassTextBox = new TextBox();
			NewPassLabel = new Label();
			ChangePassLabel = new Label();
			OldPassLabel = new Label();
			ChangeDepoTextBox = new TextBox();
			ChangeDepoLabel = new Label();
			SuspendLayout();

			mainMenu1.MenuItems.Add(menuItem1);
			mainMenu1.MenuItems.Add(menuItem2);

			menuItem1.MenuItems.Add(menuItem3);
			menuItem1.MenuItems.Add(menuItem4);
			menuItem1.MenuItems.Add(menuItem5);
			menuItem1.MenuItems.Add(menuItem16);
			menuItem1.Text = "Меню";

			menuItem3.Text = "Новости";
			menuItem3.Click += new EventHandler(menuItem3_Click);

			menuItem4.Text = "Пароль";
			menuItem4.Click += new EventHandler(menuItem4_Click);

			menuItem5.Text = "Депозит";
			menuItem5.Click += new EventHandler(menuItem5_Click);

			menuItem16.Text = "Вид котировок";

			menuItem2.Text = "ОК";
			menuItem2.Click += new EventHandler(menuItem2_Click);

			menuItem6.Text = "";

			LoadNewsCountLabel.Location = new Point(5, 34);
			LoadNewsCountLabel.Name = "LoadNewsCountLabel";
			LoadNewsCountLabel.Size = new Size(143, 34);
			LoadNewsCountLabel.Text = "Количество загружаемых новостей";

			checkBox2.Checked = true;
			checkBox2.CheckState = CheckState.Checked;
			checkBox2.Location = new Point(3, 123);
			checkBox2.Name = "checkBox2";
			checkBox2.Size = new Size(171, 20);
			checkBox2.TabIndex = 102;
			checkBox2.Text = "Новости на английском языке";
			checkBox2.CheckStateChanged += new EventHandler(checkBox2_CheckStateChanged_1);

			checkBox1.Checked = true;
			checkBox1.CheckState = CheckState.Checked;
			checkBox1.Location = new Point(3, 100);
			checkBox1.Name = "checkBox1";
			checkBox1.Size = new Size(154, 20);
			checkBox1.TabIndex = 103;
			checkBox1.Text = "Новости на русском языке";
			checkBox1.CheckStateChanged += new EventHandler(checkBox1_CheckStateChanged_1);

			NewsTextBox.Location = new Point(6, 71);
			NewsTextBox.Name = "NewsTextBox";
			NewsTextBox.Size = new Size(43, 22);
			NewsTextBox.TabIndex = 107;
			NewsTextBox.Text = "30";
			NewsTextBox.TextChanged += new EventHandler(NewsTextBox_TextChanged);

			NewsLabel.Font = new Font("Tahoma", 11f, FontStyle.Bold);
			NewsLabel.Location = new Point(0, 8);
			NewsLabel.Name = "NewsLabel";
			NewsLabel.Size = new Size(176, 21);
			NewsLabel.Text = "Новости";
			NewsLabel.TextAlign = ContentAlignment.TopCenter;

			NewPassTextBox2.BackColor = SystemColors.InactiveBorder;
			NewPassTextBox2.Location = new Point(5, 145);
			NewPassTextBox2.MaxLength = 20;
			NewPassTextBox2.Name = "NewPassTextBox2";
			NewPassTextBox2.PasswordChar = '*';
			NewPassTextBox2.Size = new Size(167, 22);
			NewPassTextBox2.TabIndex = 116;
			NewPassTextBox2.Visible = false;
			NewPassTextBox2.TextChanged += new EventHandler(NewPassTextBox2_TextChanged);

			NewPassTextBox.BackColor = SystemColors.InactiveBorder;
			NewPassTextBox.Location = new Point(5, 97);
			NewPassTextBox.MaxLength = 20;
			NewPassTextBox.Name = "NewPassTextBox";
			NewPassTextBox.PasswordChar = '*';
			NewPassTextBox.Size = new Size(167, 22);
			NewPassTextBox.TabIndex = 115;
			NewPassTextBox.Visible = false;
			NewPassTextBox.TextChanged += new EventHandler(NewPassTextBox_TextChanged);

			NewPassLabel2.Location = new Point(5, 123);
			NewPassLabel2.Name = "NewPassLabel2";
			NewPassLabel2.Size = new Size(138, 20);
			NewPassLabel2.Text = "Новый пароль еще раз";
			NewPassLabel2.Visible = false;

			OldPassTextBox.BackColor = SystemColors.InactiveBorder;
			OldPassTextBox.Location = new Point(5, 51);
			OldPassTextBox.MaxLength = 20;
			OldPassTextBox.Name = "OldPassTextBox";
			OldPassTextBox.PasswordChar = '*';
			OldPassTextBox.Size = new Size(167, 22);
			OldPassTextBox.TabIndex = 114;
			OldPassTextBox.Visible = false;
			OldPassTextBox.TextChanged += new EventHandler(OldPassTextBox_TextChanged);

			NewPassLabel.Location = new Point(5, 77);
			NewPassLabel.Name = "NewPassLabel";
			NewPassLabel.Size = new Size(95, 20);
			NewPassLabel.Text = "Новый пароль";
			NewPassLabel.Visible = false;

			ChangePassLabel.Font = new Font("Tahoma", 11f, FontStyle.Bold);
			ChangePassLabel.Location = new Point(0, 8);
			ChangePassLabel.Name = "ChangePassLabel";
			ChangePassLabel.Size = new Size(176, 21);
			ChangePassLabel.Text = "Изменение пароля";
			ChangePassLabel.TextAlign = ContentAlignment.TopCenter;
			ChangePassLabel.Visible = false;

			OldPassLabel.Location = new Point(5, 30);
			OldPassLabel.Name = "OldPassLabel";
			OldPassLabel.Size = new Size(95, 20);
			OldPassLabel.Text = "Старый пароль";
			OldPassLabel.Visible = false;

			ChangeDepoTextBox.Location = new Point(4, 55);
			ChangeDepoTextBox.Name = "ChangeDepoTextBox";
			ChangeDepoTextBox.Size = new Size(167, 22);
			ChangeDepoTextBox.TabIndex = 122;
			ChangeDepoTextBox.Visible = false;
			ChangeDepoTextBox.TextChanged += new EventHandler(ChangeDepoTextBox_TextChanged);
			ChangeDepoTextBox.KeyPress += new KeyPressEventHandler(ChangeDepoTextBox_KeyPress);
			ChangeDepoTextBox.LostFocus += new EventHandler(ChangeDepoTextBox_LostFocus);

			ChangeDepoLabel.Font = new Font("Tahoma", 11f, FontStyle.Bold);
			ChangeDepoLabel.Location = new Point(0, 9);
			ChangeDepoLabel.Name = "ChangeDepoLabel";
			ChangeDepoLabel.Size = new Size(176, 21);
			ChangeDepoLabel.Text = "Изменение депозита";
			ChangeDepoLabel.TextAlign = ContentAlignment.TopCenter;
			ChangeDepoLabel.Visible = false;

			AutoScaleDimensions = new SizeF(96f, 96f);
			AutoScaleMode = AutoScaleMode.Dpi;
			AutoScroll = true;
			ClientSize = new Size(176, 180);
			Controls.Add(LoadNewsCountLabel);
			Controls.Add(checkBox2);
			Controls.Add(NewsTextBox);
			Controls.Add(NewPassTextBox2);
			Controls.Add(NewPassLabel2);
			Controls.Add(NewPassLabel);
			Controls.Add(ChangeDepoLabel);
			Controls.Add(checkBox1);
			Controls.Add(OldPassTextBox);
			Controls.Add(NewsLabel);
			Controls.Add(ChangePassLabel);
			Controls.Add(OldPassLabel);
			Controls.Add(ChangeDepoTextBox);
			Controls.Add(NewPassTextBox);
			Menu = mainMenu1;
			Name = "PropertiesForm";
			Text = "Настройки";
			ResumeLayout(false);
		}

        /// <summary>
        /// A menu item carrying an integer Id, set from a CPos value, so menuItemRate_Click can
        /// tell which column was clicked.
        /// </summary>
        private class CMenuItem : System.Windows.Forms.MenuItem
        {
            public CMenuItem(int aiId, string asName)
            {
                miId = aiId;
                Text = asName;
            }
            private int miId;
            public int Id
            {
                get { return miId; }
                set { miId = value; }
            }
		}
	}
}
