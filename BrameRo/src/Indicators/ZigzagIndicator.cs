/*
 * Draws a ZigZag line over a chart symbol's bars. A vertex is marked where price turns back from
 * the last extreme by more than a reversal threshold, given in price points or as a percent of the
 * reference price, and the bars between vertices are filled in with straight lines. CalculateData
 * runs a small state machine over every bar and keeps the vertex bar indexes, the direction sought
 * next and the reference high and low in fields. CalculateLastValue reuses that saved state to
 * redo only the bars after the last confirmed vertex, so CalculateData must have run first.
 * ShowProperties and OnApplyProperties move the settings between these fields and a hand-built
 * property page, and applying always recalculates.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Globalization;

/// <summary>
/// ZigZag - классический индикатор технического анализа
/// увеличивающийся параметр Reversal (откат цены или длина свечей в пунктах/процентах) удаляет сигналы,
/// и делает ZigZag более плавным, облегчая поиск гловных сигналов для входа в рынок, но есть вероятность пропуска
/// </summary>
namespace BrameRo.Indicators
{
    /// <summary>
    /// Top enumeration
    /// </summary>
    internal enum Top
    {
        /// <summary>
        /// Before the first vertex the direction is unknown, so both the downward and the upward
        /// reversal tests are tried on each bar.
        /// </summary>
        None = 0,
        /// <summary>
        /// A down vertex is sought next, which means the last vertex found was a high.
        /// </summary>
        Down,
        /// <summary>
        /// An up vertex is sought next, which means the last vertex found was a low.
        /// </summary>
        Up
    }

    /// <summary>
    /// ZIGZAG_METHOD enumeration
    /// </summary>
    internal enum ZIGZAG_METHOD
    {
        /// <summary>
        /// The threshold is the reversal parameter itself, in price units.
        /// </summary>
        POINT = 0,
        /// <summary>
        /// The threshold is the reference price times the reversal parameter divided by 100, so it
        /// is recomputed whenever a new reference price is taken.
        /// </summary>
        PERCENT
    }

    /// <summary>
    /// CZigzagIndicator class
    /// </summary>
    internal class CZigzagIndicator : CIndicator
    {
        /// <summary>
        /// Up is read for highs and for the upward reversal test, and down for lows and the
        /// downward test. Both default to the close, so by default one price series drives the
        /// line.
        /// </summary>
        private SOURCE_FIELD m_nFieldUp = SOURCE_FIELD.CLOSE;
        private SOURCE_FIELD m_nFieldDown = SOURCE_FIELD.CLOSE;
        /// <summary>
        /// Read as price units or as a percent, depending on m_nMethod.
        /// </summary>
        private float m_fReversalParameter = 0.01F;

        /// <summary>
        /// A fixed culture makes the reversal text box always use '.' as the decimal separator,
        /// both when shown and when parsed, whatever the system locale is.
        /// </summary>
        private CultureInfo m_oCulture = new CultureInfo("en-US");

        /// <summary>
        /// Defaults to POINT, the enum's zero value.
        /// </summary>
        private ZIGZAG_METHOD m_nMethod;

        /// <summary>
        /// Vertex bar indexes in ascending order. The first is always bar 0, and after a
        /// calculation the last entry is the provisional last bar rather than a confirmed vertex.
        /// </summary>
        private List<int> m_TopIndexes;
        /// <summary>
        /// The direction the next vertex must have. It is carried between CalculateData and
        /// CalculateLastValue.
        /// </summary>
        private Top m_nNextTop;
        /// <summary>
        /// Reference prices that the next reversal is measured from. Each is taken from the bar of
        /// the most recent vertex, using the field of the opposite side.
        /// </summary>
        private float m_fMaxValue;
        private float m_fMinValue;
        /// <summary>
        /// Reversal thresholds for the downward and upward tests. They are equal in point mode and
        /// scaled by the matching reference price in percent mode.
        /// </summary>
        private float m_fReversalParameterForMin;
        private float m_fReversalParameterForMax;
        /// <summary>
        /// One value per processed bar. float.MinValue marks a bar that is not a vertex until
        /// interpolation overwrites it.
        /// </summary>
        private List<float> m_result;

        /// <summary>
        /// Property page controls, placed by hand. Each label sits at about the same height as the
        /// box it names, so label1 goes with the down field box and label3 with the up field box.
        /// </summary>
        public Label label1;
        public Label label2;
        public Label label3;
        public Label label4;
        public Label label5;
        public Label label6;
        public TextBox oReversalParameterTextBox;
        public ComboBox oSourceFieldUpComboBox;
        public ComboBox oSourceFieldDownComboBox;
        public ComboBox oMethodComboBox;
        public TextBox oLineWidthUpDown;
        public PictureBox oColorBox;

        public CZigzagIndicator(CGraphic oGraphic)
            : base("ZigZag", oGraphic, true)
        {
            // The single output line. All code here reads and writes it as m_arIndicatorLines[0].
            this.m_arIndicatorLines.Add(new CIndicatorLine(this));

            label1 = new Label();
            label2 = new Label();
            label3 = new Label();
            label4 = new Label();
            label5 = new Label();
            label6 = new Label();
            oReversalParameterTextBox = new TextBox();
            oSourceFieldUpComboBox = new ComboBox();
            oSourceFieldDownComboBox = new ComboBox();
            oLineWidthUpDown = new TextBox();
            oMethodComboBox = new ComboBox();
            oColorBox = new PictureBox();

            this.Page.Controls.Add(label1);
            this.Page.Controls.Add(label2);
            this.Page.Controls.Add(label3);
            this.Page.Controls.Add(label4);
            this.Page.Controls.Add(label5);
            this.Page.Controls.Add(label6);
            this.Page.Controls.Add(oSourceFieldUpComboBox);
            this.Page.Controls.Add(oSourceFieldDownComboBox);
            this.Page.Controls.Add(oReversalParameterTextBox);
            this.Page.Controls.Add(oMethodComboBox);
            this.Page.Controls.Add(oLineWidthUpDown);
            this.Page.Controls.Add(oColorBox);
            //
            // label1
            // 
            this.label1.Location = new Point(10, 69);
            this.label1.Size = new Size(120, 20);
            this.label1.Text = Program.m_oLocalization.sSourceFieldDown;
            //
            // label2
            // 
            this.label2.Location = new Point(10, 41);
            this.label2.Size = new Size(120, 20);
            this.label2.Text = Program.m_oLocalization.sReversalParameter;
            //
            // label3
            // 
            this.label3.Location = new Point(10, 97);
            this.label3.Size = new Size(120, 20);
            this.label3.Text = Program.m_oLocalization.sSourceFieldUp;
            //
            // label4
            // 
            this.label4.Location = new Point(10, 126);
            this.label4.Size = new Size(120, 20);
            this.label4.Text = Program.m_oLocalization.sColor;
            //
            // label5
            //
            this.label5.Location = new Point(10, 155);
            this.label5.Size = new Size(120, 20);
            this.label5.Text = Program.m_oLocalization.sLineWidth;
            //
            // label6
            //
            this.label6.Location = new Point(10, 17);
            this.label6.Size = new Size(120, 20);
            this.label6.Text = Program.m_oLocalization.sMethod;
            //
            // oReversalParameterTextBox
            //
            this.oReversalParameterTextBox.Location = new Point(133, 39);
            this.oReversalParameterTextBox.Size = new Size(81, 22);
            //
            // oSourceFieldDownComboBox
            //
            this.oSourceFieldDownComboBox.Location = new Point(133, 67);
            this.oSourceFieldDownComboBox.Size = new Size(81, 22);
            // The item position is used directly as the SOURCE_FIELD value in both ShowProperties
            // and OnApplyProperties, so the items must stay in the enum's numeric order.
            this.oSourceFieldDownComboBox.Items.Add("Open");
            this.oSourceFieldDownComboBox.Items.Add("High");
            this.oSourceFieldDownComboBox.Items.Add("Low");
            this.oSourceFieldDownComboBox.Items.Add("Close");
            //
            // oSourceFieldUpComboBox
            //
            this.oSourceFieldUpComboBox.Location = new Point(133, 95);
            this.oSourceFieldUpComboBox.Size = new Size(81, 22);
            this.oSourceFieldUpComboBox.Items.Add("Open");
            this.oSourceFieldUpComboBox.Items.Add("High");
            this.oSourceFieldUpComboBox.Items.Add("Low");
            this.oSourceFieldUpComboBox.Items.Add("Close");
            //
            // oMethodComboBox
            //
            this.oMethodComboBox.Location = new Point(133, 15);
            this.oMethodComboBox.Size = new Size(81, 22);
            // As with the field boxes, index 0 maps to POINT and index 1 to PERCENT.
            this.oMethodComboBox.Items.Add("Point");
            this.oMethodComboBox.Items.Add("Percent");
            //
            // oLineWidthUpDown
            //
            this.oLineWidthUpDown.Location = new Point(133, 153);
            this.oLineWidthUpDown.Size = new Size(81, 22);
            //
            // oColorBox
            //
            this.oColorBox.Location = new Point(134, 124);
            this.oColorBox.Size = new Size(80, 22);

            // Passing false resumes layout without forcing an immediate layout pass.
            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
        }

        /// <summary>
        /// Treats every entry between Start and End that is not float.MinValue as a vertex, then
        /// draws straight lines between each neighbouring pair of them.
        /// </summary>
        private void InterpolateBetweenTops(List<float> Values, int Start, int End)
        {
            List<int> arTopIndexes = new List<int>();
            for (int i = Start; i <= End; i++)
                if (Values[i] != float.MinValue)
                    arTopIndexes.Add(i);
            InterpolateBetweenTops(Values, arTopIndexes, Start, End);
        }
        private void InterpolateBetweenTops(List<float> Values, List<int> arTopIndexes, int Start, int End)
        {
            // With fewer than two indexes the loop body never runs and Values is left unchanged.
            for (int i = 0; i < arTopIndexes.Count - 1; i++)
            {
                LineEncriment(Values, arTopIndexes[i], arTopIndexes[i + 1]);
            }
        }
        /// <summary>
        /// Overwrites every entry strictly between Start and End with a linear step from
        /// Values[Start]. For example Start=2 holding 10, End=6 holding 14 gives a step of 1, so
        /// entries 3..5 become 11, 12, 13. Start equal to End, the provisional last vertex on a
        /// confirmed one, overwrites nothing.
        /// </summary>
        private void LineEncriment(List<float> Values, int Start, int End)
        {
            float fStep = (Values[End] - Values[Start]) / (End - Start);
            for (int i = Start + 1; i < End; i++)
                Values[i] = Values[i - 1] + fStep;
        }
        /// <summary>
        /// The same stepping on an ArrayList. Each entry is unboxed with a float cast, so every
        /// entry from Start to End must hold a boxed float, and any other boxed type throws
        /// InvalidCastException.
        /// </summary>
        private void LineEncriment(ArrayList Values, int Start, int End)
        {
            float fStep = ((float)Values[End] - (float)Values[Start]) / (End - Start);
            for (int i = Start + 1; i < End; i++)
                Values[i] = (float)Values[i - 1] + fStep;
        }

        /// <summary>
        /// Decides whether bar Index extends the current vertex instead of reversing. A lower low,
        /// when Down is given, or a higher high, when Up is given, moves the last vertex to this
        /// bar: its old slot is cleared to float.MinValue and this bar's value is appended. The new
        /// value is appended rather than indexed, so result stays aligned with bar numbers only
        /// while exactly one entry is appended per processed bar. The percent thresholds are not
        /// recomputed here.
        /// </summary>
        private float CheckCurrent(SOURCE_FIELD nField, Top CurrentTop, int Index, List<float> result, List<int> TopIndexes, float LastExtremum, SOURCE_FIELD nLastExtremumField)
        {
            float fCurrent = m_oGraphic.m_oSymbol.GetFieldData(Index, nField);
            float fLastTopPoint = m_oGraphic.m_oSymbol.GetFieldData(TopIndexes[TopIndexes.Count - 1], nField);
            if (CurrentTop == Top.Down && fCurrent < fLastTopPoint ||
                CurrentTop == Top.Up && fCurrent > fLastTopPoint)
            {
                result[TopIndexes[TopIndexes.Count - 1]] = float.MinValue;
                TopIndexes[TopIndexes.Count - 1] = Index;
                result.Add(fCurrent);
                // The returned value becomes the new reference for the opposite reversal test, so
                // it is read from the other field, nLastExtremumField.
                return m_oGraphic.m_oSymbol.GetFieldData(Index, nLastExtremumField);
            }
            else
            {
                result.Add(float.MinValue);
                return LastExtremum;
            }
        }

        public override void CalculateData()
        {
            base.CalculateData();

            // A fresh result list, so every full calculation starts from nothing.
            m_result = new List<float>();

            // Bar 0 is always the first vertex and is seeded with its down field value.
            if (m_oGraphic.m_oSymbol.m_arData.Count > 0)
                m_result.Add(m_oGraphic.m_oSymbol.GetFieldData(0, m_nFieldDown));

            m_nNextTop = Top.None;

            // Both references start at bar 0, and they stay there while the state is None. So the
            // first vertex is the first bar that moves beyond bar 0's high or low by more than the
            // threshold.
            m_fMaxValue = m_oGraphic.m_oSymbol.GetFieldData(0, m_nFieldUp);
            m_fMinValue = m_oGraphic.m_oSymbol.GetFieldData(0, m_nFieldDown);

            // For example, a parameter of 0.01 in percent mode with a bar 0 low of 1.2500 gives a
            // downward threshold of 0.000125. In point mode both thresholds are simply 0.01.
            if (m_nMethod == ZIGZAG_METHOD.PERCENT)
            {
                m_fReversalParameterForMin = m_fMinValue * m_fReversalParameter / 100;
                m_fReversalParameterForMax = m_fMaxValue * m_fReversalParameter / 100;
            }
            else
            {
                m_fReversalParameterForMin = m_fReversalParameter;
                m_fReversalParameterForMax = m_fReversalParameter;
            }

            m_TopIndexes = new List<int>();
            m_TopIndexes.Add(0);
            // Starts at 1 because bar 0 was seeded above.
            for (int i = 1; i < m_oGraphic.m_oSymbol.m_arData.Count; i++)
            {
                float fUpValue = m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldUp);
                float fDownValue = m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldDown);
                // Bars whose up value is float.MinValue are empty candles. They are skipped
                // without appending to m_result.
                if (fUpValue != float.MinValue)
                {
                    switch (m_nNextTop)
                    {
                        case Top.None:
                            // The downward test comes first. If one bar passes both tests, it is
                            // recorded as a low.
                            if (m_fMinValue - fDownValue > m_fReversalParameterForMin)
                            {
                                m_result.Add(m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldDown));
                                m_nNextTop = Top.Up;
                                m_fMaxValue = m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldUp);
                                m_TopIndexes.Add(i);
                                if (m_nMethod == ZIGZAG_METHOD.PERCENT)
                                    m_fReversalParameterForMax = m_fMaxValue * m_fReversalParameter / 100;
                            }
                            else
                            {
                                // Neither test passed, so the bar is a plain filler entry.
                                if (fUpValue - m_fMaxValue > m_fReversalParameterForMax)
                                {
                                    m_result.Add(m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldUp));
                                    m_nNextTop = Top.Down;
                                    m_fMinValue = m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldDown);
                                    m_TopIndexes.Add(i);
                                    if (m_nMethod == ZIGZAG_METHOD.PERCENT)
                                        m_fReversalParameterForMin = m_fMinValue * m_fReversalParameter / 100;
                                }
                                else
                                    m_result.Add(float.MinValue);
                            }
                            break;
                        case Top.Down:
                            if (m_fMinValue - fDownValue > m_fReversalParameterForMin)
                            {
                                m_result.Add(m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldDown));
                                m_nNextTop = Top.Up;
                                m_fMaxValue = m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldUp);
                                m_TopIndexes.Add(i);
                                if (m_nMethod == ZIGZAG_METHOD.PERCENT)
                                    m_fReversalParameterForMax = m_fMaxValue * m_fReversalParameter / 100;
                            }
                            else
                            {
                                // No reversal here, so the running up-leg extreme is extended if
                                // this bar's up field exceeds the last vertex; m_fMinValue follows
                                // the down field of that vertex.
                                m_fMinValue = CheckCurrent(m_nFieldUp, Top.Up, i, m_result, m_TopIndexes, m_fMinValue, m_nFieldDown);
                            }
                            break;
                        // Example in point mode with a threshold of 0.01. A low vertex at bar 5
                        // has down 1.20 and up 1.21, so m_fMaxValue is 1.21. Bar 6 has down 1.19
                        // and up 1.195: the reversal test fails, and CheckCurrent moves the low to
                        // bar 6, making m_fMaxValue 1.195. Bar 7 has up 1.23, and 1.23 - 1.195 =
                        // 0.035, which is more than 0.01, so bar 7 becomes a high.
                        case Top.Up:
                            if (fUpValue - m_fMaxValue > m_fReversalParameterForMax)
                            {
                                m_result.Add(m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldUp));
                                m_nNextTop = Top.Down;
                                m_fMinValue = m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldDown);
                                m_TopIndexes.Add(i);
                                if (m_nMethod == ZIGZAG_METHOD.PERCENT)
                                    m_fReversalParameterForMin = m_fMinValue * m_fReversalParameter / 100;
                            }
                            else
                            {
                                m_fMaxValue = CheckCurrent(m_nFieldDown, Top.Down, i, m_result, m_TopIndexes, m_fMaxValue, m_nFieldUp);
                            }
                            break;
                    }
                }

            }
            // The last real bar, skipping the trailing empty candles reserved as free chart space
            // (none while a tick is worked in).
            // Its value is forced to the current leg's field so the line is drawn up to the latest
            // bar even without a confirmed vertex; before the first reversal the up field is used.
            int nLastBar = m_oGraphic.m_oSymbol.m_arData.Count - 1;
            while (nLastBar > 0 && m_oGraphic.m_oSymbol.GetFieldData(nLastBar, m_nFieldUp) == float.MinValue)
                nLastBar--;
            if (nLastBar > 0)
            {
                switch (m_nNextTop)
                {
                    case Top.Down:
                        m_result[nLastBar] = m_oGraphic.m_oSymbol.GetFieldData(nLastBar, m_nFieldDown);
                        break;
                    case Top.None:
                    case Top.Up:
                        m_result[nLastBar] = m_oGraphic.m_oSymbol.GetFieldData(nLastBar, m_nFieldUp);
                        break;
                }

                // The last bar is always added as the provisional vertex that CalculateLastValue
                // drops, even when it is the latest confirmed one.
                m_TopIndexes.Add(nLastBar);
            }
            // Fills every float.MinValue gap between neighbouring vertices, including the
            // provisional last bar, so m_result holds a continuous line when it is copied out.
            InterpolateBetweenTops(m_result, m_TopIndexes, 0, m_result.Count - 1);

            // Copies the finished values into the drawn line one by one, in bar order.
            for (int i = 0; i < m_result.Count; i++)
                m_arIndicatorLines[0].m_arData.Add(m_result[i]);
        }

        /// <summary>
        /// Пересчитывает индикатор начиная с последней подтверждённой вершины:
        /// индикатор перешёл в новый бар - устанавливается коорд. индикатора в этом баре,
        /// индикатор продолжает быть в новом баре - расчитываем значения последующих свечей.
        /// </summary>
        public override void CalculateLastValue()
        {
            base.CalculateLastValue();

            try
            {
                // Drops the provisional last bar that the previous calculation added, so the last
                // entry is the latest confirmed vertex.
                m_TopIndexes.RemoveAt(m_TopIndexes.Count - 1);

                // When the last confirmed vertex is the last bar, the saved state is from after
                // that bar, so the bar can't be replayed: the whole line is worked out again.
                if (m_TopIndexes[m_TopIndexes.Count - 1] == m_oGraphic.m_oSymbol.m_arData.Count - 1)
                {
                    CalculateData();
                    return;
                }

                // Truncates both the drawn line and m_result after the last confirmed vertex. Both
                // lists are indexed together, so they must have the same length here.
                for (int i = m_arIndicatorLines[0].m_arData.Count - 1; i > m_TopIndexes[m_TopIndexes.Count - 1]; i--)
                {
                    m_arIndicatorLines[0].m_arData.RemoveAt(i);
                    m_result.RemoveAt(i);
                }
                // Same state machine as CalculateData, resumed from the vertex after the saved
                // m_nNextTop, m_fMinValue, m_fMaxValue and thresholds.
                for (int i = m_TopIndexes[m_TopIndexes.Count - 1] + 1; i < m_oGraphic.m_oSymbol.m_arData.Count; i++)
                {
                    float fUpValue = m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldUp);
                    float fDownValue = m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldDown);
                    if (fUpValue != float.MinValue)
                    {
                        switch (m_nNextTop)
                        {
                            case Top.None:
                                if (m_fMinValue - fDownValue > m_fReversalParameterForMin)
                                {
                                    m_result.Add(m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldDown));
                                    m_nNextTop = Top.Up;
                                    m_fMaxValue = m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldUp);
                                    m_TopIndexes.Add(i);
                                    if (m_nMethod == ZIGZAG_METHOD.PERCENT)
                                        m_fReversalParameterForMax = m_fMaxValue * m_fReversalParameter / 100;
                                }
                                else
                                {
                                    if (fUpValue - m_fMaxValue > m_fReversalParameterForMax)
                                    {
                                        m_result.Add(m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldUp));
                                        m_nNextTop = Top.Down;
                                        m_fMinValue = m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldDown);
                                        m_TopIndexes.Add(i);
                                        if (m_nMethod == ZIGZAG_METHOD.PERCENT)
                                            m_fReversalParameterForMin = m_fMinValue * m_fReversalParameter / 100;
                                    }
                                    else
                                        m_result.Add(float.MinValue);
                                }
                                break;
                            case Top.Down:
                                if (m_fMinValue - fDownValue > m_fReversalParameterForMin)
                                {
                                    m_result.Add(m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldDown));
                                    m_nNextTop = Top.Up;
                                    m_fMaxValue = m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldUp);
                                    m_TopIndexes.Add(i);
                                    if (m_nMethod == ZIGZAG_METHOD.PERCENT)
                                        m_fReversalParameterForMax = m_fMaxValue * m_fReversalParameter / 100;
                                }
                                else
                                {
                                    m_fMinValue = CheckCurrent(m_nFieldUp, Top.Up, i, m_result, m_TopIndexes, m_fMinValue, m_nFieldDown);
                                }
                                break;
                            case Top.Up:
                                if (fUpValue - m_fMaxValue > m_fReversalParameterForMax)
                                {
                                    m_result.Add(m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldUp));
                                    m_nNextTop = Top.Down;
                                    m_fMinValue = m_oGraphic.m_oSymbol.GetFieldData(i, m_nFieldDown);
                                    m_TopIndexes.Add(i);
                                    if (m_nMethod == ZIGZAG_METHOD.PERCENT)
                                        m_fReversalParameterForMin = m_fMinValue * m_fReversalParameter / 100;
                                }
                                else
                                {
                                    m_fMaxValue = CheckCurrent(m_nFieldDown, Top.Down, i, m_result, m_TopIndexes, m_fMaxValue, m_nFieldUp);
                                }
                                break;
                        }
                    }

                }

                // Unlike CalculateData, no trailing empty candles are skipped here. The final data
                // entry is taken as the last bar, and its value overwrites the last m_result slot.
                int nLastBar = m_oGraphic.m_oSymbol.m_arData.Count - 1;
                if (nLastBar > 0)
                {
                    switch (m_nNextTop)
                    {
                        case Top.Down:
                            m_result[m_result.Count - 1] = m_oGraphic.m_oSymbol.GetFieldData(nLastBar, m_nFieldDown);
                            break;
                        case Top.None:
                        case Top.Up:
                            m_result[m_result.Count - 1] = m_oGraphic.m_oSymbol.GetFieldData(nLastBar, m_nFieldUp);
                            break;
                    }

                    m_TopIndexes.Add(nLastBar);
                }


                // Only the last two segments are redrawn. For example, vertex indexes 0, 12, 30,
                // 41 (41 being provisional) give a start of 1, so the segments 12 to 30 and 30 to
                // 41 are recomputed. With only bar 0 and the provisional bar, the one segment from
                // 0 is drawn.
                int nFirstSegment;

                if (m_TopIndexes.Count == 2) 
                    nFirstSegment = 0; 
                else 
                    nFirstSegment = m_TopIndexes.Count - 3;

                // Appends only the entries that are new since the truncation above.
                for (int i = m_arIndicatorLines[0].m_arData.Count; i < m_result.Count; i++)
                    m_arIndicatorLines[0].m_arData.Add(m_result[i]);


                // Interpolates in the drawn line itself, because m_result still holds
                // float.MinValue gaps for the bars recomputed here.
                for (int i = nFirstSegment; i < m_TopIndexes.Count - 1; i++)
                {
                    LineEncriment(m_arIndicatorLines[0].m_arData, m_TopIndexes[i], m_TopIndexes[i + 1]);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged with its message and not rethrown, so the line may be left
                // partly updated until the next full CalculateData.
                Program.Log("Ошибка при попытке обновления ZigZag индикатора " + ex.Message);
            }
        }

        public override void ShowProperties()
        {
            // "F2" rounds to two decimals. A parameter such as 0.1234 shows as 0.12 and is stored
            // as 0.12 if the page is applied without editing it.
            oReversalParameterTextBox.Text = m_fReversalParameter.ToString("F2", m_oCulture);
            oSourceFieldUpComboBox.SelectedIndex = (int)m_nFieldUp;
            oSourceFieldDownComboBox.SelectedIndex = (int)m_nFieldDown;
            oMethodComboBox.SelectedIndex = (int)m_nMethod;
            oColorBox.BackColor = m_arIndicatorLines[0].m_oColor;
            oLineWidthUpDown.Text = m_arIndicatorLines[0].m_nWidth.ToString();
        }

        /// <summary>
        /// Invalid text in the reversal or width box makes Parse throw before any field is changed
        /// past that point; the boxes then show the stored values again.
        /// </summary>
        public override void OnApplyProperties(object sender, EventArgs e)
        {
            try
            {
                // The parsed value is not range-checked. In point mode a zero makes any strict
                // move past the reference price a reversal.
                m_fReversalParameter = float.Parse(oReversalParameterTextBox.Text, m_oCulture);
                m_nFieldDown = (SOURCE_FIELD)oSourceFieldDownComboBox.SelectedIndex;
                m_nFieldUp = (SOURCE_FIELD)oSourceFieldUpComboBox.SelectedIndex;
                m_nMethod = (ZIGZAG_METHOD)oMethodComboBox.SelectedIndex;
                // Only FormatException is caught. A width too large for int throws
                // OverflowException, which escapes this handler.
                m_arIndicatorLines[0].m_nWidth = int.Parse(oLineWidthUpDown.Text);
                m_arIndicatorLines[0].m_oColor = oColorBox.BackColor;
            }
            catch (FormatException)
            {
                ShowProperties();
            }

            // Runs even after a format error, so the line is always rebuilt from whatever settings
            // are now stored.
            CalculateData();
            m_oGraphic.m_oForm.UpdateGraphic();
        }
    } // end of CZigzagIndicator
}
