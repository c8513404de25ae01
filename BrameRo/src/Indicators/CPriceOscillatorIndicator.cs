/*
 * Computes a price oscillator value per candle from two moving averages of the chart's symbol, and
 * lets the user edit its parameters on a properties page. The constructor builds one indicator
 * line with a zero horizontal line and lays out text boxes and combos on Page. ShowProperties
 * copies the fields into those controls; OnApplyProperties reads them back, recalculates and
 * redraws the graphic. CalculateData rebuilds the whole series through
 * CMAIndicator.CalculateMAIndicator, while CalculateLastValue updates only the newest point
 * through CMathematics.CalculateMA. Both calculations use the same m_nPeriod1, m_nPeriod2, m_nType
 * and m_nField.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

namespace BrameRo.Indicators
{
    /// <summary>
    /// Price Oscillator in its own pane: the moving average of the source field over the short
    /// period minus the one over the long period, both of the type picked on the page, around a
    /// zero line.
    /// </summary>
    class CPriceOscillatorIndicator : CIndicator
    {
        private Label LongPeriodLabel;
        private Label ShortPeriodLabel;
        private Label WidthLabel1;
        private Label ColorLabel1;
        private PictureBox ColorBox1;
        private TextBox WidthUpDown1;
        private TextBox LongPeriodUpDown;
        private TextBox ShortPeriodUpDown;
        private ComboBox SourceFieldCombo;
        private ComboBox TypeCombo;
        private Label SourceFieldLabel;
        private Label TypeLabel;
        /// <summary>
        /// Starts at the enum's default value, so ShowProperties first selects TypeCombo item 0.
        /// </summary>
        private MA_TYPE m_nType;
        private SOURCE_FIELD m_nField = SOURCE_FIELD.CLOSE;
        /// <summary>
        /// Short period; the value is the average over it minus the one over m_nPeriod2.
        /// </summary>
        private int m_nPeriod1 = 5;
        /// <summary>
        /// Long period. With the defaults, a value is the 5-candle average minus the 7-candle
        /// average.
        /// </summary>
        private int m_nPeriod2 = 7;

        public CPriceOscillatorIndicator(CGraphic oGraphic)
            : base("Price Oscillator", oGraphic, false)
        {
            m_arIndicatorLines.Add(new CIndicatorLine(this));
            m_arIndicatorLines[0].m_oColor = Color.Blue;
            m_arIndicatorLines[0].AddHorisontalLine(0);
            m_arIndicatorLines[0].m_oHorisontalLinesColor = Color.Blue;

            LongPeriodLabel = new Label();
            ShortPeriodLabel = new Label();
            ColorLabel1 = new Label();
            WidthLabel1 = new Label();
            TypeLabel = new Label();
            SourceFieldLabel = new Label();
            ShortPeriodUpDown = new TextBox();
            LongPeriodUpDown = new TextBox();
            ColorBox1 = new PictureBox();
            WidthUpDown1 = new TextBox();
            TypeCombo = new ComboBox();
            SourceFieldCombo = new ComboBox();

            Page.Controls.Add(SourceFieldCombo);
            Page.Controls.Add(TypeCombo);
            Page.Controls.Add(ColorBox1);
            Page.Controls.Add(WidthUpDown1);
            Page.Controls.Add(LongPeriodUpDown);
            Page.Controls.Add(ShortPeriodUpDown);
            Page.Controls.Add(SourceFieldLabel);
            Page.Controls.Add(TypeLabel);
            Page.Controls.Add(WidthLabel1);
            Page.Controls.Add(ColorLabel1);
            Page.Controls.Add(LongPeriodLabel);
            Page.Controls.Add(ShortPeriodLabel);

            ColorBox1.Location = new Point(50, 84);
            ColorBox1.Name = "ColorBox1";
            ColorBox1.Size = new Size(61, 20);

            WidthUpDown1.Location = new Point(180, 84);
            WidthUpDown1.Name = "WidthUpDown1";
            WidthUpDown1.Size = new Size(49, 22);
            WidthUpDown1.TabIndex = 9;

            LongPeriodUpDown.Location = new Point(133, 33);
            LongPeriodUpDown.Size = new Size(85, 22);
            LongPeriodUpDown.TabIndex = 9;

            ShortPeriodUpDown.Location = new Point(133, 10);
            ShortPeriodUpDown.Name = "ShortPeriodUpDown";
            ShortPeriodUpDown.Size = new Size(85, 22);
            ShortPeriodUpDown.TabIndex = 9;

            WidthLabel1.Location = new Point(116, 86);
            WidthLabel1.Size = new Size(58, 17);

            ColorLabel1.Location = new Point(12, 85);
            ColorLabel1.Size = new Size(34, 17);

            LongPeriodLabel.Location = new Point(13, 37);
            LongPeriodLabel.Size = new Size(110, 16);

            ShortPeriodLabel.Location = new Point(13, 14);
            ShortPeriodLabel.Size = new Size(110, 16);

            // Item order must match MA_TYPE, since the selected index is cast to the type.
            TypeCombo.Items.Add("SMA");
            TypeCombo.Items.Add("WMA");
            TypeCombo.Items.Add("EMA");
            TypeCombo.Location = new Point(118, 111);
            TypeCombo.Size = new Size(100, 22);
            TypeCombo.TabIndex = 19;

            TypeLabel.Location = new Point(11, 111);
            TypeLabel.Size = new Size(51, 22);

            SourceFieldLabel.Location = new Point(14, 60);
            SourceFieldLabel.Size = new Size(51, 22);

            // Item order must match SOURCE_FIELD, since the selected index is cast to the field.
            SourceFieldCombo.Items.Add("Open");
            SourceFieldCombo.Items.Add("High");
            SourceFieldCombo.Items.Add("Low");
            SourceFieldCombo.Items.Add("Close");
            SourceFieldCombo.Location = new Point(118, 57);
            SourceFieldCombo.Name = "SourceFieldCombo";
            SourceFieldCombo.Size = new Size(100, 22);
            SourceFieldCombo.TabIndex = 19;

            LongPeriodLabel.Text = Program.m_oLocalization.sLongPeriod;
            ShortPeriodLabel.Text = Program.m_oLocalization.sShortPeriod;
            ColorLabel1.Text = Program.m_oLocalization.sColor;
            WidthLabel1.Text = Program.m_oLocalization.sLineWidth;
            TypeLabel.Text = Program.m_oLocalization.sType;
            SourceFieldLabel.Text = Program.m_oLocalization.sSourceField;

            // Resumes layout of the shared properties form without forcing an immediate layout
            // pass.
            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }

        /// <summary>
        /// One value per candle; an index where either average is float.MinValue gets
        /// float.MinValue.
        /// </summary>
        public override void CalculateData()
        {
            base.CalculateData();
            ArrayList arMA1 = new ArrayList();
            ArrayList arMA2 = new ArrayList();
            // Each average is computed over the whole symbol into its own list, and the two lists
            // are then combined index by index.
            CMAIndicator.CalculateMAIndicator(m_oGraphic.m_oSymbol, m_nField, arMA1, m_nType, m_nPeriod1, 0);
            CMAIndicator.CalculateMAIndicator(m_oGraphic.m_oSymbol, m_nField, arMA2, m_nType, m_nPeriod2, 0);
            // The loop stops at the shorter list. Example: averages 1.2050 and 1.2030 give 0.0020.
            // If either average is float.MinValue, that blank marker is stored instead of a
            // difference.
            for (int i = 0; i < arMA1.Count && i < arMA2.Count; i++)
            {
                float fMA1 = (float)arMA1[i];
                float fMA2 = (float)arMA2[i];
                m_arIndicatorLines[0].m_arData.Add(fMA1 != float.MinValue && fMA2 != float.MinValue ? fMA1 - fMA2 : float.MinValue);
            }
        }

        /// <summary>
        /// Replaces or appends the newest value, from averages over the last period candles only;
        /// so with EMA it can differ from the full calculation, as in MACD.
        /// </summary>
        public override void CalculateLastValue()
        {
            base.CalculateLastValue();
            try
            {
                CSymbol oSymbol = m_oGraphic.m_oSymbol;
                // When the line already has one value per candle, its last value is dropped and
                // recomputed. When the symbol has one candle more than the line, the new value is
                // simply appended.
                if (oSymbol.m_arData.Count == m_arIndicatorLines[0].m_arData.Count)
                {
                    m_arIndicatorLines[0].m_arData.RemoveAt(m_arIndicatorLines[0].m_arData.Count - 1);
                }
                // Each average covers only the last period candles. With 100 candles and period 5,
                // the range is index 95 to 99, and the newest result is read from the end of the
                // returned list.
                ArrayList arMA1 = CMathematics.CalculateMA(oSymbol.m_arData, m_nField, m_nType, m_nPeriod1, oSymbol.m_arData.Count - m_nPeriod1, oSymbol.m_arData.Count - 1);
                ArrayList arMA2 = CMathematics.CalculateMA(oSymbol.m_arData, m_nField, m_nType, m_nPeriod2, oSymbol.m_arData.Count - m_nPeriod2, oSymbol.m_arData.Count - 1);
                float fMA1 = (float)arMA1[arMA1.Count - 1];
                float fMA2 = (float)arMA2[arMA2.Count - 1];
                m_arIndicatorLines[0].m_arData.Add(fMA1 != float.MinValue && fMA2 != float.MinValue ? fMA1 - fMA2 : float.MinValue);
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller carries on.
                Program.Log("Price Oscillator: " + ex.Message);
            }
        }

        public override void ShowProperties()
        {
            ShortPeriodUpDown.Text = m_nPeriod1.ToString();
            LongPeriodUpDown.Text = m_nPeriod2.ToString();
            // Enum values are used directly as combo indexes, which relies on the item order set
            // in the constructor.
            TypeCombo.SelectedIndex = (int)m_nType;
            SourceFieldCombo.SelectedIndex = (int)m_nField;
            ColorBox1.BackColor = m_arIndicatorLines[0].m_oColor;
            WidthUpDown1.Text = m_arIndicatorLines[0].m_nWidth.ToString();
        }

        /// <summary>
        /// The line's color and width are also copied to the zero line. On bad text int.Parse
        /// throws, the values after it are not applied and the boxes show the stored values again.
        /// </summary>
        public override void OnApplyProperties(object sender, EventArgs e)
        {
            try
            {
                // Fields are assigned in order. If the long period fails to parse, the new short
                // period has already been applied while the type, field, color and width keep
                // their old values.
                m_nPeriod1 = int.Parse(ShortPeriodUpDown.Text);
                m_nPeriod2 = int.Parse(LongPeriodUpDown.Text);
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
            // Also runs after a caught format error, so the chart is recalculated and redrawn with
            // whatever values were stored.
            CalculateData();
            m_oGraphic.m_oForm.UpdateGraphic();
        }
    }
}
