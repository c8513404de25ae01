/*
 * Builds a small settings form in InitializeComponent, then localizes its labels in the
 * constructor, fills both colour lists with the same palette and rewires the menu. The second menu
 * item applies the settings through the main form's graphic and hides the form. A menu entry under
 * the first item hides every indicator's properties page and shows panel1. The colour handlers
 * turn the selected hex text into a colour and paint the combo box with it. All chart state lives
 * on Program.m_oMainForm.m_oGraphic, not in this form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using BrameRo.Indicators;
using BrameRo.Servers;

namespace BrameRo
{
    /// <summary>
    /// Chart-wide settings: display type, first date, and up/down colours picked from hex ARGB
    /// strings.
    /// </summary>
    public class GraphicPropertiesForm : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu1;
        public MenuItem menuItem1;
        /// <summary>
        /// Created in the constructor, not in InitializeComponent, so it stays null until the
        /// constructor reaches that point.
        /// </summary>
        public MenuItem menuItemMainProperties;
        private System.Windows.Forms.MenuItem menuItem2;
        /// <summary>
        /// Holds the chart-wide settings. ShowMainPropertiesPanel shows it after hiding every
        /// indicator's page.
        /// </summary>
        public System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label31;
        private System.Windows.Forms.Label label30;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.Label label28;
        public System.Windows.Forms.DateTimePicker dateTimePicker1;
        public System.Windows.Forms.ComboBox comboBox5;
        public System.Windows.Forms.ComboBox comboBoxColorUp;
        public System.Windows.Forms.ComboBox comboBoxColorDown;

        /// <summary>
        /// The container is disposed only when disposing is true. The base call runs in either
        /// case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended while controls are created and placed. ResumeLayout(false) then lets
        /// the new layout take effect without forcing an immediate layout pass.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.comboBoxColorDown = new System.Windows.Forms.ComboBox();
            this.comboBoxColorUp = new System.Windows.Forms.ComboBox();
            this.dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
            this.comboBox5 = new System.Windows.Forms.ComboBox();
            this.label31 = new System.Windows.Forms.Label();
            this.label30 = new System.Windows.Forms.Label();
            this.label29 = new System.Windows.Forms.Label();
            this.label28 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // mainMenu1
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem2);
            // menuItem1
            this.menuItem1.Text = "Select";
            // menuItem2
            this.menuItem2.Text = "Cancel";
            // panel1
            this.panel1.Controls.Add(this.comboBoxColorDown);
            this.panel1.Controls.Add(this.comboBoxColorUp);
            this.panel1.Controls.Add(this.dateTimePicker1);
            this.panel1.Controls.Add(this.comboBox5);
            this.panel1.Controls.Add(this.label31);
            this.panel1.Controls.Add(this.label30);
            this.panel1.Controls.Add(this.label29);
            this.panel1.Controls.Add(this.label28);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(176, 180);
            // comboBoxColorDown
            this.comboBoxColorDown.Location = new System.Drawing.Point(104, 128);
            this.comboBoxColorDown.Name = "comboBoxColorDown";
            this.comboBoxColorDown.Size = new System.Drawing.Size(60, 22);
            this.comboBoxColorDown.TabIndex = 16;
            // comboBoxColorUp
            this.comboBoxColorUp.Location = new System.Drawing.Point(104, 104);
            this.comboBoxColorUp.Name = "comboBoxColorUp";
            this.comboBoxColorUp.Size = new System.Drawing.Size(60, 22);
            this.comboBoxColorUp.TabIndex = 16;
            // dateTimePicker1
            this.dateTimePicker1.CustomFormat = "dd.MM.yyyy HH:mm:ss";
            this.dateTimePicker1.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePicker1.Location = new System.Drawing.Point(3, 78);
            this.dateTimePicker1.Name = "dateTimePicker1";
            this.dateTimePicker1.Size = new System.Drawing.Size(112, 23);
            this.dateTimePicker1.TabIndex = 11;
            // comboBox5
            this.comboBox5.Location = new System.Drawing.Point(3, 24);
            this.comboBox5.Name = "comboBox5";
            this.comboBox5.Size = new System.Drawing.Size(170, 22);
            this.comboBox5.TabIndex = 9;
            // label31
            this.label31.Location = new System.Drawing.Point(3, 132);
            this.label31.Name = "label31";
            this.label31.Size = new System.Drawing.Size(109, 18);
            this.label31.Text = "Color down";
            // label30
            this.label30.Location = new System.Drawing.Point(3, 106);
            this.label30.Name = "label30";
            this.label30.Size = new System.Drawing.Size(109, 18);
            this.label30.Text = "Color up";
            // label29
            this.label29.Location = new System.Drawing.Point(3, 51);
            this.label29.Name = "label29";
            this.label29.Size = new System.Drawing.Size(170, 20);
            this.label29.Text = "First date";
            // label28
            this.label28.Location = new System.Drawing.Point(3, 9);
            this.label28.Name = "label28";
            this.label28.Size = new System.Drawing.Size(170, 18);
            this.label28.Text = "Show type";
            // GraphicPropertiesForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.panel1);
            this.Menu = this.mainMenu1;
            this.Name = "GraphicPropertiesForm";
            this.Text = "GraphicPropertiesForm";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public GraphicPropertiesForm()
        {
            // Must come first, because every following line sets properties on controls that this
            // call creates.
            InitializeComponent();
            this.Text = Program.m_oLocalization.sProperties;
            label28.Text = Program.m_oLocalization.sShowType;
            label29.Text = Program.m_oLocalization.sFirstDate;
            label30.Text = Program.m_oLocalization.sColorUp;
            label31.Text = Program.m_oLocalization.sColorDown;

            // Each item is an 8-digit ARGB hex string that the change handler parses into a
            // colour; "FF000000" appears twice in the list.
            comboBoxColorUp.Items.Add("FF000000");
            comboBoxColorUp.Items.Add("FF0000FF");
            comboBoxColorUp.Items.Add("FF00FF00");
            comboBoxColorUp.Items.Add("FFFF0000");
            comboBoxColorUp.Items.Add("FF00FFFF");
            comboBoxColorUp.Items.Add("FFFF00FF");
            comboBoxColorUp.Items.Add("FFFFFF00");
            comboBoxColorUp.Items.Add("FF000000");
            comboBoxColorUp.Items.Add("FF00007F");
            comboBoxColorUp.Items.Add("FF007F00");
            comboBoxColorUp.Items.Add("FF7F0000");
            comboBoxColorUp.Items.Add("FF007F7F");
            comboBoxColorUp.Items.Add("FF7F007F");
            comboBoxColorUp.Items.Add("FF7F7F00");
            comboBoxColorUp.Items.Add("FF007FFF");
            comboBoxColorUp.Items.Add("FF7F00FF");
            comboBoxColorUp.Items.Add("FF7FFF00");
            comboBoxColorUp.Items.Add("FF00FF7F");
            comboBoxColorUp.Items.Add("FFFF007F");
            comboBoxColorUp.Items.Add("FFFF7F00");
            comboBoxColorUp.Items.Add("FF7FFFFF");
            comboBoxColorUp.Items.Add("FFFF7FFF");
            comboBoxColorUp.Items.Add("FFFFFF7F");
            comboBoxColorUp.Items.Add("FFFF7F7F");
            comboBoxColorUp.Items.Add("FF7FFF7F");
            comboBoxColorUp.Items.Add("FF7F7FFF");
            comboBoxColorUp.Items.Add("FF7F7F7F");
            comboBoxColorUp.Items.Add("FFFFFFFF");

            // Same palette as comboBoxColorUp, in the same order, so an index means the same
            // colour in both lists.
            comboBoxColorDown.Items.Add("FF000000");
            comboBoxColorDown.Items.Add("FF0000FF");
            comboBoxColorDown.Items.Add("FF00FF00");
            comboBoxColorDown.Items.Add("FFFF0000");
            comboBoxColorDown.Items.Add("FF00FFFF");
            comboBoxColorDown.Items.Add("FFFF00FF");
            comboBoxColorDown.Items.Add("FFFFFF00");
            comboBoxColorDown.Items.Add("FF000000");
            comboBoxColorDown.Items.Add("FF00007F");
            comboBoxColorDown.Items.Add("FF007F00");
            comboBoxColorDown.Items.Add("FF7F0000");
            comboBoxColorDown.Items.Add("FF007F7F");
            comboBoxColorDown.Items.Add("FF7F007F");
            comboBoxColorDown.Items.Add("FF7F7F00");
            comboBoxColorDown.Items.Add("FF007FFF");
            comboBoxColorDown.Items.Add("FF7F00FF");
            comboBoxColorDown.Items.Add("FF7FFF00");
            comboBoxColorDown.Items.Add("FF00FF7F");
            comboBoxColorDown.Items.Add("FFFF007F");
            comboBoxColorDown.Items.Add("FFFF7F00");
            comboBoxColorDown.Items.Add("FF7FFFFF");
            comboBoxColorDown.Items.Add("FFFF7FFF");
            comboBoxColorDown.Items.Add("FFFFFF7F");
            comboBoxColorDown.Items.Add("FFFF7F7F");
            comboBoxColorDown.Items.Add("FF7FFF7F");
            comboBoxColorDown.Items.Add("FF7F7FFF");
            comboBoxColorDown.Items.Add("FF7F7F7F");
            comboBoxColorDown.Items.Add("FFFFFFFF");

            // Attached after the lists are filled. The handlers run on any selection change, so
            // setting SelectedIndex from code also recolours the box.
            comboBoxColorUp.SelectedIndexChanged += new EventHandler(comboBoxColorUp_SelectedIndexChanged);
            comboBoxColorDown.SelectedIndexChanged += new EventHandler(comboBoxColorDown_SelectedIndexChanged);
            
            // The designer's "Cancel" label is replaced: this item applies the settings and closes
            // the form.
            menuItem2.Text = "OK";     
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);

            menuItem1.Text = Program.m_oLocalization.sMenu;

            // Three display variants, in this fixed order, so each index of comboBox5 always names
            // the same variant.
            comboBox5.Items.Add(CLocalization.Instance.arGraphicVariants1);
            comboBox5.Items.Add(CLocalization.Instance.arGraphicVariants2);
            comboBox5.Items.Add(CLocalization.Instance.arGraphicVariants3);

            menuItemMainProperties = new MenuItem();
            // This entry shows the main panel after hiding every indicator's own properties page.
            menuItemMainProperties.Text = @"CHF B H";
            // Nested under menuItem1, so the entry appears in the menu whose text is localized
            // above.
            menuItem1.MenuItems.Add(menuItemMainProperties);
            menuItemMainProperties.Click += new System.EventHandler(ShowMainPropertiesPanel);
        }

        /// <summary>
        /// With an empty indicator list, the loop does nothing and only panel1 is shown.
        /// </summary>
        private void ShowMainPropertiesPanel(object sender, EventArgs e)
        {
            foreach (CIndicator oIndicator in Program.m_oMainForm.m_oGraphic.m_arIndicators)
            {
                oIndicator.Page.Hide();
            }
            panel1.Show();
        }

        private void menuItem2_Click(object sender, EventArgs e)
        {
            // Settings are applied before the form hides, so the chart is updated with the current
            // values.
            Program.m_oMainForm.m_oGraphic.ApplyProperties(sender, e);
            // Hide, unlike Close, keeps the form and its control values for the next time it is
            // shown.
            this.Hide();
        }

        /// <summary>
        /// The hex text is parsed as an int, so values with a high byte above 7F, such as
        /// "FF000000", become negative. The colour keeps all four bytes, alpha included.
        /// </summary>
        private void comboBoxColorUp_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The Text is the selected palette string. For example, "FF0000FF" parses to
            // -16776961, which gives alpha FF, red 00, green 00 and blue FF, so the box turns
            // blue. Text that is not hex digits makes int.Parse throw FormatException.
            Color oColor = Color.FromArgb(int.Parse(comboBoxColorUp.Text, NumberStyles.HexNumber));
            // Back and fore colours are set to the same value, so the box shows only a colour
            // swatch.
            comboBoxColorUp.BackColor = oColor;
            comboBoxColorUp.ForeColor = oColor;
        }

        /// <summary>
        /// Works the same way as the up-colour handler, but on the down-colour list.
        /// </summary>
        private void comboBoxColorDown_SelectedIndexChanged(object sender, EventArgs e)
        {
            Color oColor = Color.FromArgb(int.Parse(comboBoxColorDown.Text, NumberStyles.HexNumber));
            comboBoxColorDown.BackColor = oColor;
            comboBoxColorDown.ForeColor = oColor;
        }


    }
}
