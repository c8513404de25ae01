using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing;
using BrameRo;

namespace BrameRo.Indicators
{

    internal class CMACDIndicator : CIndicator
    {
        /// <summary>
        /// Not initialized, so the signal line starts with the MA_TYPE member whose value is 0.
        /// </summary>
        private MA_TYPE m_nType;
        private Label Signallabel;
        private Label LongPeriodLabel;
        private Label ShortPeriodLabel;
        private Label SignalPeriodlabel;
        private Label WidthLabel1;
        private Label ColorLabel1;
        private PictureBox ColorBox2;
        private PictureBox ColorBox1;

        private TextBox SignalPeriodUpDown;
        private TextBox WidthUpDown2;
        private TextBox WidthUpDown1;
        private TextBox LongPeriodUpDown;
        private TextBox ShortPeriodUpDown;
        private Label WidthLabel2;
        private Label ColorLabel2;
        /// <summary>
        /// The item order of both combo boxes must follow the numeric order of MA_TYPE and
        /// SOURCE_FIELD, since indexes and enum values are cast directly into each other.
        /// </summary>
        private ComboBox SourceFieldCombo;
        private ComboBox TypeCombo;
        private Label SourceFieldLabel;
        private Label TypeLabel;
        private SOURCE_FIELD m_nField = SOURCE_FIELD.CLOSE;
        /// <summary>
        /// Period 1 is the fast EMA, period 2 the slow EMA and period 3 the signal line average.
        /// </summary>
        private int m_nPeriod1 = 5;
        private int m_nPeriod2 = 7;
        private int m_nPeriod3 = 3;
        /// <summary>
        /// Passes the display name MACD and the owning graphic to the base class; the two lines are
        /// added here in a fixed order that every other method indexes by 0 and 1.
        /// </summary>
        public CMACDIndicator(CGraphic oGraphic)
            : base("MACD", oGraphic, false)
        {
            m_arIndicatorLines.Add(new CIndicatorLine(this));
            m_arIndicatorLines.Add(new CIndicatorLine(this));            
            m_arIndicatorLines[0].m_oColor = Color.Red;
            m_arIndicatorLines[1].m_oColor = Color.Blue;
            m_arIndicatorLines[1].m_nLineStyle = DashStyle.Dash;
            Signallabel = new Label();
            LongPeriodLabel = new Label();
            ShortPeriodLabel = new Label();
            SignalPeriodlabel = new Label();
            ColorLabel1 = new Label();
            WidthLabel1 = new Label();
            ColorLabel2 = new Label();
            WidthLabel2 = new Label();
            TypeLabel = new Label();
            SourceFieldLabel = new Label();
            ShortPeriodUpDown = new TextBox();
            LongPeriodUpDown = new TextBox();
            ColorBox1 = new PictureBox();
            WidthUpDown1 = new TextBox();
            SignalPeriodUpDown = new TextBox();
            WidthUpDown2 = new TextBox();
            ColorBox2 = new PictureBox();
            TypeCombo = new ComboBox();
            SourceFieldCombo = new ComboBox();

            //  Indicator Properties
            Page.Controls.Add(SourceFieldCombo);
            Page.Controls.Add(TypeCombo);
            Page.Controls.Add(ColorBox2);
            Page.Controls.Add(ColorBox1);
            Page.Controls.Add(SignalPeriodUpDown);
            Page.Controls.Add(WidthUpDown2);
            Page.Controls.Add(WidthUpDown1);
            Page.Controls.Add(LongPeriodUpDown);
            Page.Controls.Add(ShortPeriodUpDown);
            Page.Controls.Add(Signallabel);
            Page.Controls.Add(SignalPeriodlabel);
            Page.Controls.Add(SourceFieldLabel);
            Page.Controls.Add(WidthLabel2);
            Page.Controls.Add(TypeLabel);
            Page.Controls.Add(ColorLabel2);
            Page.Controls.Add(WidthLabel1);
            Page.Controls.Add(ColorLabel1);
            Page.Controls.Add(LongPeriodLabel);
            Page.Controls.Add(ShortPeriodLabel);

            ColorBox2.Location = new Point(49, 180);
            ColorBox2.Name = "ColorBox2";
            ColorBox2.Size = new System.Drawing.Size(61, 20);

            ColorBox1.Location = new Point(50, 84);
            ColorBox1.Name = "ColorBox1";
            ColorBox1.Size = new System.Drawing.Size(61, 20);

            this.SignalPeriodUpDown.Location = new System.Drawing.Point(130, 128);
            this.SignalPeriodUpDown.Size = new System.Drawing.Size(85, 22);
            this.SignalPeriodUpDown.TabIndex = 9;

            WidthUpDown2.Location = new Point(179, 180);
            WidthUpDown2.Size = new System.Drawing.Size(49, 22);
            WidthUpDown2.TabIndex = 9;

            WidthUpDown1.Location = new Point(180, 84);
            WidthUpDown1.Name = "WidthUpDown1";
            WidthUpDown1.Size = new System.Drawing.Size(49, 22);
            WidthUpDown1.TabIndex = 9;

            LongPeriodUpDown.Location = new System.Drawing.Point(133, 33);
            LongPeriodUpDown.Size = new System.Drawing.Size(85, 22);
            LongPeriodUpDown.TabIndex = 9;

            ShortPeriodUpDown.Location = new Point(133, 10);
            ShortPeriodUpDown.Name = "ShorPeriodUpDown";
            ShortPeriodUpDown.Size = new System.Drawing.Size(85, 22);
            ShortPeriodUpDown.TabIndex = 9;

            this.Signallabel.Location = new System.Drawing.Point(8, 111);
            this.Signallabel.Size = new System.Drawing.Size(159, 17);

            this.SignalPeriodlabel.Location = new System.Drawing.Point(11, 130);
            this.SignalPeriodlabel.Size = new System.Drawing.Size(110, 16);

            this.WidthLabel2.Location = new System.Drawing.Point(115, 182);
            this.WidthLabel2.Size = new System.Drawing.Size(58, 17);

            this.ColorLabel2.Location = new System.Drawing.Point(11, 180);
            this.ColorLabel2.Size = new System.Drawing.Size(34, 17);

            this.WidthLabel1.Location = new System.Drawing.Point(116, 86);
            this.WidthLabel1.Size = new System.Drawing.Size(58, 17);

            this.ColorLabel1.Location = new System.Drawing.Point(12, 85);
            this.ColorLabel1.Size = new System.Drawing.Size(34, 17);

            this.LongPeriodLabel.Location = new System.Drawing.Point(13, 37);
            this.LongPeriodLabel.Size = new System.Drawing.Size(110, 16);

            this.ShortPeriodLabel.Location = new System.Drawing.Point(13, 14);
            this.ShortPeriodLabel.Size = new System.Drawing.Size(110, 16);

            TypeCombo.Items.Add("SMA");
            TypeCombo.Items.Add("WMA");
            TypeCombo.Items.Add("EMA");
            TypeCombo.Location = new System.Drawing.Point(118, 156);
            TypeCombo.Size = new System.Drawing.Size(100, 22);
            TypeCombo.TabIndex = 19;

            this.TypeLabel.Location = new System.Drawing.Point(11, 156);
            this.TypeLabel.Size = new System.Drawing.Size(51, 22);

            this.SourceFieldLabel.Location = new Point(14, 60);
            this.SourceFieldLabel.Size = new System.Drawing.Size(51, 22);

            SourceFieldCombo.Items.Add("Open");
            SourceFieldCombo.Items.Add("High");
            SourceFieldCombo.Items.Add("Low");
            SourceFieldCombo.Items.Add("Close");
            SourceFieldCombo.Location = new Point(118, 57);
            SourceFieldCombo.Name = "SourceFieldCombo";
            SourceFieldCombo.Size = new System.Drawing.Size(100, 22);
            SourceFieldCombo.TabIndex = 19;

            this.Signallabel.Text = Program.m_oLocalization.sSignalLine;
            this.LongPeriodLabel.Text = Program.m_oLocalization.sLongPeriod;
            this.ShortPeriodLabel.Text = Program.m_oLocalization.sShortPeriod;
            this.SignalPeriodlabel.Text = Program.m_oLocalization.sPeriod;
            this.ColorLabel1.Text = Program.m_oLocalization.sColor;
            this.WidthLabel1.Text = Program.m_oLocalization.sLineWidth;
            this.ColorLabel2.Text = Program.m_oLocalization.sColor;
            this.WidthLabel2.Text = Program.m_oLocalization.sLineWidth;
            this.TypeLabel.Text = Program.m_oLocalization.sType;
            this.SourceFieldLabel.Text = Program.m_oLocalization.sSourceField;

            // Passing false resumes layout of the properties form without forcing an immediate
            // layout pass.
            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }
        /// <summary>
        /// Static, so it can compute a MACD series into any list without an indicator instance;
        /// nPeriod1 is the fast period and nPeriod2 the slow one.
        /// </summary>
        public static void CalculateMACDIndicator(CSymbol oSymbol, SOURCE_FIELD nField, System.Collections.ArrayList arData, int nPeriod1, int nPeriod2)
        {
            System.Collections.ArrayList arFastMA = new System.Collections.ArrayList();
            System.Collections.ArrayList arSlowMA = new System.Collections.ArrayList();
            // Both averages are exponential whatever m_nType is; m_nType only applies to the
            // signal line.
            CMAIndicator.CalculateMAIndicator(oSymbol, nField, arFastMA, MA_TYPE.EXPONENTIAL, nPeriod1, 0);
            CMAIndicator.CalculateMAIndicator(oSymbol, nField, arSlowMA, MA_TYPE.EXPONENTIAL, nPeriod2, 0);
            // The output list is cleared and rebuilt from scratch on each call.
            arData.Clear();
            for (int i = 0; i < arFastMA.Count; i++)
            {
                Single fData = Single.MinValue;
                // A point is added only while the slow list has the same index, so arData gets as
                // many entries as the shorter list. Example: fast 12.5 and slow 12.0 give 0.5; if
                // either is Single.MinValue the point is Single.MinValue.
                if (i <= arSlowMA.Count - 1)
                {
                    Single fData1 = (Single)(arFastMA[i]);
                    Single fData2 = (Single)(arSlowMA[i]);
                    if (fData1 != Single.MinValue && fData2 != Single.MinValue)
                        fData = fData1 - fData2;
                    arData.Add(fData);
                }
            }
        }
  
