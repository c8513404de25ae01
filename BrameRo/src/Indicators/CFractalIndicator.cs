/*
 * Marks five-candle fractals. A candle whose high is at least the highs of the two candles on each
 * side is an up fractal, and one whose low is at most theirs is a down fractal. Two per-candle
 * lists, index-aligned with the symbol's m_arData, record the color of each candle's high-low line
 * and whether a chevron sits above or below it. CalculateData rebuilds them, and
 * CalculateLastValue extends them and rescans near the newest fractal. Draw paints the visible
 * range from them. A property page holds four colors and a line width; applying it recalculates
 * and redraws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BrameRo.Indicators
{
    class CFractalIndicator : CIndicator
    {
        /// <summary>
        /// UP or DOWN when a candle lies within two candles of only that kind of fractal, COMMON
        /// when both kinds reach it, EMPTY otherwise.
        /// </summary>
        private enum FRACTAL_COLOR { DOWN, COMMON, UP, EMPTY };
        private enum FRACTAL_COVER { TOP, BOTTOM, NONE };

        /// <summary>
        /// Draw uses m_oColor1 for UP lines and top chevrons, m_oColor2 for DOWN lines and bottom
        /// chevrons, m_oColor3 for COMMON and m_oColor4 for EMPTY.
        /// </summary>
        public Color m_oColor1 = Color.Blue;
        public Color m_oColor2 = Color.Red;
        public Color m_oColor3 = Color.Green;
        public Color m_oColor4 = Color.Gray;
        public int m_nLineWidth = 2;
        /// <summary>
        /// CalculateLastValue rescans from ten candles before this index. It starts at 2, the first
        /// index with two candles before it, and CalculateData does not reset it.
        /// </summary>
        int m_nLastFractalIndex = 2;

        /// <summary>
        /// Both lists hold one entry per candle, so Draw reads them with the candle index.
        /// </summary>
        private System.Collections.ArrayList m_arColorData = new System.Collections.ArrayList();
        private System.Collections.ArrayList m_arCoverData = new System.Collections.ArrayList();
        
        public Label label1;
        public Label label2;
        public Label label3;
        public Label label4;
        public Label label5;
        public TextBox oLineWidthUpDown;
        public PictureBox oColorBox1;
        public PictureBox oColorBox2;
        public PictureBox oColorBox3;
        public PictureBox oColorBox4;

        
        /// <summary>
        /// Four color rows and a width row, 30 pixels apart, with each label at x 17 facing its
        /// control at x 134.
        /// </summary>
        public CFractalIndicator(CGraphic oGraphic)
            : base("Fractal", oGraphic, true)
        {
            m_arIndicatorLines.Add(new CIndicatorLine(this));
            m_arIndicatorLines.Add(new CIndicatorLine(this));

            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            label4 = new System.Windows.Forms.Label();
            label5 = new System.Windows.Forms.Label();
            oLineWidthUpDown = new System.Windows.Forms.TextBox();
            oColorBox1 = new System.Windows.Forms.PictureBox();
            oColorBox2 = new System.Windows.Forms.PictureBox();
            oColorBox3 = new System.Windows.Forms.PictureBox();
            oColorBox4 = new System.Windows.Forms.PictureBox();
            Page.Controls.Add(this.label1);
            Page.Controls.Add(this.label2);
            Page.Controls.Add(this.label3);
            Page.Controls.Add(this.label4);
            Page.Controls.Add(this.label5);
            Page.Controls.Add(this.oLineWidthUpDown);
            Page.Controls.Add(this.oColorBox1);
            Page.Controls.Add(this.oColorBox2);
            Page.Controls.Add(this.oColorBox3);
            Page.Controls.Add(this.oColorBox4);

            label1.Location = new System.Drawing.Point(17, 20);
            label1.Size = new System.Drawing.Size(110, 20);
            label1.Text = Program.m_oLocalization.sColor;

            label2.Location = new System.Drawing.Point(17, 50);
            label2.Size = new System.Drawing.Size(110, 20);
            label2.Text = Program.m_oLocalization.sColor;

            label3.Location = new System.Drawing.Point(17, 80);
            label3.Size = new System.Drawing.Size(110, 20);
            label3.Text = Program.m_oLocalization.sColor;
            
            label4.Location = new System.Drawing.Point(17, 110);
            label4.Size = new System.Drawing.Size(110, 20);
            label4.Text = Program.m_oLocalization.sColor;

            label5.Location = new System.Drawing.Point(17, 140);
            label5.Size = new System.Drawing.Size(110, 20);
            label5.Text = Program.m_oLocalization.sLineWidth;
            
            oColorBox1.Location = new System.Drawing.Point(134, 17);
            oColorBox1.Size = new System.Drawing.Size(80, 22);

            oColorBox2.Location = new System.Drawing.Point(134, 47);
            oColorBox2.Size = new System.Drawing.Size(80, 22);

            oColorBox3.Location = new System.Drawing.Point(134, 77);
            oColorBox3.Size = new System.Drawing.Size(80, 22);

            oColorBox4.Location = new System.Drawing.Point(134, 107);
            oColorBox4.Size = new System.Drawing.Size(80, 22);

            oLineWidthUpDown.Location = new System.Drawing.Point(134, 137);
            oLineWidthUpDown.Size = new System.Drawing.Size(80, 22);

            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }
		
		
        public override void Draw(Graphics g, Rectangle r, bool bDrawDataScale)
        {
            base.Draw(g, r, bDrawDataScale);
            if (m_arColorData.Count == 0) return;
             
            CSymbol oSymbol = m_oGraphic.m_oSymbol;
            int nStartIndex = m_oGraphic.m_nStartIndex;
            int nDataPoints = m_oGraphic.m_nScreenDataPoints;
            // Copying the graphic's price range puts the marks on the candles' vertical scale. A
            // height of 300 with a range of 1.0 to 1.5 gives 600 pixels per unit, so a high of
            // 1.25 lies 150 pixels above the bottom.
            m_fLocalMin = m_oGraphic.m_fLocalMin;
            m_fLocalMax = m_oGraphic.m_fLocalMax;
            float fScaleFactor = r.Height / (m_fLocalMax - m_fLocalMin);

            Pen oDownPen = new Pen(m_oColor2);
            Pen oUpPen = new Pen(m_oColor1);
            Pen oCommonPen = new Pen(m_oColor3);
            Pen oEmptyPen = new Pen(m_oColor4);
            
            oDownPen.Width = m_nLineWidth;
            oUpPen.Width = m_nLineWidth;
            oCommonPen.Width = m_nLineWidth;
            oEmptyPen.Width = m_nLineWidth;

            // Each slot is r.Width / nDataPoints wide and a candle fills 90 percent of it. With
            // width 900 and 100 points, a candle is 8.1 pixels wide and the one 10 slots in is
            // centred at r.X + 4 + 90.
            float fCandleWidth = (float)(0.9 * r.Width / nDataPoints);
            for (int i = nStartIndex; i < nDataPoints + nStartIndex; i++)
            {
                try
                {
                    if (i < 0 || i > m_arColorData.Count - 1 || i > m_arColorData.Count - 1)
                        continue;
                    

                    float fDataHigh = oSymbol.GetFieldData(i, SOURCE_FIELD.HIGH);
                    float fDataLow = oSymbol.GetFieldData(i, SOURCE_FIELD.LOW);

                    // Candles with a float.MinValue high or low get neither a line nor a chevron.
                    if (fDataHigh != float.MinValue && fDataLow != float.MinValue)
                    {
                        int nX = (int)(fCandleWidth / 2) + r.X + r.Width * (i - nStartIndex) / (nDataPoints);
                        int nYHigh = r.Bottom - (int)(fScaleFactor * (fDataHigh - m_fLocalMin));
                        int nYLow = r.Bottom - (int)(fScaleFactor * (fDataLow - m_fLocalMin));
                        
                        switch ((FRACTAL_COLOR)m_arColorData[i])
                        {
                            case FRACTAL_COLOR.DOWN: g.DrawLine(oDownPen, nX, nYHigh, nX, nYLow); break;
                            case FRACTAL_COLOR.COMMON: g.DrawLine(oCommonPen, nX, nYHigh, nX, nYLow); break;
                            case FRACTAL_COLOR.UP: g.DrawLine(oUpPen, nX, nYHigh, nX, nYLow); break;
                            case FRACTAL_COLOR.EMPTY: g.DrawLine(oEmptyPen, nX, nYHigh, nX, nYLow); break;
                        }

                        switch ((FRACTAL_COVER)m_arCoverData[i])
                        {
                            case FRACTAL_COVER.TOP:
                                {
                                    // The two strokes make a caret with its tip 8 pixels above the
                                    // high and its ends half a candle width to each side, 5 pixels
                                    // above it; BOTTOM mirrors this under the low.
                                    g.DrawLine(oUpPen, nX, nYHigh - 8, nX - (int)(fCandleWidth / 2), nYHigh - 5);
                                    g.DrawLine(oUpPen, nX, nYHigh - 8, nX + (int)(fCandleWidth / 2), nYHigh - 5);
                                    break;
                                }
                            case FRACTAL_COVER.BOTTOM:
                                {
                                    g.DrawLine(oDownPen, nX, nYLow + 8, nX - (int)(fCandleWidth / 2), nYLow + 5);
                                    g.DrawLine(oDownPen, nX, nYLow + 8, nX + (int)(fCandleWidth / 2), nYLow + 5);
                                    break;
                                }
                        }

                    }
                }
                catch (System.Collections.Generic.KeyNotFoundException) { }
                catch(Exception oEx)
                {
                    Program.ExceptionMessage(oEx);
                }
            }
            oDownPen.Dispose();
            oUpPen.Dispose();
            oCommonPen.Dispose();
            oEmptyPen.Dispose();
        }



        /// <summary>
        /// Resets every candle to EMPTY and NONE, then tests each index from 2 to Count - 3, the
        /// ones with two neighbours on each side.
        /// </summary>
        public override void CalculateData()
        {
            base.CalculateData();
            CSymbol oSymbol = m_oGraphic.m_oSymbol;

            m_arColorData.Clear();
            m_arCoverData.Clear();
           
            for (int i = 0; i < oSymbol.m_arData.Count; i++)
            {
                m_arColorData.Add(FRACTAL_COLOR.EMPTY);
                m_arCoverData.Add(FRACTAL_COVER.NONE);
            }

            for (int i = 2; i < oSymbol.m_arData.Count - 2; i++)
            {
                float fHighCurrent = oSymbol.GetFieldData(i, SOURCE_FIELD.HIGH);
                float fHighNext1 = oSymbol.GetFieldData(i + 1, SOURCE_FIELD.HIGH);
                float fHighNext2 = oSymbol.GetFieldData(i + 2, SOURCE_FIELD.HIGH);
                float fHighPrevious1 = oSymbol.GetFieldData(i - 1, SOURCE_FIELD.HIGH);
                float fHighPrevious2 = oSymbol.GetFieldData(i - 2, SOURCE_FIELD.HIGH);
                // All five highs and lows must be real, so windows reaching into placeholders are
                // not tested.
                if (fHighCurrent != float.MinValue && fHighNext1 != float.MinValue && fHighNext2 != float.MinValue
                    && fHighPrevious1 != float.MinValue && fHighPrevious2 != float.MinValue)
                {
                    float fLowCurrent = oSymbol.GetFieldData(i, SOURCE_FIELD.LOW);
                    float fLowNext1 = oSymbol.GetFieldData(i + 1, SOURCE_FIELD.LOW);
                    float fLowNext2 = oSymbol.GetFieldData(i + 2, SOURCE_FIELD.LOW);
                    float fLowPrevious1 = oSymbol.GetFieldData(i - 1, SOURCE_FIELD.LOW);
                    float fLowPrevious2 = oSymbol.GetFieldData(i - 2, SOURCE_FIELD.LOW);
                    if (fLowCurrent != float.MinValue && fLowNext1 != float.MinValue && fLowNext2 != float.MinValue
                        && fLowPrevious1 != float.MinValue && fLowPrevious2 != float.MinValue)
                    {
                        // 1 вариант - свечка с максимумом 
                        if (fHighCurrent >= fHighNext1 && fHighCurrent >= fHighNext2 && fHighCurrent >= fHighPrevious1 && fHighCurrent >= fHighPrevious2)
                        {
                            // Ties count, so on a flat run of equal highs several neighbouring
                            // candles qualify. Each paint clears the previous TOP within two
                            // candles, leaving the chevron on the last of the run.
                            PaintFractalRow(i, true);
                            m_nLastFractalIndex = i;
                        }
                        // 2 вариант - свечка с минимумом
                        if (fLowCurrent <= fLowNext1 && fLowCurrent <= fLowNext2 && fLowCurrent <= fLowPrevious1 && fLowCurrent <= fLowPrevious2)
                        {
                            // A candle with both the highest high and the lowest low of its window
                            // passes both tests. The second paint turns its window's UP lines
                            // COMMON and replaces its TOP chevron with BOTTOM.
                            PaintFractalRow(i, false);
                            m_nLastFractalIndex = i;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Pads the lists to the current candle count, then rescans from ten candles before the
        /// last fractal. Marks are only added or recolored here; clearing them is left to
        /// CalculateData. Errors are logged rather than shown.
        /// </summary>
        public override void CalculateLastValue()
        {
            base.CalculateLastValue();

            CSymbol oSymbol = m_oGraphic.m_oSymbol;

            for (int i = m_arCoverData.Count; i < oSymbol.m_arData.Count; i++)
            {
                m_arColorData.Add(FRACTAL_COLOR.EMPTY);
                m_arCoverData.Add(FRACTAL_COVER.NONE);
            }

            try
            {
                // Math.Max keeps the start at 2 or more so i - 2 stays in range.
                for (int i = Math.Max(2, m_nLastFractalIndex - 10); i < oSymbol.m_arData.Count - 2; i++)
                {
                    float fHighCurrent = oSymbol.GetFieldData(i, SOURCE_FIELD.HIGH);
                    float fHighNext1 = oSymbol.GetFieldData(i + 1, SOURCE_FIELD.HIGH);
                    float fHighNext2 = oSymbol.GetFieldData(i + 2, SOURCE_FIELD.HIGH);
                    float fHighPrevious1 = oSymbol.GetFieldData(i - 1, SOURCE_FIELD.HIGH);
                    float fHighPrevious2 = oSymbol.GetFieldData(i - 2, SOURCE_FIELD.HIGH);
                    if (fHighCurrent != float.MinValue && fHighNext1 != float.MinValue && fHighNext2 != float.MinValue
                        && fHighPrevious1 != float.MinValue && fHighPrevious2 != float.MinValue)
                    {
                        float fLowCurrent = oSymbol.GetFieldData(i, SOURCE_FIELD.LOW);
                        float fLowNext1 = oSymbol.GetFieldData(i + 1, SOURCE_FIELD.LOW);
                        float fLowNext2 = oSymbol.GetFieldData(i + 2, SOURCE_FIELD.LOW);
                        float fLowPrevious1 = oSymbol.GetFieldData(i - 1, SOURCE_FIELD.LOW);
                        float fLowPrevious2 = oSymbol.GetFieldData(i - 2, SOURCE_FIELD.LOW);
                        if (fLowCurrent != float.MinValue && fLowNext1 != float.MinValue && fLowNext2 != float.MinValue
                            && fLowPrevious1 != float.MinValue && fLowPrevious2 != float.MinValue)
                        {
                            // 1 вариант - свечка с максимумом 
                            if (fHighCurrent >= fHighNext1 && fHighCurrent >= fHighNext2 && fHighCurrent >= fHighPrevious1 && fHighCurrent >= fHighPrevious2)
                            {
                                PaintFractalRow(i, true);
                                m_nLastFractalIndex = i;
                            }
                            // 2 вариант - свечка с минимумом
                            if (fLowCurrent <= fLowNext1 && fLowCurrent <= fLowNext2 && fLowCurrent <= fLowPrevious1 && fLowCurrent <= fLowPrevious2)
                            {
                                PaintFractalRow(i, false);
                                m_nLastFractalIndex = i;
                            }
                        }
                    }
                }
            }
            catch (Exception oEx)
            {
                Program.Log("Фрактал - Ошибка при попытке обновления индикатора: " + oEx.Message);
            }

        }



        /// <summary>
        /// nIndex must lie between 2 and Count - 3 of the lists, as the loop touches two candles on
        /// each side.
        /// </summary>
        private void PaintFractalRow(int nIndex, bool bUp)
        {
            // A chevron of the same direction within the window is removed. A line already painted
            // by the other direction, or COMMON, becomes COMMON. Anything else takes this
            // direction's color: under an up fractal, EMPTY or UP become UP and DOWN becomes
            // COMMON.
            for (int i = nIndex - 2; i < nIndex + 3; i++)
            {
                // Закрашиваем цвета
                if (bUp && (FRACTAL_COVER)m_arCoverData[i] == FRACTAL_COVER.TOP 
                    || !bUp && (FRACTAL_COVER)m_arCoverData[i] == FRACTAL_COVER.BOTTOM)
                        m_arCoverData[i] = FRACTAL_COVER.NONE;

               // Закрашиваем тень свечи

                if (bUp && (FRACTAL_COLOR)m_arColorData[i] == FRACTAL_COLOR.DOWN
                    || (!bUp && (FRACTAL_COLOR)m_arColorData[i] == FRACTAL_COLOR.UP || (FRACTAL_COLOR)m_arColorData[i] == FRACTAL_COLOR.COMMON))
                        m_arColorData[i] = FRACTAL_COLOR.COMMON;
                else 
                    m_arColorData[i] = bUp ? FRACTAL_COLOR.UP : FRACTAL_COLOR.DOWN;


            }

            // Set after the loop so the centre's own chevron survives the clearing above.
            m_arCoverData[nIndex] = bUp ? FRACTAL_COVER.TOP : FRACTAL_COVER.BOTTOM;    
        }
        



        public override void ShowProperties()
        {
            oColorBox1.BackColor = m_oColor1;
            oColorBox2.BackColor = m_oColor2;
            oColorBox3.BackColor = m_oColor3;
            oColorBox4.BackColor = m_oColor4;
            oLineWidthUpDown.Text = m_nLineWidth.ToString();
        }
		
		
        /// <summary>
        /// The width is parsed first, so bad width text leaves all five settings unchanged and the
        /// controls are refilled from them. The lists are recalculated and the chart redrawn either
        /// way.
        /// </summary>
        public override void OnApplyProperties(object sender, EventArgs e)
        {
            try
            {
                m_nLineWidth = int.Parse(oLineWidthUpDown.Text);
                m_oColor1 = oColorBox1.BackColor;
                m_oColor2 = oColorBox2.BackColor;
                m_oColor3 = oColorBox3.BackColor;
                m_oColor4 = oColorBox4.BackColor;
            }
            catch (FormatException)
            {
                ShowProperties();
            }
            CalculateData();
            m_oGraphic.m_oForm.UpdateGraphic();
        }
		
    }
}
