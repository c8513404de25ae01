/*
 * Computes a MACD histogram into this indicator's single line: each bar is a MACD value minus its
 * moving-average signal value. The properties page built here edits the periods, averaging type,
 * source field, color and width. CalculateData rebuilds the MACD list, the signal list and the
 * histogram from all candles. CalculateLastValue then relies on those two lists matching the
 * histogram in length and redoes only the newest point. ShowProperties copies the fields into the
 * page controls, and OnApplyProperties reads them back, recalculates and asks the form to redraw.
 * A float.MinValue entry marks a point with no value throughout.
 */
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
    /// Вычисление и вывод индикатора "MACD Histogramm".
    /// </summary>
    class CMACDHistoIndicator : CIndicator
    {
        /// <summary>
        /// Controls of the properties page; the constructor creates, places and captions them, and
        /// ShowProperties and OnApplyProperties fill and read them.
        /// </summary>
        private Label Signallabel;
        private Label LongPeriodLabel;
        private Label ShortPeriodLabel;
        private Label SignalPeriodlabel;
        private Label WidthLabel1;
        private Label ColorLabel1;
        private PictureBox ColorBox1;
        private TextBox SignalPeriodUpDown;
        private TextBox WidthUpDown1;
        private TextBox LongPeriodUpDown;
        private TextBox ShortPeriodUpDown;
        private ComboBox SourceFieldCombo;
        private ComboBox TypeCombo;
        private Label SourceFieldLabel;
        /// <summary>
        /// Метод аппроксимации.
        /// </summary>
        private MA_TYPE m_nType;
        /// <summary>
        /// Поле из свечи, используемое для расчета.
        /// </summary>
        private SOURCE_FIELD m_nField = SOURCE_FIELD.CLOSE;
        /// <summary>
        /// Первый период (короткий).
        /// </summary>
        private int m_nPeriod1 = 5;
        /// <summary>
        /// Второй период (длинный).
        /// </summary>
        private int m_nPeriod2 = 7;
        /// <summary>
        /// Третий период (сигнальный).
        /// </summary>
        private int m_nPeriod3 = 3;
        private Label TypeLabel;
        /// <summary>
        /// Массив с данными MACD.
        /// </summary>
        private ArrayList m_arMACDData;
        /// <summary>
        /// Массив с данными сигнальной линии.
        /// </summary>
        private ArrayList m_arSignalData;

        public CMACDHistoIndicator(CGraphic oGraphic)
            : base("MACDHisto", oGraphic, false)
        {
            m_arIndicatorLines.Add(new CIndicatorLine(this));
            m_arIndicatorLines[0].m_oColor = Color.Blue;
            m_arIndicatorLines[0].m_nLineType = LINE_TYPE.HISTOGRAM;
            m_arIndicatorLines[0].AddHorisontalLine(0);
            m_arIndicatorLines[0].m_oHorisontalLinesColor = Color.Blue;

            Signallabel = new Label();
            LongPeriodLabel = new Label();
            ShortPeriodLabel = new Label();
            SignalPeriodlabel = new Label();
            ColorLabel1 = new Label();
            WidthLabel1 = new Label();
            TypeLabel = new Label();
            SourceFieldLabel = new Label();
            ShortPeriodUpDown = new TextBox();
            LongPeriodUpDown = new TextBox();
            ColorBox1 = new PictureBox();
            WidthUpDown1 = new TextBox();
            SignalPeriodUpDown = new TextBox();
            TypeCombo = new ComboBox();
            SourceFieldCombo = new ComboBox();

            Page.Controls.Add(SourceFieldCombo);
            Page.Controls.Add(TypeCombo);
            Page.Controls.Add(ColorBox1);
            Page.Controls.Add(SignalPeriodUpDown);
            Page.Controls.Add(WidthUpDown1);
            Page.Controls.Add(LongPeriodUpDown);
            Page.Controls.Add(ShortPeriodUpDown);

            Page.Controls.Add(Signallabel);
            Page.Controls.Add(SignalPeriodlabel);
            Page.Controls.Add(SourceFieldLabel);
            Page.Controls.Add(TypeLabel);
            Page.Controls.Add(WidthLabel1);
            Page.Controls.Add(ColorLabel1);
            Page.Controls.Add(LongPeriodLabel);
            Page.Controls.Add(ShortPeriodLabel);

            ColorBox1.Location = new Point(50, 84);
            ColorBox1.Name = "ColorBox1";
            ColorBox1.Size = new Size(61, 20);

            SignalPeriodUpDown.Location = new Point(130, 128);
            SignalPeriodUpDown.Size = new Size(85, 22);
            SignalPeriodUpDown.TabIndex = 9;
            
            WidthUpDown1.Location = new Point(180, 84);
            WidthUpDown1.Name = "WidthUpDown1";
            WidthUpDown1.Size = new Size(49, 22);
            WidthUpDown1.TabIndex = 9;

            LongPeriodUpDown.Location = new Point(133, 33);
            LongPeriodUpDown.Size = new Size(85, 22);
            LongPeriodUpDown.TabIndex = 9;

            ShortPeriodUpDown.Location = new Point(133, 10);
            ShortPeriodUpDown.Name = "ShorPeriodUpDown";
            ShortPeriodUpDown.Size = new Size(85, 22);
            ShortPeriodUpDown.TabIndex = 9;

            Signallabel.Location = new Point(8, 111);
            Signallabel.Size = new Size(159, 17);

            SignalPeriodlabel.Location = new Point(11, 130);
            SignalPeriodlabel.Size = new Size(110, 16);

            WidthLabel1.Location = new Point(116, 86);
            WidthLabel1.Size = new Size(58, 17);

            ColorLabel1.Location = new Point(12, 85);
            ColorLabel1.Size = new Size(34, 17);

            LongPeriodLabel.Location = new Point(13, 37);
            LongPeriodLabel.Size = new Size(110, 16);

            ShortPeriodLabel.Location = new Point(13, 14);
            ShortPeriodLabel.Size = new Size(110, 16);

            // ShowProperties and OnApplyProperties cast between this combo's index and MA_TYPE, so
            // the SMA, WMA, EMA order here must match the enum's order.
            TypeCombo.Items.Add("SMA");
            TypeCombo.Items.Add("WMA");
            TypeCombo.Items.Add("EMA");
            TypeCombo.Location = new Point(118, 156);
            TypeCombo.Size = new Size(100, 22);
            TypeCombo.TabIndex = 19;

            TypeLabel.Location = new Point(11, 156);
            TypeLabel.Size = new Size(51, 22);

            SourceFieldLabel.Location = new Point(14, 60);
            SourceFieldLabel.Size = new Size(51, 22);

            // The same index cast is used for SOURCE_FIELD, so Open, High, Low, Close must keep
            // the enum's order.
            SourceFieldCombo.Items.Add("Open");
            SourceFieldCombo.Items.Add("High");
            SourceFieldCombo.Items.Add("Low");
            SourceFieldCombo.Items.Add("Close");
            SourceFieldCombo.Location = new Point(118, 57);
            SourceFieldCombo.Name = "SourceFieldCombo";
            SourceFieldCombo.Size = new Size(100, 22);
            SourceFieldCombo.TabIndex = 19;
            
            Signallabel.Text = Program.m_oLocalization.sSignalLine;
            LongPeriodLabel.Text = Program.m_oLocalization.sLongPeriod;
            ShortPeriodLabel.Text = Program.m_oLocalization.sShortPeriod;
            SignalPeriodlabel.Text = Program.m_oLocalization.sPeriod;
            ColorLabel1.Text = Program.m_oLocalization.sColor;
            WidthLabel1.Text = Program.m_oLocalization.sLineWidth;
            TypeLabel.Text = Program.m_oLocalization.sType;
            SourceFieldLabel.Text = Program.m_oLocalization.sSourceField;
           
            // Resumes layout of the properties form without forcing an immediate layout pass.
            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }

        /// <summary>
        /// Fills m_arMACDData from the candles with periods m_nPeriod1 and m_nPeriod2 and averages
        /// it into m_arSignalData with m_nType and m_nPeriod3. It then appends one histogram point
        /// for each index that both lists cover. Both lists are new objects on every call, so
        /// CalculateLastValue always works on the latest run's results.
        /// </summary>
        public override void CalculateData()
        {
            base.CalculateData();
            m_arMACDData = new ArrayList();
            m_arSignalData = new ArrayList();
            CMACDIndicator.CalculateMACDIndicator(m_oGraphic.m_oSymbol, m_nField, m_arMACDData, m_nPeriod1, m_nPeriod2);
            // The signal helper reads the MACD list filled by the previous call, so these two
            // calls must stay in this order.
            CMAIndicator.CalculateMAIndicator(m_arMACDData, m_arSignalData, m_nType, m_nPeriod3, 0);
            for (int i = 0; i < m_arMACDData.Count; i++)
            {
                float fHisto = float.MinValue;
                // MACD indexes past the end of the signal list get no histogram entry at all, so
                // the histogram is never longer than the signal list.
                if (i <= (m_arSignalData.Count - 1))
                {
                    float fMACD = (float)m_arMACDData[i];
                    float fSignal = (float)m_arSignalData[i];
                    // Example: MACD 0.50 and signal 0.30 give a bar of 0.20; if either value is
                    // float.MinValue, as during warm-up, the bar stays float.MinValue.
                    if (fMACD != float.MinValue && fSignal != float.MinValue)
                    {
                        fHisto = fMACD - fSignal;
                    }
                    m_arIndicatorLines[0].m_arData.Add(fHisto);
                }
            }
        }

        /// <summary>
        /// Redoes only the newest candle. It trims the three lists to one length, drops the last
        /// point if that candle already has one, then appends a fresh MACD, signal and histogram
        /// point. Any exception is logged and swallowed, leaving the lists in whatever state they
        /// had reached.
        /// </summary>
        public override void CalculateLastValue()
        {
            base.CalculateLastValue();
            try
            {
                // The base call also takes off the placeholders of candles that have no bar yet;
                // they are put back so that the new bar stays on its candle.
                while (m_arIndicatorLines[0].m_arData.Count < m_oGraphic.m_oSymbol.m_arData.Count - 1)
                    m_arIndicatorLines[0].m_arData.Add(float.MinValue);
                // The full calculation also gave the blank candles entries, which the base call has
                // taken off the histogram; the MACD and signal lists are cut to the same length.
                m_arMACDData.RemoveRange(m_arIndicatorLines[0].m_arData.Count, m_arMACDData.Count - m_arIndicatorLines[0].m_arData.Count);
                m_arSignalData.RemoveRange(m_arIndicatorLines[0].m_arData.Count, m_arSignalData.Count - m_arIndicatorLines[0].m_arData.Count);
                // Equal counts mean the newest candle already has a point, so this tick updated it
                // rather than opening a new candle. Its last entry is dropped from all three lists
                // and recomputed below; for example, 100 candles and 100 MACD values drop to 99,
                // and the appends make 100 again.
                if (m_oGraphic.m_oSymbol.m_arData.Count == m_arMACDData.Count)
                {
                    m_arMACDData.RemoveAt(m_arMACDData.Count - 1);
                    m_arSignalData.RemoveAt(m_arSignalData.Count - 1);
                    m_arIndicatorLines[0].m_arData.RemoveAt(m_arIndicatorLines[0].m_arData.Count - 1);
                }
                ArrayList arFastMA;
                ArrayList arSlowMA;
                // Both averages here are always exponential, whatever m_nType is, and are computed
                // over all the candles, as in CalculateData.
                CMathematics.CalculateMA(m_oGraphic.m_oSymbol.m_arData, m_nField, out arFastMA, MA_TYPE.EXPONENTIAL, m_nPeriod1, 0, m_oGraphic.m_oSymbol.m_arData.Count - 1);
                CMathematics.CalculateMA(m_oGraphic.m_oSymbol.m_arData, m_nField, out arSlowMA, MA_TYPE.EXPONENTIAL, m_nPeriod2, 0, m_oGraphic.m_oSymbol.m_arData.Count - 1);
                float fMACD = float.MinValue;
                // Only the last value of each average is used; an empty result makes the index -1,
                // and the exception goes to the catch.
                float fFastMA = (float)arFastMA[arFastMA.Count - 1];
                float fSlowMA = (float)arSlowMA[arSlowMA.Count - 1];
                // Fast minus slow gives the MACD, e.g. 10.4 - 10.1 = 0.3; a placeholder in either
                // keeps it float.MinValue.
                if (fFastMA != float.MinValue && fSlowMA != float.MinValue)
                {
                    fMACD = fFastMA - fSlowMA;
                }
                m_arMACDData.Add(fMACD);
                // The signal point uses m_nType over all the MACD values, as CalculateData does.
                List<float> arSignal = CMathematics.CalculateMA(m_arMACDData, m_nType, m_nPeriod3, 0, m_arMACDData.Count - 1);
                // Only the last value is kept, so earlier signal points stay as CalculateData or
                // earlier calls left them.
                m_arSignalData.Add(arSignal[arSignal.Count - 1]);
                // The loop runs exactly once, for the last index, whose MACD and signal values
                // were just appended.
                for (int i = m_arMACDData.Count - 1; i < m_arMACDData.Count; i++)
                {
                    float fHisto = float.MinValue;
                    float fLastMACD = (float)m_arMACDData[i];
                    float fLastSignal = (float)m_arSignalData[i];
                    if (fLastMACD != float.MinValue && fLastSignal != float.MinValue)
                    {
                        fHisto = fLastMACD - fLastSignal;
                    }
                    m_arIndicatorLines[0].m_arData.Add(fHisto);
                }
            }
            catch (Exception ex)
            {
                Program.Log("Ошибка при попытке обновления MACDHist-индикатора " + ex.Message);
            }
        }

        /// <summary>
        /// Copies the stored periods, type, field, color and width into the page controls, using
        /// the enum values directly as combo indexes.
        /// </summary>
        public override void ShowProperties()
        {
            ShortPeriodUpDown.Text = m_nPeriod1.ToString();
            LongPeriodUpDown.Text = m_nPeriod2.ToString();
            SignalPeriodUpDown.Text = m_nPeriod3.ToString();
            TypeCombo.SelectedIndex = (int)m_nType;
            SourceFieldCombo.SelectedIndex = (int)m_nField;
            ColorBox1.BackColor = m_arIndicatorLines[0].m_oColor;
            WidthUpDown1.Text = m_arIndicatorLines[0].m_nWidth.ToString();
        }

        /// <summary>
        /// The histogram's color and width are also copied to the zero guide level. On bad text
        /// int.Parse throws, the values after it are not applied and the boxes show the stored
        /// values again.
        /// </summary>
        public override void OnApplyProperties(object sender, EventArgs e)
        {
            try
            {
                m_nPeriod1 = int.Parse(ShortPeriodUpDown.Text);
                m_nPeriod2 = int.Parse(LongPeriodUpDown.Text);
                m_nPeriod3 = int.Parse(SignalPeriodUpDown.Text);
                // SelectedIndex is cast straight to the enum, so it depends on the item order set
                // in the constructor.
                m_nType = (MA_TYPE)TypeCombo.SelectedIndex;
                m_nField = (SOURCE_FIELD)SourceFieldCombo.SelectedIndex;
                m_arIndicatorLines[0].m_oColor = ColorBox1.BackColor;
                m_arIndicatorLines[0].m_nWidth = int.Parse(WidthUpDown1.Text);
                m_arIndicatorLines[0].m_oHorisontalLinesColor = ColorBox1.BackColor;
                m_arIndicatorLines[0].m_nHorisontalLinesWidth = int.Parse(WidthUpDown1.Text);
            }
            catch (FormatException)
            {
                ShowProperties();
            }
            // Runs even after a FormatException, so the recalculation uses the fields applied
            // before the failing Parse and the old values of the ones after it.
            CalculateData();
            m_oGraphic.m_oForm.UpdateGraphic();
        }
    }
}
