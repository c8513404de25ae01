/*
 * Computes a relative strength index line for a chart, with guide lines at 30 and 70, and edits
 * its settings on the indicator's properties page. CalculateData builds the whole series from the
 * symbol's bars, either as a plain sum of rises and falls over the period or as an exponentially
 * smoothed average seeded from such a sum, then optionally smooths the series with SMA, WMA or
 * EMA. It leaves the averages around the newest bar in two field pairs, which CalculateLastValue
 * uses to redo the newest bar or add a new one without a full pass. Both calculations read the
 * algorithm combo box as live state, and OnApplyProperties writes edited settings back and
 * recomputes everything.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BrameRo.Indicators
{
	/// <summary>
	/// Summary description for CRSIIndicator.
	/// </summary>
	internal class CRSIIndicator : CIndicator
	{
		#region Variables
		
		/// <summary>
		/// The member order matches the items of AlgoritmMetodFieldCombo, so a selected index is
		/// cast to and compared with these values directly: 0 is Simple, 1 is Exponent.
		/// </summary>
		enum ALGORITM_TYPE {
			Simple,
			Exponent
		}
		/// <summary>
		/// Only used to preselect the algorithm combo box when the page is built; the calculations
		/// read the combo box, not this field.
		/// </summary>
		private ALGORITM_TYPE m_Deafult_ALGORITM_TYPE=ALGORITM_TYPE.Exponent;

		/// <summary>
		/// Never assigned, so it holds the enum value 0 and the constructor selects the first
		/// smoothing item in MetodsFieldCombo.
		/// </summary>
		private MA_TYPE m_Deafult_MA_TYPE;
		/// <summary>
		/// Initial smoothing length written into MetodsFieldLevel; both calculations parse that
		/// text, not this field, so 1 is only the starting text.
		/// </summary>
		private int m_Deafult_MA_TYPE_level=1;


		/// <summary>
		/// Average rise and fall per bar that the next exponential step builds on. After
		/// CalculateData they describe the bars before the newest one, so CalculateLastValue can
		/// recompute that bar while its price changes.
		/// </summary>
		private float fSummUpBack=0;
		private float fSummDownBack=0;
		
		/// <summary>
		/// Bars per averaging window; also the number of placeholder values that pad the start of
		/// the series.
		/// </summary>
		private int m_nAverangingPeriod=14;

		
		/// <summary>
		/// Averages after the newest bar; CalculateLastValue copies them into the Back pair when a
		/// new bar has appeared and refreshes them after each exponential update.
		/// </summary>
		private float fSummDownBackLast;
		private float fSummUpBackLast;
		
		/// <summary>
		/// Price field read from each bar; set from SourceFieldCombo by its selected index.
		/// </summary>
		public SOURCE_FIELD m_nField=SOURCE_FIELD.CLOSE;
		
		//Свойства RSI
		private Label Signallabel;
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

		private ComboBox AlgoritmMetodFieldCombo;
		private ComboBox MetodsFieldCombo;
		private TextBox MetodsFieldLevel;
		#endregion

		#region CRSIIndicator
		/// <summary>
		/// Sets up one line with fixed guide levels at 30 and 70 and places the settings controls
		/// on the properties page; no values are computed here.
		/// </summary>
		public CRSIIndicator(CGraphic oGraphic):base("RSI", oGraphic, false)
		{
			m_arIndicatorLines.Add(new CIndicatorLine(this));
			m_arIndicatorLines[0].AddHorisontalLine(30);
			m_arIndicatorLines[0].AddHorisontalLine(70);
			m_arIndicatorLines[0].m_oHorisontalLinesColor = Color.Blue;
			
			m_nPrecisionDigits = 0;
			
			//Свойства RSI
			this.ColorBox2 = new System.Windows.Forms.PictureBox();
			this.ColorBox1 = new System.Windows.Forms.PictureBox();
			this.PeriodUpDown = new System.Windows.Forms.TextBox();
			this.WidthUpDown2 = new System.Windows.Forms.TextBox();
			this.WidthUpDown1 = new System.Windows.Forms.TextBox();
			this.Signallabel = new System.Windows.Forms.Label();
			this.Periodlabel = new System.Windows.Forms.Label();
			this.WidthLabel2 = new System.Windows.Forms.Label();
			this.ColorLabel2 = new System.Windows.Forms.Label();
			this.WidthLabel1 = new System.Windows.Forms.Label();
			this.ColorLabel1 = new System.Windows.Forms.Label();
			this.SourceFieldLabel = new System.Windows.Forms.Label();
			this.SourceFieldCombo = new System.Windows.Forms.ComboBox();
			this.AlgoritmMetodFieldCombo = new System.Windows.Forms.ComboBox();
			this.MetodsFieldCombo = new System.Windows.Forms.ComboBox();
			this.MetodsFieldLevel = new System.Windows.Forms.TextBox();
			Page.Controls.Add(this.ColorBox2);
			Page.Controls.Add(this.ColorBox1);
			Page.Controls.Add(this.PeriodUpDown);
			Page.Controls.Add(this.WidthUpDown2);
			Page.Controls.Add(this.WidthUpDown1);
			Page.Controls.Add(this.Signallabel);
			Page.Controls.Add(this.Periodlabel);
			Page.Controls.Add(this.WidthLabel2);
			Page.Controls.Add(this.ColorLabel2);
			Page.Controls.Add(this.WidthLabel1);
			Page.Controls.Add(this.ColorLabel1);
			Page.Controls.Add(this.SourceFieldLabel);
            Page.Controls.Add(this.SourceFieldCombo);
			Page.Controls.Add(this.AlgoritmMetodFieldCombo);
			Page.Controls.Add(this.MetodsFieldCombo);
			Page.Controls.Add(this.MetodsFieldLevel);
			//RSI
			this.ColorBox2.Location = new System.Drawing.Point(49, 133);
			this.ColorBox2.Name = "ColorBox2";
			this.ColorBox2.Size = new System.Drawing.Size(61, 20);
			this.ColorBox1.Location = new System.Drawing.Point(49, 75);
			this.ColorBox1.Name = "ColorBox1";
			this.ColorBox1.Size = new System.Drawing.Size(61, 20);
			this.PeriodUpDown.Location = new System.Drawing.Point(133, 16);
			this.PeriodUpDown.Name = "PeriodUpDown";
			this.PeriodUpDown.Size = new System.Drawing.Size(85, 22);
			this.PeriodUpDown.TabIndex = 9;
			this.WidthUpDown2.Location = new System.Drawing.Point(179, 132);
			this.WidthUpDown2.Name = "WidthUpDown2";
			this.WidthUpDown2.Size = new System.Drawing.Size(49, 22);
			this.WidthUpDown2.TabIndex = 9;
			this.WidthUpDown1.Location = new System.Drawing.Point(179, 75);
			this.WidthUpDown1.Name = "WidthUpDown1";
			this.WidthUpDown1.Size = new System.Drawing.Size(49, 22);
			this.WidthUpDown1.TabIndex = 9;
			this.Signallabel.Location = new System.Drawing.Point(7, 111);
			this.Signallabel.Name = "Signallabel";
			this.Signallabel.Size = new System.Drawing.Size(159, 17);
			this.Signallabel.Text = Program.m_oLocalization.sSignalLine;
			this.Periodlabel.Location = new System.Drawing.Point(14, 18);
			this.Periodlabel.Name = "Periodlabel";
			this.Periodlabel.Size = new System.Drawing.Size(110, 16);
			this.Periodlabel.Text = Program.m_oLocalization.sPeriod;
			this.WidthLabel2.Location = new System.Drawing.Point(115, 136);
			this.WidthLabel2.Name = "WidthLabel2";
			this.WidthLabel2.Size = new System.Drawing.Size(58, 17);
			this.WidthLabel2.Text = Program.m_oLocalization.sLineWidth;
			this.ColorLabel2.Location = new System.Drawing.Point(11, 136);
			this.ColorLabel2.Name = "ColorLabel2";
			this.ColorLabel2.Size = new System.Drawing.Size(34, 17);
			this.ColorLabel2.Text = Program.m_oLocalization.sColor;
			this.WidthLabel1.Location = new System.Drawing.Point(115, 77);
			this.WidthLabel1.Name = "WidthLabel1";
			this.WidthLabel1.Size = new System.Drawing.Size(58, 17);
			this.WidthLabel1.Text = Program.m_oLocalization.sLineWidth;
			this.ColorLabel1.Location = new System.Drawing.Point(11, 76);
			this.ColorLabel1.Name = "ColorLabel1";
			this.ColorLabel1.Size = new System.Drawing.Size(34, 17);
			this.ColorLabel1.Text = Program.m_oLocalization.sColor;
			//Добавляем на форму метод
			this.SourceFieldLabel.Location = new System.Drawing.Point(14, 44);
			this.SourceFieldLabel.Name = "SourceFieldLabel";
			this.SourceFieldLabel.Size = new System.Drawing.Size(51, 22);
			this.SourceFieldLabel.Text=Program.m_oLocalization.sSourceField;
			this.SourceFieldCombo.Items.Add("Open");
			this.SourceFieldCombo.Items.Add("High");
			this.SourceFieldCombo.Items.Add("Low");
			this.SourceFieldCombo.Items.Add("Close");
			this.SourceFieldCombo.Location = new System.Drawing.Point(118, 44);
			this.SourceFieldCombo.Name = "SourceFieldCombo";
			this.SourceFieldCombo.Size = new System.Drawing.Size(100, 22);
			this.SourceFieldCombo.TabIndex = 19;
			//Добавляем на форму свойства для остальных типаов
			this.AlgoritmMetodFieldCombo.Items.Add("Simple");
			this.AlgoritmMetodFieldCombo.Items.Add("Exponent");
			this.AlgoritmMetodFieldCombo.Location = new System.Drawing.Point(118, 154);
			this.AlgoritmMetodFieldCombo.Name = "AlgoritmMetodFieldCombo";
			this.AlgoritmMetodFieldCombo.Size = new System.Drawing.Size(100, 22);
			this.AlgoritmMetodFieldCombo.Visible=true;
			this.AlgoritmMetodFieldCombo.TabIndex = 20;
			// Index 1 selects Exponent, following the enum order.
			this.AlgoritmMetodFieldCombo.SelectedIndex = (int)m_Deafult_ALGORITM_TYPE;
			
			this.MetodsFieldCombo.Items.Add("SMA");
			this.MetodsFieldCombo.Items.Add("WMA");
			this.MetodsFieldCombo.Items.Add("EMA");
			this.MetodsFieldCombo.Location = new System.Drawing.Point(118, 184);
			this.MetodsFieldCombo.Name = "MetodsFieldCombo";
			this.MetodsFieldCombo.Size = new System.Drawing.Size(100, 22);
			this.MetodsFieldCombo.Visible=true;
			this.MetodsFieldCombo.TabIndex = 21;
			this.MetodsFieldCombo.SelectedIndex = (int)m_Deafult_MA_TYPE;
			
			this.MetodsFieldLevel.Location = new System.Drawing.Point(90, 184);
			this.MetodsFieldLevel.Text = m_Deafult_MA_TYPE_level.ToString();
			
			m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
		}
		#endregion
		
		#region CalculateData
		/// <summary>
		/// Функция вычисляет ВСЕ значения нужных линий индикатора. Вызывается при первом вызове
		/// индикатора или при изменении параметров индикатора.
		/// </summary>
		public override void CalculateData()
		{
			base.CalculateData();

			float fSummUp=0;
			float fSummDown=0;

			List<float> arValue=new List<float>();

			// Placeholders for the first bars, which have too little history for a value; the
			// smoothing step later runs over them along with the real values.
			for(int k=0; k<m_nAverangingPeriod; k++)
			{
				arValue.Add(float.MinValue);
			}

			// The user's choice is kept here because the loop below overwrites the combo box's
			// selection as its working mode switch and restores it from the second bar on.
			int nSelectedAlgorithm = AlgoritmMetodFieldCombo.SelectedIndex;
			fSummUpBack = 0;
			fSummDownBack = 0;
			// Set until the first exponential step, which must step back one bar; see below.
			bool bFirstExponentStep = true;
			// The averages before the newest bar, which the Back pair holds again at the end.
			float fSummUpPrev = 0;
			float fSummDownPrev = 0;

			// Walks from bar period+1 up to the last real bar, leaving out the empty candles
			// reserved at the right edge. With too few bars the loop does not run and only the
			// placeholders are added.
			for(int i=m_nAverangingPeriod+1; i<m_oGraphic.m_oSymbol.m_arData.Count - m_oGraphic.m_oSymbol.nFreeSpaceCandles; i++)
			{
				// The first bar is always computed with Simple, which gives the sums that seed the
				// exponential averages.
				if(i==m_nAverangingPeriod+1)
				{
					AlgoritmMetodFieldCombo.SelectedIndex = (int)ALGORITM_TYPE.Simple;
				}
				else
				{
					AlgoritmMetodFieldCombo.SelectedIndex = nSelectedAlgorithm;
				}

				switch(AlgoritmMetodFieldCombo.SelectedIndex)
				{
					case (int)ALGORITM_TYPE.Simple:
					// Sums rises and falls over the period changes ending at bar i-1; with period
					// 14 and i=15 these are the changes from bar 0 to bar 14.
					for(int j = i - m_nAverangingPeriod; j < i; j++)
					{
						
						float fPrice = m_oGraphic.m_oSymbol.GetFieldData(j, m_nField);
						float fPrevPrice = m_oGraphic.m_oSymbol.GetFieldData(j - 1, m_nField);

						if(fPrice > fPrevPrice)
							fSummUp += fPrice - fPrevPrice;
						else
							fSummDown += fPrevPrice - fPrice; 
					}
					// Nothing fell gives 100, with no division by zero. If nothing rose either,
					// the result is 0.
					// Example: up 6 and down 2 give 100-100/(1+3) = 75.
					arValue.Add(fSummDown==0 ? (fSummUp==0 ? 0 : 100) : 100-100/(1+fSummUp/fSummDown));

					// Only when Exponent is chosen does the simple sum become the seed, as the
					// per-bar average of rises and falls.
					if(nSelectedAlgorithm==(int)ALGORITM_TYPE.Exponent)
					{
						fSummUpBack=fSummUp/m_nAverangingPeriod;
						fSummDownBack=fSummDown/m_nAverangingPeriod;
					}

					break;
					////////////////////////////////////////////////////////////////////////
					case (int)ALGORITM_TYPE.Exponent:
					//если было присвоено значени EXPONENT(первый проход прошел)
					//то вертаем назад увеличение счетчика
					//снимаем флаг и двигаем назат вперед 
					if(bFirstExponentStep)
					{
						// The seed window ended at bar period, so stepping i back makes the first
						// exponential step process bar period+1, the first change not in the seed;
						// the loop's i++ then resumes normally.
						i--;
						bFirstExponentStep=false;
					}
					{
					float fPrice = m_oGraphic.m_oSymbol.GetFieldData(i, m_nField);
					float fPrevPrice =  m_oGraphic.m_oSymbol.GetFieldData(i-1, m_nField);
					// An unchanged price falls into the else branch with a zero fall, so both
					// averages just decay by (n-1)/n.
					if(fPrice > fPrevPrice)
					{
						// The side that moved gets (old*(n-1)+change)/n and the other decays by
						// (n-1)/n. Example with n=14, old up 1.0 and a rise of 0.28: up becomes
						// (13+0.28)/14 ≈ 0.949, and an old down of 0.5 becomes 0.5*13/14 ≈ 0.464.
						fSummUp=(fSummUpBack*(m_nAverangingPeriod-1)+(fPrice-fPrevPrice))/m_nAverangingPeriod;
						fSummDown=(1-(1/(float)m_nAverangingPeriod))*fSummDownBack;						
					}
					else
					{
						fSummUp=(1-(1/(float)m_nAverangingPeriod))*fSummUpBack;
						fSummDown=(fSummDownBack*(m_nAverangingPeriod-1)+(fPrevPrice-fPrice))/m_nAverangingPeriod;
					}

					arValue.Add(fSummDown==0 ? (fSummUp==0 ? 0 : 100) : 100-100/(1+fSummUp/fSummDown));

					// The averages entering this bar are kept before the Back pair advances, so
					// after the last bar they are the ones before the newest bar.
					fSummUpPrev=fSummUpBack;
					fSummDownPrev=fSummDownBack;
					fSummUpBack=fSummUp;
					fSummDownBack=fSummDown;
					}
					break;
				}

				// Reset so the next Simple window starts from zero; the exponential branch
				// overwrites both anyway.
				fSummUp=0;
				fSummDown=0;
			}

			//Все значения по RSI вычислены, теперь строим кривые в окошках
			switch(MetodsFieldCombo.SelectedIndex)
			{
				// A selection outside these three types leaves the series unsmoothed; the
				// smoothing length is parsed from MetodsFieldLevel on each call.
				case((int)MA_TYPE.SMA):
					arValue = CMathematics.SMA(arValue, int.Parse(MetodsFieldLevel.Text));
					break;
				case((int)MA_TYPE.WMA):
					arValue = CMathematics.WMA(arValue, int.Parse(MetodsFieldLevel.Text));
					break;
				case((int)MA_TYPE.EMA):
					arValue = CMathematics.EMA(arValue, int.Parse(MetodsFieldLevel.Text));
					break;
			}

			for(int i=0; i<arValue.Count; i++)
			{
				m_arIndicatorLines[0].m_arData.Add(arValue[i]);
			}

			// Snapshot for CalculateLastValue: the Last pair holds the averages after the newest
			// bar and the Back pair those before it. In Simple mode both stay 0.
			fSummUpBackLast = fSummUpBack;
			fSummDownBackLast = fSummDownBack;
			fSummUpBack = fSummUpPrev;
			fSummDownBack = fSummDownPrev;
		}
		#endregion

		#region CalculateLastValue
		/// <summary>
		/// функция вычисляет новое значение индикатора.
		/// </summary>
		public override void CalculateLastValue()
		{
			base.CalculateLastValue();

			try
			{
				// As many values as bars means the newest bar is being updated: its value is
				// dropped and recomputed from the Back pair, which still holds the averages before
				// it. Otherwise a new bar has appeared, and the averages after the old newest bar,
				// kept in the Last pair, become the base.
				if(this.m_arIndicatorLines[0].m_arData.Count == m_oGraphic.m_oSymbol.m_arData.Count)
						this.m_arIndicatorLines[0].m_arData.RemoveAt(this.m_arIndicatorLines[0].m_arData.Count - 1);
				else
				{
					fSummUpBack = fSummUpBackLast;
					fSummDownBack = fSummDownBackLast; 
				}

				float fSummUp=0;
				float fSummDown=0;
					
				List<float> arValue=new List<float>();

				float fPrice;
				float fPrevPrice;

				switch(AlgoritmMetodFieldCombo.SelectedIndex)
				{
					case (int)ALGORITM_TYPE.Simple:
						// Sums the changes over the last period bars, each against the bar before
						// it.
						for(int j = m_oGraphic.m_oSymbol.m_arData.Count - m_nAverangingPeriod; j < m_oGraphic.m_oSymbol.m_arData.Count; j++)
						{
							fPrice = m_oGraphic.m_oSymbol.GetFieldData(j, m_nField);
							fPrevPrice = m_oGraphic.m_oSymbol.GetFieldData(j - 1, m_nField);

							if(fPrice > fPrevPrice)
								fSummUp += fPrice - fPrevPrice;
							else
								fSummDown += fPrevPrice - fPrice;
						}
						arValue.Add(fSummDown==0 ? (fSummUp==0 ? 0 : 100) : 100-100/(1+fSummUp/fSummDown));
					break;
					case (int)ALGORITM_TYPE.Exponent:
						// Only the last change is needed, because the Back pair already holds the
						// averages up to the previous bar.
						fPrice = m_oGraphic.m_oSymbol.GetFieldData(m_oGraphic.m_oSymbol.m_arData.Count - 1, m_nField);
						fPrevPrice =  m_oGraphic.m_oSymbol.GetFieldData(m_oGraphic.m_oSymbol.m_arData.Count - 2, m_nField);
						
						if(fPrice > fPrevPrice)
						{
							fSummUp=(fSummUpBack*(m_nAverangingPeriod-1)+(fPrice-fPrevPrice))/m_nAverangingPeriod;
							fSummDown=(1-(1/(float)m_nAverangingPeriod))*fSummDownBack;						
						}
						else
						{
							fSummUp=(1-(1/(float)m_nAverangingPeriod))*fSummUpBack;
							fSummDown=(fSummDownBack*(m_nAverangingPeriod-1)+(fPrevPrice-fPrice))/m_nAverangingPeriod;
						}

						arValue.Add(fSummDown==0 ? (fSummUp==0 ? 0 : 100) : 100-100/(1+fSummUp/fSummDown));

						// Stored as the averages after the newest bar, ready to become the base if
						// the next call finds a new bar.
						fSummUpBackLast=fSummUp;
						fSummDownBackLast=fSummDown;
					
					break;
				}

				List<float>arSmoothWindow=new List<float>();
				// Collects the last period-1 stored values and appends the new raw value, giving a
				// window of period values; with period 14 that is 13 stored plus 1 new.
				for(int i=this.m_arIndicatorLines[0].m_arData.Count - m_nAverangingPeriod+1; i<this.m_arIndicatorLines[0].m_arData.Count; i++)
				{
					arSmoothWindow.Add((float)(this.m_arIndicatorLines[0].m_arData[i]));
				}
				arSmoothWindow.Add(arValue[0]);
				
				// The arguments select indices Count-level through Count-1 of the window; with 14
				// values and level 1 that is index 13 alone. The last element of the result
				// becomes the new line value.
				arValue=CMathematics.CalculateMA(arSmoothWindow,(MA_TYPE)MetodsFieldCombo.SelectedIndex, int.Parse(MetodsFieldLevel.Text), arSmoothWindow.Count - int.Parse(MetodsFieldLevel.Text), arSmoothWindow.Count - 1);
				this.m_arIndicatorLines[0].m_arData.Add(arValue[arValue.Count - 1]);
			}
			catch(Exception E)
			{
				// Any exception in the update is logged here instead of being passed to the
				// caller.
				Program.Log("Ошибка при попытке обновления RSI "+E.Message);
			}
		}
		#endregion
		
		#region ShowProperties
		/// <summary>
		/// Copies the current settings into the controls; OnApplyProperties also calls it to show
		/// the stored values again after a failed edit.
		/// </summary>
		public override void ShowProperties()
		{
			// The source field's numeric value is used as the combo index.
			SourceFieldCombo.SelectedIndex = (int)m_nField;
			PeriodUpDown.Text = m_nAverangingPeriod.ToString();

			ColorBox1.BackColor = m_arIndicatorLines[0].m_oColor;
			ColorBox2.BackColor = m_arIndicatorLines[0].m_oHorisontalLinesColor;
			
			WidthUpDown1.Text=m_arIndicatorLines[0].m_nWidth.ToString();
			WidthUpDown2.Text = m_arIndicatorLines[0].m_nHorisontalLinesWidth.ToString();
		}
		#endregion

		#region OnApplyProperties
		/// <summary>
		/// The text boxes must hold integers, or int.Parse throws, the values after it are not
		/// applied and the boxes show the stored values again. After that the whole series is
		/// recomputed and the chart redrawn.
		/// </summary>
		public override void OnApplyProperties(object sender, EventArgs e)
		{
			try
			{
				m_nAverangingPeriod=int.Parse(PeriodUpDown.Text);
				m_arIndicatorLines[0].m_nWidth = int.Parse(WidthUpDown1.Text);
				m_arIndicatorLines[0].m_oColor = ColorBox1.BackColor;
				m_arIndicatorLines[0].m_nHorisontalLinesWidth = int.Parse(WidthUpDown2.Text);
				m_arIndicatorLines[0].m_oHorisontalLinesColor = ColorBox2.BackColor;
				// Set last, so any parse failure above leaves the source field unchanged.
				m_nField=(SOURCE_FIELD)SourceFieldCombo.SelectedIndex;
			}
			catch (FormatException)
			{
				ShowProperties();
			}

			// Runs whether or not parsing succeeded, so the series is recomputed with whatever
			// settings were applied.
			CalculateData();

			m_oGraphic.m_oForm.UpdateGraphic();
		}
		#endregion
	}
}
