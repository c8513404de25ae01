/*
 * Presents a message in a form with two caption labels above a WebBrowser. The constructor builds
 * the controls first, then overwrites the labels' placeholder texts with localized strings and the
 * window caption with the given name. Dismissing the form through its menu ends the application
 * rather than returning to another form.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace BrameRo.Forms
{
    /// <summary>
    /// Shows a server alert: sName as the title and sMessage rendered as HTML.
    /// </summary>
    public class ErrorForm : Form
    {
        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Fills the lower part of the form, 176 by 94 at y=86, below both labels.
        /// </summary>
        private System.Windows.Forms.WebBrowser webMessage;
        private System.Windows.Forms.MenuItem menuItem1;

        public ErrorForm(string sName, string sMessage)
            : base()
        {
            InitializeComponent();
            // Replaces the designer placeholders, so these lines must follow InitializeComponent.
            label1.Text = CLocalization.Instance.sErrorFormMessageFromServer;
            label2.Text = CLocalization.Instance.sErrorFormAlertMessage;

            this.Text = sName;
            // The message is set as document text, so markup inside it is rendered, not shown
            // literally.
            webMessage.DocumentText = sMessage;
        }
        //---
        private void bOk_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        //---
        private void menuItem1_Click(object sender, EventArgs e)
        {
            // The only menu item, "Ok", is wired to this handler, so it exits the application.
            // bOk_Click is not connected here.
            Program.Exit();
        }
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
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.webMessage = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.menuItem1.Text = "Ok";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(3, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(173, 54);
            this.label2.Text = "<Attenchion>";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(3, 63);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(166, 20);
            this.label1.Text = "<Message From Server>";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // webMessage
            // 
            this.webMessage.Location = new System.Drawing.Point(0, 86);
            this.webMessage.Name = "webMessage";
            this.webMessage.Size = new System.Drawing.Size(176, 94);
            // 
            // ErrorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.webMessage);
            this.Menu = this.mainMenu1;
            this.Name = "ErrorForm";
            this.Text = "ErrorForm";
            this.ResumeLayout(false);
        }
    }
}
