/*
 * Displays the current account's trading restrictions as a text list in a small form with a single
 * OK menu item. The constructor builds the controls and replaces the heading with the localized
 * restrictions title. UpdateForm reads the restriction list of Program.m_oClient's account, turns
 * each known restriction type into one Russian line in the body label, and then shows the form.
 * Choosing OK brings back Program.m_oMainForm and closes this form.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace BrameRo
{
    public class AccountRestrictsForm : Form
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Body label that UpdateForm fills with the restriction lines, one per known type.
        /// </summary>
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Bold heading whose designer text the constructor replaces with the localized title.
        /// </summary>
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// Set as the form's Menu; its one item, menuItem1, is wired to menuItem1_Click.
        /// </summary>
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
            this.label3 = new System.Windows.Forms.Label();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(0, 27);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(176, 153);
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            this.label3.Location = new System.Drawing.Point(39, 4);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(111, 21);
            this.label3.Text = "Ограничения";
            //
            // mainMenu1
            //
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.menuItem1.Text = "ОК";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // AccountRestrictsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Menu = this.mainMenu1;
            this.Name = "AccountRestrictsForm";
            this.Text = "BrameRo";
            this.ResumeLayout(false);
        }
        //---
        public AccountRestrictsForm()
        {
            InitializeComponent();

            // This must come after InitializeComponent, which first sets the heading's placeholder
            // text.
            label3.Text = Program.m_oLocalization.sRestrictions;
        }
        //---
        public void UpdateForm()
        {
            // With no client, the form is neither filled nor shown.
            if (Program.m_oClient != null)
            {
                // With no restrictions the form is neither filled nor shown.
                if (Program.m_oClient.oAccount.m_arRectricts.Count == 0)
                    return;

                // Each line ends in CRLF. For example, a max-lot-per-operation restriction
                // followed by a max-lot-per-position one yields two lines in that order.
                string sText = "";
                foreach (CRestrict oRestrict in Program.m_oClient.oAccount.m_arRectricts)
                {
                    // Restriction types not listed add no text.
                    switch (oRestrict.nType)
                    {
                        case RESTRICT_TYPE.rstrMaxLotOper:
                            sText += "Максимальный лот для одной операции\r\n";
                            break;
                        case RESTRICT_TYPE.rstrMaxLotPos:
                            sText += "Максимальный лот для позиции\r\n";
                            break;
                        case RESTRICT_TYPE.rstrMaxLotAll:
                            sText += "Максимальный суммарный лот по всем позициям\r\n";
                            break;
                        case RESTRICT_TYPE.rstrMinLot:
                            sText += "Минимальный остаток на счету с учетом текущих прибылей и убытков\r\n";
                            break;
                        case RESTRICT_TYPE.rstrMaxLosPos:
                            sText += "Максимальный текущий убыток по одной позиции\r\n";
                            break;
                        case RESTRICT_TYPE.rstrMaxLosAll:
                            sText += "Максимальный текущий суммарный убыток по всем позициям\r\n";
                            break;
                        case RESTRICT_TYPE.rstrMaxProfPos:
                            sText += "Максимальная текущая прибыль по одной позиции\r\n";
                            break;
                        case RESTRICT_TYPE.rstrMaxProfAll:
                            sText += "Максимальная текущая суммарная прибыль по всем позициям\r\n";
                            break;
                        case RESTRICT_TYPE.rstrIstrProhibit:
                            sText += "Запрет работы по инструменту\r\n";
                            break;
                    }
                    // Set inside the loop, so the label ends with the full text after the last
                    // item.
                    label1.Text = sText;
                }
                // The form is still shown when every restriction has an unlisted type; the body
                // label is then empty.
                this.Show();
            }
        }

        private void menuItem1_Click(object sender, EventArgs e)
        {
            // Returns to the main form before closing this one.
            Program.m_oMainForm.Show();
            this.Close();
        }
    }

}
