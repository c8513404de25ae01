/*
 * Shows one row per entry of Program.m_oDataServer.m_arInstrumentInfos, giving name, spread, long
 * swap, short swap and the price of one pip under localized column headers. UpdateForm rebuilds
 * the whole list each time it is called, and OK closes the window.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace BrameRo
{
    /// <summary>
    /// Lists the instruments' trading terms that the servers sent in ntInstrInfo.
    /// </summary>
    public class InformationForm : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ColumnHeader columnHeader5;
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
            this.label1 = new System.Windows.Forms.Label();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(0, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(176, 21);
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // listView1
            // 
            this.listView1.Columns.Add(this.columnHeader1);
            this.listView1.Columns.Add(this.columnHeader2);
            this.listView1.Columns.Add(this.columnHeader3);
            this.listView1.Columns.Add(this.columnHeader4);
            this.listView1.Columns.Add(this.columnHeader5);
            this.listView1.FullRowSelect = true;
            this.listView1.Location = new System.Drawing.Point(0, 27);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(176, 153);
            this.listView1.View = System.Windows.Forms.View.Details;
            this.columnHeader1.Width = 50;
            this.columnHeader2.Width = 45;
            this.columnHeader3.Width = 60;
            this.columnHeader4.Width = 60;
            this.columnHeader5.Width = 70;
            //
            // mainMenu1
            //
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.menuItem1.Text = "OK";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // InformationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listView1);
            this.Menu = this.mainMenu1;
            this.Name = "InformationForm";
            this.Text = "BrameRo";
            this.ResumeLayout(false);
        }
        //---
        public InformationForm()
        {
            InitializeComponent();

            label1.Text = Program.m_oLocalization.sInformation;
            columnHeader1.Text = Program.m_oLocalization.sInstr;
            columnHeader2.Text = Program.m_oLocalization.sSpread;
            columnHeader3.Text = Program.m_oLocalization.sSWAPLong;
            columnHeader4.Text = Program.m_oLocalization.sSWAPShort;
            columnHeader5.Text = Program.m_oLocalization.sPriceOnePip;
        }
        //---
        public void UpdateForm()
        {
            // The list is cleared first, so repeated calls do not duplicate rows; an empty
            // collection leaves an empty list.
            listView1.Items.Clear();
            foreach (CInstrumentInfo oInfo in Program.m_oDataServer.m_arInstrumentInfos)
            {
                // The name is the item text for the first column. The four subitems must be added
                // in the order of columnHeader2 to columnHeader5 to land under the right headers.
                ListViewItem oItem = new ListViewItem(oInfo.sName);
                oItem.SubItems.Add(oInfo.nSpread.ToString());
                oItem.SubItems.Add(oInfo.nLongSwap.ToString());
                oItem.SubItems.Add(oInfo.nShortSwap.ToString());
                oItem.SubItems.Add(oInfo.nPipsPrice.ToString());
                listView1.Items.Add(oItem);
            }
        }

        private void menuItem1_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
