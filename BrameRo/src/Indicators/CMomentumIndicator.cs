/*
 * Computes a momentum line for one price field, 100 + 100 × (P_i − P_{i−N}) / P_i with N =
 * m_nAverangingPeriod, plotted against a blue horizontal line at 100. CalculateData fills the line
 * with one entry per candle, using float.MinValue where no value exists. CalculateLastValue
 * recomputes only the newest entry as candles arrive. Applying the property page rebuilds the line
 * and redraws.
 */
using System;
using System.Drawing;

namespace BrameRo.Indicators
{
    class CMomentumIndicator : CIndicator
    {
        /// <summary>
        /// Look-back N in candles, 20 unless changed on the property page.
        /// </summary>
        private int m_nAverangingPeriod = 20;
        private SOURCE_FIELD m_nField = SOURCE_FIELD.CLOSE;
        
        public System.Windows.Forms.Label label2;
        public System.Windows.Forms.Label label3;
        public System.Windows.Forms.Label label4;
        public System.Windows.Forms.Label label5;
        public System.Windows.Forms.TextBox oAverangingPeriodUpDown;
        public System.Windows.Forms.ComboBox oSourceFieldComboBox;
        public System.Windows.Forms.TextBox oLineWidthUpDown;
        public System.Windows.Forms.PictureBox oColorBox;

        /// <summary>
        /// Labels sit in a column at x 17, and inputs in a column at x 133 to 134.
        /// </summary>
        public CMomentumIndicator( CGraphic oGraphic )
            : base( "Momentum", oGraphic, false )
        {
            m_arIndicatorLines.Add(new CIndicatorLine(this));
            m_arIndicatorLines[0].AddHorisontalLine(100);
            m_arIndicatorLines[0].m_oHorisontalLinesColor = Color.Blue;

            m_nPrecisionDigits = 2;

            label2 = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            label4 = new System.Windows.Forms.Label();
            label5 = new System.Windows.Forms.Label();
            oAverangingPeriodUpDown = new System.Windows.Forms.TextBox();
            oSourceFieldComboBox = new System.Windows.Forms.ComboBox();
            oLineWidthUpDown = new System.Windows.Forms.TextBox();
            oColorBox = new System.Windows.Forms.PictureBox();
            Page.Controls.Add(this.label2);
            Page.Controls.Add(this.label3);
            Page.Controls.Add(this.label4);
            Page.Controls.Add(this.label5);
            Page.Controls.Add(this.oSourceFieldComboBox);
            Page.Controls.Add(this.oAverangingPeriodUpDown);
            Page.Controls.Add(this.oLineWidthUpDown);
            Page.Controls.Add(this.oColorBox);

            label2.Location = new System.Drawing.Point(17, 41);
            label2.Size = new System.Drawing.Size(110, 20);
            label2.Text = Program.m_oLocalization.sAverangingPeriod;

            label3.Location = new System.Drawing.Point(17, 97);
            label3.Size = new System.Drawing.Size(110, 20);
            label3.Text = Program.m_oLocalization.sSourceField;

            label4.Location = new System.Drawing.Point(17, 126);
            label4.Size = new System.Drawing.Size(110, 20);
            label4.Text = Program.m_oLocalization.sColor;

            label5.Location = new System.Drawing.Point(17, 155);
            label5.Size = new System.Drawing.Size(110, 20);
            label5.Text = Program.m_oLocalization.sLineWidth;

            oAverangingPeriodUpDown.Location = new System.Drawing.Point(133, 39);
            oAverangingPeriodUpDown.Size = new System.Drawing.Size(81, 22);

            oSourceFieldComboBox.Location = new System.Drawing.Point(133, 95);
            oSourceFieldComboBox.Size = new System.Drawing.Size(100, 22);
            oSourceFieldComboBox.Items.Add("Open");
            oSourceFieldComboBox.Items.Add("High");
            oSourceFieldComboBox.Items.Add("Low");
            oSourceFieldComboBox.Items.Add("Close");

            oLineWidthUpDown.Location = new System.Drawing.Point(133, 153);
            oLineWidthUpDown.Size = new System.Drawing.Size(81, 22);

            oColorBox.Location = new System.Drawing.Point(134, 124);
            oColorBox.Size = new System.Drawing.Size(80, 22);

            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }
		
		
        public override void CalculateData()
        {
            base.CalculateData();
            // With N = 20, at least 22 candles are needed; below that the line is left as the base
            // call left it.
            if (m_oGraphic.m_oSymbol.m_arData.Count < m_nAverangingPeriod + 2) return;

            for (int i = 0; i < m_oGraphic.m_oSymbol.m_arData.Count; i++)
            {
                float fData = float.MinValue; 
                // Indices 0 to N get float.MinValue; for N = 20 the first value is at index 21 and
                // compares with index 1. A price of 110 against 100 twenty candles earlier gives
                // 100 + 1000 / 110 ≈ 109.09.
                if (i > m_nAverangingPeriod)
                {
                    float fCurrentPrice = m_oGraphic.m_oSymbol.GetFieldData(i, m_nField);
                    float fEarlierPrice = m_oGraphic.m_oSymbol.GetFieldData(i - m_nAverangingPeriod, m_nField);
                    // When either price is empty, continue adds no entry for this candle.
                    if (fCurrentPrice == float.MinValue || fEarlierPrice == float.MinValue) continue;
                    // A zero current price stores float.MinValue instead of dividing by zero.
                    if (fCurrentPrice != 0)
                        fData = 100.0f + 100.0f * (fCurrentPrice - fEarlierPrice) / fCurrentPrice;
                }
                m_arIndicatorLines[0].m_arData.Add(fData);
            }
        }



