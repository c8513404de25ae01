using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace BrameRo.Indicators
{
    /// <summary>
    /// Вычисление и вывод индикатора "Стохастик".
    /// </summary>
    class CStochasticIndicator : CIndicator
    {
        /// <summary>
        /// Метод аппроксимации.
        /// </summary>
        public MA_TYPE m_nType;
        /// <summary>
        /// Первый период (%K).
        /// </summary>
        public int m_nPeriod1 = 5;
        /// <summary>
        /// Второй период (окно сглаживания %K).
        /// </summary>
        public int m_nPeriod2 = 3;
        /// <summary>
        /// Третий период (%D).
        /// </summary>
        public int m_nPeriod3 = 3;
        /// <summary>
        /// Массив разностей закрытия и минимального минимума за период %K.
        /// </summary>
        private List<float> arCloseLowDiff;
        /// <summary>
        /// Массив размахов (максимальный максимум минус минимальный минимум) за период %K.
        /// </summary>
        private List<float> arHighLowRange;
        /// <summary>
        /// Controls of the properties page; the constructor creates, places and captions them, and
        /// ShowProperties and OnApplyProperties fill and read them.
        /// </summary>
        private Label Periodlabel1;
        private TextBox Period1UpDown;
        private PictureBox ColorBox1;
        private TextBox WidthUpDown1;
        private TextBox Period3UpDown;
        private TextBox Period2UpDown;
        private Label Periodlabel3;
        private Label Periodlabel2;
        private Label ColorLabel1;
        private Label KLabel;
        private PictureBox ColorBox2;
        private TextBox WidthUpDown2;
        private Label WidthLabel2;
        private Label ColorLabel2;
        private Label WidthLabel1;
        private Label DLabel;
        private ComboBox TypeComboBox;
        private Label TypeLabel;
        private PictureBox ColorBox3;
        private TextBox WidthUpDown3;
        private Label WidthLabel3;
        private Label ColorLabel3;
        private Label SignalLinesLabel;
        /// <summary>
        /// Массив с данными быстрого Stochastic-индикатора.
        /// </summary>
        ArrayList arKFastData;

        /// <summary>
        /// Sets zero display precision and makes %K a red line with blue guide levels at 30 and 70,
        /// and %D a blue dashed line. It then creates, adds, places and captions the page controls.
        /// </summary>
        public CStochasticIndicator(CGraphic oGraphic)
            : base("Stochastic", oGraphic, false)
        {
            m_nPrecisionDigits = 0;
            m_arIndicatorLines.Add(new CIndicatorLine(this));
            m_arIndicatorLines.Add(new CIndicatorLine(this));
            m_arIndicatorLines[0].m_oColor = Color.Red;
            m_arIndicatorLines[1].m_oColor = Color.Blue;
            m_arIndicatorLines[1].m_nLineStyle = DashStyle.Dash;
            m_arIndicatorLines[0].AddHorisontalLine(30);
            m_arIndicatorLines[0].AddHorisontalLine(70);
            m_arIndicatorLines[0].m_oHorisontalLinesColor = Color.Blue;

            ColorBox1 = new PictureBox();
            Period3UpDown = new TextBox();
            Period2UpDown = new TextBox();
            Period1UpDown = new TextBox();
            WidthUpDown1 = new TextBox();
            Periodlabel3 = new Label();
            Periodlabel2 = new Label();
            Periodlabel1 = new Label();
            KLabel = new Label();
            ColorLabel1 = new Label();
            WidthLabel1 = new Label();
            DLabel = new Label();
            ColorLabel2 = new Label();
            WidthLabel2 = new Label();
            WidthUpDown2 = new TextBox();
            ColorBox2 = new PictureBox();
            TypeLabel = new Label();
            TypeComboBox = new ComboBox();
            SignalLinesLabel = new Label();
            ColorLabel3 = new Label();
            WidthLabel3 = new Label();
            WidthUpDown3 = new TextBox();
            ColorBox3 = new PictureBox();

            Page.Controls.Add(TypeComboBox);
            Page.Controls.Add(ColorBox3);
            Page.Controls.Add(ColorBox2);
            Page.Controls.Add(ColorBox1);
            Page.Controls.Add(Period3UpDown);
            Page.Controls.Add(Period2UpDown);
            Page.Controls.Add(WidthUpDown3);
            Page.Controls.Add(Period1UpDown);
            Page.Controls.Add(WidthUpDown2);
            Page.Controls.Add(WidthLabel3);
            Page.Controls.Add(WidthUpDown1);
            Page.Controls.Add(WidthLabel2);
            Page.Controls.Add(Periodlabel3);
            Page.Controls.Add(ColorLabel3);
            Page.Controls.Add(TypeLabel);
            Page.Controls.Add(ColorLabel2);
            Page.Controls.Add(WidthLabel1);
            Page.Controls.Add(ColorLabel1);
            Page.Controls.Add(Periodlabel2);
            Page.Controls.Add(Periodlabel1);
            Page.Controls.Add(SignalLinesLabel);
            Page.Controls.Add(DLabel);
            Page.Controls.Add(KLabel);
            // 
            // ColorBox1
            // 
            ColorBox1.Location = new Point(58, 56);
            ColorBox1.Size = new Size(61, 20);
            // 
            // Period3UpDown
            // 
            Period3UpDown.Location = new Point(131, 83);
            Period3UpDown.Size = new Size(85, 22);
            Period3UpDown.TabIndex = 9;
            // 
            // Period2UpDown
            // 
            Period2UpDown.Location = new Point(132, 31);
            Period2UpDown.Size = new Size(85, 22);
            Period2UpDown.TabIndex = 9;
            // 
            // Period1UpDown
            // 
            Period1UpDown.Location = new Point(133, 5);
            Period1UpDown.Size = new Size(85, 22);
            Period1UpDown.TabIndex = 9;
            // 
            // WidthUpDown1
            // 
            WidthUpDown1.Location = new Point(185, 55);
            WidthUpDown1.Size = new Size(49, 22);
            WidthUpDown1.TabIndex = 9;
            // 
            // Periodlabel3
            // 
            Periodlabel3.Location = new Point(43, 87);
            Periodlabel3.Size = new Size(78, 16);
            Periodlabel3.Text = Program.m_oLocalization.sPeriod;
            // 
            // Periodlabel2
            // 
            Periodlabel2.Location = new Point(41, 34);
            Periodlabel2.Size = new Size(79, 16);
            Periodlabel2.Text = Program.m_oLocalization.sPeriod + " 2";
            // 
            // Periodlabel1
            // 
            Periodlabel1.Location = new Point(41, 8);
            Periodlabel1.Size = new Size(82, 16);
            Periodlabel1.Text = Program.m_oLocalization.sPeriod + " 1";
            // 
            // KLabel
            // 
            KLabel.Location = new Point(6, 9);
            KLabel.Size = new Size(29, 18);
            KLabel.Text = "%K:";
            // 
            // ColorLabel1
            // 
            ColorLabel1.Location = new Point(8, 58);
            ColorLabel1.Size = new Size(48, 16);
            ColorLabel1.Text = Program.m_oLocalization.sColor;
            // 
            // WidthLabel1
            // 
            WidthLabel1.Location = new Point(123, 59);
            WidthLabel1.Size = new Size(56, 16);
            WidthLabel1.Text = Program.m_oLocalization.sLineWidth;
            // 
            // DLabel
            // 
            DLabel.Location = new Point(8, 87);
            DLabel.Size = new Size(29, 18);
            DLabel.Text = "%D:";
            // 
            // ColorLabel2
            // 
            ColorLabel2.Location = new Point(8, 115);
            ColorLabel2.Size = new Size(48, 16);
            ColorLabel2.Text = Program.m_oLocalization.sColor;
            // 
            // WidthLabel2
            // 
            WidthLabel2.Location = new Point(123, 115);
            WidthLabel2.Size = new Size(56, 16);
            WidthLabel2.Text = Program.m_oLocalization.sLineWidth;
            // 
            // WidthUpDown2
            // 
            WidthUpDown2.Location = new Point(185, 111);
            WidthUpDown2.Size = new Size(49, 22);
            WidthUpDown2.TabIndex = 9;
            // 
            // ColorBox2
            // 
            ColorBox2.Location = new Point(58, 111);
            ColorBox2.Size = new Size(61, 20);
            // 
            // TypeLabel
            // 
            TypeLabel.Location = new Point(9, 139);
            TypeLabel.Size = new Size(64, 16);
            TypeLabel.Text = Program.m_oLocalization.sType;
            
            // ShowProperties and OnApplyProperties cast this combo's index to and from MA_TYPE, so
            // SMA, WMA, EMA must keep the enum's order.
            TypeComboBox.Items.Add("SMA");
            TypeComboBox.Items.Add("WMA");
            TypeComboBox.Items.Add("EMA");
            TypeComboBox.Location = new Point(79, 137);
            TypeComboBox.Size = new Size(100, 22);
            TypeComboBox.TabIndex = 26;
           
            SignalLinesLabel.Location = new Point(9, 164);
            SignalLinesLabel.Size = new Size(118, 18);
            SignalLinesLabel.Text = Program.m_oLocalization.sSignalLine + ":";
            ColorLabel3.Location = new Point(8, 186);
            ColorLabel3.Size = new Size(48, 16);
            ColorLabel3.Text = Program.m_oLocalization.sColor;
            WidthLabel3.Location = new Point(123, 186);
            WidthLabel3.Size = new Size(56, 16);
            WidthLabel3.Text = Program.m_oLocalization.sLineWidth;
            WidthUpDown3.Location = new Point(185, 182);
            WidthUpDown3.Size = new Size(49, 22);
            WidthUpDown3.TabIndex = 9;
            ColorBox3.Location = new Point(58, 182);
            ColorBox3.Size = new Size(61, 20);
            
            // Resumes layout of the properties form without forcing an immediate layout pass.
            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }

        /// <summary>
        /// Fills arCloseLowDiff and arHighLowRange with one entry per candle outside the trailing
        /// free space, turns them into %K, and averages %K into %D.
        /// </summary>
        public override void CalculateData()
        {
            base.CalculateData();
            CSymbol oSymbol = m_oGraphic.m_oSymbol;
            // Raises the symbol's nFreeSpaceCandles to at least m_nPeriod2 and m_nPeriod3; for
            // example, 3 free candles with m_nPeriod2 = 5 become 5. This is shared state on the
            // symbol, and both loops below stop that many candles before the end.
            if (oSymbol.nFreeSpaceCandles < m_nPeriod2)
            {
                oSymbol.nFreeSpaceCandles = m_nPeriod2;
            }
            if (oSymbol.nFreeSpaceCandles < m_nPeriod3)
            {
                oSymbol.nFreeSpaceCandles = m_nPeriod3;
            }
            // With fewer candles than the %K window nothing is built, and the helper lists and
            // arKFastData keep what an earlier run left, or stay null on the first run.
            if (m_oGraphic.m_oSymbol.m_arData.Count < m_nPeriod1)
            {
                return;
            }
            arKFastData = new ArrayList();
            arCloseLowDiff = new List<float>();
            arHighLowRange = new List<float>();
            // Each processed candle adds exactly one entry to both helper lists, so their indexes
            // match candle indexes.
            for (int i = 0; i < (m_oGraphic.m_oSymbol.m_arData.Count - m_oGraphic.m_oSymbol.nFreeSpaceCandles); i++)
            {
                if (i >= (m_nPeriod1 - 1))
                {
                    float fHighestHigh = oSymbol.GetFieldData(i, SOURCE_FIELD.HIGH);
                    float fLowestLow = oSymbol.GetFieldData(i, SOURCE_FIELD.LOW);

                    // The window covers candles i-m_nPeriod1+1 through i, including i, which
                    // seeded fHighestHigh and fLowestLow. Example: period 5 at i=4 scans candles 0..4.
                    for (int k = (i - m_nPeriod1 + 1); k <= i; k++)
                    {
                        float fHigh = oSymbol.GetFieldData(k, SOURCE_FIELD.HIGH);
                        float fLow = oSymbol.GetFieldData(k, SOURCE_FIELD.LOW);

                        if (fLowestLow > fLow) fLowestLow = fLow;
                        if (fHighestHigh < fHigh) fHighestHigh = fHigh;
                    }
                    // Example: close 12, lowest low 10 and highest high 15 store 2 and 5.
                    arCloseLowDiff.Add(oSymbol.GetFieldData(i, SOURCE_FIELD.CLOSE) - fLowestLow);
                    arHighLowRange.Add(fHighestHigh - fLowestLow);
                }
                else
                {
                    // Before the first full window the candle gets a placeholder in both lists and
                    // in %K. The second loop fills %K from index m_nPeriod1-1 on, so %K ends up
                    // with one entry per processed candle.
                    arCloseLowDiff.Add(float.MinValue);
                    arHighLowRange.Add(float.MinValue);
                    m_arIndicatorLines[0].m_arData.Add(float.MinValue);
                }
            }

            // Starts at the first index with real helper values and appends after the placeholders
            // the first loop put in %K.
            for (int j = m_nPeriod1 - 1; j < (m_oGraphic.m_oSymbol.m_arData.Count - m_oGraphic.m_oSymbol.nFreeSpaceCandles); j++)
            {
                // The smoothing window needs m_nPeriod2 real entries, and the first real one is at
                // index m_nPeriod1-1, so the first %K lands at m_nPeriod1+m_nPeriod2-2. Example:
                // periods 5 and 3 give the first %K at j=6 with bounds 4 and 6; sums of 6 and 10
                // give %K = 60.
                if (j >= (m_nPeriod1 + m_nPeriod2 - 2))
                {
                    m_arIndicatorLines[0].m_arData.Add((float)(100.0 * CMathematics.SumOfArray(arCloseLowDiff, (j - m_nPeriod2 + 1), j) / CMathematics.SumOfArray(arHighLowRange, (j - m_nPeriod2 + 1), j)));
                }
                else
                {
                    m_arIndicatorLines[0].m_arData.Add(float.MinValue);
                }
            }
            m_arIndicatorLines[1].m_arData = LogicMehanic.CConverter.ListToArrayList(CMathematics.CalculateMA(m_arIndicatorLines[0].m_arData, m_nType, m_nPeriod3));
        }

        /// <summary>
        /// Updates the newest %K point as prices arrive and rebuilds %D from %K. It relies on the
        /// lists built by CalculateData. Errors are logged and swallowed.
        /// </summary>
        public override void CalculateLastValue()
        {
            base.CalculateLastValue();
            try
            {
                CSymbol oSymbol = m_oGraphic.m_oSymbol;
                // nCandles counts every candle, free space included, unlike the loop bounds in
                // CalculateData.
                int nCandles = m_oGraphic.m_oSymbol.m_arData.Count;
                // The base call takes a %K line of placeholders off; they are put back, one for
                // each candle the lists hold.
                while (m_arIndicatorLines[0].m_arData.Count < arCloseLowDiff.Count)
                    m_arIndicatorLines[0].m_arData.Add(float.MinValue);

                //этот блок выполняется, если обновилась последняя свеча -------------------
                if (m_arIndicatorLines[0].m_arData.Count == oSymbol.m_arData.Count)
                {
                    // The newest candle's entries are dropped from %K, %D and both helper lists,
                    // so the appends below replace them rather than add duplicates. Example: 50
                    // candles with 50 %K values drop to 49 and go back to 50.
                    m_arIndicatorLines[0].m_arData.RemoveAt(m_arIndicatorLines[0].m_arData.Count - 1);
                    // The base call takes a %D line of placeholders off entirely; it is rebuilt below.
                    if (m_arIndicatorLines[1].m_arData.Count > 0)
                        m_arIndicatorLines[1].m_arData.RemoveAt(m_arIndicatorLines[1].m_arData.Count - 1);
                    // An empty helper list makes RemoveAt throw here, which the catch below logs.
                    arCloseLowDiff.RemoveAt(arCloseLowDiff.Count - 1);
                    arHighLowRange.RemoveAt(arHighLowRange.Count - 1);
                    if (arKFastData.Count > 0)
                    {
                        arKFastData.RemoveAt(arKFastData.Count - 1);
                    }
                }
                // The extremes start at opposite ends of the float range, so the first valid low
                // and high replace them.
                float fHighestHigh = float.MinValue;
                float fLowestLow = float.MaxValue;
                // Scans m_nPeriod1 candles ending at the index equal to line 0's current count,
                // which is the newest candle only if the counts line up. float.MinValue lows and
                // highs are skipped as empty. With fewer candles than the period no window fits.
                for (int i = 0; i < m_nPeriod1 && nCandles >= m_nPeriod1; i++)
                {
                    // Offsets 0 to m_nPeriod1-1 are subtracted from %K's current count; e.g. a
                    // count of 49 and period 5 read candles 49 down to 45.
                    float fLow = oSymbol.GetFieldData((m_arIndicatorLines[0].m_arData.Count - i), SOURCE_FIELD.LOW);
                    float fHigh = oSymbol.GetFieldData((m_arIndicatorLines[0].m_arData.Count - i), SOURCE_FIELD.HIGH);
                    if (fLow != float.MinValue && fLow < fLowestLow) fLowestLow = fLow;
                    if (fHigh != float.MinValue && fHigh > fHighestHigh) fHighestHigh = fHigh;
                }
                // The close always comes from the last candle, nCandles-1. Example: close 12 with
                // window lowest low 10 and highest high 15 appends 2 here and 5 on the next line;
                // with fewer candles than m_nPeriod1 both are placeholders.
                arCloseLowDiff.Add(nCandles < m_nPeriod1 ? float.MinValue : oSymbol.GetFieldData(nCandles - 1, SOURCE_FIELD.CLOSE) - fLowestLow);
                arHighLowRange.Add(nCandles < m_nPeriod1 ? float.MinValue : fHighestHigh - fLowestLow);
                // The smoothing window nCandles-m_nPeriod2..nCandles-1 assumes arCloseLowDiff has one entry per candle,
                // including warm-up placeholders; before it is filled %K is a placeholder, as in
                // CalculateData.
                m_arIndicatorLines[0].m_arData.Add(nCandles < m_nPeriod1 + m_nPeriod2 - 1 ? float.MinValue : (float)(100.0 * CMathematics.SumOfArray(arCloseLowDiff, nCandles - m_nPeriod2, nCandles - 1) / CMathematics.SumOfArray(arHighLowRange, nCandles - m_nPeriod2, nCandles - 1)));
                List<float> arMA = new List<float>();
                // Recomputes the average over all the %K values and sets the %D line from it, as
                // CalculateData does.
                arMA = CMathematics.CalculateMA(m_arIndicatorLines[0].m_arData, m_nType, m_nPeriod3, 0, m_arIndicatorLines[0].m_arData.Count - 1);
                // %D is replaced wholesale, so its earlier points also follow the current m_nType
                // and m_nPeriod3.
                m_arIndicatorLines[1].m_arData = LogicMehanic.CConverter.ListToArrayList(arMA);
            }
            catch (Exception ex)
            {
                Program.Log("Ошибка обновления Stohastic-индикатора " + ex.Message);
            }
        }

        public override void ShowProperties()
        {
            Period1UpDown.Text = m_nPeriod1.ToString();
            Period2UpDown.Text = m_nPeriod2.ToString();
            Period3UpDown.Text = m_nPeriod3.ToString();
            TypeComboBox.SelectedIndex = (int)m_nType;
            ColorBox1.BackColor = m_arIndicatorLines[0].m_oColor;
            ColorBox2.BackColor = m_arIndicatorLines[1].m_oColor;
            ColorBox3.BackColor = m_arIndicatorLines[0].m_oHorisontalLinesColor;
            WidthUpDown1.Text = m_arIndicatorLines[0].m_nWidth.ToString();
            WidthUpDown2.Text = m_arIndicatorLines[1].m_nWidth.ToString();
            WidthUpDown3.Text = m_arIndicatorLines[0].m_nHorisontalLinesWidth.ToString();
        }

        /// <summary>
        /// On empty or non-numeric text int.Parse throws, the values after it are not applied and
        /// the boxes show the stored values again; a zero or negative period is not rejected here.
        /// A full recalculation and redraw follow every apply.
        /// </summary>
        public override void OnApplyProperties(object sender, EventArgs e)
        {
            try
            {
                m_nPeriod1 = int.Parse(Period1UpDown.Text);
                m_nPeriod2 = int.Parse(Period2UpDown.Text);
                m_nPeriod3 = int.Parse(Period3UpDown.Text);
                // SelectedIndex is cast straight to MA_TYPE and relies on the SMA, WMA, EMA order
                // added in the constructor.
                m_nType = (MA_TYPE)TypeComboBox.SelectedIndex;
                m_arIndicatorLines[0].m_oColor = ColorBox1.BackColor;
                m_arIndicatorLines[1].m_oColor = ColorBox2.BackColor;
                m_arIndicatorLines[0].m_oHorisontalLinesColor = ColorBox3.BackColor;
                m_arIndicatorLines[0].m_nWidth = int.Parse(WidthUpDown1.Text);
                m_arIndicatorLines[1].m_nWidth = int.Parse(WidthUpDown2.Text);
                m_arIndicatorLines[0].m_nHorisontalLinesWidth = int.Parse(WidthUpDown3.Text);
            }
            catch (FormatException)
            {
                ShowProperties();
            }
            // Runs even when a Parse failed, using the fields applied before the failure and the
            // old values of the ones after it.
            CalculateData();
            m_oGraphic.m_oForm.UpdateGraphic();
        }
    }

}
