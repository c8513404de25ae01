/*
 * Computes a price channel, the highest high and lowest low over the last m_nAverangingPeriod
 * bars, and keeps them in two indicator lines. CalculateData builds both lines over the whole bar
 * list. CalculateLastValue appends entries for new bars and recomputes the final entry when no bar
 * was added. The constructor lays out a properties page that ShowProperties fills from the current
 * settings and OnApplyProperties reads back before recalculating and redrawing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrameRo.Indicators
{
 internal class CPriceChannelIndicator : CIndicator
  {
   public Label label2;
   public Label label4;
   public Label label5;
   public Label label6;
   public Label label7;
   public TextBox oAverangingPeriodUpDown;
   public TextBox oLineWidthUpDown1;
   public PictureBox oColorBox1;
   public TextBox oLineWidthUpDown2;
   public PictureBox oColorBox2;
   
   /// <summary>
   /// Window length in bars for the channel; 3 unless changed through the properties page.
   /// </summary>
   private int m_nAverangingPeriod=3;  

//--------------------------------------------
   public CPriceChannelIndicator(CGraphic oGraphic) : base("Price channel",oGraphic,true)
    {
     m_arIndicatorLines.Add(new CIndicatorLine(this));
     m_arIndicatorLines.Add(new CIndicatorLine(this));

     label2=new Label();
     label4=new Label();
     label5=new Label();
     label6=new Label();
     label7=new Label();
     oAverangingPeriodUpDown=new TextBox();
     oLineWidthUpDown1=new TextBox();
     oColorBox1=new PictureBox();
     oLineWidthUpDown2=new TextBox();
     oColorBox2=new PictureBox();

					  
     Page.Controls.Add(label2);
     Page.Controls.Add(label4);
     Page.Controls.Add(label5);
     Page.Controls.Add(label6);
     Page.Controls.Add(label7);
     Page.Controls.Add(oAverangingPeriodUpDown);
     Page.Controls.Add(oLineWidthUpDown1);
     Page.Controls.Add(oColorBox1);
     Page.Controls.Add(oLineWidthUpDown2);
     Page.Controls.Add(oColorBox2);

     // Labels sit in one column at x=17, 30 pixels apart, each facing the input box on its row at
     // x=133 or 134.
     label2.Location=new Point(17,20);
     label2.Size=new Size(110,20);
     label2.Text=Program.m_oLocalization.sAverangingPeriod;

     label4.Location=new Point(17,50);
     label4.Size=new Size(110,20);
     label4.Text=Program.m_oLocalization.sColor;
     
     label5.Location=new Point(17,80);
     label5.Size=new Size(110,20);
     label5.Text=Program.m_oLocalization.sLineWidth;

     label6.Location=new Point(17,110);
     label6.Size=new Size(110,20);
     label6.Text=Program.m_oLocalization.sColor;
     
     label7.Location=new Point(17,140);
     label7.Size=new Size(110,20);
     label7.Text=Program.m_oLocalization.sLineWidth;

     oAverangingPeriodUpDown.Location=new Point(133,17);
     oAverangingPeriodUpDown.Size=new Size(81,22);

     oColorBox1.Location=new Point(134,47);
     oColorBox1.Size=new Size(80,22);

     oLineWidthUpDown1.Location=new Point(133,77);
     oLineWidthUpDown1.Size=new Size(81,22);

     oColorBox2.Location=new Point(134,107);
     oColorBox2.Size=new Size(80,22);

     oLineWidthUpDown2.Location=new Point(133,137);
     oLineWidthUpDown2.Size=new Size(81,22);

     m_oGraphic.m_oPropertiesForm.ResumeLayout(false);
    }

//--------------------------------------------
   public override void CalculateData()
	{
     base.CalculateData();
     // With fewer bars than the period, nothing is computed and the lines stay empty.
     if(m_oGraphic.m_oSymbol.m_arData.Count<m_nAverangingPeriod)return;

     for(int i=0;i<m_oGraphic.m_oSymbol.m_arData.Count;i++)
      {
       // Bars whose open equals float.MinValue get no entry, so the lines then hold fewer values
       // than there are bars.
       if(m_oGraphic.m_oSymbol.GetFieldData(i,SOURCE_FIELD.OPEN)!=float.MinValue)
        {
         float fHigh=float.MinValue;
         float fLow=float.MinValue;
         float fHighest=float.MinValue;
         float fLowest=float.MaxValue;
         // Until a full window exists, both lines get float.MinValue as a placeholder; with a
         // period of 3, bars 0 and 1 receive it.
         if(i>=m_nAverangingPeriod-1)
          {
           // Walks back from bar i over the window; for i=5 and period 3 it reads bars 5, 4 and 3,
           // keeping the largest high and smallest low.
           for(int j=0;j<m_nAverangingPeriod;j++)
             { 
              float fBarHigh =m_oGraphic.m_oSymbol.GetFieldData(i-j,SOURCE_FIELD.HIGH);
              float fBarLow =m_oGraphic.m_oSymbol.GetFieldData(i-j,SOURCE_FIELD.LOW);
              if(fBarHigh> fHighest) fHighest = fBarHigh ;
              if(fBarLow < fLowest)fLowest = fBarLow ;
             }
		   fHigh  = fHighest;
		   fLow = fLowest ;
          }
         m_arIndicatorLines[0].m_arData.Add(fHigh);
         m_arIndicatorLines[1].m_arData.Add(fLow); 
        } 
      }
    }


//--------------------------------------------
   public override void CalculateLastValue()
    {
     base.CalculateLastValue();
	  // Exceptions are logged instead of propagated, so a failed update leaves the lines as far as
	  // they got.
	  try { 
     if(m_oGraphic.m_oSymbol.m_arData.Count<m_nAverangingPeriod)return;
     
     // Equal counts mean no bar was added since the last pass, so each line's final entry is
     // dropped and recomputed from the latest bar data.
     if(m_oGraphic.m_oSymbol.m_arData.Count==m_arIndicatorLines[0].m_arData.Count )						// обновление последнего значения 
      {
       m_arIndicatorLines[0].m_arData.RemoveAt(m_arIndicatorLines[0].m_arData.Count-1);			//	high
       m_arIndicatorLines[1].m_arData.RemoveAt(m_arIndicatorLines[1].m_arData.Count-1);			//  low
      }

     // Starts at the first bar with no entry: the last bar after the removal above, otherwise
     // every newly added bar.
     for(int i=m_arIndicatorLines[0].m_arData.Count;i<m_oGraphic.m_oSymbol.m_arData.Count;i++)
        {
         float fHigh=float.MinValue;
         float fLow=float.MinValue;
		 float fHighest=float.MinValue;
         float fLowest=float.MaxValue;
         if(i>=m_nAverangingPeriod-1)
          {
           for(int j=0;j<m_nAverangingPeriod;j++)
            { 
             float fBarHigh =m_oGraphic.m_oSymbol.GetFieldData(i-j,SOURCE_FIELD.HIGH);
             float fBarLow =m_oGraphic.m_oSymbol.GetFieldData(i-j,SOURCE_FIELD.LOW);
             if(fBarHigh> fHighest) fHighest = fBarHigh ;
             if(fBarLow < fLowest)fLowest = fBarLow ;
            }
           fHigh  = fHighest;
		   fLow = fLowest ;
          }
         m_arIndicatorLines[0].m_arData.Add(fHigh);
         m_arIndicatorLines[1].m_arData.Add(fLow);
        }
	   } 
  	 catch(Exception eX) {Program.Log("Ошибка при попытке обновления PriceChannal "+ eX.Message);} 
    }

//--------------------------------------------
   public override void ShowProperties()
    {
     oAverangingPeriodUpDown.Text=m_nAverangingPeriod.ToString();

     oColorBox1.BackColor=m_arIndicatorLines[0].m_oColor;
     oLineWidthUpDown1.Text=m_arIndicatorLines[0].m_nWidth.ToString();

     oColorBox2.BackColor=m_arIndicatorLines[1].m_oColor;
     oLineWidthUpDown2.Text=m_arIndicatorLines[1].m_nWidth.ToString();
    } 
   
//--------------------------------------------
   public override void OnApplyProperties(Object sender,EventArgs e)
    {
     try
     {
         // A non-numeric entry raises FormatException at that field: settings parsed before it
         // stay applied, later ones are skipped, and the boxes are refilled from the current
         // values.
         m_nAverangingPeriod=int.Parse(oAverangingPeriodUpDown.Text);

         m_arIndicatorLines[0].m_nWidth=int.Parse(oLineWidthUpDown1.Text);
         m_arIndicatorLines[0].m_oColor=oColorBox1.BackColor;

         m_arIndicatorLines[1].m_nWidth=int.Parse(oLineWidthUpDown2.Text);
         m_arIndicatorLines[1].m_oColor=oColorBox2.BackColor;
     }
     catch (FormatException)
     {
         ShowProperties();
     }

     // Rebuilds from all bars so a new period affects the whole history, then redraws the chart.
     CalculateData();

     m_oGraphic.m_oForm.UpdateGraphic();
    }  
  }
}
