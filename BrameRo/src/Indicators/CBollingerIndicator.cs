/*
 * Computes Bollinger bands over the chart symbol's bars and edits their settings on a properties
 * page. It keeps three lines: index 0 is the upper band, index 1 the moving average and index 2
 * the lower band. CalculateData builds the lines for all bars, while CalculateLastValue recomputes
 * only the newest bar. ShowProperties copies the settings into the page controls.
 * OnApplyProperties parses them back, recalculates and redraws the chart. Throughout,
 * float.MinValue marks a missing value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Collections;

namespace BrameRo.Indicators
{
	/// <summary>
	/// Bolinger indicator. Child of CIndicator class.
	/// </summary>
	internal class CBollingerIndicator : CIndicator
	{
		private Label Periodlabel;
		private Label WidthLabel1;
		private Label ColorLabel1;
		private PictureBox ColorBox2;
		private PictureBox ColorBox1;
		private TextBox PeriodUpDown;
		private TextBox WidthUpDown2;
		private TextBox WidthUpDown1;
		private Label WidthLabel2;
		private Label ColorLabel2;
		private ComboBox SourceFieldCombo;
		private Label SourceFieldLabel;
		private ComboBox TypeCombo;
		private Label TypeLabel;
		private TextBox BolingerWidthTextBox;

		private PictureBox ColorBox3;
		private TextBox WidthUpDown3;
		private Label BolingerWidthLabel;
		private Label WidthLabel3;
		private Label ColorLabel3;
		/// <summary>
		/// Fixed to en-US so the width is printed and parsed with a dot as the decimal separator,
		/// whatever the device culture, matching the default text "2.5".
		/// </summary>
		private CultureInfo m_oCulture = new CultureInfo("en-US");

		/// <summary>
		/// Cast to and from TypeCombo's selected index, so the enum order must match the SMA, WMA,
		/// EMA item order.
		/// </summary>
		public MA_TYPE m_nType;
		/// <summary>
		/// Cast to and from SourceFieldCombo's index, so the enum order must match the Open, High,
		/// Low, Close items.
		/// </summary>
		public SOURCE_FIELD m_nField = SOURCE_FIELD.CLOSE;
		/// <summary>
		/// The bar count used both for the average and for the deviation window.
		/// </summary>
		public int m_nPeriod = 20;
		/// <summary>
		/// Multiplier of the standard deviation that sets the distance of each band from the
		/// average.
		/// </summary>
		public float m_fWidth = 2.5f;
		
		/// <summary>
		/// Contructor overload method.
		/// </summary>
		/// <param name="oGraphic">Linked graphic object.</param>
		public CBollingerIndicator(CGraphic oGraphic) : base("Bollinger", oGraphic, true)
		{
			// The order of adding fixes the line roles: upper band, average, lower band. Every
			// later method addresses the lines by these indexes.
			m_arIndicatorLines.Add(new CIndicatorLine(this));
			m_arIndicatorLines.Add(new CIndicatorLine(this));
			m_arIndicatorLines.Add(new CIndicatorLine(this));

			m_arIndicatorLines[0].m_oColor = Color.Red;
			m_arIndicatorLines[1].m_oColor = Color.LightGreen;
			m_arIndicatorLines[2].m_oColor = Color.Red;
			
			SourceFieldCombo = new ComboBox();
            this.ColorBox2 = new PictureBox();
            this.ColorBox1 = new PictureBox();
            this.PeriodUpDown = new TextBox();
            this.WidthUpDown2 = new TextBox();
            this.WidthUpDown1 = new TextBox();
            this.Periodlabel = new Label();
            this.SourceFieldLabel = new Label();
            this.WidthLabel2 = new Label();
            this.ColorLabel2 = new Label();
            this.WidthLabel1 = new Label();
            this.ColorLabel1 = new Label();
            this.TypeLabel = new Label();
            this.TypeCombo = new ComboBox();
			
			this.ColorLabel3 = new Label();
            this.WidthLabel3 = new Label();
            this.WidthUpDown3 = new TextBox();
            this.ColorBox3 = new PictureBox();
			this.BolingerWidthLabel = new System.Windows.Forms.Label();
			this.BolingerWidthTextBox = new System.Windows.Forms.TextBox();
            
			Page.Controls.Add(this.BolingerWidthTextBox);
			Page.Controls.Add(this.TypeCombo);
            Page.Controls.Add(this.SourceFieldCombo);

            Page.Controls.Add(this.ColorBox3);
            Page.Controls.Add(this.ColorBox2);
            Page.Controls.Add(this.ColorBox1);
            Page.Controls.Add(this.PeriodUpDown);

            Page.Controls.Add(this.WidthUpDown3);
            Page.Controls.Add(this.WidthUpDown2);
            Page.Controls.Add(this.WidthUpDown1);
			Page.Controls.Add(this.BolingerWidthLabel);
            Page.Controls.Add(this.Periodlabel);
            Page.Controls.Add(this.TypeLabel);

			Page.Controls.Add(this.WidthLabel3);
            Page.Controls.Add(this.SourceFieldLabel);
            Page.Controls.Add(this.ColorLabel3);
            Page.Controls.Add(this.WidthLabel2);
            Page.Controls.Add(this.ColorLabel2);
            Page.Controls.Add(this.WidthLabel1);
            Page.Controls.Add(this.ColorLabel1);

			// The item order matters because the selected index is cast straight to SOURCE_FIELD.
			this.SourceFieldCombo.Items.Add("Open");
			this.SourceFieldCombo.Items.Add("High");
			this.SourceFieldCombo.Items.Add("Low");
			this.SourceFieldCombo.Items.Add("Close");

			this.SourceFieldCombo.Location = new System.Drawing.Point(118, 66);
			this.SourceFieldCombo.Name = "SourceFieldCombo";
			this.SourceFieldCombo.Size = new System.Drawing.Size(100, 22);
			this.SourceFieldCombo.TabIndex = 19;

            this.ColorBox2.Location = new Point(49, 144);
            this.ColorBox2.Name = "ColorBox2";
            this.ColorBox2.Size = new Size(61, 20);
            
            this.ColorBox1.Location = new Point(49, 119);
            this.ColorBox1.Name = "ColorBox1";
            this.ColorBox1.Size = new Size(61, 20);
            
            this.PeriodUpDown.Location = new Point(133, 11);
            this.PeriodUpDown.Name = "PeriodUpDown";
            this.PeriodUpDown.Size = new Size(85, 22);
            this.PeriodUpDown.TabIndex = 9;
            
            this.WidthUpDown2.Location = new Point(179, 143);
            this.WidthUpDown2.Name = "WidthUpDown2";
            this.WidthUpDown2.Size = new Size(49, 22);
            this.WidthUpDown2.TabIndex = 9;
            
            this.WidthUpDown1.Location = new Point(179, 119);
            this.WidthUpDown1.Name = "WidthUpDown1";
            this.WidthUpDown1.Size = new Size(49, 22);
            this.WidthUpDown1.TabIndex = 9;

            this.Periodlabel.Location = new Point(14, 13);
            this.Periodlabel.Name = "Periodlabel";
            this.Periodlabel.Size = new Size(110, 16);
            this.Periodlabel.Text = Program.m_oLocalization.sPeriod;

			this.SourceFieldLabel.Location = new System.Drawing.Point(14, 66);
			this.SourceFieldLabel.Name = "SourceFieldLabel";
			this.SourceFieldLabel.Size = new System.Drawing.Size(51, 22);
			this.SourceFieldLabel.Text = Program.m_oLocalization.sSourceField;

            this.WidthLabel2.Location = new Point(115, 147);
            this.WidthLabel2.Name = "WidthLabel2";
            this.WidthLabel2.Size = new Size(58, 17);
            this.WidthLabel2.Text = Program.m_oLocalization.sLineWidth;

            this.ColorLabel2.Location = new Point(11, 147);
            this.ColorLabel2.Name = "ColorLabel2";
            this.ColorLabel2.Size = new Size(34, 17);
            this.ColorLabel2.Text = Program.m_oLocalization.sColor;
            
            this.WidthLabel1.Location = new Point(115, 121);
            this.WidthLabel1.Name = "WidthLabel1";
            this.WidthLabel1.Size = new Size(58, 17);
            this.WidthLabel1.Text = Program.m_oLocalization.sLineWidth;

            this.ColorLabel1.Location = new Point(11, 120);
            this.ColorLabel1.Name = "ColorLabel1";
            this.ColorLabel1.Size = new Size(34, 17);
            this.ColorLabel1.Text = Program.m_oLocalization.sColor;

            this.TypeCombo.Items.Add("SMA");
            this.TypeCombo.Items.Add("WMA");
            this.TypeCombo.Items.Add("EMA");
            
            this.TypeCombo.Location = new System.Drawing.Point(118, 93);
            this.TypeCombo.Name = "TypeCombo";
            this.TypeCombo.Size = new System.Drawing.Size(100, 22);
            this.TypeCombo.TabIndex = 19;
            
			this.TypeLabel.Location = new System.Drawing.Point(14, 93);
            this.TypeLabel.Name = "TypeLabel";
            this.TypeLabel.Size = new System.Drawing.Size(51, 22);
            this.TypeLabel.Text = Program.m_oLocalization.sType;

            this.ColorLabel3.Location = new Point(11, 172);
            this.ColorLabel3.Name = "ColorLabel3";
            this.ColorLabel3.Size = new Size(34, 17);
            this.ColorLabel3.Text = Program.m_oLocalization.sColor;

            this.WidthLabel3.Location = new Point(115, 172);
            this.WidthLabel3.Name = "WidthLabel3";
            this.WidthLabel3.Size = new Size(58, 17);
            this.WidthLabel3.Text = Program.m_oLocalization.sLineWidth;

            this.WidthUpDown3.Location = new Point(179, 168);
            this.WidthUpDown3.Name = "WidthUpDown3";
            this.WidthUpDown3.Size = new Size(49, 22);
            this.WidthUpDown3.TabIndex = 9;

            this.ColorBox3.Location = new Point(49, 169);
            this.ColorBox3.Name = "ColorBox3";
            this.ColorBox3.Size = new Size(61, 20);

			this.BolingerWidthLabel.Location = new System.Drawing.Point(14, 40);
			this.BolingerWidthLabel.Name = "BolingerWidthLabel";
			this.BolingerWidthLabel.Size = new System.Drawing.Size(98, 20);
			// Unlike the other labels, this text is a fixed literal rather than a localization
			// string.
			this.BolingerWidthLabel.Text = "Ширина";

			this.BolingerWidthTextBox.Location = new System.Drawing.Point(118, 39);
			this.BolingerWidthTextBox.Name = "BolingerWidthTextBox";
			this.BolingerWidthTextBox.Size = new System.Drawing.Size(100, 21);
			this.BolingerWidthTextBox.TabIndex = 34;
			// Matches the default m_fWidth, so the page shows the real value before ShowProperties
			// runs.
			this.BolingerWidthTextBox.Text = "2.5";

            // Resumes layout of the properties form without forcing an immediate layout pass.
            m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
		}

		/// <summary>
		/// Calculate lines values.
		/// </summary>
		public override void CalculateData()
		{
			// The base calculation runs before the band values are appended here.
			base.CalculateData();

			CSymbol oSymbol = m_oGraphic.m_oSymbol;

			// The average line is filled only when the first bar's open is not the missing marker.
			if (((CCandle) oSymbol.m_arData[0]).fOpen!=float.MinValue)
				CMAIndicator.CalculateMAIndicator(oSymbol, m_nField, m_arIndicatorLines[1].m_arData, m_nType, m_nPeriod, 0);

			// Each bar whose field value is present appends one upper and one lower entry. Bars
			// with a missing value append nothing to the bands.
			for(int i=0;i<m_oGraphic.m_oSymbol.m_arData.Count;i++)
			{
				float fMAUp = float.MinValue;
				float fMADown = float.MinValue;

				float fData = m_oGraphic.m_oSymbol.GetFieldData(i, m_nField);

				if (fData!=float.MinValue)
				{
					float fMA = (float) m_arIndicatorLines[1].m_arData[i];
					// Both unbraced conditions must hold. A band is computed only once the index
					// reaches the period, so with period 20 the first band appears at index 20 and
					// earlier bars get float.MinValue.
					if (fMA!=float.MinValue)
					if (i>m_nPeriod-1)
					{
						// Standart deviation calculation
						float fDispersion = 0;
						// The deviation is measured around the average of bar i, over the field
						// values of bars i down to i − period + 1.
						for (int j=0;j<m_nPeriod;j++)
						{
							float fData1 = m_oGraphic.m_oSymbol.GetFieldData(i-j, m_nField);
							fDispersion+=(fData1-fMA)*(fData1-fMA);
						}
						// The sum is divided by the period itself, not the period minus one. For
						// example, values 1, 2, 3 with average 2 give a dispersion of 2 and a
						// deviation of sqrt(2/3) ≈ 0.816; a width of 2.5 then puts the bands at
						// about 2 ± 2.04.
						float fSD = (float) System.Math.Sqrt(fDispersion/m_nPeriod);
						
						fMAUp = fMA + m_fWidth*fSD;
						fMADown = fMA - m_fWidth*fSD;
					}
					
					m_arIndicatorLines[0].m_arData.Add(fMAUp);
					m_arIndicatorLines[2].m_arData.Add(fMADown);
				}
			}
		}

		/// <summary>
		/// Calculate last value for line value.
		/// </summary>
		public override void CalculateLastValue()
		{
			base.CalculateLastValue();

            try
            {
                CSymbol oSymbol = m_oGraphic.m_oSymbol;
                // When a line already covers every bar, the last bar is being updated rather than
                // added, so that line's last entry is dropped before being recomputed. A line the
                // base call emptied of its placeholders (fewer bars than the period) gets them back,
                // so each line again has one entry per earlier bar.
                for (int j = 0; j < m_arIndicatorLines.Count; j++)
                {
                    if (oSymbol.m_arData.Count == m_arIndicatorLines[j].m_arData.Count)
                        m_arIndicatorLines[j].m_arData.RemoveAt(m_arIndicatorLines[j].m_arData.Count - 1);
                    while (m_arIndicatorLines[j].m_arData.Count < oSymbol.m_arData.Count - 1)
                        m_arIndicatorLines[j].m_arData.Add(float.MinValue);
                }

                // Recomputes the average over all bars, as CalculateData does, so an exponential
                // average gets the same history and fewer bars than the period give no negative
                // start; any failure here is caught and logged below.
                ArrayList arMA = CMathematics.CalculateMA(oSymbol.m_arData, m_nField, m_nType, m_nPeriod, 0, oSymbol.m_arData.Count - 1);

                // After the loop, the average line holds one entry fewer than the bar count, so
                // this value lands at the last bar's index, which the next lines read back.
                m_arIndicatorLines[1].m_arData.Add((float)arMA[arMA.Count - 1]);

                float fMAUp = float.MinValue;
                float fMADown = float.MinValue;

                float fData = m_oGraphic.m_oSymbol.GetFieldData(m_oGraphic.m_oSymbol.m_arData.Count - 1, m_nField);
                float fMA = (float)m_arIndicatorLines[1].m_arData[m_oGraphic.m_oSymbol.m_arData.Count - 1];
                // Requiring more bars than the period is the same threshold CalculateData applies
                // when i is the last index.
                if (fMA != float.MinValue && m_oGraphic.m_oSymbol.m_arData.Count > m_nPeriod)
                {
                    // Standart deviation calculation
                    float fDispersion = 0;
                    for (int j = 0; j < m_nPeriod; j++)
                    {
                        float fData1 = m_oGraphic.m_oSymbol.GetFieldData(m_oGraphic.m_oSymbol.m_arData.Count - 1 - j, m_nField);
                        fDispersion += (fData1 - fMA) * (fData1 - fMA);
                    }
                    float fSD = (float)System.Math.Sqrt(fDispersion / m_nPeriod);

                    fMAUp = fMA + m_fWidth * fSD;
                    fMADown = fMA - m_fWidth * fSD;
                }

                // Appended even when still missing, so the band lines keep one entry per bar like
                // the average line.
                m_arIndicatorLines[0].m_arData.Add(fMAUp);
                m_arIndicatorLines[2].m_arData.Add(fMADown);
            }
            catch (Exception ex)
            {
                // The exception is logged with its message and not rethrown, so a failed update
                // leaves the chart running.
                Program.Log("Ошибка при попытке обновления индикатора Болинджера - " + ex.Message);
            }
		}
		
		/// <summary>
		/// Show properties for selected indicator.
		/// </summary>
		public override void ShowProperties()
		{
			// The enum values are cast to combo indexes, which relies on the same ordering used
			// when the settings are applied.
			PeriodUpDown.Text = m_nPeriod.ToString();
			TypeCombo.SelectedIndex = (int) m_nType;
			SourceFieldCombo.SelectedIndex = (int) m_nField;
			ColorBox1.BackColor = m_arIndicatorLines[0].m_oColor;
			ColorBox2.BackColor = m_arIndicatorLines[1].m_oColor;
			ColorBox3.BackColor = m_arIndicatorLines[2].m_oColor;
			WidthUpDown1.Text = m_arIndicatorLines[0].m_nWidth.ToString();
			WidthUpDown2.Text = m_arIndicatorLines[1].m_nWidth.ToString();
			WidthUpDown3.Text = m_arIndicatorLines[2].m_nWidth.ToString();
			// Formatted with the en-US culture so that OnApplyProperties can parse it back with
			// the same culture.
			BolingerWidthTextBox.Text = m_fWidth.ToString(m_oCulture);
		}
		
		/// <summary>
		/// Apply changed options for this indicator and recalculate.
		/// </summary>
		/// <param name="sender">Object that call this method.</param>
		/// <param name="e">Event arguments.</param>
		public override void OnApplyProperties(object sender, EventArgs e)
		{
			try
			{
				// The fields are assigned one after another. If a FormatException occurs partway,
				// the earlier fields keep their new values, the later ones stay unchanged, and
				// ShowProperties reloads the controls from the current settings. No other
				// exception type is caught here.
				m_nPeriod = int.Parse(PeriodUpDown.Text);
				m_nType = (MA_TYPE) TypeCombo.SelectedIndex;
				m_nField = (SOURCE_FIELD) SourceFieldCombo.SelectedIndex;
				m_arIndicatorLines[0].m_oColor = ColorBox1.BackColor;
				m_arIndicatorLines[1].m_oColor = ColorBox2.BackColor;
				m_arIndicatorLines[2].m_oColor = ColorBox3.BackColor;
				m_arIndicatorLines[0].m_nWidth = int.Parse(WidthUpDown1.Text);
				m_arIndicatorLines[1].m_nWidth = int.Parse(WidthUpDown2.Text);
				m_arIndicatorLines[2].m_nWidth = int.Parse(WidthUpDown3.Text);
				m_fWidth = float.Parse(BolingerWidthTextBox.Text, m_oCulture);
			}
			catch (FormatException)
			{
				ShowProperties();
			}
			// Recalculation and redraw run whether or not parsing succeeded, so the chart always
			// reflects the settings actually stored.
			CalculateData();
			m_oGraphic.m_oForm.UpdateGraphic();
		}
	}
}
