using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;


namespace BrameRo.Indicators
{
	/// <summary>
	/// float.MinValue is the missing-value marker in both the symbol's fields and the five line
	/// lists: the windows skip or abandon input on it, and Draw does not plot it.
	/// </summary>
	class CIchimokuIndicator : CIndicator
	{
		int m_nPeriod1 = 9;
		int m_nPeriod2 = 26;
		int m_nPeriod3 = 52;
        /// <summary>
        /// Editors on the properties page: ColorBoxN and WidthUpDownN hold the colour and width of
        /// line N-1, PeriodUpDownN holds m_nPeriodN as text, and the labels only caption them.
        /// </summary>
        PictureBox ColorBox1;
        TextBox PeriodUpDown1;
        TextBox WidthUpDown1;
        Label Periodlabel1;
        Label TenkanLabel;
        Label KijunLabel;
        TextBox WidthUpDown2;
        PictureBox ColorBox2;
        Label SenkouALabel;
        TextBox WidthUpDown3;
        PictureBox ColorBox3;
        TextBox WidthUpDown4;
        PictureBox ColorBox4;
        Label SenkouBLabel;
        Label Periodlabel2;
        TextBox PeriodUpDown3;
        Label Periodlabel3;
        TextBox PeriodUpDown2;
        Label ChinkouLabel;
        TextBox WidthUpDown5;
        PictureBox ColorBox5;

