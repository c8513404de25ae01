using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net.Sockets;
using BrameRo;
using BrameRo.Properties;
using CustumisationsS;

namespace BrameRo.Forms
{
	/// <summary>
	/// Forced password change; cancelling ends the program.
	/// </summary>
	public class  ChangePasswordForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		public ChangePasswordForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.Text=CLocalization.Instance .sPasswordNote;
			sAlert.Text=CLocalization.Instance .sAlert;
			sComent.Text=CLocalization.Instance.sComent;
			sPassword.Text=CLocalization.Instance.sPasswordNote;
			sPasswordConfim.Text=CLocalization.Instance.sPasswordConfim;
			sOkPwd.Text=CLocalization.Instance.sOkPwd;
			sCancel.Text=CLocalization.Instance.sCancelPwdChange;


		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>	
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.sOkPwd = new System.Windows.Forms.MenuItem();
            this.sCancel = new System.Windows.Forms.MenuItem();
            this.textBoxPwdCnfrm = new System.Windows.Forms.TextBox();
            this.textBoxPwd = new System.Windows.Forms.TextBox();
            this.sPasswordConfim = new System.Windows.Forms.Label();
            this.sPassword = new System.Windows.Forms.Label();
            this.sComent = new System.Windows.Forms.Label();
            this.sAlert = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.sOkPwd);
            this.mainMenu1.MenuItems.Add(this.sCancel);
            
            // 
            // sOkPwd
            // 
            this.sOkPwd.Enabled = false;
            this.sOkPwd.Text = "Ok";
            this.sOkPwd.Click += new System.EventHandler(this.sOkPwd_Click);
            // 
            // sCancel
            // 
            this.sCancel.Text = "Cancel";
            this.sCancel.Click += new System.EventHandler(this.sCancel_Click);
            // 
            // textBoxPwdCnfrm
            // 
            this.textBoxPwdCnfrm.BackColor = System.Drawing.SystemColors.GrayText;
            this.textBoxPwdCnfrm.Font = new System.Drawing.Font("Segoe Condensed", 8F, System.Drawing.FontStyle.Regular);
            this.textBoxPwdCnfrm.Location = new System.Drawing.Point(0, 158);
            this.textBoxPwdCnfrm.MaxLength = 20;
            this.textBoxPwdCnfrm.Name = "textBoxPwdCnfrm";
            this.textBoxPwdCnfrm.PasswordChar = '*';
            this.textBoxPwdCnfrm.Size = new System.Drawing.Size(176, 19);
            this.textBoxPwdCnfrm.TabIndex = 13;
            this.textBoxPwdCnfrm.TextChanged += new System.EventHandler(this.textBoxPwdCnfrm_TextChanged);
            // 
            // textBoxPwd
            // 
            this.textBoxPwd.BackColor = System.Drawing.SystemColors.GrayText;
            this.textBoxPwd.Font = new System.Drawing.Font("Segoe Condensed", 8F, System.Drawing.FontStyle.Regular);
            this.textBoxPwd.Location = new System.Drawing.Point(0, 109);
            this.textBoxPwd.MaxLength = 20;
            this.textBoxPwd.Name = "textBoxPwd";
            this.textBoxPwd.PasswordChar = '*';
            this.textBoxPwd.Size = new System.Drawing.Size(176, 19);
            this.textBoxPwd.TabIndex = 12;
            this.textBoxPwd.TextChanged += new System.EventHandler(this.textBoxPwd_TextChanged);
            // 
            // sPasswordConfim
            // 
            this.sPasswordConfim.Font = new System.Drawing.Font("Segoe Condensed", 7F, System.Drawing.FontStyle.Bold);
            this.sPasswordConfim.Location = new System.Drawing.Point(0, 132);
            this.sPasswordConfim.Name = "sPasswordConfim";
            this.sPasswordConfim.Size = new System.Drawing.Size(173, 30);
            this.sPasswordConfim.Text = "Confirm password";
            // 
            // sPassword
            // 
            this.sPassword.Font = new System.Drawing.Font("Segoe Condensed", 7F, System.Drawing.FontStyle.Bold);
            this.sPassword.Location = new System.Drawing.Point(0, 83);
            this.sPassword.Name = "sPassword";
            this.sPassword.Size = new System.Drawing.Size(176, 35);
            this.sPassword.Text = "New Password";
            // 
            // sComent
            // 
            this.sComent.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.sComent.BackColor = System.Drawing.SystemColors.Info;
            this.sComent.Font = new System.Drawing.Font("Segoe Condensed", 6F, System.Drawing.FontStyle.Bold);
            this.sComent.Location = new System.Drawing.Point(0, 51);
            this.sComent.Name = "sComent";
            this.sComent.Size = new System.Drawing.Size(176, 32);
            this.sComent.Text = "You should change your password last 15 days";
            // 
            // sAlert
            // 
            this.sAlert.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.sAlert.Font = new System.Drawing.Font("Segoe Condensed", 6F, System.Drawing.FontStyle.Bold);
            this.sAlert.Location = new System.Drawing.Point(0, 0);
            this.sAlert.Name = "sAlert";
            this.sAlert.Size = new System.Drawing.Size(176, 51);
            this.sAlert.Text = "password lifetime more than 30 days";
            // 
            // ChangePasswordForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.textBoxPwdCnfrm);
            this.Controls.Add(this.textBoxPwd);
            this.Controls.Add(this.sPasswordConfim);
            this.Controls.Add(this.sPassword);
            this.Controls.Add(this.sComent);
            this.Controls.Add(this.sAlert);
            this.Menu = this.mainMenu1;
            this.Name = "ChangePasswordForm";
            this.Text = "ChangePasswordForm";
            this.ResumeLayout(false);

		}

		#endregion
        private MainMenu mainMenu1;
        private	TextBox textBoxPwdCnfrm;
        private	TextBox textBoxPwd;
        private Label sPasswordConfim;
        private Label sPassword;
        private Label sComent;
		private Label sAlert;
		private MenuItem sOkPwd;
		private MenuItem sCancel;

		private void sOkPwd_Click(object sender, EventArgs e)
		{
		// OK is enabled only when both boxes match and are not empty, and the check here repeats
		// that.
		if (textBoxPwd.Text!="")
				{
                    if (this.textBoxPwd.Text != this.textBoxPwdCnfrm.Text)
					{
						MessageBox.Show(Program.m_oLocalization .sErrorChangePassword );
						return ;
					}
					string s=Program.m_oClient .oAccount .sPassword ;
					string s1=textBoxPwd.Text;
					// Sends the change through the data server with the account's current
					// password.
					Program.m_oDataServer.ChangePassword(s,s1,PACKET_ID.ntChangePWDinUserSpecalCondition);
					sCancel.Enabled =false;
					this.Close();
				}
		}

		private void sCancel_Click(object sender, EventArgs e)
		{
			// Declining the change exits the program instead of carrying on with the old password.
			Program.Exit();
		}

		/// <summary>
		/// Keeps OK disabled until the two entries match and are not empty.
		/// </summary>
		private void textBoxPwd_TextChanged(object sender, EventArgs e)
		{
			if (textBoxPwd.Text == textBoxPwdCnfrm.Text && textBoxPwdCnfrm.Text.Length != 0)
			{
				sOkPwd.Enabled = true;
				return;
			}
			sOkPwd.Enabled = false;
		}

		private void textBoxPwdCnfrm_TextChanged(object sender, EventArgs e)
		{
			textBoxPwd_TextChanged(sender, e);
		}
	}
}
