/*
 * Draws one data series of an indicator into a given rectangle, either as a connected line or as
 * vertical bars, together with horizontal level lines across the full width. Missing points are
 * stored as float.MinValue and are skipped. The vertical range is shared through the parent
 * indicator, or through the chart when the indicator sits in the price area. UpdateLocalMinMax
 * starts from that stored range, widens it with the visible values and levels, and writes it back,
 * so the lines on one area end up with a common range. Draw only reads that range, so the range
 * should be updated for all lines before any of them is drawn.
 */
using System;
using System.Collections.Generic;
using System.Net .Sockets;
using System.Windows.Forms ;
using System.Drawing .Drawing2D ;
using System.Drawing ;

namespace BrameRo
{
    public class CIndicatorLine
    {
        CIndicator							m_oIndicator;			// Родительский индикатор

        /// <summary>
        /// Boxed floats indexed by the chart's bar index, with float.MinValue meaning no value; an
        /// element of another type fails the (float) cast, and that failure is caught for that
        /// point alone.
        /// </summary>
        public System.Collections.ArrayList m_arData;    // массив данных


        /// <summary>
        /// Levels are drawn across the whole width and also widen the range in UpdateLocalMinMax,
        /// so they stay visible.
        /// </summary>
        private System.Collections.ArrayList m_arHorisontalLines; //массив горизонтальных линий

        public float						m_fLocalMin; // минимум в видимой области
        public float						m_fLocalMax; // максимум в видимой области
        public Color						m_oColor = Color.Red; // Цвет графика индикатора
        public Color						m_oHorisontalLinesColor = Color.Red; // Цвет горизонтальных линий
        public DashStyle					m_nLineStyle;									// Стиль линии
        public int						m_nHorisontalLinesWidth = 1;							// Толщина линии
        public int						m_nWidth = 1;											// Толщина линии
        public LINE_TYPE					m_nLineType;											// Тип линии

        public CIndicatorLine(CIndicator oIndicator)
        {
            m_arData = new System.Collections.ArrayList();
            m_arHorisontalLines  = new System.Collections.ArrayList();
            m_oIndicator = oIndicator;
            // Starts as an inverted range so that the first real value replaces both ends.
            m_fLocalMin=float.MaxValue;
            m_fLocalMax = float.MinValue;
        }

        public void Draw(Graphics g, Rectangle r)
        {
            if (m_arData.Count > 0)
            {
                // The visible window (first bar index and bar count) comes from the chart and may
                // reach past the end of the data.
                int	nStartIndex = m_oIndicator.m_oGraphic.m_nStartIndex;
                int	nScreenDataPoints = m_oIndicator.m_oGraphic.m_nScreenDataPoints;

                if (m_oIndicator.m_bSymbolArea == true) 
                {
                    m_fLocalMin = m_oIndicator.m_oGraphic.m_fLocalMin;	 
                    m_fLocalMax = m_oIndicator.m_oGraphic.m_fLocalMax;
                }
                else 
                {
                    m_fLocalMin = m_oIndicator.m_fLocalMin;
                    m_fLocalMax = m_oIndicator.m_fLocalMax;
                }

                // Pixels per value unit. The indicator's own range is never flat (CIndicator pads it),
                // while the shared price range comes from the chart.
                float fYRatio = r.Height / (m_fLocalMax - m_fLocalMin);
                Pen pen=new Pen  (m_oColor );
                pen.Width = (float) m_nWidth;
                pen.DashStyle =m_nLineStyle ;

                // Each bar slot is r.Width / nScreenDataPoints wide, and points sit about half of
                // 90% of a slot in from its left edge; e.g. a width of 500 and 50 points gives 10
                // px slots and a 4 px offset (4.5 truncated), so the fourth visible bar is drawn
                // at r.X + 34.
                float fStepWidth = r.Width * 0.9F / nScreenDataPoints;

                for (int nIndex = nStartIndex; nIndex < nScreenDataPoints + nStartIndex; nIndex++)
                {
                    try
                    {
                        switch (m_nLineType)
                        {
                            case LINE_TYPE.LINE:
                                // A segment needs a previous point, so index 0 and indices past
                                // the data are skipped; continue goes on to the next index of the
                                // loop.
                                if (nIndex < 1 || nIndex>m_arData.Count -1) continue;
                                
                                float fData = (float) m_arData[nIndex];
                                float fPrevData = (float) m_arData[nIndex - 1];
                             
                                int nPrevIndex = nIndex - 1;

                                if (fData != float.MinValue)
                                {
                                    // Bridges a gap by searching backwards for the last present
                                    // value. For example, with [5, Min, Min, 8] the point at index
                                    // 3 is joined to index 0; if no earlier value exists, nothing
                                    // is drawn.
                                    if (fPrevData == float.MinValue)
                                    {
                                        for (int i = nIndex - 1; i >= 0; --i)
                                        {
                                            fPrevData = (float)m_arData[i];
                                            if (fPrevData != float.MinValue)
                                            {
                                                nPrevIndex = i;
                                                break;
                                            }
                                        }
                                    }
                                    if (fPrevData != float.MinValue)
                                    {
                                        int nX1 = (int)(0.5F * fStepWidth) + r.X + r.Width * (nIndex - nStartIndex) / nScreenDataPoints;
                                        int nX2 = (int)(0.5F * fStepWidth) + r.X + r.Width * (nPrevIndex - nStartIndex) / nScreenDataPoints;
                                        // The value maps linearly from the bottom; with a height
                                        // of 100 and a range of 10..30 the ratio is 5, so a value
                                        // of 20 lands 50 px above r.Bottom.
                                        int nY1 = r.Bottom - (int)(fYRatio * (fData - m_fLocalMin));
                                        int nY2 = r.Bottom - (int)(fYRatio * (fPrevData - m_fLocalMin));
                                        g.DrawLine(pen, nX1, nY1, nX2, nY2);
                                    }
                                }

                                break;
                            case LINE_TYPE.HISTOGRAM:
                                if (nIndex<0 || nIndex>m_arData.Count -1) continue;
                                
                                float fValue =(float) m_arData[nIndex];

                                if (fValue != float.MinValue)
                                {
                                    int nX = (int)(0.5F * fStepWidth) + r.X + r.Width * (nIndex - nStartIndex) / nScreenDataPoints;
                                    int nTop = r.Bottom - (int)(fYRatio * (fValue - m_fLocalMin));
                                    // The bar base is where the value 0 falls (r.Bottom - ratio *
                                    // (0 - min)), so bars grow up or down from the zero level;
                                    // with min -10 and ratio 5 the base is 50 px above r.Bottom.
                                    int nBottom = r.Bottom + (int)(fYRatio * m_fLocalMin);
                                  
                                    g.DrawLine(pen, nX, nTop, nX, nBottom);
                                   
                                }
                                break;
                        }
                    }
                    catch (System.Collections.Generic.KeyNotFoundException) { }
                    catch (System.Exception e) 
                    { 
                        Program.ExceptionMessage(e); 
                    }
                }
                Pen oHorisontalLinesPen = new Pen(m_oHorisontalLinesColor);
                oHorisontalLinesPen.Width = (float)m_nHorisontalLinesWidth;
                foreach (float fLevel in m_arHorisontalLines)
                {
                    int nY = r.Bottom - (int)(fYRatio * (fLevel - m_fLocalMin));
                    g.DrawLine(oHorisontalLinesPen, r.Left, nY, r.Right, nY);
                }
                // Both pens are disposed here because they are created anew on every call.
                pen.Dispose();
                oHorisontalLinesPen.Dispose();
            }
        }