        /// <summary>
        /// Creates the five lines in the fixed order that the calculation and drawing index them
        /// by, gives each a default colour, then builds the editor controls on the base class's
        /// Page.
        /// </summary>
        public CIchimokuIndicator(CGraphic oGraphic)
            : base("Ichimoku", oGraphic, true)
        {

            // Exactly five lines must exist, since CalculateData, CalculateLastValue,
            // ShowProperties and OnApplyProperties index 0 to 4 directly and Draw indexes 2 and 3.
            m_arIndicatorLines.Add(new CIndicatorLine(this));
            m_arIndicatorLines.Add(new CIndicatorLine(this));
            m_arIndicatorLines.Add(new CIndicatorLine(this));
            m_arIndicatorLines.Add(new CIndicatorLine(this));
            m_arIndicatorLines.Add(new CIndicatorLine(this));

            m_arIndicatorLines[0].m_oColor = Color.Red;           //Линия 1 "Красный". 
            m_arIndicatorLines[1].m_oColor = Color.DarkViolet;    //Линия 2 "ТёмноФиолетовый". 
            m_arIndicatorLines[2].m_oColor = Color.Red;           //Линия 3 "Красный". 
            m_arIndicatorLines[3].m_oColor = Color.Blue;          //Линия 4 "Синий". 
            m_arIndicatorLines[4].m_oColor = Color.Black;          //Линия 5 "Чёрный". 


            ColorBox1 = new PictureBox();
            PeriodUpDown1 = new TextBox();
            WidthUpDown1 = new TextBox();
            Periodlabel1 = new Label();
            TenkanLabel = new Label();
            KijunLabel = new Label();
            WidthUpDown2 = new TextBox();
            ColorBox2 = new PictureBox();
            SenkouALabel = new Label();
            WidthUpDown3 = new TextBox();
            ColorBox3 = new PictureBox();
            WidthUpDown4 = new TextBox();
            ColorBox4 = new PictureBox();
            SenkouBLabel = new Label();
            Periodlabel2 = new Label();
            PeriodUpDown3 = new TextBox();
            Periodlabel3 = new Label();
            PeriodUpDown2 = new TextBox();
            ChinkouLabel = new Label();
            WidthUpDown5 = new TextBox();
            ColorBox5 = new PictureBox();

            // The controls are parented to Page first, and their location, size and text are set
            // afterwards; WinForms applies those properties to controls that already have a
            // parent.
            Page.Controls.Add(this.ColorBox5);
            Page.Controls.Add(this.ColorBox4);
            Page.Controls.Add(this.ColorBox3);
            Page.Controls.Add(this.ColorBox2);
            Page.Controls.Add(this.ColorBox1);
            Page.Controls.Add(this.PeriodUpDown2);
            Page.Controls.Add(this.PeriodUpDown3);
            Page.Controls.Add(this.PeriodUpDown1);
            Page.Controls.Add(this.WidthUpDown5);
            Page.Controls.Add(this.WidthUpDown4);
            Page.Controls.Add(this.WidthUpDown3);
            Page.Controls.Add(this.WidthUpDown2);
            Page.Controls.Add(this.WidthUpDown1);
            Page.Controls.Add(this.Periodlabel3);
            Page.Controls.Add(this.ChinkouLabel);
            Page.Controls.Add(this.SenkouBLabel);
            Page.Controls.Add(this.Periodlabel2);
            Page.Controls.Add(this.SenkouALabel);
            Page.Controls.Add(this.Periodlabel1);
            Page.Controls.Add(this.KijunLabel);
            Page.Controls.Add(this.TenkanLabel);

            // 
            // ColorBox1
            // 
            this.ColorBox1.Location = new Point(87, 6);
            // The page is a grid. Each line has one row, at y about 6, 29, 52, 76 and 99, with its
            // caption at x 7, its colour box at x 87 and its width box at x 165. Three period rows
            // follow at y 124, 150 and 176, with the caption at x 8 and the text box at x 129.
            this.ColorBox1.Name = "ColorBox1";
            this.ColorBox1.Size = new System.Drawing.Size(61, 20);
            // 
            // PeriodUpDown1
            // 
            this.PeriodUpDown1.Location = new Point(129, 124);
            this.PeriodUpDown1.Name = "PeriodUpDown";
            this.PeriodUpDown1.Size = new System.Drawing.Size(85, 22);
            this.PeriodUpDown1.TabIndex = 9;
            // 
            // WidthUpDown1
            // 
            this.WidthUpDown1.Location = new Point(165, 5);
            this.WidthUpDown1.Name = "WidthUpDown1";
            this.WidthUpDown1.Size = new System.Drawing.Size(49, 22);
            this.WidthUpDown1.TabIndex = 9;
            // 
            // Periodlabel1
            // 
            this.Periodlabel1.Location = new Point(8, 130);
            this.Periodlabel1.Name = "Periodlabel1";
            this.Periodlabel1.Size = new System.Drawing.Size(110, 16);
            // Caption text comes from the program's localization object with the period number
            // appended, so the three rows read as that string plus 1, 2 and 3.
            this.Periodlabel1.Text = Program.m_oLocalization.sPeriod + " 1";
            // 
            // TenkanLabel
            // 
            this.TenkanLabel.Location = new Point(7, 7);
            this.TenkanLabel.Name = "TenkanLabel";
            this.TenkanLabel.Size = new System.Drawing.Size(62, 18);
            this.TenkanLabel.Text = "Tenkan";
            // 
            // KijunLabel
            // 
            this.KijunLabel.Location = new Point(8, 29);
            this.KijunLabel.Name = "KijunLabel";
            this.KijunLabel.Size = new System.Drawing.Size(64, 18);
            this.KijunLabel.Text = "Kijun";
            // 
            // WidthUpDown2
            // 
            this.WidthUpDown2.Location = new Point(165, 29);
            this.WidthUpDown2.Name = "WidthUpDown2";
            this.WidthUpDown2.Size = new System.Drawing.Size(49, 22);
            this.WidthUpDown2.TabIndex = 9;
            // 
            // ColorBox2
            // 
            this.ColorBox2.Location = new Point(87, 29);
            this.ColorBox2.Name = "ColorBox2";
            this.ColorBox2.Size = new System.Drawing.Size(61, 20);
            // 
            // SenkouALabel
            // 
            this.SenkouALabel.Location = new Point(7, 54);
            this.SenkouALabel.Name = "SenkouALabel";
            this.SenkouALabel.Size = new System.Drawing.Size(64, 18);
            this.SenkouALabel.Text = "Senkou A";
            // 
            // WidthUpDown3
            // 
            this.WidthUpDown3.Location = new Point(165, 50);
            this.WidthUpDown3.Name = "WidthUpDown3";
            this.WidthUpDown3.Size = new System.Drawing.Size(49, 22);
            this.WidthUpDown3.TabIndex = 9;
            // 
            // ColorBox3
            // 
            this.ColorBox3.Location = new Point(87, 52);
            this.ColorBox3.Name = "ColorBox3";
            this.ColorBox3.Size = new System.Drawing.Size(61, 20);
            // 
            // WidthUpDown4
            // 
            this.WidthUpDown4.Location = new Point(165, 74);
            this.WidthUpDown4.Name = "WidthUpDown4";
            this.WidthUpDown4.Size = new System.Drawing.Size(49, 22);
            this.WidthUpDown4.TabIndex = 9;
            // 
            // ColorBox4
            // 
            this.ColorBox4.Location = new Point(87, 76);
            this.ColorBox4.Name = "ColorBox4";
            this.ColorBox4.Size = new System.Drawing.Size(61, 20);
            // 
            // SenkouBLabel
            // 
            this.SenkouBLabel.Location = new Point(7, 78);
            this.SenkouBLabel.Name = "SenkouBLabel";
            this.SenkouBLabel.Size = new System.Drawing.Size(64, 18);
            this.SenkouBLabel.Text = "Senkou B";
            // 
            // Periodlabel2
            // 
            this.Periodlabel2.Location = new Point(8, 156);
            this.Periodlabel2.Name = "Periodlabel2";
            this.Periodlabel2.Size = new System.Drawing.Size(110, 16);
            this.Periodlabel2.Text = Program.m_oLocalization.sPeriod + " 2";
            // 
            // PeriodUpDown3
            // 
            this.PeriodUpDown3.Location = new Point(129, 176);
            this.PeriodUpDown3.Name = "numericUpDown8";
            this.PeriodUpDown3.Size = new System.Drawing.Size(85, 22);
            this.PeriodUpDown3.TabIndex = 9;
            // 
            // Periodlabel3
            // 
            this.Periodlabel3.Location = new Point(8, 182);
            this.Periodlabel3.Name = "Periodlabel3";
            this.Periodlabel3.Size = new System.Drawing.Size(110, 16);
            this.Periodlabel3.Text = Program.m_oLocalization.sPeriod + " 3";
            // 
            // PeriodUpDown2
            // 
            this.PeriodUpDown2.Location = new Point(129, 150);
            this.PeriodUpDown2.Name = "numericUpDown7";
            this.PeriodUpDown2.Size = new System.Drawing.Size(85, 22);
            this.PeriodUpDown2.TabIndex = 9;
            // 
            // ChinkouLabel
            // 
            this.ChinkouLabel.Location = new Point(7, 101);
            this.ChinkouLabel.Name = "ChinkouLabel";
            this.ChinkouLabel.Size = new System.Drawing.Size(64, 18);
            this.ChinkouLabel.Text = "Chinkou";
            // 
            // WidthUpDown5
            // 
            this.WidthUpDown5.Location = new Point(165, 97);
            this.WidthUpDown5.Name = "WidthUpDown5";
            this.WidthUpDown5.Size = new System.Drawing.Size(49, 22);
            this.WidthUpDown5.TabIndex = 9;
            // 
            // ColorBox5
            // 
            this.ColorBox5.Location = new Point(87, 99);
            this.ColorBox5.Name = "ColorBox5";
            this.ColorBox5.Size = new System.Drawing.Size(61, 20);


            // ResumeLayout(false) resumes layout logic on the properties form without forcing an
            // immediate layout pass.
            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }

        public override void CalculateData()
        {
            // The base call runs first, so anything it does to the line lists happens before the
            // entries below are appended.
            base.CalculateData();
            CSymbol oSymbol = m_oGraphic.m_oSymbol;

            if (oSymbol.nFreeSpaceCandles < m_nPeriod2)
            {
                oSymbol.nFreeSpaceCandles = m_nPeriod2;
            }

            // With fewer candles than any of the three periods nothing is appended, so with the
            // defaults a 51-candle history leaves all five lists as the base call left them. All
            // three periods are checked because, after editing, any of them may be the largest.
            if (m_oGraphic.m_oSymbol.m_arData.Count < m_nPeriod1 || m_oGraphic.m_oSymbol.m_arData.Count < m_nPeriod2 || m_oGraphic.m_oSymbol.m_arData.Count < m_nPeriod3)
            {
                return;
            }

            for (int i = 0; i < m_nPeriod2; i++)
            {
                m_arIndicatorLines[2].m_arData.Add(float.MinValue);
                m_arIndicatorLines[3].m_arData.Add(float.MinValue);
            }
            // For each candle i, three midpoints of the highest high and lowest low are taken over
            // windows ending at i, each recomputed in full from the symbol fields rather than kept
            // as a running maximum or minimum.
            for (int i = 0; i < m_oGraphic.m_oSymbol.m_arData.Count; i++)
            {
                float fTenkan = float.MinValue;
                float fKijun = float.MinValue;
                float fSenkouB = float.MinValue;

                // The strict comparison makes the first value appear at i = m_nPeriod1 + 1. With 9
                // that is i = 10, whose window covers candles 2 to 10, while indices 0 to 9 keep
                // float.MinValue.
                if (i > m_nPeriod1)
                {
                    // The extremes start at opposite ends of the float range, so the first real
                    // low and high replace them.
                    float fMaxValue = float.MinValue;
                    float fMinValue = float.MaxValue;
                    for (int nOffset = 0; nOffset < m_nPeriod1; nOffset++)
                    {
                        float fClose = oSymbol.GetFieldData(i - nOffset, SOURCE_FIELD.CLOSE);
                        // A missing close anywhere in the window abandons the whole window: both
                        // extremes are reset and the loop stops, so no midpoint is computed and
                        // the entry stays float.MinValue.
                        if (fClose == float.MinValue)
                        {
                            fMaxValue = float.MinValue;
                            fMinValue = float.MaxValue;
                            break;
                        }
                        float fLow = oSymbol.GetFieldData(i - nOffset, SOURCE_FIELD.LOW);
                        float fHigh = oSymbol.GetFieldData(i - nOffset, SOURCE_FIELD.HIGH);

                        // A missing low or high on its own is skipped without resetting the
                        // window, and the other candles still set the extremes.
                        if (fLow != float.MinValue && fLow < fMinValue)
                        {
                            fMinValue = fLow;
                        }

                        if (fHigh != float.MinValue && fHigh > fMaxValue)
                        {
                            fMaxValue = fHigh;
                        }
                    }
                    // Both extremes must have moved off their start values. For example, highs up
                    // to 12 and lows down to 8 give (8 + 12) / 2 = 10.
                    if (fMinValue != float.MaxValue && fMaxValue != float.MinValue)
                    {
                        fTenkan = (fMinValue + fMaxValue) / 2.0f;
                    }
                }

                m_arIndicatorLines[0].m_arData.Add(fTenkan);

                // Same window rules with m_nPeriod2; with 26 the first value is at i = 27.
                if (i > m_nPeriod2)
                {
                    float fMaxValue = float.MinValue;
                    float fMinValue = float.MaxValue;
                    for (int nOffset = 0; nOffset < m_nPeriod2; nOffset++)
                    {
                        float fClose = oSymbol.GetFieldData(i - nOffset, SOURCE_FIELD.CLOSE);
                        if (fClose == float.MinValue)
                        {
                            fMaxValue = float.MinValue;
                            fMinValue = float.MaxValue;
                            break;
                        }
                        float fLow = oSymbol.GetFieldData(i - nOffset, SOURCE_FIELD.LOW);
                        float fHigh = oSymbol.GetFieldData(i - nOffset, SOURCE_FIELD.HIGH);

                        if (fLow != float.MinValue && fLow < fMinValue)
                        {
                            fMinValue = fLow;
                        }

                        if (fHigh != float.MinValue && fHigh > fMaxValue)
                        {
                            fMaxValue = fHigh;
                        }
                    }
                    if (fMinValue != float.MaxValue && fMaxValue != float.MinValue)
                    {
                        fKijun = (fMinValue + fMaxValue) / 2.0f;
                    }
                }

                m_arIndicatorLines[1].m_arData.Add(fKijun);

                float fSenkouA = float.MinValue;
                if (fTenkan != float.MinValue && fKijun != float.MinValue)
                {
                    fSenkouA = (fTenkan + fKijun) / 2.0f;

                }

                m_arIndicatorLines[2].m_arData.Add(fSenkouA);

                if (i > m_nPeriod3)
                {
                    float fMaxValue = float.MinValue;
                    float fMinValue = float.MaxValue;
                    for (int nOffset = 0; nOffset < m_nPeriod3; nOffset++)
                    {
                        float fClose = oSymbol.GetFieldData(i - nOffset, SOURCE_FIELD.CLOSE);
                        if (fClose == float.MinValue)
                        {
                            fMaxValue = float.MinValue;
                            fMinValue = float.MaxValue;
                            break;
                        }
                        float fLow = oSymbol.GetFieldData(i - nOffset, SOURCE_FIELD.LOW);
                        float fHigh = oSymbol.GetFieldData(i - nOffset, SOURCE_FIELD.HIGH);

                        if (fLow != float.MinValue && fLow < fMinValue)
                        {
                            fMinValue = fLow;
                        }

                        if (fHigh != float.MinValue && fHigh > fMaxValue)
                        {
                            fMaxValue = fHigh;
                        }
                    }
                    if (fMinValue != float.MaxValue && fMaxValue != float.MinValue)
                    {
                        fSenkouB = (fMinValue + fMaxValue) / 2.0f;
                    }
                }

                m_arIndicatorLines[3].m_arData.Add(fSenkouB);

                if (i >= m_nPeriod2)
                {
                    m_arIndicatorLines[4].m_arData.Add(oSymbol.GetFieldData(i, SOURCE_FIELD.CLOSE));
                }
            }
        }