        public override void CalculateData()
        {
            base.CalculateData();
            CalculateMACDIndicator(m_oGraphic.m_oSymbol, m_nField, m_arIndicatorLines[0].m_arData, m_nPeriod1, m_nPeriod2);
            CMAIndicator.CalculateMAIndicator(m_arIndicatorLines[0].m_arData, m_arIndicatorLines[1].m_arData, m_nType, m_nPeriod3, 0);
        }
        /// <summary>
        /// Recomputes the newest point of line 0, replacing it when the line already holds a value
        /// for every candle and appending otherwise, then rebuilds line 1 from line 0.
        /// </summary>
        public override void CalculateLastValue()
        {
            // The base update runs first, before the MACD lines are adjusted.
            base.CalculateLastValue();
            try
            {
                // Equal counts mean the newest candle already has a MACD point, which is removed
                // so it can be replaced rather than duplicated.
                if (m_oGraphic.m_oSymbol.m_arData.Count == m_arIndicatorLines[0].m_arData.Count)
                {
                    m_arIndicatorLines[0].m_arData.RemoveAt(m_arIndicatorLines[0].m_arData.Count - 1);
                    // The base call takes a signal line of placeholders off entirely; it is rebuilt
                    // below.
                    if (m_arIndicatorLines[1].m_arData.Count > 0)
                        m_arIndicatorLines[1].m_arData.RemoveAt(m_arIndicatorLines[1].m_arData.Count - 1);
                }
                System.Collections.ArrayList arFastMA;
                System.Collections.ArrayList arSlowMA;
                // Averages all the candles, so the exponential values start from the same history
                // as in the full rebuild.
                CMathematics.CalculateMA(m_oGraphic.m_oSymbol.m_arData, m_nField, out arFastMA, MA_TYPE.EXPONENTIAL, m_nPeriod1, 0, m_oGraphic.m_oSymbol.m_arData.Count - 1);
                CMathematics.CalculateMA(m_oGraphic.m_oSymbol.m_arData, m_nField, out arSlowMA, MA_TYPE.EXPONENTIAL, m_nPeriod2, 0, m_oGraphic.m_oSymbol.m_arData.Count - 1);
                Single fData = Single.MinValue;
                // The last element of each average belongs to the newest candle; if a list is
                // empty, indexing at Count - 1 throws and the catch below logs it.
                Single fData1 = (Single)(arFastMA[arFastMA.Count - 1]);
                Single fData2 = (Single)(arSlowMA[arSlowMA.Count - 1]);
                if (fData1 != Single.MinValue && fData2 != Single.MinValue)
                    fData = fData1 - fData2;
                m_arIndicatorLines[0].m_arData.Add(fData);
                // The signal line is rebuilt with m_nType over the whole line, as CalculateData
                // does.
                List<Single> arSignal = CMathematics.CalculateMA(m_arIndicatorLines[0].m_arData, m_nType, m_nPeriod3, 0, m_arIndicatorLines[0].m_arData.Count - 1);
                m_arIndicatorLines[1].m_arData = LogicMehanic.CConverter.ListToArrayList(arSignal);
            }
            catch (Exception ex)
            {
                // Any failure is logged and the lines are left as they were at that moment.
                BrameRo.Program.Log("Ошибка при попытке обновления MACD-индикатора " + ex.Message);
            }
        }
        public override void ShowProperties()
        {
            // Periods and widths go into plain text boxes as decimal strings, read back with
            // int.Parse on apply.
            ShortPeriodUpDown.Text = m_nPeriod1.ToString();
            LongPeriodUpDown.Text = m_nPeriod2.ToString();
            SignalPeriodUpDown.Text = m_nPeriod3.ToString();
            // Setting SelectedIndex outside -1 and the item count throws
            // ArgumentOutOfRangeException, so the stored enums must stay within the listed items.
            TypeCombo.SelectedIndex = (int)m_nType;
            SourceFieldCombo.SelectedIndex = (int)m_nField;
            // The color boxes carry the line colors through BackColor, which OnApplyProperties
            // reads back.
            ColorBox1.BackColor = m_arIndicatorLines[0].m_oColor;
            ColorBox2.BackColor = m_arIndicatorLines[1].m_oColor;
            WidthUpDown1.Text = m_arIndicatorLines[0].m_nWidth.ToString();
            WidthUpDown2.Text = m_arIndicatorLines[1].m_nWidth.ToString();
        }
        public override void OnApplyProperties(object sender, EventArgs e)
        {
            // int.Parse throws on empty or non-numeric text, so no values after the failing one
            // are applied, and the boxes show the stored values again.
            try
            {
                m_nPeriod1 = int.Parse(ShortPeriodUpDown.Text);
                m_nPeriod2 = int.Parse(LongPeriodUpDown.Text);
                m_nPeriod3 = int.Parse(SignalPeriodUpDown.Text);
                // With no item selected, SelectedIndex is -1 and is stored in the enum as it is.
                m_nType = (MA_TYPE)TypeCombo.SelectedIndex;
                m_nField = (SOURCE_FIELD)SourceFieldCombo.SelectedIndex;
                m_arIndicatorLines[0].m_oColor = ColorBox1.BackColor;
                m_arIndicatorLines[1].m_oColor = ColorBox2.BackColor;
                m_arIndicatorLines[0].m_nWidth = int.Parse(WidthUpDown1.Text);
                m_arIndicatorLines[1].m_nWidth = int.Parse(WidthUpDown2.Text);
            }
            catch (FormatException)
            {
                // Fields assigned before the failing parse keep their new values, so the boxes
                // show a mix of new and earlier settings.
                ShowProperties();
            }
            // Runs after a parse failure too, so the lines are recomputed with whatever was
            // applied before the failure.
            CalculateData();
            // Redraws after the data are recomputed, so the chart shows the new lines.
            m_oGraphic.m_oForm.UpdateGraphic();
        }
    }
}
