using System;
using System.Collections.Generic;
using System.Drawing;
using BrameRo.LogicMehanic;
using System.Windows.Forms;

namespace BrameRo.Indicators
{
    class CAlligatorIndicator:CIndicator
    {
        /// <summary>
        /// Holds the single source field shared by all three averages; its selected index is cast
        /// straight to SOURCE_FIELD when settings are applied.
        /// </summary>
        ComboBox AlligatorSourceFieldCombo;
        Label label18;
        PictureBox AlligatorJawColorBox;
        /// <summary>
        /// Period, shift and width inputs are free-text TextBoxes whose text is read with int.Parse
        /// in OnApplyProperties, so anything can be typed into them.
        /// </summary>
        TextBox AlligatorJawPeriodUpDown;
        Label label14;
        Label label15;
        Label label16;
        TextBox AlligatorJawLineWidthUpDown;
        TextBox AlligatorJawShiftUpDown;
        Label label17;
        ComboBox AlligatorJawTypeCombo;
        Label AlligatorJawTypeLabel;
        PictureBox AlligatorTeethColorBox;
        TextBox AlligatorTeethPeriodUpDown;
        Label label13;
        Label label19;
        Label label20;
        TextBox AlligatorTeethLineWidthUpDown;
        TextBox AlligatorTeethShiftUpDown;
        Label label21;
        ComboBox AlligatorTeethTypeCombo;
        Label label22;
        PictureBox AlligatorLipsColorBox;
        TextBox AlligatorLipsPeriodUpDown;
        Label label23;
        Label label24;
        Label label25;
        TextBox AlligatorLipsLineWidthUpDown;
        TextBox AlligatorLipsShiftUpDown;
        Label label26;
        ComboBox AlligatorLipsTypeCombo;
        Label label27;
        /// <summary>
        /// All three lines read this one field of each candle; by default the close.
        /// </summary>
        SOURCE_FIELD m_nField = SOURCE_FIELD.CLOSE;
        int m_nAverangingPeriod1 = 13;
        int m_nTimeShift1 = 8;
        MA_TYPE m_nType1 = MA_TYPE.EXPONENTIAL;
        int m_nAverangingPeriod2 = 8;
        int m_nTimeShift2 = 5;
        MA_TYPE m_nType2 = MA_TYPE.EXPONENTIAL;
        int m_nAverangingPeriod3 = 5;
        int m_nTimeShift3 = 3;
        MA_TYPE m_nType3 = MA_TYPE.EXPONENTIAL;
       public CAlligatorIndicator(CGraphic oGraphic)
            : base("Alligator", oGraphic, true)
        {
            // Widths are not set here, so each line keeps the width a new CIndicatorLine starts
            // with until the user applies another.
            m_arIndicatorLines.Add(new CIndicatorLine(this));
            m_arIndicatorLines.Add(new CIndicatorLine(this));
            m_arIndicatorLines.Add(new CIndicatorLine(this));
            // Default colours are jaw blue, teeth red and lips light green; ShowProperties puts
            // these into the colour boxes.
            m_arIndicatorLines[0].m_oColor = Color.Blue;
            m_arIndicatorLines[1].m_oColor = Color.Red;
            m_arIndicatorLines[2].m_oColor = Color.LightGreen;
            // Every control is created before any is added to Page or positioned, so none of the
            // Add calls below receives null.
            this.label27 = new System.Windows.Forms.Label();
            this.AlligatorLipsTypeCombo = new System.Windows.Forms.ComboBox();
            this.label26 = new System.Windows.Forms.Label();
            this.AlligatorLipsShiftUpDown = new System.Windows.Forms.TextBox();
            this.AlligatorLipsLineWidthUpDown = new System.Windows.Forms.TextBox();
            this.label25 = new System.Windows.Forms.Label();
            this.label24 = new System.Windows.Forms.Label();
            this.label23 = new System.Windows.Forms.Label();
            this.AlligatorLipsPeriodUpDown = new System.Windows.Forms.TextBox();
            this.AlligatorLipsColorBox = new System.Windows.Forms.PictureBox();
            this.label22 = new System.Windows.Forms.Label();
            this.AlligatorTeethTypeCombo = new System.Windows.Forms.ComboBox();
            this.label21 = new System.Windows.Forms.Label();
            this.AlligatorTeethShiftUpDown = new System.Windows.Forms.TextBox();
            this.AlligatorTeethLineWidthUpDown = new System.Windows.Forms.TextBox();
            this.label20 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.AlligatorTeethPeriodUpDown = new System.Windows.Forms.TextBox();
            this.AlligatorTeethColorBox = new System.Windows.Forms.PictureBox();
            this.AlligatorJawTypeLabel = new System.Windows.Forms.Label();
            this.AlligatorJawTypeCombo = new System.Windows.Forms.ComboBox();
            this.label17 = new System.Windows.Forms.Label();
            this.AlligatorJawShiftUpDown = new System.Windows.Forms.TextBox();
            this.AlligatorJawLineWidthUpDown = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.AlligatorJawPeriodUpDown = new System.Windows.Forms.TextBox();
            this.AlligatorJawColorBox = new System.Windows.Forms.PictureBox();
            this.label18 = new System.Windows.Forms.Label();
            this.AlligatorSourceFieldCombo = new System.Windows.Forms.ComboBox();
            // Each group of controls shares the same Page and reuses the same label coordinates;
            // the groups differ only by the X position of their input column (125 for lips, 150
            // for teeth, 175 for jaw), except the lips type combo, which sits at 75.
            Page.Controls.Add(AlligatorSourceFieldCombo);
            Page.Controls.Add(label18);
            Page.Controls.Add(AlligatorLipsColorBox);
            Page.Controls.Add(AlligatorLipsPeriodUpDown);
            Page.Controls.Add(label23);
            Page.Controls.Add(label24);
            Page.Controls.Add(label25);
            Page.Controls.Add(AlligatorLipsLineWidthUpDown);
            Page.Controls.Add(AlligatorLipsShiftUpDown);
            Page.Controls.Add(label26);
            Page.Controls.Add(AlligatorLipsTypeCombo);
            Page.Controls.Add(label27);
           // 
            // label27
            // 
            this.label27.Location = new System.Drawing.Point(12, 6);
            // Within a group the rows are type at y 6, period at 35, time shift at 63, colour at
            // 94 and line width at 125; the inputs sit two pixels higher than their labels, except
            // the type combo.
            this.label27.Name = "label27";
            this.label27.Size = new System.Drawing.Size(110, 20);
            this.label27.Text = Program.m_oLocalization.sType;
            // 
            // AlligatorLipsTypeCombo
            // 
            this.AlligatorLipsTypeCombo.Items.Add("SMA");
            this.AlligatorLipsTypeCombo.Items.Add("WMA");
            this.AlligatorLipsTypeCombo.Items.Add("EMA");
            this.AlligatorLipsTypeCombo.Location = new System.Drawing.Point(75, 6);
            this.AlligatorLipsTypeCombo.Name = "AlligatorLipsTypeCombo";
            this.AlligatorLipsTypeCombo.Size = new System.Drawing.Size(50, 22);
            this.AlligatorLipsTypeCombo.TabIndex = 21;
            // 
            // label26
            // 
            this.label26.Location = new System.Drawing.Point(12, 63);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(110, 20);
            this.label26.Text = Program.m_oLocalization.sTimeShift;
            // 
            // AlligatorLipsShiftUpDown
            // 
            this.AlligatorLipsShiftUpDown.Location = new System.Drawing.Point(125, 61);
            this.AlligatorLipsShiftUpDown.Name = "AlligatorLipsShiftUpDown";
            this.AlligatorLipsShiftUpDown.Size = new System.Drawing.Size(25, 22);
            this.AlligatorLipsShiftUpDown.TabIndex = 22;
            // 
            // AlligatorLipsLineWidthUpDown
            // 
            this.AlligatorLipsLineWidthUpDown.Location = new System.Drawing.Point(125, 123);
            this.AlligatorLipsLineWidthUpDown.Name = "AlligatorLipsLineWidthUpDown";
            this.AlligatorLipsLineWidthUpDown.Size = new System.Drawing.Size(25, 22);
            this.AlligatorLipsLineWidthUpDown.TabIndex = 23;
            // 
            // label25
            // 
            this.label25.Location = new System.Drawing.Point(12, 35);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(110, 20);
            this.label25.Text = Program.m_oLocalization.sAverangingPeriod;
            // 
            // label24
            // 
            this.label24.Location = new System.Drawing.Point(12, 94);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(110, 20);
            this.label24.Text = Program.m_oLocalization.sColor;
            // 
            // label23
            // 
            this.label23.Location = new System.Drawing.Point(12, 125);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(110, 20);
            this.label23.Text = Program.m_oLocalization.sLineWidth;
            // 
            // AlligatorLipsPeriodUpDown
            // 
            this.AlligatorLipsPeriodUpDown.Location = new System.Drawing.Point(125, 33);
            this.AlligatorLipsPeriodUpDown.Name = "AlligatorLipsPeriodUpDown";
            this.AlligatorLipsPeriodUpDown.Size = new System.Drawing.Size(25, 22);
            this.AlligatorLipsPeriodUpDown.TabIndex = 24;
            // 
            // AlligatorLipsColorBox
            // 
            this.AlligatorLipsColorBox.Location = new System.Drawing.Point(125, 92);
            this.AlligatorLipsColorBox.Name = "AlligatorLipsColorBox";
            this.AlligatorLipsColorBox.Size = new System.Drawing.Size(25, 22);
            Page.Controls.Add(AlligatorTeethColorBox);
            Page.Controls.Add(AlligatorTeethPeriodUpDown);
            Page.Controls.Add(label13);
            Page.Controls.Add(label19);
            Page.Controls.Add(label20);
            Page.Controls.Add(AlligatorTeethLineWidthUpDown);
            Page.Controls.Add(AlligatorTeethShiftUpDown);
            Page.Controls.Add(label21);
            Page.Controls.Add(AlligatorTeethTypeCombo);
            Page.Controls.Add(label22);
            // 
            // label22
            // 
            this.label22.Location = new System.Drawing.Point(12, 6);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(110, 20);
            this.label22.Text = Program.m_oLocalization.sType;
            // 
            // AlligatorTeethTypeCombo
            // 
            this.AlligatorTeethTypeCombo.Items.Add("SMA");
            this.AlligatorTeethTypeCombo.Items.Add("WMA");
            this.AlligatorTeethTypeCombo.Items.Add("EMA");
            this.AlligatorTeethTypeCombo.Location = new System.Drawing.Point(125, 6);
            this.AlligatorTeethTypeCombo.Name = "AlligatorTeethTypeCombo";
            this.AlligatorTeethTypeCombo.Size = new System.Drawing.Size(50, 22);
            this.AlligatorTeethTypeCombo.TabIndex = 21;
            // 
            // label21
            // 
            this.label21.Location = new System.Drawing.Point(12, 63);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(110, 20);
            this.label21.Text = Program.m_oLocalization.sTimeShift;
            // 
            // AlligatorTeethShiftUpDown
            // 
            this.AlligatorTeethShiftUpDown.Location = new System.Drawing.Point(150, 61);
            this.AlligatorTeethShiftUpDown.Name = "AlligatorTeethShiftUpDown";
            this.AlligatorTeethShiftUpDown.Size = new System.Drawing.Size(25, 22);
            this.AlligatorTeethShiftUpDown.TabIndex = 22;
            // 
            // AlligatorTeethLineWidthUpDown
            // 
            this.AlligatorTeethLineWidthUpDown.Location = new System.Drawing.Point(150, 123);
            this.AlligatorTeethLineWidthUpDown.Name = "AlligatorTeethLineWidthUpDown";
            this.AlligatorTeethLineWidthUpDown.Size = new System.Drawing.Size(21, 22);
            this.AlligatorTeethLineWidthUpDown.TabIndex = 23;
            // 
            // label20
            // 
            this.label20.Location = new System.Drawing.Point(12, 35);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(110, 20);
            this.label20.Text = Program.m_oLocalization.sAverangingPeriod;
            // 
            // label19
            // 
            this.label19.Location = new System.Drawing.Point(12, 94);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(110, 20);
            this.label19.Text = Program.m_oLocalization.sColor;
            // 
            // label13
            // 
            this.label13.Location = new System.Drawing.Point(12, 125);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(110, 20);
            this.label13.Text = Program.m_oLocalization.sLineWidth;
            // 
            // AlligatorTeethPeriodUpDown
            // 
            this.AlligatorTeethPeriodUpDown.Location = new System.Drawing.Point(150, 33);
            this.AlligatorTeethPeriodUpDown.Name = "AlligatorTeethPeriodUpDown";
            this.AlligatorTeethPeriodUpDown.Size = new System.Drawing.Size(25, 22);
            this.AlligatorTeethPeriodUpDown.TabIndex = 24;
            // 
            // AlligatorTeethColorBox
            // 
            this.AlligatorTeethColorBox.Location = new System.Drawing.Point(150, 92);
            this.AlligatorTeethColorBox.Name = "AlligatorTeethColorBox";
            this.AlligatorTeethColorBox.Size = new System.Drawing.Size(25, 22);
            Page.Controls.Add(AlligatorJawColorBox);
            Page.Controls.Add(AlligatorJawPeriodUpDown);
            Page.Controls.Add(label14);
            Page.Controls.Add(label15);
            Page.Controls.Add(label16);
            Page.Controls.Add(AlligatorJawLineWidthUpDown);
            Page.Controls.Add(AlligatorJawShiftUpDown);
            Page.Controls.Add(label17);
            Page.Controls.Add(AlligatorJawTypeCombo);
            Page.Controls.Add(AlligatorJawTypeLabel);
            // 
            // AlligatorJawTypeLabel
            // 
            this.AlligatorJawTypeLabel.Location = new System.Drawing.Point(12, 6);
            this.AlligatorJawTypeLabel.Name = "AlligatorJawTypeLabel";
            this.AlligatorJawTypeLabel.Size = new System.Drawing.Size(110, 20);
            this.AlligatorJawTypeLabel.Text = Program.m_oLocalization.sType;
            // 
            // AlligatorJawTypeCombo
            // 
            this.AlligatorJawTypeCombo.Items.Add("SMA");
            this.AlligatorJawTypeCombo.Items.Add("WMA");
            this.AlligatorJawTypeCombo.Items.Add("EMA");
            this.AlligatorJawTypeCombo.Location = new System.Drawing.Point(175, 6);
            this.AlligatorJawTypeCombo.Name = "AlligatorJawTypeCombo";
            this.AlligatorJawTypeCombo.Size = new System.Drawing.Size(50, 22);
            this.AlligatorJawTypeCombo.TabIndex = 5;
            // 
            // label17
            // 
            this.label17.Location = new System.Drawing.Point(12, 63);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(110, 20);
            this.label17.Text = Program.m_oLocalization.sTimeShift;
            // 
            // AlligatorJawShiftUpDown
            // 
            this.AlligatorJawShiftUpDown.Location = new System.Drawing.Point(175, 61);
            this.AlligatorJawShiftUpDown.Name = "AlligatorJawShiftUpDown";
            this.AlligatorJawShiftUpDown.Size = new System.Drawing.Size(25, 22);
            this.AlligatorJawShiftUpDown.TabIndex = 12;
            // 
            // AlligatorJawLineWidthUpDown
            // 
            this.AlligatorJawLineWidthUpDown.Location = new System.Drawing.Point(175, 123);
            this.AlligatorJawLineWidthUpDown.Name = "AlligatorJawLineWidthUpDown";
            this.AlligatorJawLineWidthUpDown.Size = new System.Drawing.Size(25, 22);
            this.AlligatorJawLineWidthUpDown.TabIndex = 13;
            // 
            // label16
            // 
            this.label16.Location = new System.Drawing.Point(12, 35);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(110, 20);
            this.label16.Text = Program.m_oLocalization.sAverangingPeriod;
            // 
            // label15
            // 
            this.label15.Location = new System.Drawing.Point(12, 94);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(110, 20);
            this.label15.Text = Program.m_oLocalization.sColor;
            // 
            // label14
            // 
            this.label14.Location = new System.Drawing.Point(12, 125);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(110, 20);
            this.label14.Text = Program.m_oLocalization.sLineWidth;
            // 
            // AlligatorJawPeriodUpDown
            // 
            this.AlligatorJawPeriodUpDown.Location = new System.Drawing.Point(175, 33);
            this.AlligatorJawPeriodUpDown.Name = "AlligatorJawPeriodUpDown";
            this.AlligatorJawPeriodUpDown.Size = new System.Drawing.Size(25, 22);
            this.AlligatorJawPeriodUpDown.TabIndex = 14;
            // 
            // AlligatorJawColorBox
            // 
            this.AlligatorJawColorBox.Location = new System.Drawing.Point(175, 92);
            this.AlligatorJawColorBox.Name = "AlligatorJawColorBox";
            this.AlligatorJawColorBox.Size = new System.Drawing.Size(25, 22);
            // 
            // label18
            // 
            this.label18.Location = new System.Drawing.Point(16, 181);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(110, 20);
            this.label18.Text = Program.m_oLocalization.sSourceField;
            // 
            // AlligatorSourceFieldCombo
            // 
            this.AlligatorSourceFieldCombo.Items.Add("Open");
            this.AlligatorSourceFieldCombo.Items.Add("High");
            this.AlligatorSourceFieldCombo.Items.Add("Low");
            this.AlligatorSourceFieldCombo.Items.Add("Close");
            this.AlligatorSourceFieldCombo.Location = new System.Drawing.Point(132, 179);
            this.AlligatorSourceFieldCombo.Name = "AlligatorSourceFieldCombo";
            this.AlligatorSourceFieldCombo.Size = new System.Drawing.Size(100, 22);
            this.AlligatorSourceFieldCombo.TabIndex = 5;

            // Lets the shared properties form lay out again; the false argument skips an immediate
            // layout pass.
            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }

