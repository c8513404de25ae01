/*
 * Computes the RAVI line for the chart's symbol and edits its settings. The constructor builds the
 * properties page. CalculateData fills the line for every bar from two moving averages of closes,
 * and CalculateLastValue redoes only the newest bar. ShowProperties copies the stored settings
 * into the controls; OnApplyProperties reads them back, recalculates and redraws the chart. Bars
 * without a value hold float.MinValue, which both calculation paths check for and write.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;

namespace BrameRo.Indicators
{
    /// <summary>
    /// RAVI line: the gap between a fast and a slow moving average of closes, both of the m_nType
    /// kind, in hundredths of a percent of the slow one.
    /// </summary>
    class CRAVIIndicator : CIndicator
    {
        /// <summary>
        /// Neither period is checked against the other or against zero; whatever OnApplyProperties
        /// parses is used as given.
        /// </summary>
        private int m_nPeriod1 = 7;  //Fast
        private int m_nPeriod2 = 65; //Slow
        /// <summary>
        /// Starts at the enum's zero value. Its integer value doubles as the TypeComboBox index, so
        /// the enum order must match the item order SMA, WMA, EMA for the box to show the right
        /// type.
        /// </summary>
        private MA_TYPE m_nType;

        Label Periodlabel1;
        TextBox Period1UpDown;
        PictureBox ColorBox1;
        TextBox WidthUpDown1;
        TextBox Period2UpDown;
        Label Periodlabel2;
        Label ColorLabel1;
        Label WidthLabel1;
        ComboBox TypeComboBox;
        Label TypeLabel;

        public CRAVIIndicator(CGraphic oGraphic)
            : base("RAVI", oGraphic, false)
        {
            m_nPrecisionDigits = 0;
            // The indicator has a single line, and every method here reads and writes
            // m_arIndicatorLines[0].
            m_arIndicatorLines.Add(new CIndicatorLine(this));
            m_arIndicatorLines[0].m_oColor = Color.Red;
            TypeComboBox = new ComboBox();
            ColorBox1 = new PictureBox();
            Period2UpDown = new TextBox();
            Period1UpDown = new TextBox();
            WidthUpDown1 = new TextBox();
            TypeLabel = new Label();
            WidthLabel1 = new Label();
            ColorLabel1 = new Label();
            Periodlabel2 = new Label();
            Periodlabel1 = new Label();
            Page.Controls.Add(TypeComboBox);
            Page.Controls.Add(ColorBox1);
            Page.Controls.Add(Period2UpDown);
            Page.Controls.Add(Period1UpDown);
            Page.Controls.Add(WidthUpDown1);
            Page.Controls.Add(TypeLabel);
            Page.Controls.Add(WidthLabel1);
            Page.Controls.Add(ColorLabel1);
            Page.Controls.Add(Periodlabel2);
            Page.Controls.Add(Periodlabel1);
            // The item positions are the indexes that ShowProperties and OnApplyProperties convert
            // to and from MA_TYPE.
            TypeComboBox.Items.Add("SMA");
            TypeComboBox.Items.Add("WMA");
            TypeComboBox.Items.Add("EMA");
            TypeComboBox.Location = new System.Drawing.Point(80, 110);
            TypeComboBox.Size = new System.Drawing.Size(100, 22);
            TypeComboBox.TabIndex = 26;
            ColorBox1.Location = new System.Drawing.Point(58, 77);
            ColorBox1.Size = new System.Drawing.Size(61, 20);
            Period2UpDown.Location = new System.Drawing.Point(132, 46);
            Period2UpDown.Size = new System.Drawing.Size(85, 22);
            Period2UpDown.TabIndex = 9;
            Period1UpDown.Location = new System.Drawing.Point(133, 17);
            Period1UpDown.Size = new System.Drawing.Size(85, 22);
            Period1UpDown.TabIndex = 9;
            WidthUpDown1.Location = new System.Drawing.Point(185, 76);
            WidthUpDown1.Size = new System.Drawing.Size(49, 22);
            WidthUpDown1.TabIndex = 9;
            TypeLabel.Location = new System.Drawing.Point(10, 112);
            TypeLabel.Size = new System.Drawing.Size(64, 16);
            TypeLabel.Text = Program.m_oLocalization.sType;
            WidthLabel1.Location = new System.Drawing.Point(123, 79);
            WidthLabel1.Size = new System.Drawing.Size(56, 16);
            WidthLabel1.Text = Program.m_oLocalization.sLineWidth;
            ColorLabel1.Location = new System.Drawing.Point(10, 79);
            ColorLabel1.Size = new System.Drawing.Size(45, 16);
            ColorLabel1.Text = Program.m_oLocalization.sColor;
            // Periodlabel2
            Periodlabel2.Location = new System.Drawing.Point(10, 46);
            Periodlabel2.Size = new System.Drawing.Size(79, 16);
            Periodlabel2.Text = Program.m_oLocalization.sPeriod + " 2";
            // Periodlabel1
            Periodlabel1.Location = new System.Drawing.Point(10, 19);
            Periodlabel1.Size = new System.Drawing.Size(82, 16);
            Periodlabel1.Text = Program.m_oLocalization.sPeriod + " 1";

            // ResumeLayout(false) lets the properties form lay out again without forcing a layout
            // pass at once.
            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }

        public override void CalculateData()
        {
            base.CalculateData();

            CSymbol oSymbol = m_oGraphic.m_oSymbol;
            ArrayList arMA1 = new ArrayList();
            ArrayList arMA2 = new ArrayList();

            // Both averages are of the type stored in m_nType.
            CMAIndicator.CalculateMAIndicator(oSymbol, SOURCE_FIELD.CLOSE, arMA1, m_nType, m_nPeriod1, 0);
            CMAIndicator.CalculateMAIndicator(oSymbol, SOURCE_FIELD.CLOSE, arMA2, m_nType, m_nPeriod2, 0);
            // Each bar gets one value. It is float.MinValue where either average list is shorter
            // than the bar list, either average is float.MinValue, or the slow one is zero.
            // Example: fast 101 and slow 100 give 10000 * (101 - 100) / 100 = 100.
            for (int i = 0; i<m_oGraphic.m_oSymbol.m_arData.Count; i++)
            {
                float fValue = float.MinValue;
                if (i < arMA1.Count)
                {
                    float fFastMA = (float)arMA1[i];
                    if (i < arMA2.Count)
                    {
                        float fSlowMA = (float)arMA2[i];
                        if (fFastMA != float.MinValue && fSlowMA != float.MinValue && fSlowMA != 0)
                        {
                            fValue = 10000 * (fFastMA - fSlowMA) / fSlowMA;
                        }
                    }
                }
                m_arIndicatorLines[0].m_arData.Add(fValue);
                
            }
        }

        public override void CalculateLastValue()
        {
            base.CalculateLastValue();

            try
            {
                CSymbol oSymbol = m_oGraphic.m_oSymbol;
                ArrayList arMA1;
                ArrayList arMA2;
                // The base call also takes off the placeholders of bars that have no value yet;
                // they are put back so that the new value stays on its bar.
                while (m_arIndicatorLines[0].m_arData.Count < oSymbol.m_arData.Count - 1)
                    m_arIndicatorLines[0].m_arData.Add(float.MinValue);

                // After the padding the line holds at least one value fewer than there are bars.
                // If it already has a value for the newest bar, that value is dropped so it is
                // recalculated rather than added twice.
                if (m_arIndicatorLines[0].m_arData.Count == oSymbol.m_arData.Count)
                {
                    m_arIndicatorLines[0].m_arData.RemoveAt(m_arIndicatorLines[0].m_arData.Count - 1);
                }

                // Each average is computed over all the bars, as in CalculateData; a simple or
                // weighted one over fewer bars than its period ends with float.MinValue.
                CMathematics.CalculateMA(oSymbol.m_arData, SOURCE_FIELD.CLOSE, out arMA1, m_nType, m_nPeriod1, 0, oSymbol.m_arData.Count - 1);
                CMathematics.CalculateMA(oSymbol.m_arData, SOURCE_FIELD.CLOSE, out arMA2, m_nType, m_nPeriod2, 0, oSymbol.m_arData.Count - 1);
                // A missing average, or a zero slow one that would divide by zero, makes
                // float.MinValue mark the value as missing instead.
                if ((float)arMA1[arMA1.Count - 1] != float.MinValue && (float)arMA2[arMA2.Count - 1] != float.MinValue && (float)arMA2[arMA2.Count - 1]!=0)
                {
                    m_arIndicatorLines[0].m_arData.Add(10000 * ((float)arMA1[arMA1.Count - 1] - (float)arMA2[arMA2.Count - 1]) / ((float)arMA2[arMA2.Count - 1]));
                    
                }
                else
                {
                    m_arIndicatorLines[0].m_arData.Add(float.MinValue);
                }
            }
            catch (Exception oException)
            {
                // Any exception, such as an empty average list making the index fail, is only
                // logged. The line may then be left with no value for the newest bar.
                Program.Log("Ошибка при попытке обновления RAVI " + oException.Message);
            }
        }

        public override void ShowProperties()
        {
            // ShowProperties is also called by OnApplyProperties to put the stored values back
            // after bad input.
            Period1UpDown.Text = m_nPeriod1.ToString();
            Period2UpDown.Text = m_nPeriod2.ToString();
            TypeComboBox.SelectedIndex = (int)m_nType;
            ColorBox1.BackColor = m_arIndicatorLines[0].m_oColor;
            WidthUpDown1.Text = m_arIndicatorLines[0].m_nWidth.ToString();
        }

        /// <summary>
        /// A non-numeric period or width makes int.Parse throw; the values after it are not
        /// applied and the boxes show the stored values again.
        /// </summary>
        public override void OnApplyProperties(object sender, EventArgs e)
        {
            try
            {
                m_nPeriod1 = int.Parse(Period1UpDown.Text);
                m_nPeriod2 = int.Parse(Period2UpDown.Text);
                // With nothing selected the index is -1, and that is cast to MA_TYPE as it stands.
                m_nType = (MA_TYPE)TypeComboBox.SelectedIndex;
                m_arIndicatorLines[0].m_oColor = ColorBox1.BackColor;
                m_arIndicatorLines[0].m_nWidth = int.Parse(WidthUpDown1.Text);            
            }
            catch (FormatException)
            {
                ShowProperties();
            }
            // Recalculation and redraw happen even after a parse failure, using whatever settings
            // were applied before it.
            CalculateData();
            m_oGraphic.m_oForm.UpdateGraphic();
        }
    }
}
