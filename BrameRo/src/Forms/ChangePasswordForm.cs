/*
 * Shows a form where the user types a new password twice, with every label and menu text swapped
 * in from the localization singleton at construction. Both text boxes feed one check that enables
 * OK only while the entries are equal and non-empty. OK sends the account's stored password and
 * the new one to the data server, then closes the form. Cancel calls Program.Exit.
 */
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

			// Must follow InitializeComponent, since the labels and menu items only exist after
			// it; the window title and the password label share the same localized string.
			this.Text=CLocalization.Instance .sPasswordNote;
			labelAlert.Text=CLocalization.Instance .sAlert;
			labelComment.Text=CLocalization.Instance.sComent;
			labelPassword.Text=CLocalization.Instance.sPasswordNote;
			labelPasswordConfirm.Text=CLocalization.Instance.sPasswordConfim;
			menuItemOk.Text=CLocalization.Instance.sOkPwd;
			menuItemCancel.Text=CLocalization.Instance.sCancelPwdChange;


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
            this.menuItemOk = new System.Windows.Forms.MenuItem();
            this.menuItemCancel = new System.Windows.Forms.MenuItem();
            this.textBoxPwdCnfrm = new System.Windows.Forms.TextBox();
            this.textBoxPwd = new System.Windows.Forms.TextBox();
            this.labelPasswordConfirm = new System.Windows.Forms.Label();
            this.labelPassword = new System.Windows.Forms.Label();
            this.labelComment = new System.Windows.Forms.Label();
            this.labelAlert = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItemOk);
            this.mainMenu1.MenuItems.Add(this.menuItemCancel);
            
            // 
            // menuItemOk
            // 
            this.menuItemOk.Enabled = false;
            this.menuItemOk.Text = "Ok";
            this.menuItemOk.Click += new System.EventHandler(this.menuItemOk_Click);
            // 
            // menuItemCancel
            // 
            this.menuItemCancel.Text = "Cancel";
            this.menuItemCancel.Click += new System.EventHandler(this.menuItemCancel_Click);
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
            // labelPasswordConfirm
            // 
            this.labelPasswordConfirm.Font = new System.Drawing.Font("Segoe Condensed", 7F, System.Drawing.FontStyle.Bold);
            this.labelPasswordConfirm.Location = new System.Drawing.Point(0, 132);
            this.labelPasswordConfirm.Name = "labelPasswordConfirm";
            this.labelPasswordConfirm.Size = new System.Drawing.Size(173, 30);
            this.labelPasswordConfirm.Text = "Confirm password";
            // 
            // labelPassword
            // 
            this.labelPassword.Font = new System.Drawing.Font("Segoe Condensed", 7F, System.Drawing.FontStyle.Bold);
            this.labelPassword.Location = new System.Drawing.Point(0, 83);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(176, 35);
            this.labelPassword.Text = "New Password";
            // 
            // labelComment
            // 
            this.labelComment.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelComment.BackColor = System.Drawing.SystemColors.Info;
            this.labelComment.Font = new System.Drawing.Font("Segoe Condensed", 6F, System.Drawing.FontStyle.Bold);
            this.labelComment.Location = new System.Drawing.Point(0, 51);
            this.labelComment.Name = "labelComment";
            this.labelComment.Size = new System.Drawing.Size(176, 32);
            this.labelComment.Text = "You should change your password last 15 days";
            // 
            // labelAlert
            // 
            this.labelAlert.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelAlert.Font = new System.Drawing.Font("Segoe Condensed", 6F, System.Drawing.FontStyle.Bold);
            this.labelAlert.Location = new System.Drawing.Point(0, 0);
            this.labelAlert.Name = "labelAlert";
            this.labelAlert.Size = new System.Drawing.Size(176, 51);
            this.labelAlert.Text = "password lifetime more than 30 days";
            // 
            // ChangePasswordForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.textBoxPwdCnfrm);
            this.Controls.Add(this.textBoxPwd);
            this.Controls.Add(this.labelPasswordConfirm);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.labelComment);
            this.Controls.Add(this.labelAlert);
            this.Menu = this.mainMenu1;
            this.Name = "ChangePasswordForm";
            this.Text = "ChangePasswordForm";
            this.ResumeLayout(false);

		}

		#endregion
        private MainMenu mainMenu1;
        private	TextBox textBoxPwdCnfrm;
        private	TextBox textBoxPwd;
        private Label labelPasswordConfirm;
        private Label labelPassword;
        private Label labelComment;
		private Label labelAlert;
		private MenuItem menuItemOk;
		private MenuItem menuItemCancel;

		private void menuItemOk_Click(object sender, EventArgs e)
		{
		// OK is enabled only when both boxes match and are not empty, and the check here repeats
		// that.
		if (textBoxPwd.Text!="")
				{
                    // A mismatch shows the localized error and leaves the form open so the user
                    // can retype.
                    if (this.textBoxPwd.Text != this.textBoxPwdCnfrm.Text)
					{
						MessageBox.Show(Program.m_oLocalization .sErrorChangePassword );
						return ;
					}
					// The current password comes from the client's account rather than from user
					// input, so the form never asks for the old password.
					string sOldPassword=Program.m_oClient .oAccount .sPassword ;
					string sNewPassword=textBoxPwd.Text;
					// Sends the change through the data server with the account's current
					// password.
					Program.m_oDataServer.ChangePassword(sOldPassword,sNewPassword,PACKET_ID.ntChangePWDinUserSpecalCondition);
					menuItemCancel.Enabled =false;
					this.Close();
				}
		}

		private void menuItemCancel_Click(object sender, EventArgs e)
		{
			// Declining the change exits the program instead of carrying on with the old password.
			Program.Exit();
		}

		/// <summary>
		/// Keeps OK disabled until the two entries match and are not empty.
		/// </summary>
		private void textBoxPwd_TextChanged(object sender, EventArgs e)
		{
			// Testing only the confirm box's length is enough because the texts are equal here.
			// For example, "abc" and "abc" enables OK, while "" and "" or "abc" and "ab" disables
			// it.
			if (textBoxPwd.Text == textBoxPwdCnfrm.Text && textBoxPwdCnfrm.Text.Length != 0)
			{
				menuItemOk.Enabled = true;
				return;
			}
			menuItemOk.Enabled = false;
		}

		private void textBoxPwdCnfrm_TextChanged(object sender, EventArgs e)
		{
			// Editing either box re-runs the same check.
			textBoxPwd_TextChanged(sender, e);
		}
	}
}