        /// <summary>
        /// Rebuilds each line from the whole candle series; the three calls are independent and
        /// each writes only into its own line's data list.
        /// </summary>
        public override void CalculateData()
        {
            base.CalculateData();
            
            CMAIndicator.CalculateMAIndicator(m_oGraphic.m_oSymbol, m_nField, m_arIndicatorLines[0].m_arData, m_nType1, m_nAverangingPeriod1, m_nTimeShift1);
            CMAIndicator.CalculateMAIndicator(m_oGraphic.m_oSymbol, m_nField, m_arIndicatorLines[1].m_arData, m_nType2, m_nAverangingPeriod2, m_nTimeShift2);
            CMAIndicator.CalculateMAIndicator(m_oGraphic.m_oSymbol, m_nField, m_arIndicatorLines[2].m_arData, m_nType3, m_nAverangingPeriod3, m_nTimeShift3);
            // The reserved space is raised to the largest of the three shifts, not their sum. With
            // the defaults 8, 5 and 3, it becomes 8 candles.
            int nMaxTimeShift = m_nTimeShift1;
            if (nMaxTimeShift < m_nTimeShift2)
            {
                nMaxTimeShift = m_nTimeShift2;
            }
            if (nMaxTimeShift < m_nTimeShift3)
            {
                nMaxTimeShift = m_nTimeShift3;
            }
            // Only raises the free space, never lowers it: with shifts 8, 5 and 3, a current value
            // of 10 stays 10 and a value of 4 becomes 8.
            if (m_oGraphic.m_oSymbol.nFreeSpaceCandles < nMaxTimeShift)
            {
                m_oGraphic.m_oSymbol.nFreeSpaceCandles = nMaxTimeShift;
            }

        }

