/*
 * Draws a moving average of one candle field as a single line. The constructor builds the
 * property-page controls. CalculateData rebuilds the whole line from the graph's symbol, and
 * CalculateLastValue refreshes only the newest point as candles update. The line holds nTimeShift
 * Single.MinValue placeholders followed by one value per candle, and Single.MinValue means no
 * value. ShowProperties copies the stored settings into the controls, and OnApplyProperties reads
 * them back and recalculates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Globalization;


namespace BrameRo.Indicators
{
    class CMAIndicator : CIndicator
    {
        public Label label1;
        public Label label2;
        public Label label3;
        public Label label4;
        public Label label5;
        public Label label6;
        public Label label7;

        public TextBox         oTimeShiftUpDown;
        public TextBox         oAverangingPeriodUpDown;
        public ComboBox        oSourceFieldComboBox;
        public ComboBox        oTypeComboBox;
        public TextBox         oLineWidthUpDown;
        public PictureBox      oColorBox;
        public TextBox         oYShiftTextBox;

        /// <summary>
        /// A fixed culture gives the Y shift a '.' decimal separator on any system locale. The same
        /// culture both formats it (ShowProperties) and parses it (OnApplyProperties), so the text
        /// round-trips.
        /// </summary>
        private CultureInfo m_oCulture = new CultureInfo("en-US");

        /// <summary>
        /// The defaults are a 20-candle simple average of the close, with no time or Y shift.
        /// </summary>
        private int m_nAverangingPeriod = 20;
        private SOURCE_FIELD m_nField = SOURCE_FIELD.CLOSE;
        private float m_fYShift = 0;
        private int m_nTimeShift = 0;
        private MA_TYPE m_nType = MA_TYPE.SMA;

        /// <summary>
        /// The base gets the name "MA". The one line is created before the controls, because
        /// ShowProperties and OnApplyProperties read m_arIndicatorLines[0]. Labels sit at x=17 and
        /// inputs at x=133, in rows 30 pixels apart.
        /// </summary>
        public CMAIndicator(CGraphic oGraphic)
            :base("MA", oGraphic, true)
        {
            // создаем линию
            m_arIndicatorLines.Add(new CIndicatorLine(this));


            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.label5 = new Label();
            this.label6 = new Label();
            this.label7 = new Label();
            this.oAverangingPeriodUpDown = new TextBox();
            this.oTimeShiftUpDown = new TextBox();
            this.oSourceFieldComboBox = new ComboBox();
            this.oLineWidthUpDown = new TextBox();
            this.oTypeComboBox = new ComboBox();
            this.oColorBox = new PictureBox();
            this.oYShiftTextBox = new TextBox();

            this.Page.Controls.Add(this.label1);
            this.Page.Controls.Add(this.label2);
            this.Page.Controls.Add(this.label3);
            this.Page.Controls.Add(this.label4);
            this.Page.Controls.Add(this.label5);
            this.Page.Controls.Add(this.label6);
            this.Page.Controls.Add(this.label7);
            this.Page.Controls.Add(this.oSourceFieldComboBox);
            this.Page.Controls.Add(this.oTimeShiftUpDown);
            this.Page.Controls.Add(this.oAverangingPeriodUpDown);
            this.Page.Controls.Add(this.oTypeComboBox);
            this.Page.Controls.Add(this.oLineWidthUpDown);
            this.Page.Controls.Add(this.oColorBox);
            this.Page.Controls.Add(this.oYShiftTextBox);

            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(17, 10);
            this.label6.Size = new System.Drawing.Size(110, 20);
            this.label6.Text = Program.m_oLocalization.sType;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(17, 40);
            this.label2.Size = new System.Drawing.Size(110, 20);
            this.label2.Text = Program.m_oLocalization.sAverangingPeriod;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(17, 70);
            this.label1.Size = new System.Drawing.Size(110, 20);
            this.label1.Text = Program.m_oLocalization.sTimeShift;
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(17, 100);
            this.label7.Size = new System.Drawing.Size(110, 20);
            this.label7.Text = Program.m_oLocalization.sYShift;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(17, 130);
            this.label3.Size = new System.Drawing.Size(110, 20);
            this.label3.Text = Program.m_oLocalization.sSourceField;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(17, 160);
            this.label4.Size = new System.Drawing.Size(110, 20);
            this.label4.Text = Program.m_oLocalization.sColor;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(17, 190);
            this.label5.Size = new System.Drawing.Size(110, 20);
            this.label5.Text = Program.m_oLocalization.sLineWidth;
            // 
            // oTypeComboBox
            // 
            this.oTypeComboBox.Location = new System.Drawing.Point(133, 7);
            this.oTypeComboBox.Size = new System.Drawing.Size(100, 22);
            // The order of these items must match the MA_TYPE numbering, because SelectedIndex is
            // cast straight to MA_TYPE and back.
            this.oTypeComboBox.Items.Add("SMA");
            this.oTypeComboBox.Items.Add("WMA");
            this.oTypeComboBox.Items.Add("EMA");
            this.oTypeComboBox.Items.Add("VMA");
            // 
            // oAverangingPeriodUpDown
            // 
            this.oAverangingPeriodUpDown.Location = new System.Drawing.Point(133, 37);
            this.oAverangingPeriodUpDown.Size = new System.Drawing.Size(81, 22);
            // 
            // oTimeShiftUpDown
            // 
            this.oTimeShiftUpDown.Location = new System.Drawing.Point(133, 67);
            this.oTimeShiftUpDown.Size = new System.Drawing.Size(81, 22);
            // 
            // oYShiftTextBox
            // 
            this.oYShiftTextBox.Location = new System.Drawing.Point(133, 97);
            this.oYShiftTextBox.Size = new System.Drawing.Size(81, 22);
            // 
            // oSourceFieldComboBox
            // 
            this.oSourceFieldComboBox.Location = new System.Drawing.Point(133, 127);
            this.oSourceFieldComboBox.Size = new System.Drawing.Size(100, 22);
            // The order of these items must match the SOURCE_FIELD numbering for the same reason:
            // SelectedIndex is cast directly to SOURCE_FIELD.
            this.oSourceFieldComboBox.Items.Add("Open");
            this.oSourceFieldComboBox.Items.Add("High");
            this.oSourceFieldComboBox.Items.Add("Low");
            this.oSourceFieldComboBox.Items.Add("Close");
            // 
            // oColorBox
            // 
            this.oColorBox.Location = new System.Drawing.Point(134, 157);
            this.oColorBox.Size = new System.Drawing.Size(81, 22);
            // 
            // oLineWidthUpDown
            // 
            this.oLineWidthUpDown.Location = new System.Drawing.Point(133, 187);
            this.oLineWidthUpDown.Size = new System.Drawing.Size(81, 22);

            this.m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }
        //---
        static public void CalculateMAIndicator(CSymbol oSymbol, SOURCE_FIELD nField, ArrayList arData,
                                                MA_TYPE nType, int nAverangingPeriod, int nTimeShift)
        {
            // Same as the overload below, with no vertical shift.
            CalculateMAIndicator(oSymbol, nField, arData, nType, nAverangingPeriod, nTimeShift, 0);
        }
        static public void CalculateMAIndicator(CSymbol oSymbol, SOURCE_FIELD nField, ArrayList arData,
                                                MA_TYPE nType, int nAverangingPeriod, int nTimeShift, float fYShift)
        {
            // очистить массив индикаторных значений 
            arData.Clear();
            // The placeholders move the average right by nTimeShift slots. With a shift of 3, the
            // value for candle 0 lands at index 3. A zero or negative shift adds nothing.
            for (int i = 0; i < nTimeShift; i++)
                arData.Add(Single.MinValue);
            //---
            // рассчитать MA
            List<float> arMA = CMathematics.CalculateMA(oSymbol.GetListByFild(nField), nType, nAverangingPeriod, 0, oSymbol.m_arData.Count - 1);

            // The Y shift is a percentage of each value. A value of 200 with a shift of 5 becomes
            // 200 + 200*5/100 = 210. Placeholders are skipped so they keep their marker value.
            for (int i = 0; i < arMA.Count; i++)
            {
                if (arMA[i] != Single.MinValue)
                    arMA[i] += arMA[i] * fYShift / 100;
            }
            //---
            // сформировать массив индикаторных значений 
            
            try
            {
                // The values follow the padding, so line index = candle index + nTimeShift.
                for (int i = 0; i < arMA.Count; i++)
                    arData.Add(arMA[i]);
            }
            catch (Exception e)
            {
                Program.Log("CMAIndicator: " + e.Message);
            }
        }
        static public void CalculateMAIndicator(ArrayList arSourceData, ArrayList arData, MA_TYPE nType, int nAverangingPeriod, int nTimeShift)
        {
            // Same as the overload below, with a Y shift of 0.
            CalculateMAIndicator(arSourceData, arData, nType, nAverangingPeriod, nTimeShift, 0);
        }
        static public void CalculateMAIndicator(ArrayList arSourceData, ArrayList arData, MA_TYPE nType, int nAverangingPeriod, int nTimeShift, float fYShift)
        {
            // очистить массив индикаторных значений 
            arData.Clear();
            // The same right-shift padding as in the symbol-based overload.
            for (int i = 0; i < nTimeShift; i++)
                arData.Add(Single.MinValue);
            //---
            // рассчитать MA
            // The fYShift argument is not applied in this overload.
            List<float> arMA = CMathematics.CalculateMA(arSourceData, nType, nAverangingPeriod);

            // The values are copied after the padding without a Y shift.
            for (int i = 0; i < arMA.Count; i++)
                arData.Add(arMA[i]);
        }
        //---
        public override void CalculateData()
        {
            base.CalculateData();
            CalculateMAIndicator(m_oGraphic.m_oSymbol, m_nField, m_arIndicatorLines[0].m_arData,
                m_nType, m_nAverangingPeriod, m_nTimeShift, m_fYShift);
        }
        //---
        public override void CalculateLastValue()
        {
            // Runs the base update before the MA line is brought back in step with the candle
            // count.
            base.CalculateLastValue();

            try
            {
                // The base call also takes off the placeholders of candles that have no value yet;
                // they are put back so that the new value stays on its candle.
                while (m_arIndicatorLines[0].m_arData.Count < m_oGraphic.m_oSymbol.m_arData.Count - 1 + Math.Max(m_nTimeShift, 0))
                    m_arIndicatorLines[0].m_arData.Add(Single.MinValue);
                // If the line already has a slot for the newest candle (count = candles + shift),
                // that slot is dropped so the new value replaces it instead of being added twice.
                // For example, with 100 candles and a shift of 2, a line of 102 drops to 101 and
                // the add below brings it back to 102. A negative shift counts as 0 here.
                if (m_oGraphic.m_oSymbol.m_arData.Count + Math.Max(m_nTimeShift, 0) == m_arIndicatorLines[0].m_arData.Count)
                    m_arIndicatorLines[0].m_arData.RemoveAt(m_arIndicatorLines[0].m_arData.Count - 1);

                // Takes all the candles, so an exponential average has the same history as in
                // CalculateData.
                List<float> arTempSourceArray = LogicMehanic.CConverter.ArrayListToList(m_oGraphic.m_oSymbol.m_arData, m_nField,
                    0, m_oGraphic.m_oSymbol.m_arData.Count - 1);
                // Only the last value is kept, shifted by fYShift as in CalculateData; the
                // time-shift padding is already in the line.
                Single fValue = CMathematics.CalculateMA(arTempSourceArray, m_nType, m_nAverangingPeriod, 0, arTempSourceArray.Count - 1)[arTempSourceArray.Count - 1];
                // Placeholder results are left unshifted, as in CalculateData.
                if (fValue != Single.MinValue)
                    fValue += fValue * m_fYShift / 100;

                // The value goes into the slot for the newest candle.
                m_arIndicatorLines[0].m_arData.Add(fValue);
        //---
    }
            catch (ArgumentOutOfRangeException e)
            {
                // With no candles, the [Count - 1] index throws ArgumentOutOfRangeException, which
                // is logged here and not passed on.
                Program.Log("MA: Выход за границы массива " + e.Message);
            }
            catch (Exception e)
            {
                // Any other failure is also only logged.
                Program.Log("Ошибка обновления последнего значения в MA " + e.Message);
            }
        }

        /// <summary>
        /// The enum fields are cast straight to combo indexes, so the item lists must keep the enum
        /// order.
        /// </summary>
        public override void ShowProperties()
        {
            // установить значения свойств
            this.oYShiftTextBox.Text = m_fYShift.ToString("F2",m_oCulture);
            this.oAverangingPeriodUpDown.Text = m_nAverangingPeriod.ToString();
            this.oTimeShiftUpDown.Text = m_nTimeShift.ToString();
            this.oSourceFieldComboBox.SelectedIndex = (int)m_nField;
            this.oTypeComboBox.SelectedIndex = (int)m_nType;
            // показать цвет 
            this.oColorBox.BackColor = m_arIndicatorLines[0].m_oColor;
            // показать ширину
            this.oLineWidthUpDown.Text = m_arIndicatorLines[0].m_nWidth.ToString();
        }
        //---
        public override void OnApplyProperties(object sender, EventArgs e)
        {
            // установить значения свойств  
            try
            {
                // The fields are assigned in order. If a later box fails to parse, the settings
                // parsed before it are already stored and the rest keep their old values. For
                // example, a bad period text keeps the new Y shift but the old period, shift,
                // field and type.
                m_fYShift = Single.Parse(oYShiftTextBox.Text, m_oCulture);
                m_nAverangingPeriod = int.Parse(this.oAverangingPeriodUpDown.Text);
                m_nTimeShift = int.Parse(this.oTimeShiftUpDown.Text);
                m_nField = (SOURCE_FIELD)this.oSourceFieldComboBox.SelectedIndex;
                m_nType = (MA_TYPE)this.oTypeComboBox.SelectedIndex;
                // установить ширину линии
                m_arIndicatorLines[0].m_nWidth = int.Parse(this.oLineWidthUpDown.Text);
                // установить цвет
                m_arIndicatorLines[0].m_oColor = this.oColorBox.BackColor;
            }
            catch (FormatException)
            {
                // Text that is not a number is discarded, and the boxes show the stored values
                // again.
                ShowProperties();
            }
            // Runs after a FormatException too, so the line is always rebuilt and redrawn with
            // whatever settings are stored.
            CalculateData();
            m_oGraphic.m_oForm.UpdateGraphic();
        }
    }
}