        public override void CalculateLastValue()
        {
            base.CalculateLastValue();
            try
            {
                // Same minimum as CalculateData, so a short line is not extended from here.
                if (m_oGraphic.m_oSymbol.m_arData.Count < m_nAverangingPeriod + 2) return;
                // When the line already has an entry for every candle, its last entry is dropped
                // so the newest candle is recomputed rather than appended twice.
                if (m_oGraphic.m_oSymbol.m_arData.Count == m_arIndicatorLines[0].m_arData.Count)
                    m_arIndicatorLines[0].m_arData.RemoveAt(m_arIndicatorLines[0].m_arData.Count - 1);
                // Placeholders the base call removed, or never added on short data, are put back.
                while (m_arIndicatorLines[0].m_arData.Count < m_oGraphic.m_oSymbol.m_arData.Count - 1)
                    m_arIndicatorLines[0].m_arData.Add(float.MinValue);
                float fData = float.MinValue;

                // The line length is used as the candle index, as the line has exactly one entry
                // per earlier candle.
                float fCurrentPrice = m_oGraphic.m_oSymbol.GetFieldData(m_arIndicatorLines[0].m_arData.Count, m_nField);
                float fEarlierPrice = m_oGraphic.m_oSymbol.GetFieldData(m_arIndicatorLines[0].m_arData.Count - m_nAverangingPeriod, m_nField);
                // Returning here leaves the line one entry short, and the next call fills that
                // slot first.
                if (fCurrentPrice == float.MinValue || fEarlierPrice == float.MinValue) return;

                if (fCurrentPrice != 0)
                    fData = 100.0f + 100.0f * (fCurrentPrice - fEarlierPrice) / fCurrentPrice;
                
                m_arIndicatorLines[0].m_arData.Add(fData);

            }
            catch (Exception oEx)
            {
                Program.Log("Ошибка при попытке обновления Momentum-идикатора " + oEx.Message);
            }

        }


        /// <summary>
        /// The combo lists Open, High, Low and Close, and SelectedIndex is cast straight to and
        /// from SOURCE_FIELD, so that order has to match the enum's values.
        /// </summary>
        public override void ShowProperties()
        {
            oAverangingPeriodUpDown.Text = m_nAverangingPeriod.ToString();
            oSourceFieldComboBox.SelectedIndex = (int)m_nField;
            oColorBox.BackColor = m_arIndicatorLines[0].m_oColor;
            oLineWidthUpDown.Text = m_arIndicatorLines[0].m_nWidth.ToString();
        }

		
        public override void OnApplyProperties(object sender, EventArgs e)
        {
            try
            {
                // int.Parse throws on empty or non-numeric text, and the apply stops there; no
                // settings are changed before the first parse.
                m_nAverangingPeriod = int.Parse(oAverangingPeriodUpDown.Text);
                m_nField = (SOURCE_FIELD)oSourceFieldComboBox.SelectedIndex;
                m_arIndicatorLines[0].m_nWidth = int.Parse(oLineWidthUpDown.Text);
                m_arIndicatorLines[0].m_oColor = oColorBox.BackColor;
            }
            catch (FormatException)
            {
                ShowProperties();
            }
            // If only the width text is bad, the new period and field are already set and stay.
            // The line is rebuilt and redrawn in every case.
            CalculateData();
            m_oGraphic.m_oForm.UpdateGraphic();
        }

    }
}
