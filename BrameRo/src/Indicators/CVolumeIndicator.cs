/*
 * Shows each candle's volume as a blue histogram with a horizontal line at 0 and no decimal
 * digits. CalculateData builds the line from the volumes of the candles that have an open price.
 * CalculateLastValue replaces or appends the value for the newest candle. The property page edits
 * only the colour and the line width, and the horizontal line takes the same colour as the
 * histogram.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace BrameRo.Indicators
{
    class CVolumeIndicator : CIndicator
    {
        public Label           label4;
        public Label           label5;
        public TextBox         oLineWidthUpDown;
        public PictureBox      oColorBox;

        public CVolumeIndicator(CGraphic oGraphic)
            : base("Volume", oGraphic, false)
        {
            // создаем одну линию
            m_arIndicatorLines.Add(new CIndicatorLine(this));
            // Blue is the default colour; OnApplyProperties later overwrites both this and the
            // horizontal-line colour with the picked colour.
            m_arIndicatorLines[0].m_oColor = Color.Blue;
            // The histogram draws each volume as a bar rather than a connected line.
            m_arIndicatorLines[0].m_nLineType = LINE_TYPE.HISTOGRAM;
            // A single horizontal line at 0 gives the bars a base.
            m_arIndicatorLines[0].AddHorisontalLine(0);
            m_arIndicatorLines[0].m_oHorisontalLinesColor = Color.Blue;
            //---
            m_nPrecisionDigits = 0;

            label4 = new Label();
            label5 = new Label();
            oLineWidthUpDown = new TextBox();
            oColorBox = new PictureBox();

            Page.Controls.Add(label4);
            Page.Controls.Add(label5);
            Page.Controls.Add(oLineWidthUpDown);
            Page.Controls.Add(oColorBox);

            //---
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(17, 10);
            this.label4.Size = new System.Drawing.Size(110, 20);
            this.label4.Text = Program.m_oLocalization.sColor;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(17, 39);
            this.label5.Size = new System.Drawing.Size(110, 20);
            this.label5.Text = Program.m_oLocalization.sLineWidth;
            // 
            // oLineWidthUpDown
            // 
            this.oLineWidthUpDown.Location = new System.Drawing.Point(133, 37);
            this.oLineWidthUpDown.Size = new System.Drawing.Size(81, 22);
            // 
            // oColorBox
            // 
            this.oColorBox.Location = new System.Drawing.Point(134, 8);
            this.oColorBox.Size = new System.Drawing.Size(80, 22);
            
            // Resumes layout of the shared properties form once the controls are placed.
            this.m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }
        //---
        public override void CalculateData()
        {
            base.CalculateData();

            // Candles whose fOpen is Single.MinValue add no value. When such candles exist, the
            // line is shorter than the candle list.
            for (int i = 0; i < m_oGraphic.m_oSymbol.m_arData.Count; i++)
            {
                CCandle oCandle = (CCandle)m_oGraphic.m_oSymbol.m_arData[i];
                if (oCandle.fOpen != Single.MinValue)
                    m_arIndicatorLines[0].m_arData.Add((float)oCandle.nVolume);
            }
        }
        public override void CalculateLastValue() 
        {
            base.CalculateLastValue();

            try
            {
                // Equal counts mean the last entry belongs to the newest candle, so it is
                // replaced. With 50 candles and 50 values, one is removed and one added, giving 50
                // again. With 51 candles and 50 values, the new value is simply appended.
                if (m_oGraphic.m_oSymbol.m_arData.Count == m_arIndicatorLines[0].m_arData.Count)
                    m_arIndicatorLines[0].m_arData.RemoveAt(m_arIndicatorLines[0].m_arData.Count - 1);

                CCandle oCandle = (CCandle)m_oGraphic.m_oSymbol.m_arData[m_oGraphic.m_oSymbol.m_arData.Count - 1];
                // The integer volume becomes a float bar height. The candle's nVolume is summed
                // from tick volumes elsewhere, so this reads its current total.
                m_arIndicatorLines[0].m_arData.Add((float)oCandle.nVolume);
                //---
            }
            catch(Exception e)
            {
                // An empty candle list makes the [Count - 1] index throw, and that is logged here.
                Program.Log("Ошибка обновления Volome " + e.Message);
            }
        }
        //---
        public override void ShowProperties()
        {
            // показать цвет
            this.oColorBox.BackColor = m_arIndicatorLines[0].m_oColor;
            // показать ширину
            this.oLineWidthUpDown.Text = m_arIndicatorLines[0].m_nWidth.ToString();
        }
        //---
        public override void OnApplyProperties(object sender, EventArgs e)
        {
            // The colour is stored before the width is parsed, so a bad width still applies the
            // new colour. The horizontal line is then given the same colour as the bars.
            try
            {
                // установить цвет
                m_arIndicatorLines[0].m_oColor = this.oColorBox.BackColor;
                // установить ширину 
                m_arIndicatorLines[0].m_nWidth = int.Parse(this.oLineWidthUpDown.Text);
                // установить цвет горизонтальных линий
                m_arIndicatorLines[0].m_oHorisontalLinesColor = this.oColorBox.BackColor;
            }
            catch (FormatException)
            {
                // Only a width that is not a number reaches here, and the boxes then show the
                // stored values again.
                ShowProperties();
            }
            // Runs whether or not parsing failed, so the histogram is always rebuilt and redrawn.
            CalculateData();
            m_oGraphic.m_oForm.UpdateGraphic();
        }
    }
}