        /// <summary>
        /// Updates only the newest candle's entries, both when the last candle changes and after
        /// one more candle is added. It repeats the checks of CalculateData and the same window
        /// code for the single index Count - 1, and it logs any exception instead of throwing it.
        /// </summary>
        public override void CalculateLastValue()
        {
            base.CalculateLastValue();
            try
            {
                CSymbol oSymbol = m_oGraphic.m_oSymbol;

                if (oSymbol.nFreeSpaceCandles < m_nPeriod2)
                {
                    oSymbol.nFreeSpaceCandles = m_nPeriod2;
                }

                if (m_oGraphic.m_oSymbol.m_arData.Count < m_nPeriod1 || m_oGraphic.m_oSymbol.m_arData.Count < m_nPeriod2 || m_oGraphic.m_oSymbol.m_arData.Count < m_nPeriod3)
                {
                    return;
                }

                if (m_oGraphic.m_oSymbol.m_arData.Count == m_arIndicatorLines[0].m_arData.Count)
                {
                    m_arIndicatorLines[0].m_arData.RemoveAt(m_arIndicatorLines[0].m_arData.Count - 1);
                    m_arIndicatorLines[1].m_arData.RemoveAt(m_arIndicatorLines[1].m_arData.Count - 1);
                    m_arIndicatorLines[2].m_arData.RemoveAt(m_arIndicatorLines[2].m_arData.Count - 1);
                    m_arIndicatorLines[3].m_arData.RemoveAt(m_arIndicatorLines[3].m_arData.Count - 1);
                    m_arIndicatorLines[4].m_arData.RemoveAt(m_arIndicatorLines[4].m_arData.Count - 1);
                }



                // This loop runs exactly once, for i = Count - 1. Its body mirrors the per-candle
                // body of CalculateData, so a change to any window rule has to be made in both
                // methods.
                for (int i = m_oGraphic.m_oSymbol.m_arData.Count - 1; i < m_oGraphic.m_oSymbol.m_arData.Count; i++)
                {
                    float fTenkan = float.MinValue;
                    float fKijun = float.MinValue;
                    float fSenkouB = float.MinValue;

                    if (i > m_nPeriod1)
                    {
                        float fMaxValue = float.MinValue;
                        float fMinValue = float.MaxValue;
                        for (int nOffset = 0; nOffset < m_nPeriod1; nOffset++)
                        {
                            float fClose = oSymbol.GetFieldData(i - nOffset, SOURCE_FIELD.CLOSE);
                            if (fClose == float.MinValue)
                            {
                                fMaxValue = float.MinValue;
                                fMinValue = float.MaxValue;
                                break;
                            }
                            float fLow = oSymbol.GetFieldData(i - nOffset, SOURCE_FIELD.LOW);
                            float fHigh = oSymbol.GetFieldData(i - nOffset, SOURCE_FIELD.HIGH);

                            if (fLow != float.MinValue && fLow < fMinValue)
                            {
                                fMinValue = fLow;
                            }

                            if (fHigh != float.MinValue && fHigh > fMaxValue)
                            {
                                fMaxValue = fHigh;
                            }
                        }
                        if (fMinValue != float.MaxValue && fMaxValue != float.MinValue)
                        {
                            fTenkan = (fMinValue + fMaxValue) / 2.0f;
                        }
                    }

                    m_arIndicatorLines[0].m_arData.Add(fTenkan);

                    if (i > m_nPeriod2)
                    {
                        float fMaxValue = float.MinValue;
                        float fMinValue = float.MaxValue;
                        for (int nOffset = 0; nOffset < m_nPeriod2; nOffset++)
                        {
                            float fClose = oSymbol.GetFieldData(i - nOffset, SOURCE_FIELD.CLOSE);
                            if (fClose == float.MinValue)
                            {
                                fMaxValue = float.MinValue;
                                fMinValue = float.MaxValue;
                                break;
                            }
                            float fLow = oSymbol.GetFieldData(i - nOffset, SOURCE_FIELD.LOW);
                            float fHigh = oSymbol.GetFieldData(i - nOffset, SOURCE_FIELD.HIGH);

                            if (fLow != float.MinValue && fLow < fMinValue)
                            {
                                fMinValue = fLow;
                            }

                            if (fHigh != float.MinValue && fHigh > fMaxValue)
                            {
                                fMaxValue = fHigh;
                            }
                        }
                        if (fMinValue != float.MaxValue && fMaxValue != float.MinValue)
                        {
                            fKijun = (fMinValue + fMaxValue) / 2.0f;
                        }
                    }

                    m_arIndicatorLines[1].m_arData.Add(fKijun);

                    float fSenkouA = float.MinValue;
                    if (fTenkan != float.MinValue && fKijun != float.MinValue)
                    {
                        fSenkouA = (fTenkan + fKijun) / 2.0f;

                    }
                    m_arIndicatorLines[2].m_arData.Add(fSenkouA);

                    if (i > m_nPeriod3)
                    {
                        float fMaxValue = float.MinValue;
                        float fMinValue = float.MaxValue;
                        for (int nOffset = 0; nOffset < m_nPeriod3; nOffset++)
                        {
                            float fClose = oSymbol.GetFieldData(i - nOffset, SOURCE_FIELD.CLOSE);
                            if (fClose == float.MinValue)
                            {
                                fMaxValue = float.MinValue;
                                fMinValue = float.MaxValue;
                                break;
                            }
                            float fLow = oSymbol.GetFieldData(i - nOffset, SOURCE_FIELD.LOW);
                            float fHigh = oSymbol.GetFieldData(i - nOffset, SOURCE_FIELD.HIGH);

                            if (fLow != float.MinValue && fLow < fMinValue)
                            {
                                fMinValue = fLow;
                            }

                            if (fHigh != float.MinValue && fHigh > fMaxValue)
                            {
                                fMaxValue = fHigh;
                            }
                        }
                        if (fMinValue != float.MaxValue && fMaxValue != float.MinValue)
                        {
                            fSenkouB = (fMinValue + fMaxValue) / 2.0f;
                        }
                    }

                    m_arIndicatorLines[3].m_arData.Add(fSenkouB);

                    if (i >= m_nPeriod2)
                    {
                        m_arIndicatorLines[4].m_arData.Add(oSymbol.GetFieldData(i, SOURCE_FIELD.CLOSE));
                    }
                }

            }
            catch(Exception ex)
            {
                // Only the exception message is logged, after a fixed prefix. If the failure comes
                // after some appends, those entries stay in the lists.
                Program.Log("Ошибка при попытке обновления Индикаотра Ишимоку " + ex.Message);
            }
        }