        /// <summary>
        /// Refreshes only the newest value of each line, yet still builds the full source list and
        /// full average for each, so its cost grows with the candle count.
        /// </summary>
        public override void CalculateLastValue()
        {
            base.CalculateLastValue();
           
            try  
            {
                // The base call also takes off the placeholders of candles that have no value yet.
                // Each line is put back to one entry per candle plus its shift, so the newest
                // candle has an entry in every line, which the check below replaces.
                int[] arTimeShifts = { m_nTimeShift1, m_nTimeShift2, m_nTimeShift3 };
                // Negative shifts count as zero here, so the target length is never below the
                // candle count. With 100 candles and shifts 8, 5 and 3, the lines are padded with
                // float.MinValue to 108, 105 and 103 entries.
                for (int i = 0; i < arTimeShifts.Length; i++)
                    while (m_arIndicatorLines[i].m_arData.Count < m_oGraphic.m_oSymbol.m_arData.Count + Math.Max(arTimeShifts[i], 0))
                        m_arIndicatorLines[i].m_arData.Add(float.MinValue);
                if (m_oGraphic.m_oSymbol.m_arData.Count == m_arIndicatorLines[0].m_arData.Count - Math.Max(m_nTimeShift1, 0))
                {
                    m_arIndicatorLines[0].m_arData.RemoveAt(m_arIndicatorLines[0].m_arData.Count - 1);
                    m_arIndicatorLines[1].m_arData.RemoveAt(m_arIndicatorLines[1].m_arData.Count - 1);
                    m_arIndicatorLines[2].m_arData.RemoveAt(m_arIndicatorLines[2].m_arData.Count - 1);
                }
                float fValue1, fValue2, fValue3;
                // Takes all the values of the source field, so an exponential average has the
                // same history as in CalculateData.
                List<float> arValues1 = CConverter.ArrayListToList(m_oGraphic.m_oSymbol.m_arData, m_nField, 0, m_oGraphic.m_oSymbol.m_arData.Count - 1);
                List<float> arValues2 = CConverter.ArrayListToList(m_oGraphic.m_oSymbol.m_arData, m_nField, 0, m_oGraphic.m_oSymbol.m_arData.Count  - 1);
                List<float> arValues3 = CConverter.ArrayListToList(m_oGraphic.m_oSymbol.m_arData, m_nField, 0, m_oGraphic.m_oSymbol.m_arData.Count  - 1);
                // The last element of the moving average is the value for the newest candle; a
                // simple or weighted one over fewer candles than its period is float.MinValue.
                fValue1 = CMathematics.CalculateMA(arValues1, m_nType1, m_nAverangingPeriod1, 0, arValues1.Count - 1)[arValues1.Count - 1];
                fValue2 = CMathematics.CalculateMA(arValues2, m_nType2, m_nAverangingPeriod2, 0, arValues2.Count - 1)[arValues2.Count - 1];
                fValue3 = CMathematics.CalculateMA(arValues3, m_nType3, m_nAverangingPeriod3, 0, arValues3.Count - 1)[arValues3.Count - 1];
                // After the removal each value lands at index candles plus shift minus one of its
                // line; with 100 candles and shift 8 the jaw value goes to index 107.
                m_arIndicatorLines[0].m_arData.Add(fValue1);
                m_arIndicatorLines[1].m_arData.Add(fValue2);
                m_arIndicatorLines[2].m_arData.Add(fValue3);
            }
            catch (Exception error)
            {
                // Any exception in the block is only logged with its message; padding or removal
                // already done stays in place and the lines are not rebuilt here.
                Program.Log("Ошибка при попытке обнавления индикатора Aligator " + error.Message);
            }
        }