        /// <summary>
        /// Levels are appended without a duplicate check, and the code offers no way to remove
        /// them.
        /// </summary>
        public void AddHorisontalLine(float fData)//добавление горизонтальной линии
        {
            m_arHorisontalLines.Add(fData);
        }

        /// <summary>
        /// Recomputes the visible range and publishes it to the shared owner. It only widens the
        /// stored range and never narrows it, so values that scroll out of view keep the range wide
        /// until the owner resets it.
        /// </summary>
        public void UpdateLocalMinMax()
        {
            if (m_arData.Count == 0) return;

            int nStartIndex = m_oIndicator.m_oGraphic.m_nStartIndex;
            int nScreenDataPoints = m_oIndicator.m_oGraphic.m_nScreenDataPoints;
            if (m_oIndicator.m_bSymbolArea == true)
            {
                m_fLocalMin = m_oIndicator.m_oGraphic.m_fLocalMin;
                m_fLocalMax = m_oIndicator.m_oGraphic.m_fLocalMax;
            }
            else
            {
                m_fLocalMin = m_oIndicator.m_fLocalMin;
                m_fLocalMax = m_oIndicator.m_fLocalMax;
            }

            for (int nIndex = nStartIndex; nIndex < nScreenDataPoints + nStartIndex; nIndex++)
            {
                try
                {
                    // Window indices outside the data are ignored, since the window may extend
                    // past either end of it.
                    if (nIndex < 0 || nIndex > m_arData.Count - 1) continue;

                    float fData = (float)m_arData[nIndex];
                    if (fData != float.MinValue)
                    {
                        if (fData < m_fLocalMin) m_fLocalMin = fData;
                        if (fData > m_fLocalMax) m_fLocalMax = fData;
                    }
                }
                catch (System.Collections.Generic.KeyNotFoundException) { }
                catch (System.Exception e)
                {
                    Program.ExceptionMessage(e);
                }
            }

            foreach (float fLevel in m_arHorisontalLines)
            {
                if (fLevel < m_fLocalMin) m_fLocalMin = fLevel;
                if (fLevel > m_fLocalMax) m_fLocalMax = fLevel;
            }
            


            // Writes the range back to the same owner it was read from, so the next line on this
            // area starts from the widened range.
            if (m_oIndicator.m_bSymbolArea == true)
            {
                m_oIndicator.m_oGraphic.m_fLocalMin = m_fLocalMin;
                m_oIndicator.m_oGraphic.m_fLocalMax = m_fLocalMax;
            }
            else
            {
                m_oIndicator.m_fLocalMin = m_fLocalMin;
                m_oIndicator.m_fLocalMax = m_fLocalMax;
            }
        }
    }
}