        public override void Draw(Graphics g, Rectangle r, bool bDrawDataScale)
        {
            base.Draw(g, r, bDrawDataScale);

            CIndicatorLine oSenkouALine = m_arIndicatorLines[2];
            CIndicatorLine oSenkouBLine = m_arIndicatorLines[3];

            

            // With either list empty nothing extra is drawn.
            if (oSenkouALine.m_arData.Count == 0 || oSenkouBLine.m_arData.Count == 0)
            {
                return;
            }

            int nStartPoint = m_oGraphic.m_nStartIndex;
            int nDataPoints = m_oGraphic.m_nScreenDataPoints;

            // The graphic's price range is copied into the indicator's own fields and mapped onto
            // the rectangle's height. For example, 90 to 110 over a 200 px rectangle gives 10 px
            // per unit, so a value of 100 lands at r.Bottom - 100.
            m_fLocalMin = m_oGraphic.m_fLocalMin;
            m_fLocalMax = m_oGraphic.m_fLocalMax;

            float fScaleFactor = r.Height / (m_fLocalMax - m_fLocalMin);

            // Each pen takes its line's colour, width and dash style, and both pens are disposed
            // after the loop.
            Pen oSenkouAPen = new Pen(oSenkouALine.m_oColor);
            oSenkouAPen.Width = oSenkouALine.m_nWidth;
            oSenkouAPen.DashStyle = oSenkouALine.m_nLineStyle;
            Pen oSenkouBPen = new Pen(oSenkouBLine.m_oColor);
            oSenkouBPen.Width = oSenkouBLine.m_nWidth;
            oSenkouBPen.DashStyle = oSenkouBLine.m_nLineStyle;
            // Each candle uses 90% of its slot. For example, 900 px over 90 points gives 9 px, and
            // nX then starts 4 px into each 10 px slot.
            float fCandleWidth = 0.9f * r.Width / nDataPoints;

            for (int i = nStartPoint; i < nDataPoints + nStartPoint; i++)
            {
                try
                {
                    // Indices before the start of either list or past its end are skipped, so
                    // slots beyond the computed data stay empty.
                    if (i < 0 || i > oSenkouALine.m_arData.Count - 1 || i > oSenkouBLine.m_arData.Count - 1)
                    {
                        continue;
                    }

                    float fSenkouA = (float)oSenkouALine.m_arData[i];
                    float fSenkouB = (float)oSenkouBLine.m_arData[i];

                    // A float.MinValue in either line, such as a padding entry or a window that
                    // was not filled, leaves that slot blank.
                    if (fSenkouA != float.MinValue && fSenkouB != float.MinValue)
                    {
                        int nX = (int)(fCandleWidth / 2.0f) + r.X + r.Width * (i - nStartPoint) / nDataPoints;
                        // Heights are measured up from r.Bottom, and the int casts truncate the
                        // scaled values toward zero.
                        int nY1 = r.Bottom - (int)(fScaleFactor * (fSenkouA - m_fLocalMin));
                        int nY2 = r.Bottom - (int)(fScaleFactor * (fSenkouB - m_fLocalMin));
                        // Screen Y grows downward, so nY1 < nY2 means line 2 lies above line 3. That
                        // case uses line 2's pen; otherwise line 3's pen is used.
                        if (nY1 < nY2)
                        {
                            // Drawing from nY1 to nY2 spans exactly the gap between the two lines;
                            // when they are equal the stroke has zero length.
                            g.DrawLine(oSenkouAPen, nX, nY1, nX, nY2);
                        }
                        else
                        {
                            g.DrawLine(oSenkouBPen, nX, nY1, nX, nY2);
                        }
                    }
                }
                catch (KeyNotFoundException)
                {

                }
                catch (Exception ex)
                {
                    // Any other exception is reported for this slot and the loop moves on to the
                    // next slot, so the pens below are still disposed.
                    Program.ExceptionMessage(ex);
                }
            }
            oSenkouAPen.Dispose();
            oSenkouBPen.Dispose();

        }

