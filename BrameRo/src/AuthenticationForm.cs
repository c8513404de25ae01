/*
 * Collects an account name and password for sign-in and reports the result through
 * Program.m_oAuthentificationFormEndDialogEvent. The constructor fills the labels from
 * Program.m_oLocalization, the logo from the customisation pictures and the login box from
 * Program.m_config.Login. OK copies the entered text into sLogin and sPassword, sets bOKStatus,
 * locks the inputs, shows the connecting label and sets the event. Closing before OK sets the same
 * event with bOKStatus still false, so that flag is what separates the two outcomes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using CustumisationsS;

namespace BrameRo
{
    /// <summary>
    /// Sign-in window. It runs on its own thread; OK or Cancel sets
    /// Program.m_oAuthentificationFormEndDialogEvent, and after OK the window stays up, showing
    /// that it connects, until Main closes it.
    /// </summary>
    public class AuthenticationForm : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.TextBox textBox2;
        private MainMenu mainMenu1;
        private MenuItem menuItem1;
        private MenuItem menuItem2;

        /// <summary>
        /// True only after OK. AuthenticationForm_Closing reads it to decide whether closing must
        /// still set the event.
        /// </summary>
        public bool bOKStatus = false;
        public string sLogin = "";
        public string sPassword = "";

        //---
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        //---
        private void InitializeComponent()
        {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(8, 4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(160, 48);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 58);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(160, 18);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(8, 76);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(160, 21);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 102);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(160, 18);
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(8, 120);
            this.textBox2.Name = "textBox2";
            this.textBox2.PasswordChar = '*';
            this.textBox2.Size = new System.Drawing.Size(160, 21);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(8, 150);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(160, 20);
            this.label3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.label3.Visible = false;
            //
            // mainMenu1
            //
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem2);
            this.menuItem1.Text = "OK";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // AuthenticationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.label3);
            this.Menu = this.mainMenu1;
            this.Name = "AuthenticationForm";
            this.Text = "BrameRo";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.AuthenticationForm_Closing);
            this.ResumeLayout(false);
        }
        //---
        public AuthenticationForm()
        {
            InitializeComponent();

            label1.Text = Program.m_oLocalization.sAccount;
            label2.Text = Program.m_oLocalization.sPassword;
            label3.Text = Program.m_oLocalization.sConnecting;
            menuItem2.Text = Program.m_oLocalization.sCancel;
            pictureBox1.Image = Image.FromStream(Program.ApplicationCustumisation.GetPict(Custumisation.PictName.BigLogo));
            // Only the account name is prefilled; the password box starts empty every time.
            textBox1.Text = Program.m_config.Login;
        }

        private void menuItem1_Click(object sender, EventArgs e)
        {
            // The flag and both texts are stored before the event is set, so they are already in
            // place when the waiting side wakes.
            bOKStatus = true;
            sLogin = textBox1.Text;
            sPassword = textBox2.Text;
            label3.Show();
            textBox1.Enabled = false;
            textBox2.Enabled = false;
            menuItem1.Enabled = false;
            // Cancel is disabled as well, so it cannot close the window while the connecting label
            // shows.
            menuItem2.Enabled = false;
            Program.m_oAuthentificationFormEndDialogEvent.Set();
        }

        private void menuItem2_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void AuthenticationForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closed by Cancel or by the window's own button before OK: Main ends the program.
            if (!bOKStatus)
            {
                // Guarded by bOKStatus, so a close after OK does not set the event a second time.
                Program.m_oAuthentificationFormEndDialogEvent.Set();
            }
        }
    }
}