        /// <summary>
        /// The constructor puts no values into the controls, so this is what fills them, and
        /// OnApplyProperties also calls it to restore the boxes after a parse failure.
        /// </summary>
        public override void ShowProperties()
        {
            // The combo index is set straight from the MA_TYPE numeric value and read back the
            // same way, so the SMA, WMA, EMA item order has to follow the enum numbering; a value
            // with no matching item makes the SelectedIndex assignment throw.
            AlligatorJawTypeCombo.SelectedIndex = (int)m_nType1;
            AlligatorTeethTypeCombo.SelectedIndex = (int)m_nType2;
            AlligatorLipsTypeCombo.SelectedIndex = (int)m_nType3;
            AlligatorJawPeriodUpDown.Text = m_nAverangingPeriod1.ToString();
            AlligatorTeethPeriodUpDown.Text = m_nAverangingPeriod2.ToString();
            AlligatorLipsPeriodUpDown.Text = m_nAverangingPeriod3.ToString();
            AlligatorJawShiftUpDown.Text = m_nTimeShift1.ToString();
            AlligatorTeethShiftUpDown.Text = m_nTimeShift2.ToString();
            AlligatorLipsShiftUpDown.Text = m_nTimeShift3.ToString();
            // The colour boxes carry each line's colour in BackColor, which is also where
            // OnApplyProperties reads it from.
            AlligatorJawColorBox.BackColor = m_arIndicatorLines[0].m_oColor;
            AlligatorTeethColorBox.BackColor = m_arIndicatorLines[1].m_oColor;
            AlligatorLipsColorBox.BackColor = m_arIndicatorLines[2].m_oColor;
            AlligatorJawLineWidthUpDown.Text = m_arIndicatorLines[0].m_nWidth.ToString();
            AlligatorTeethLineWidthUpDown.Text = m_arIndicatorLines[1].m_nWidth.ToString();
            AlligatorLipsLineWidthUpDown.Text = m_arIndicatorLines[2].m_nWidth.ToString();
            // Likewise the Open, High, Low, Close items have to follow the SOURCE_FIELD numbering
            // for this cast and the one in OnApplyProperties.
            AlligatorSourceFieldCombo.SelectedIndex = (int)m_nField;
        }

