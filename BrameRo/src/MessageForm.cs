/*
 * Displays text set through SetText in a read-only multiline box that fills the window and scrolls
 * vertically; the OK menu item closes the form.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace BrameRo
{
    /// <summary>
    /// Shows a text (news, dealer message) read-only; OK closes it.
    /// </summary>
    public class MessageForm : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox textBox1;
        private MainMenu mainMenu1;
        private MenuItem menuItem1;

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
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(0, 0);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox1.Size = new System.Drawing.Size(176, 180);
            //
            // mainMenu1
            //
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.menuItem1.Text = "OK";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // MessageForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.textBox1);
            this.Menu = this.mainMenu1;
            this.Name = "MessageForm";
            this.Text = "BrameRo";
            this.ResumeLayout(false);
        }
        //---
        public MessageForm()
        {
            InitializeComponent();
        }
        //---
        public void SetText(string sText)
        {
            // Replaces whatever text was shown before, so the same form can display another
            // message.
            textBox1.Text = sText;
        }

        private void menuItem1_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
