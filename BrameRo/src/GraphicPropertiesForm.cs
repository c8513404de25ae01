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
        public MenuItem menuItemMainProperties;
        private System.Windows.Forms.MenuItem menuItem2;
        public System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label31;
        private System.Windows.Forms.Label label30;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.Label label28;
        public System.Windows.Forms.DateTimePicker dateTimePicker1;
        public System.Windows.Forms.ComboBox comboBox5;
        public System.Windows.Forms.ComboBox pictureBox3;
        public System.Windows.Forms.ComboBox pictureBox4;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox4 = new System.Windows.Forms.ComboBox();
            this.pictureBox3 = new System.Windows.Forms.ComboBox();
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
            this.panel1.Controls.Add(this.pictureBox4);
            this.panel1.Controls.Add(this.pictureBox3);
            this.panel1.Controls.Add(this.dateTimePicker1);
            this.panel1.Controls.Add(this.comboBox5);
            this.panel1.Controls.Add(this.label31);
            this.panel1.Controls.Add(this.label30);
            this.panel1.Controls.Add(this.label29);
            this.panel1.Controls.Add(this.label28);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(176, 180);
            // pictureBox4
            this.pictureBox4.Location = new System.Drawing.Point(104, 128);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.Size = new System.Drawing.Size(60, 22);
            this.pictureBox4.TabIndex = 16;
            // pictureBox3
            this.pictureBox3.Location = new System.Drawing.Point(104, 104);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(60, 22);
            this.pictureBox3.TabIndex = 16;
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
            InitializeComponent();
            this.Text = Program.m_oLocalization.sProperties;
            label28.Text = Program.m_oLocalization.sShowType;
            label29.Text = Program.m_oLocalization.sFirstDate;
            label30.Text = Program.m_oLocalization.sColorUp;
            label31.Text = Program.m_oLocalization.sColorDown;

            // Each item is an 8-digit ARGB hex string that the change handler parses into a
            // colour; "FF000000" appears twice in the list.
            pictureBox3.Items.Add("FF000000");
            pictureBox3.Items.Add("FF0000FF");
            pictureBox3.Items.Add("FF00FF00");
            pictureBox3.Items.Add("FFFF0000");
            pictureBox3.Items.Add("FF00FFFF");
            pictureBox3.Items.Add("FFFF00FF");
            pictureBox3.Items.Add("FFFFFF00");
            pictureBox3.Items.Add("FF000000");
            pictureBox3.Items.Add("FF00007F");
            pictureBox3.Items.Add("FF007F00");
            pictureBox3.Items.Add("FF7F0000");
            pictureBox3.Items.Add("FF007F7F");
            pictureBox3.Items.Add("FF7F007F");
            pictureBox3.Items.Add("FF7F7F00");
            pictureBox3.Items.Add("FF007FFF");
            pictureBox3.Items.Add("FF7F00FF");
            pictureBox3.Items.Add("FF7FFF00");
            pictureBox3.Items.Add("FF00FF7F");
            pictureBox3.Items.Add("FFFF007F");
            pictureBox3.Items.Add("FFFF7F00");
            pictureBox3.Items.Add("FF7FFFFF");
            pictureBox3.Items.Add("FFFF7FFF");
            pictureBox3.Items.Add("FFFFFF7F");
            pictureBox3.Items.Add("FFFF7F7F");
            pictureBox3.Items.Add("FF7FFF7F");
            pictureBox3.Items.Add("FF7F7FFF");
            pictureBox3.Items.Add("FF7F7F7F");
            pictureBox3.Items.Add("FFFFFFFF");

            // Same palette as pictureBox3, in the same order, so an index means the same colour in
            // both lists.
            pictureBox4.Items.Add("FF000000");
            pictureBox4.Items.Add("FF0000FF");
            pictureBox4.Items.Add("FF00FF00");
            pictureBox4.Items.Add("FFFF0000");
            pictureBox4.Items.Add("FF00FFFF");
            pictureBox4.Items.Add("FFFF00FF");
            pictureBox4.Items.Add("FFFFFF00");
            pictureBox4.Items.Add("FF000000");
            pictureBox4.Items.Add("FF00007F");
            pictureBox4.Items.Add("FF007F00");
            pictureBox4.Items.Add("FF7F0000");
            pictureBox4.Items.Add("FF007F7F");
            pictureBox4.Items.Add("FF7F007F");
            pictureBox4.Items.Add("FF7F7F00");
            pictureBox4.Items.Add("FF007FFF");
            pictureBox4.Items.Add("FF7F00FF");
            pictureBox4.Items.Add("FF7FFF00");
            pictureBox4.Items.Add("FF00FF7F");
            pictureBox4.Items.Add("FFFF007F");
            pictureBox4.Items.Add("FFFF7F00");
            pictureBox4.Items.Add("FF7FFFFF");
            pictureBox4.Items.Add("FFFF7FFF");
            pictureBox4.Items.Add("FFFFFF7F");
            pictureBox4.Items.Add("FFFF7F7F");
            pictureBox4.Items.Add("FF7FFF7F");
            pictureBox4.Items.Add("FF7F7FFF");
            pictureBox4.Items.Add("FF7F7F7F");
            pictureBox4.Items.Add("FFFFFFFF");

            pictureBox3.SelectedIndexChanged += new EventHandler(pictureBox3_SelectedIndexChanged);
            pictureBox4.SelectedIndexChanged += new EventHandler(pictureBox4_SelectedIndexChanged);
            
            // The designer's "Cancel" label is replaced: this item applies the settings and closes
            // the form.
            menuItem2.Text = "OK";     
            this.menuItem2.Click += new System.EventHandler(this.button6_Click);

            menuItem1.Text = Program.m_oLocalization.sMenu;

            comboBox5.Items.Add(CLocalization.Instance.arGraphicVariants1);
            comboBox5.Items.Add(CLocalization.Instance.arGraphicVariants2);
            comboBox5.Items.Add(CLocalization.Instance.arGraphicVariants3);

            menuItemMainProperties = new MenuItem();
            // This entry shows the main panel after hiding every indicator's own properties page.
            menuItemMainProperties.Text = @"CHF B H";
            menuItem1.MenuItems.Add(menuItemMainProperties);
            menuItemMainProperties.Click += new System.EventHandler(ShowMainPropertiesPanel);
        }

        private void ShowMainPropertiesPanel(object sender, EventArgs e)
        {
            foreach (CIndicator oIndicator in Program.m_oMainForm.m_oGraphic.m_arIndicators)
            {
                oIndicator.Page.Hide();
            }
            panel1.Show();
        }

        private void button6_Click(object sender, EventArgs e)
        {
            // Settings are applied before the form hides, so the chart is updated with the current
            // values.
            Program.m_oMainForm.m_oGraphic.ApplyProperties(sender, e);
            this.Hide();
        }

        /// <summary>
        /// The hex text is parsed as an int, so values with a high byte above 7F, such as
        /// "FF000000", become negative. The colour keeps all four bytes, alpha included.
        /// </summary>
        private void pictureBox3_SelectedIndexChanged(object sender, EventArgs e)
        {
            Color c = new Color();
            c = Color.FromArgb(int.Parse(pictureBox3.Text, NumberStyles.HexNumber));
            // Back and fore colours are set to the same value, so the box shows only a colour
            // swatch.
            pictureBox3.BackColor = c;
            pictureBox3.ForeColor = c;
        }

        private void pictureBox4_SelectedIndexChanged(object sender, EventArgs e)
        {
            Color c = new Color();
            c = Color.FromArgb(int.Parse(pictureBox4.Text, NumberStyles.HexNumber));
            pictureBox4.BackColor = c;
            pictureBox4.ForeColor = c;
        }


    }
}