        /// <summary>
        /// Reads the controls back. int.Parse throws on empty or non-numeric text; fields already
        /// assigned by then keep their new values, the rest are not applied and the boxes show the
        /// stored values again.
        /// </summary>
        public override void OnApplyProperties(Object sender, EventArgs e)
        {
            try
            {
                // Numbers are parsed before types, widths, colours and field are taken. With a
                // letter in the teeth shift box, the three periods and the jaw shift are applied,
                // while the teeth and lips shifts, types, widths, colours and field keep their
                // previous values.
                m_nAverangingPeriod1 = int.Parse(AlligatorJawPeriodUpDown.Text);
                m_nAverangingPeriod2 = int.Parse(AlligatorTeethPeriodUpDown.Text);
                m_nAverangingPeriod3 = int.Parse(AlligatorLipsPeriodUpDown.Text);
                m_nTimeShift1 = int.Parse(AlligatorJawShiftUpDown.Text);
                m_nTimeShift2 = int.Parse(AlligatorTeethShiftUpDown.Text);
                m_nTimeShift3 = int.Parse(AlligatorLipsShiftUpDown.Text);
                // A combo with no selection gives SelectedIndex of -1, which is cast into MA_TYPE
                // without a check.
                m_nType1 = (MA_TYPE)AlligatorJawTypeCombo.SelectedIndex;
                m_nType2 = (MA_TYPE)AlligatorTeethTypeCombo.SelectedIndex;
                m_nType3 = (MA_TYPE)AlligatorLipsTypeCombo.SelectedIndex;
                m_arIndicatorLines[0].m_nWidth = int.Parse(AlligatorJawLineWidthUpDown.Text);
                m_arIndicatorLines[1].m_nWidth = int.Parse(AlligatorTeethLineWidthUpDown.Text);
                m_arIndicatorLines[2].m_nWidth = int.Parse(AlligatorLipsLineWidthUpDown.Text);
                // Applied colours come from the boxes' BackColor, so whatever sets that BackColor
                // decides the line colour.
                m_arIndicatorLines[0].m_oColor = AlligatorJawColorBox.BackColor;
                m_arIndicatorLines[1].m_oColor = AlligatorTeethColorBox.BackColor;
                m_arIndicatorLines[2].m_oColor = AlligatorLipsColorBox.BackColor;
                m_nField = (SOURCE_FIELD)AlligatorSourceFieldCombo.SelectedIndex;
            }
            catch (FormatException)
            {
                ShowProperties();
            }
            // Recalculation and redraw run whether or not parsing failed, so a partly applied set
            // of settings is shown at once.
            CalculateData();
            m_oGraphic.m_oForm.UpdateGraphic();
        }
    }   
}