        /// <summary>
        /// Copies the three periods and each line's colour and width into the editors, in the same
        /// pairing OnApplyProperties reads back.
        /// </summary>
        public override void ShowProperties()
        {
            PeriodUpDown1.Text = m_nPeriod1.ToString();
            PeriodUpDown2.Text = m_nPeriod2.ToString();
            PeriodUpDown3.Text = m_nPeriod3.ToString();
            ColorBox1.BackColor = m_arIndicatorLines[0].m_oColor;
            ColorBox2.BackColor = m_arIndicatorLines[1].m_oColor;
            ColorBox3.BackColor = m_arIndicatorLines[2].m_oColor;
            ColorBox4.BackColor = m_arIndicatorLines[3].m_oColor;
            ColorBox5.BackColor = m_arIndicatorLines[4].m_oColor;
            WidthUpDown1.Text = m_arIndicatorLines[0].m_nWidth.ToString();
            WidthUpDown2.Text = m_arIndicatorLines[1].m_nWidth.ToString();
            WidthUpDown3.Text = m_arIndicatorLines[2].m_nWidth.ToString();
            WidthUpDown4.Text = m_arIndicatorLines[3].m_nWidth.ToString();
            WidthUpDown5.Text = m_arIndicatorLines[4].m_nWidth.ToString();
        }

        /// <summary>
        /// Reads the controls back into the indicator. int.Parse throws a FormatException on empty
        /// or non-numeric text, which leaves any fields assigned before it already changed; the
        /// boxes then show the stored values again.
        /// </summary>
        public override void OnApplyProperties(object sender, EventArgs e)
        {
            // Colours are copied from BackColor without parsing. A bad period box therefore stops
            // all colours and widths from being applied, while a bad width box comes after the
            // colours and leaves them applied.
            try
            {
                m_nPeriod1 = int.Parse(PeriodUpDown1.Text);
                m_nPeriod2 = int.Parse(PeriodUpDown2.Text);
                m_nPeriod3 = int.Parse(PeriodUpDown3.Text);
                m_arIndicatorLines[0].m_oColor = ColorBox1.BackColor;
                m_arIndicatorLines[1].m_oColor = ColorBox2.BackColor;
                m_arIndicatorLines[2].m_oColor = ColorBox3.BackColor;
                m_arIndicatorLines[3].m_oColor = ColorBox4.BackColor;
                m_arIndicatorLines[4].m_oColor = ColorBox5.BackColor;
                m_arIndicatorLines[0].m_nWidth = int.Parse(WidthUpDown1.Text);
                m_arIndicatorLines[1].m_nWidth = int.Parse(WidthUpDown2.Text);
                m_arIndicatorLines[2].m_nWidth = int.Parse(WidthUpDown3.Text);
                m_arIndicatorLines[3].m_nWidth = int.Parse(WidthUpDown4.Text);
                m_arIndicatorLines[4].m_nWidth = int.Parse(WidthUpDown5.Text);
            }
            catch (FormatException)
            {
                ShowProperties();
            }

            // Recalculation and redraw run whether or not parsing succeeded, using whatever
            // periods are set at that point.
            CalculateData();
            m_oGraphic.m_oForm.UpdateGraphic();
        }
    }
}
