/*
 * Draws a price chart for one symbol into an off-screen bitmap and handles the mouse, menu and
 * property actions that change it. Update builds the picture in a fixed order: caption, scroll
 * bar, price scale (which first recomputes the visible price range), time scale, then candles,
 * bars or a close line, then each indicator, either over the price area or in its own pane stacked
 * below. OnPaint only copies that bitmap to the screen. The visible window is m_nStartIndex plus
 * m_nScreenDataPoints candles; drawing, scrolling, zooming and clicks all use it. A mouse press
 * picks one of three drags (the price/first-pane separator, a separator between panes, or
 * panning); mouse move carries it out and mouse up ends it. Symbol changes, ticks and property
 * changes reload data or recalculate indicators before asking the form to redraw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BrameRo.Indicators;

namespace BrameRo
{
    /// <summary>
    /// One instance owns the bitmap, the current symbol and the indicator list. The constructor
    /// appends its entries to the form's graphic menu, so each instance created adds another copy
    /// of those entries.
    /// </summary>
    public class CGraphic
    {
        /// <summary>
        /// Chooses candle, bar or line drawing in Update. It is read from the config at
        /// construction and written back to it by ApplyProperties.
        /// </summary>
        public SHOW_TYPE m_nShowType;

        /// <summary>
        /// One for the price area plus one for each indicator drawn in its own pane.
        /// UpdateLocalMinMax recounts it only when the series has data, and OnMouseDown only allows
        /// the price-area separator drag when it is above one.
        /// </summary>
        public int m_nAreaCount = 1;
        /// <summary>
        /// Set by OnMouseDown when a press lands within 5 px of the price area's bottom edge. While
        /// it is set, OnMouseMove moves height between the price area and the first separate pane;
        /// OnMouseUp clears it.
        /// </summary>
        private bool m_bSymbolAreaHeightChange;
        /// <summary>
        /// 1-based number of the pane separator being dragged, counted from the top of the pane
        /// stack; 0 means no such drag. OnMouseDown sets it, OnMouseMove uses it and OnMouseUp
        /// resets it to 0.
        /// </summary>
        private int m_nIndicatorAreaHeightChangeNumber;

        public int m_nSetControlPoints = 0;
        /// <summary>
        /// Update recomputes this only while there are no indicators; otherwise it keeps the value
        /// left by separator drags and DeleteIndicator.
        /// </summary>
        public int m_nSymbolAreaHeight;  // Height of the chart area without caption and scroll bar 
        
        /// <summary>
        /// Chart rectangle in bitmap coordinates. The bitmap is created with its width and height,
        /// and all layout, hit testing and the scroll bar are measured from it.
        /// </summary>
        Rectangle m_rect;
        Bitmap m_bitmap;
        /// <summary>
        /// Current series. Its m_arData list is indexed by candle position and is cast to CCandle
        /// everywhere it is read.
        /// </summary>
        public CSymbol m_oSymbol;

        /// <summary>
        /// Number of candle slots across the window. ZoomIn keeps it at 5 or more; ZoomOut keeps it
        /// at 200 or less and no larger than the candle count.
        /// </summary>
        public int m_nScreenDataPoints;
        /// <summary>
        /// Index of the leftmost visible candle. Scroll, the scroll-bar click and ShowNewestCandles
        /// clamp it to the range 0 to Count minus m_nScreenDataPoints.
        /// </summary>
        public int m_nStartIndex;

        /// <summary>
        /// Up candles and bars use m_oColorUp and down ones m_oColorDown; line mode draws with the
        /// down pen whatever the direction. ApplyProperties replaces both from the properties form.
        /// </summary>
        public Color m_oColorUp = Color.Blue;
        public Color m_oColorDown = Color.Black;

        /// <summary>
        /// Width of the price-label column returned by DrawDataScale during Update. OnMouseDown
        /// reuses the value from the last redraw to rebuild the same layout rectangles.
        /// </summary>
        public int nRightScaleWidth;

        public MainForm m_oForm;
        public List<CIndicator> m_arIndicators;
        /// <summary>
        /// Fixed en-US culture for price labels, so the decimal separator does not follow the
        /// machine's regional settings.
        /// </summary>
        System.Globalization.CultureInfo m_oCulture = new System.Globalization.CultureInfo("en-US");
        public GraphicPropertiesForm m_oPropertiesForm;

        /// <summary>
        /// Light grid shade. DrawDataScale derives a darker shade by subtracting 40 from each
        /// channel, which Color.FromArgb only accepts while every channel is at least 40.
        /// </summary>
        public Color m_gridColor = Color.FromArgb(200, 200, 200);

        /// <summary>
        /// Price range of the visible candles, padded by UpdateLocalMinMax. The MaxValue/MinValue
        /// pair, set here in the constructor and again at the start of each recount, means no
        /// candle with prices was found.
        /// </summary>
        public float m_fLocalMin;
        public float m_fLocalMax;

        /// <summary>
        /// Anchor of the current drag. OnMouseMove moves it to the mouse position after each step
        /// it applies, so each step uses only the movement since the last one.
        /// </summary>
        Point m_mouseDownLocation;
        private bool m_bMouseDown;
        /// <summary>
        /// Candle index last hit by a press. OnMouseDown redraws only when a press picks a
        /// different valid index.
        /// </summary>
        int m_nLastClickedIndex = 10;
        /// <summary>
        /// Pixel height kept at the bottom for the scroll bar. Presses below the chart height minus
        /// this value are treated as scroll-bar clicks.
        /// </summary>
        int m_nScrollBarHeight = 9;
        /// <summary>
        /// Both heights are set from the measured caption text in Update, so they are zero until
        /// the first redraw.
        /// </summary>
        int m_nCaptionHeight;
        int m_nTimeScaleHeight;

        SolidBrush m_blackBrush = new SolidBrush(Color.Black); 

        /// <summary>
        /// Builds the bitmap and menus and loads the symbol named in the config. The order matters:
        /// the symbol must be loaded before ShowNewestCandles reads its candle count, and
        /// m_nScreenDataPoints must be set before that call because the start index is the count
        /// minus it.
        /// </summary>
        public CGraphic(Rectangle rect, MainForm oForm)
        {
            m_oForm = oForm;
            m_mouseDownLocation = new Point(0, 0);
            // The bitmap is sized once from rect here; Update always draws into it at that size.
            m_bitmap = new Bitmap(rect.Width, rect.Height);
            m_rect = rect;
            m_arIndicators = new List<CIndicator>();
            m_oPropertiesForm = new GraphicPropertiesForm();
            m_oPropertiesForm.Hide();
            
            m_oSymbol = Program.GetSymbol(Program.m_config.GraphicsCurrentSymbolName, Program.m_config.GraphicsCurrentSymbolField, Program.m_config.GraphicsCurrentSymbolPeriod);
            // GetSymbol can return null for the saved name. The chart then falls back to a fixed
            // symbol, which is used without a further null check.
            if (m_oSymbol == null)
            {
                m_oSymbol = Program.GetSymbol("CHF", 'B', "H");
            }
            m_oSymbol.Load();
            // ShowNewestCandles below uses the candle count as it stands right after Load and this
            // request.
            m_oSymbol.RequestData(100);
            m_nShowType = Program.m_config.m_nShowType;

            m_nScreenDataPoints = 30;
            ShowNewestCandles();

            // Sentinels for an empty range; UpdateLocalMinMax replaces them once a visible candle
            // has prices.
            m_fLocalMin = Single.MaxValue;
            m_fLocalMax = Single.MinValue;

            m_bMouseDown = false;

            // Every entry goes onto the main form's graphic menu, and each handler is a method of
            // this instance.
            MenuItem oItem = new MenuItem();
            oItem.Text = Program.m_oLocalization.sZoomIn;
            oItem.Click += new EventHandler(OnZoomIn);
            m_oForm.m_oGraphicMenuItem.MenuItems.Add(oItem);

            oItem = new MenuItem();
            oItem.Text = Program.m_oLocalization.sZoomOut;
            oItem.Click += new EventHandler(OnZoomOut);
            m_oForm.m_oGraphicMenuItem.MenuItems.Add(oItem);

            oItem = new MenuItem();         // Add indicator main menu item
            oItem.Text = Program.m_oLocalization.sAddIndicator;
            m_oForm.m_oGraphicMenuItem.MenuItems.Add(oItem);

            // The add-indicator submenu has four groups. Each indicator item's Click adds a new
            // instance of that indicator, so choosing one twice adds two.
            MenuItem oTrends = new MenuItem();
            oTrends.Text = Program.m_oLocalization.sTrendIndicators;
            oItem.MenuItems.Add(oTrends);
            MenuItem oIndicator = new MenuItem();
            oIndicator.Text = "Moving Average";
            oTrends.MenuItems.Add(oIndicator);
            oIndicator.Click += new EventHandler(OnAddMAIndicator);
            oIndicator = new MenuItem();
            oIndicator.Text = "Alligator";
            oTrends.MenuItems.Add(oIndicator);
            oIndicator.Click += new EventHandler(OnAddAlligatorIndicator);
            oIndicator = new MenuItem();
            oIndicator.Text = "Ichimoku";
            oTrends.MenuItems.Add(oIndicator);
            oIndicator.Click += new EventHandler(OnAddIchimokuIndicator);
            oIndicator = new MenuItem();
            oIndicator.Text = "RAVI";
            oTrends.MenuItems.Add(oIndicator);
            oIndicator.Click += new EventHandler(OnAddRAVIIndicator);
            oIndicator = new MenuItem();
            oIndicator.Text = "Fractal";
            oTrends.MenuItems.Add(oIndicator);
            oIndicator.Click += new EventHandler(OnAddFractalIndicator);
            MenuItem oOscillators = new MenuItem();
            oOscillators.Text = Program.m_oLocalization.sOscillators;
            oItem.MenuItems.Add(oOscillators);
            oIndicator = new MenuItem();
            oIndicator.Text = "MACD";
            oOscillators.MenuItems.Add(oIndicator);
            oIndicator.Click += new EventHandler(OnAddMACDIndicator);
            oIndicator = new MenuItem();
            oIndicator.Text = "MACD Histogram";
            oOscillators.MenuItems.Add(oIndicator);
            oIndicator.Click += new EventHandler(OnAddMACDHistoIndicator);
            oIndicator = new MenuItem();
            oIndicator.Text = "RSI";
            oOscillators.MenuItems.Add(oIndicator);
            oIndicator.Click += new EventHandler(OnAddRSIIndicator);
            oIndicator = new MenuItem();
            oIndicator.Text = "Stochastic";
            oOscillators.MenuItems.Add(oIndicator);
            oIndicator.Click += new EventHandler(OnAddStochasticIndicator);
            oIndicator = new MenuItem();
            oIndicator.Text = "Price Oscillator";
            oOscillators.MenuItems.Add(oIndicator);
            oIndicator.Click += new EventHandler(OnAddPriceOscillatorIndicator);
            oIndicator = new MenuItem();
            oIndicator.Text = "Momentum";
            oOscillators.MenuItems.Add(oIndicator);
            oIndicator.Click += new EventHandler(OnAddMomentumIndicator);
            MenuItem oIndicators = new MenuItem();
            oIndicators.Text = Program.m_oLocalization.sVolatilityIndicators;
            oItem.MenuItems.Add(oIndicators);
            oIndicator = new MenuItem();
            oIndicator.Text = "Bollinger";
            oIndicators.MenuItems.Add(oIndicator);
            oIndicator.Click += new EventHandler(OnAddBollingerIndicator);
            oIndicator = new MenuItem();
            oIndicator.Text = "Price Channel";
            oIndicators.MenuItems.Add(oIndicator);
            oIndicator.Click += new EventHandler(OnAddPriceChannelIndicator);
            MenuItem oOtherIndicators = new MenuItem();
            oOtherIndicators.Text = Program.m_oLocalization.sOtherIndicators;
            oItem.MenuItems.Add(oOtherIndicators);
            oIndicator = new MenuItem();
            oIndicator.Text = "Volume";
            oOtherIndicators.MenuItems.Add(oIndicator);
            oIndicator.Click += new EventHandler(OnAddVolumeIndicator);
            oIndicator = new MenuItem();
            oIndicator.Text = "ZigZag";
            oOtherIndicators.MenuItems.Add(oIndicator);
            oIndicator.Click += new EventHandler(OnAddZigzagIndicator);

            oItem = new MenuItem();
            oItem.Text = Program.m_oLocalization.sProperties;
            oItem.Click += new EventHandler(OnProperties);
            m_oForm.m_oGraphicMenuItem.MenuItems.Add(oItem);

        }

        /// <summary>
        /// Opens the window on the newest candles, or from index 0 when there are fewer. Called
        /// for a new series and when its history arrives.
        /// </summary>
        public void ShowNewestCandles()
        {
            // Example: 100 candles and 30 slots give start 70, showing candles 70 to 99. With 20
            // candles the result is -10, which is clamped to 0 below, and the last 10 slots stay
            // empty.
            m_nStartIndex = m_oSymbol.m_arData.Count - m_nScreenDataPoints;
            if (m_nStartIndex < 0)
            {
                m_nStartIndex = 0;
            }
        }

        /// <summary>
        /// Scans only the visible slots for the lowest low and highest high. It skips indices
        /// outside the list and candles whose open equals Single.MinValue. With no data at all it
        /// does nothing, and the previous range and m_nAreaCount stay unchanged.
        /// </summary>
        void UpdateLocalMinMax()
        {
          if (m_oSymbol.m_arData.Count > 0)
          {
                m_fLocalMin = Single.MaxValue;
                m_fLocalMax = Single.MinValue;

                // Out-of-range indices are skipped rather than ending the loop, so a window that
                // reaches past the last candle still scans the candles it has.
                for (int i = m_nStartIndex; i < m_nScreenDataPoints + m_nStartIndex; i++)
                {
                    try
                    {
                        if (i < 0 || i > m_oSymbol.m_arData.Count - 1)
                            continue;
                        CCandle oCandle = (CCandle)m_oSymbol.m_arData[i];
                        if (oCandle.fOpen != Single.MinValue)
                        {
                            if (oCandle.fLow < m_fLocalMin) m_fLocalMin = oCandle.fLow;
                            if (oCandle.fHigh > m_fLocalMax) m_fLocalMax = oCandle.fHigh;
                        }
                    }
                    // Sometimes crashes here with message: "The given key was not present in the dictionary." i don't know why.....
                    catch (KeyNotFoundException) { }
                    catch (Exception ex) { Program.ExceptionMessage(ex); }
                }
                // The top is widened first, so the bottom pad is computed from the already widened
                // range. Example: low 1.00 and high 2.00 give a top of 2.05, then a bottom of 1.00
                // minus 0.0525, which is 0.9475.
                if (m_fLocalMax != Single.MinValue && m_fLocalMin != Single.MaxValue)  // extend local min/max by 5% to bottom and top
                {
                    m_fLocalMax += ((m_fLocalMax - m_fLocalMin) * 0.05f);
                    m_fLocalMin -= ((m_fLocalMax - m_fLocalMin) * 0.05f);
                }

                // have to update local min max for indicators
                m_nAreaCount = 1;
                foreach (CIndicator oIndicator in m_arIndicators)
                {
                    if (oIndicator.m_bSymbolArea)
                    {
                        oIndicator.UpdateLocalMinMax();
                    }
                    else
                    {
                        m_nAreaCount++;
                    }
                }
          }
        }

        /// <summary>
        /// Draws the horizontal price grid with labels at the right edge and returns the width of
        /// the label column, which Update uses to narrow the candle area. It calls
        /// UpdateLocalMinMax first, so the range the candle drawing in Update uses comes from this
        /// call.
        /// </summary>
        int DrawDataScale(Graphics g)
        {
            UpdateLocalMinMax();

            int nWidth = 0;

            Font oFont = new Font("Tahoma", 7, FontStyle.Regular);
            SizeF size = g.MeasureString("00", oFont);

            // Smallest price step, taken from the instrument's number of decimal places; 4 places
            // give 0.0001.
            float minStep = (float)Math.Pow(10, -m_oSymbol.oInstrument.nPrecisionDigits);
            // Number of gaps that fit if each label takes its measured height plus 4 px. Example:
            // a 300 px area and labels 11 px high give 20.
            int nStepsCount = (int)(m_nSymbolAreaHeight / (size.Height + 4));
            // The grid is laid over the range shrunk by 2% at each end, so gridlines stay off the
            // very edges of the padded range.
            float addOffset = ((float)((m_fLocalMax - m_fLocalMin) * 0.02));
            float fMin = m_fLocalMin + addOffset;
            float fMax = m_fLocalMax - addOffset;
            float fDelta = (fMax - fMin) / nStepsCount;
            float fStep;

            // Rounds the raw gap up to a power of ten, then halves it up to twice while the half
            // still exceeds the raw gap, so the step is 10^k, half of it or a quarter of it.
            // Example: 1.02 to 1.98 over 20 gaps gives 0.048; Log10 is -1.32, truncated to -1,
            // giving 0.1; its half, 0.05, still exceeds 0.048 and is taken; 0.025 does not. A gap
            // finer than one price digit becomes minStep.
            if (fDelta > minStep)
            {
                fStep = (float)Math.Pow(10, (int)(Math.Log10(fDelta)));
                if (fStep < fDelta) fStep *= 10;
                if (fStep / 2 > fDelta) fStep /= 2;
                if (fStep / 2 > fDelta) fStep /= 2;
                fDelta = fStep;
            }
            else
            {
                fDelta = minStep;
            }

            // Snaps both ends onto multiples of the step. In the example, 1.02/0.05 = 20.4 gives
            // 1.00 and 1.98/0.05 = 39.6 gives 1.95, so (0.95/0.05 + 0.2) truncates to 19 steps.
            // The loop adds the step before drawing, so the labels run from 1.05 to 1.95.
            fMin = ((int)(fMin / fDelta + (fMin < 0.0 ? -0.5 : 1.0 ) - 1)) * fDelta;
            fMax = ((int)(fMax / fDelta - (fMax < 0.0 ? 2.0 : 1.0 ) + 1)) * fDelta;
            int nStepsCountNew = (int)((fMax - fMin) / fDelta + 0.2);
            // Pixels per price unit over the full padded range, the same scale Update uses for
            // candles, so gridlines line up with prices. Example: 300 px over 0.9475 to 2.05 gives
            // about 272 px per unit.
            float fK = m_nSymbolAreaHeight / (m_fLocalMax - m_fLocalMin);

            Color oDarkGridColor = Color.FromArgb(m_gridColor.R - 40, m_gridColor.G - 40, m_gridColor.B - 40);
            System.Drawing.Pen oPen = new Pen(m_gridColor);
            Pen oPenDark = new Pen(oDarkGridColor);

            // Nothing is drawn while the range still holds its empty sentinels, and the returned
            // width is then 0.
            if (m_fLocalMax != Single.MinValue && m_fLocalMin != Single.MaxValue)
            {
                float fValue = fMin;
                for (int i = 0; i < nStepsCountNew; i++)
                {
                    fValue = fValue + fDelta;
                    // Converts a price to a pixel row. The bottom of the price area is the rect
                    // top plus the caption plus the area height, and the row sits above that by
                    // the price's scaled distance from the range minimum.
                    int nY = 1 + (int)(m_rect.Top + m_nSymbolAreaHeight + m_nCaptionHeight - fK * (fValue - m_fLocalMin));
                    if (nY > m_rect.Top + m_nCaptionHeight && nY < m_rect.Bottom - m_nTimeScaleHeight - m_nScrollBarHeight)  // hide label lapping
                    {
                        string sValue = fValue.ToString("F" + m_oSymbol.oInstrument.nPrecisionDigits.ToString(), m_oCulture);
                        size = g.MeasureString(sValue, oFont);
                        // Width comes from every label that passes the band test, including one
                        // whose text is later skipped, so the column fits the widest value in the
                        // band.
                        if (nWidth < size.Width + 2) nWidth = (int)(size.Width + 2);
                        // Values within 0.9 of a price digit of a multiple of 100 digits get the
                        // dark line. With 4 places that means each multiple of 0.01: 1.05 gets a
                        // dark line and 1.0025 a light one.
                        if (Math.Abs(100 * minStep * (int)((Math.Abs(fValue) / (100 * minStep)) + 0.5) - Math.Abs(fValue)) < (minStep - minStep / 10))
                        {
                            g.DrawLine(oPenDark, m_rect.Right - 3, nY, m_rect.Left, nY);
                            // Text goes just below its line, and only when it ends above the
                            // bottom of the price area, so labels never run into the time scale.
                            if (nY + 2 + size.Height < m_rect.Top + m_nSymbolAreaHeight + m_nCaptionHeight)
                            {
                                g.DrawString(sValue, oFont, new SolidBrush(oDarkGridColor), m_rect.Right - nWidth + 1, nY + 2);
                            }
                        }
                        else
                        {
                            g.DrawLine(oPen, m_rect.Right - 3, nY, m_rect.Left, nY);
                            if (nY + 2 + size.Height < m_rect.Top + m_nSymbolAreaHeight + m_nCaptionHeight)
                            {
                                g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), m_rect.Right - nWidth + 1, nY + 2);
                            }
                        }
                    }
                }
                // Vertical rule on the left edge of the label column, from below the caption down
                // to above the time scale.
                g.DrawLine(oPen, m_rect.Right - nWidth, m_rect.Top + m_nCaptionHeight, m_rect.Right - nWidth, m_rect.Bottom - 3 - 4 - m_nTimeScaleHeight);
            }
            return nWidth;
        }

        /// <summary>
        /// Draws the time-axis strip r and its vertical gridlines. The time between the first and
        /// last visible candles chooses one of several tiers. Each tier walks the slots and starts
        /// a gridline where the chosen calendar field changes to an allowed value; the label for
        /// each segment is written at its left gridline once the next gridline shows how much room
        /// it has.
        /// </summary>
        private void DrawTimeScale(Graphics g, Rectangle r)
        {
            Pen penGrid = new Pen(m_gridColor);
            g.DrawLine(penGrid, r.Left, r.Top, r.Right, r.Top);

            // Height of the chart above the strip. Gridlines start this far above r.Top so they
            // run up through the price and pane areas.
            int nHeight = m_rect.Height - m_nScrollBarHeight - m_nCaptionHeight - m_nTimeScaleHeight;

            if (m_oSymbol.m_arData.Count == 0)
                return;

            Font oFont = new Font("Tahoma", 7, FontStyle.Regular);

            // The whole window must lie inside the data, so only the strip's top line is drawn
            // while there are fewer candles than slots or the window runs past the end. Example:
            // 20 candles with 30 slots stops here.
            if (m_nStartIndex < 0 || m_nStartIndex > m_oSymbol.m_arData.Count - 1)
                return;
            if (m_nScreenDataPoints  + m_nStartIndex - 1 < 0 || m_nScreenDataPoints + m_nStartIndex - 1 > m_oSymbol.m_arData.Count - 1)
                return;

            DateTime dFirstTimeScale = ((CCandle)m_oSymbol.m_arData[m_nStartIndex]).dtDateTime;
            DateTime dEndTimeScale = ((CCandle)m_oSymbol.m_arData[m_nScreenDataPoints + m_nStartIndex - 1]).dtDateTime;
           
            System.Drawing.SizeF size = new SizeF(); size = g.MeasureString("000.000.0000", oFont);

            // Same slot layout as Update's candles: slot i starts at r.Width*i/slots, in integer
            // division, and the mark sits fStep/2 into it. Example: 600 px and 30 slots give 20 px
            // slots, fStep 18, and slot 3 at r.Left + 69.
            float fStep = (float)0.9 * r.Width / m_nScreenDataPoints;
            int nX, nPrevX;

            string sValue;
            DateTime dTime;

            TimeSpan tsSpan = dEndTimeScale.Subtract(dFirstTimeScale);
            // Days counts only whole days of the span, so 4 days 23 hours still takes the
            // under-5-days branch.
            int nDays = tsSpan.Days;

            if (nDays < 5)
            {
                // First draw date
                if (dFirstTimeScale.Date == dEndTimeScale.Date)   // all in one day
                {
                    sValue = dFirstTimeScale.ToString("dd MMM yyyy");
                    size = g.MeasureString(sValue, oFont);
                    g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), r.Left + r.Width / 2 - size.Width / 2, r.Top + r.Height / 2 + 2);
                }
                else
                {
                    // nPrevX 0 means no boundary has been met yet. The segment before the first
                    // boundary gets no label; each later boundary labels the segment that ended at
                    // it.
                    nPrevX = 0;
                    CCandle oCandle;
                    dTime = dFirstTimeScale;
                    for (int i = 0; i < m_nScreenDataPoints; i++)
                    {
                        nX = (int)(r.Left + fStep / 2 + r.Width * i / m_nScreenDataPoints);
                        oCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
                        DateTime dCurrTimeScale = oCandle.dtDateTime;
                        if (dCurrTimeScale.Date != dTime.Date)
                        {
                            if (nPrevX != 0)
                            {
                                sValue = dTime.ToString("dd MMM");
                                size = g.MeasureString(sValue, oFont);
                                // When the full "dd MMM" label is wider than the gap to the next
                                // boundary, the day number alone is tried, and the label is
                                // dropped if that still does not fit.
                                if (size.Width > nX - nPrevX)
                                {
                                    sValue = dTime.ToString("dd");
                                    size = g.MeasureString(sValue, oFont);
                                    if (size.Width < nX - nPrevX)
                                    {
                                        g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 2 + 2);
                                    }
                                }
                                else
                                {
                                    g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 2 + 2);
                                }
                            }
                            nPrevX = nX;
                            g.DrawLine(penGrid, nX, r.Top - nHeight, nX, r.Bottom);
                            dTime = dCurrTimeScale;
                        }
                    }
                    // The last segment has no following boundary, so its label is drawn without a
                    // width check.
                    if (nPrevX != 0)
                    {
                        sValue = dTime.ToString("dd MMM");
                        size = g.MeasureString(sValue, oFont);
                        g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 2 + 2);
                    }
                }
                // Lower - draw time
                int nDifTime = (int)tsSpan.TotalSeconds;
                // The span in seconds chooses the mark interval. Over 24 h marks fall at 0 h and
                // 12 h; over 18 h every 6 hours; over 7 h every 3; over 3 h every hour; over 1 h
                // every 30 minutes; over 20 min every 10; over 5 min every 5; otherwise every
                // minute.
                if (nDifTime > 24 * 3600)
                {
                    nPrevX = 0;
                    dTime = dFirstTimeScale;
                    // When the start index is above 0, the loop also visits the candle just before
                    // the window. Its x lies one slot left of the area, and a boundary found there
                    // is drawn at that x.
                    for (int i = -1; i < m_nScreenDataPoints; i++)
                    {
                        nX = (int)(r.Left + fStep / 2 + r.Width * i / m_nScreenDataPoints);
                        if (i + m_nStartIndex < 0)
                            continue;
                        CCandle oCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
                        DateTime dCurrTimeScale = oCandle.dtDateTime;
                        if (dCurrTimeScale.Hour != dTime.Hour)
                        {
                            // Lines appear only when the hour changes to 0 or 12; each label
                            // shows, with an "h" suffix, the hour its segment began.
                            if (dCurrTimeScale.Hour == 12 || dCurrTimeScale.Hour == 0)
                            {
                                if (nPrevX != 0)
                                {
                                    sValue = dTime.ToString("HH") + "h";
                                    size = g.MeasureString(sValue, oFont);
                                    if (size.Width < nX - nPrevX)
                                    {
                                        // Time labels sit near the top of the strip, and the date
                                        // labels from the pass above sit in its lower half.
                                        g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50);
                                    }
                                }
                                nPrevX = nX;
                                g.DrawLine(penGrid, nX, r.Top - nHeight, nX, r.Bottom - r.Height / 2);
                                dTime = dCurrTimeScale;
                            }
                        }
                    }
                    if (nPrevX != 0)
                    {
                        sValue = dTime.ToString("HH") + "h";
                        size = g.MeasureString(sValue, oFont);
                        g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50);
                    }
                }
                else if (nDifTime > 64800)
                {
                    nPrevX = 0;
                    dTime = dFirstTimeScale;
                    for (int i = -1; i < m_nScreenDataPoints; i++)
                    {
                        nX = (int)(r.Left + fStep / 2 + r.Width * i / m_nScreenDataPoints);
                        if (i + m_nStartIndex < 0)
                            continue;
                        CCandle oCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
                        DateTime dCurrTimeScale = oCandle.dtDateTime;
                        // The hour must change and land on a multiple of 6 (0, 6, 12 or 18). The
                        // 3-hour tier below uses the same test with 3.
                        if (dCurrTimeScale.Hour != dTime.Hour && dCurrTimeScale.Hour % 6 == 0)
                        {
                            if (nPrevX != 0)
                            {
                                sValue = dTime.ToString("HH:mm");
                                size = g.MeasureString(sValue, oFont);
                                if (size.Width < nX - nPrevX)
                                {
                                    g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50);
                                }
                            }
                            nPrevX = nX;
                            g.DrawLine(penGrid, nX, r.Top - nHeight, nX, r.Bottom - r.Height / 2);
                            dTime = dCurrTimeScale;
                        }
                    }
                    if (nPrevX != 0)
                    {
                        sValue = dTime.ToString("HH:mm");
                        size = g.MeasureString(sValue, oFont);
                        // The trailing label is skipped when its measured width would pass the
                        // strip's right edge.
                        if (nPrevX + size.Width < r.Right)
                        {
                            g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50);
                        }
                    }
                }
                else if (nDifTime > 25200)
                {
                    nPrevX = 0;
                    dTime = dFirstTimeScale;
                    for (int i = -1; i < m_nScreenDataPoints; i++)
                    {
                        nX = (int)(r.Left + fStep / 2 + r.Width * i / m_nScreenDataPoints);
                        if (i + m_nStartIndex < 0)
                            continue;
                        CCandle oCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
                        DateTime dCurrTimeScale = oCandle.dtDateTime;
                        if (dCurrTimeScale.Hour != dTime.Hour && dCurrTimeScale.Hour % 3 == 0)
                        {
                            if (nPrevX != 0)
                            {
                                sValue = dTime.ToString("HH:mm");
                                size = g.MeasureString(sValue, oFont);
                                if (size.Width < nX - nPrevX)
                                {
                                    g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50);
                                }
                            }
                            nPrevX = nX;
                            g.DrawLine(penGrid, nX, r.Top - nHeight, nX, r.Bottom - r.Height / 2);
                            dTime = dCurrTimeScale;
                        }
                    }
                    if (nPrevX != 0)
                    {
                        sValue = dTime.ToString("HH:mm");
                        size = g.MeasureString(sValue, oFont);
                        if (nPrevX + size.Width < r.Right)
                        {
                            g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50);
                        }
                    }
                }
                else if (nDifTime > 10800)
                {
                    nPrevX = 0;
                    dTime = dFirstTimeScale;
                    for (int i = -1; i < m_nScreenDataPoints; i++)
                    {
                        nX = (int)(r.Left + fStep / 2 + r.Width * i / m_nScreenDataPoints);
                        if (i + m_nStartIndex < 0)
                            continue;
                        CCandle oCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
                        DateTime dCurrTimeScale = oCandle.dtDateTime;
                        if (dCurrTimeScale.Hour != dTime.Hour)
                        {
                            if (nPrevX != 0)
                            {
                                sValue = dTime.ToString("HH:mm");
                                size = g.MeasureString(sValue, oFont);
                                // Falls back from HH:mm to the hour with "h" when the full time
                                // does not fit the gap. The trailing label after the loop keeps
                                // the HH:mm form.
                                if (size.Width > nX - nPrevX)
                                {
                                    sValue = dTime.ToString("HH") + "h";
                                    size = g.MeasureString(sValue, oFont);
                                }
                                if (size.Width < nX - nPrevX)
                                {
                                    g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50);
                                }
                            }
                            nPrevX = nX;
                            g.DrawLine(penGrid, nX, r.Top - nHeight, nX, r.Bottom - r.Height / 2);
                            dTime = dCurrTimeScale;
                        }
                    }
                    if (nPrevX != 0)
                    {
                        sValue = dTime.ToString("HH:mm");
                        size = g.MeasureString(sValue, oFont);
                        if (nPrevX + size.Width < r.Right)
                        {
                            g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50);
                        }
                    }
                }
                else if (nDifTime > 3600)
                {
                    nPrevX = 0;
                    dTime = dFirstTimeScale;
                    for (int i = -1; i < m_nScreenDataPoints; i++)
                    {
                        nX = (int)(r.Left + fStep / 2 + r.Width * i / m_nScreenDataPoints);
                        if (i + m_nStartIndex < 0)
                            continue;
                        CCandle oCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
                        DateTime dCurrTimeScale = oCandle.dtDateTime;
                        // The minute tiers mark minutes that are multiples of 30, 10 or 5. Only
                        // the minute is compared, so a jump between candles that keeps the same
                        // minute on a new hour draws no line.
                        if (dCurrTimeScale.Minute != dTime.Minute && dCurrTimeScale.Minute % 30 == 0)
                        {
                            if (nPrevX != 0)
                            {
                                sValue = dTime.ToString("HH:mm");
                                size = g.MeasureString(sValue, oFont);
                                if (size.Width < nX - nPrevX)
                                {
                                    g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50);
                                }
                            }
                            nPrevX = nX;
                            g.DrawLine(penGrid, nX, r.Top - nHeight, nX, r.Bottom - r.Height / 2);
                            dTime = dCurrTimeScale;
                        }
                    }
                    if (nPrevX != 0)
                    {
                        sValue = dTime.ToString("HH:mm");
                        size = g.MeasureString(sValue, oFont);
                        if (nPrevX + size.Width < r.Right)
                        {
                            g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50);
                        }
                    }
                }
                else if (nDifTime > 20 * 60)
                {
                    nPrevX = 0;
                    dTime = dFirstTimeScale;
                    for (int i = -1; i < m_nScreenDataPoints; i++)
                    {
                        nX = (int)(r.Left + fStep / 2 + r.Width * i / m_nScreenDataPoints);
                        if (i + m_nStartIndex < 0)
                            continue;
                        CCandle oCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
                        DateTime dCurrTimeScale = oCandle.dtDateTime;
                        if (dCurrTimeScale.Minute != dTime.Minute && dCurrTimeScale.Minute % 10 == 0)
                        {
                            if (nPrevX != 0)
                            {
                                sValue = dTime.ToString("HH:mm");
                                size = g.MeasureString(sValue, oFont);
                                if (size.Width < nX - nPrevX)
                                {
                                    g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50);
                                }
                            }
                            nPrevX = nX;
                            g.DrawLine(penGrid, nX, r.Top - nHeight, nX, r.Bottom - r.Height / 2);
                            dTime = dCurrTimeScale;
                        }
                    }
                    if (nPrevX != 0)
                    {
                        sValue = dTime.ToString("HH:mm");
                        size = g.MeasureString(sValue, oFont);
                        if (nPrevX + size.Width < r.Right)
                        {
                            g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50);
                        }
                    }
                }
                else if (nDifTime > 5 * 60)
                {
                    nPrevX = 0;
                    dTime = dFirstTimeScale;
                    for (int i = -1; i < m_nScreenDataPoints; i++)
                    {
                        nX = (int)(r.Left + fStep / 2 + r.Width * i / m_nScreenDataPoints);
                        if (i + m_nStartIndex < 0)
                            continue;
                        CCandle oCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
                        DateTime dCurrTimeScale = oCandle.dtDateTime;
                        if (dCurrTimeScale.Minute != dTime.Minute && dCurrTimeScale.Minute % 5 == 0)
                        {
                            if (nPrevX != 0)
                            {
                                sValue = dTime.ToString("HH:mm");
                                size = g.MeasureString(sValue, oFont);
                                if (size.Width < nX - nPrevX)
                                {
                                    g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50);
                                }
                            }
                            nPrevX = nX;
                            g.DrawLine(penGrid, nX, r.Top - nHeight, nX, r.Bottom - r.Height / 2);
                            dTime = dCurrTimeScale;
                        }
                    }
                    if (nPrevX != 0)
                    {
                        sValue = dTime.ToString("HH:mm");
                        size = g.MeasureString(sValue, oFont);
                        if (nPrevX + size.Width < r.Right)
                        {
                            g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50);
                        }
                    }
                }
                else
                {
                    nPrevX = 0;
                    dTime = dFirstTimeScale;
                    for (int i = -1; i < m_nScreenDataPoints; i++)
                    {
                        nX = (int)(r.Left + fStep / 2 + r.Width * i / m_nScreenDataPoints);
                        if (i + m_nStartIndex < 0)
                            continue;
                        CCandle oCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
                        DateTime dCurrTimeScale = oCandle.dtDateTime;
                        // Finest tier: a line at every change of minute.
                        if (dCurrTimeScale.Minute != dTime.Minute)
                        {
                            if (nPrevX != 0)
                            {
                                sValue = dTime.ToString("HH:mm");
                                size = g.MeasureString(sValue, oFont);
                                if (size.Width < nX - nPrevX)
                                {
                                    g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50);
                                }
                            }
                            nPrevX = nX;
                            g.DrawLine(penGrid, nX, r.Top - nHeight, nX, r.Bottom - r.Height / 2);
                            dTime = dCurrTimeScale;
                        }
                    }
                    if (nPrevX != 0)
                    {
                        sValue = dTime.ToString("HH:mm");
                        size = g.MeasureString(sValue, oFont);
                        if (nPrevX + size.Width < r.Right)
                        {
                            g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50);
                        }
                    }
                }
            }
            else // at least 5 days
            {
                // First draw date
                CCandle oCandle;
                DateTime dCurrTimeScale;
                // Tier for 5 to 69 whole days: a month row in the lower half, then days or Mondays
                // in the upper row.
                if (nDays >= 5 && nDays < 70)
                {
                    if (dFirstTimeScale.Date.Year == dEndTimeScale.Date.Year && dFirstTimeScale.Date.Month == dEndTimeScale.Date.Month)   // all in one month, draw "M yyyy" and days only
                    {
                        sValue = dFirstTimeScale.ToString("MMM yyyy");
                        size = g.MeasureString(sValue, oFont);
                        g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), r.Left + r.Width / 2 - size.Width / 2, r.Top + r.Height / 2 + 2);
                    }
                    else
                    {
                        nPrevX = 0;
                        dTime = dFirstTimeScale;
                        for (int i = -1; i < m_nScreenDataPoints; i++)
                        {
                            nX = (int)(r.Left + fStep / 2 + r.Width * i / m_nScreenDataPoints);
                            if (i + m_nStartIndex < 0)
                                continue;
                            oCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
                            dCurrTimeScale = oCandle.dtDateTime;
                            if (dCurrTimeScale.Date.Month != dTime.Date.Month)
                            {
                                if (nPrevX != 0)
                                {
                                    sValue = dTime.ToString("MMM yyyy");
                                    size = g.MeasureString(sValue, oFont);
                                    if (size.Width > nX - nPrevX)
                                    {
                                        sValue = dTime.ToString("MMM");
                                        size = g.MeasureString(sValue, oFont);
                                        if (size.Width < nX - nPrevX)
                                        {
                                            g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 2 + 2);
                                        }
                                    }
                                    else
                                    {
                                        g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 2 + 2);
                                    }
                                }
                                nPrevX = nX;
                                // Month lines run only across the lower part of the strip, while
                                // the other tiers' lines reach up through the chart.
                                g.DrawLine(penGrid, nX, r.Top + r.Height / 2 + 3, nX, r.Bottom + 3);
                                dTime = dCurrTimeScale;
                            }
                        }
                        if (nPrevX != 0)
                        {
                            sValue = dTime.ToString("MMM yyyy");
                            g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 2 + 2);
                        }
                    }

                    // Over 10 days only Mondays get a line; up to 10 days every new date does.
                    // Labels shrink from dd.MM to dd and are dropped if neither fits.
                    if (nDays > 10)
                    {
                        nPrevX = 0;
                        dTime = dFirstTimeScale;
                        for (int i = -1; i < m_nScreenDataPoints; i++)
                        {
                            nX = (int)(r.Left + fStep / 2 + r.Width * i / m_nScreenDataPoints);
                            if (i + m_nStartIndex < 0)
                                continue;
                            oCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
                            dCurrTimeScale = oCandle.dtDateTime;
                            if (dCurrTimeScale.Date != dTime.Date && dCurrTimeScale.DayOfWeek == System.DayOfWeek.Monday)
                            {
                                if (nPrevX != 0)
                                {
                                    sValue = dTime.ToString("dd.MM");
                                    size = g.MeasureString(sValue, oFont);
                                    if (size.Width > nX - nPrevX)
                                    {
                                        sValue = dTime.ToString("dd");
                                        size = g.MeasureString(sValue, oFont);
                                    }
                                    if (size.Width < nX - nPrevX)
                                    {
                                        g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50 + 2);
                                    }
                                }
                                nPrevX = nX;
                                g.DrawLine(penGrid, nX, r.Top - nHeight, nX, r.Bottom - r.Height / 2);
                                dTime = dCurrTimeScale;
                            }
                        }
                        if (nPrevX != 0)
                        {
                            sValue = dTime.ToString("dd.MM");
                            g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50 + 2);
                        }
                    }
                    else
                    {
                        nPrevX = 0;
                        dTime = dFirstTimeScale;
                        for (int i = -1; i < m_nScreenDataPoints; i++)
                        {
                            nX = (int)(r.Left + fStep / 2 + r.Width * i / m_nScreenDataPoints);
                            if (i + m_nStartIndex < 0)
                                continue;
                            oCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
                            dCurrTimeScale = oCandle.dtDateTime;
                            if (dCurrTimeScale.Date != dTime.Date)
                            {
                                if (nPrevX != 0)
                                {
                                    sValue = dTime.ToString("dd.MM");
                                    size = g.MeasureString(sValue, oFont);
                                    if (size.Width > nX - nPrevX)
                                    {
                                        sValue = dTime.ToString("dd");
                                        size = g.MeasureString(sValue, oFont);
                                    }
                                    if (size.Width < nX - nPrevX)
                                    {
                                        g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50 + 2);
                                    }
                                }
                                nPrevX = nX;
                                g.DrawLine(penGrid, nX, r.Top - nHeight, nX, r.Bottom - r.Height / 2);
                                dTime = dCurrTimeScale;
                            }
                        }
                        if (nPrevX != 0)
                        {
                            sValue = dTime.ToString("dd.MM");
                            g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50 + 2);
                        }
                    }
                }
                else // 70 days or more
                {
                    if (dFirstTimeScale.Date.Year == dEndTimeScale.Date.Year)   // all in one year, draw year only
                    {
                        sValue = dFirstTimeScale.ToString("yyyy");
                        size = g.MeasureString(sValue, oFont);
                        g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), r.Left + r.Width / 2 - size.Width / 2, r.Top + r.Height / 2 + 2);
                    }
                    else
                    {                    
                        nPrevX = 0;
                        dTime = dFirstTimeScale;
                        for (int i = -1; i < m_nScreenDataPoints; i++)
                        {
                            nX = (int)(r.Left + fStep / 2 + r.Width * i / m_nScreenDataPoints);
                            if (i + m_nStartIndex < 0)
                                continue;
                            oCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
                            dCurrTimeScale = oCandle.dtDateTime;
                            // Year boundaries draw full-height lines down to r.Bottom, and year
                            // labels are written without a width check.
                            if (dCurrTimeScale.Date.Year != dTime.Date.Year)
                            {
                                if (nPrevX != 0)
                                {
                                    sValue = dTime.ToString("yyyy");
                                    g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 2 + 2);
                                }
                                nPrevX = nX;
                                g.DrawLine(penGrid, nX, r.Top - nHeight, nX, r.Bottom);
                                dTime = dCurrTimeScale;
                            }
                        }
                        if (nPrevX != 0)
                        {
                            sValue = dTime.ToString("yyyy");
                            g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 2 + 2);
                        }
                    }
                    // Under 900 days, month lines go in the upper row: over 500 days only January
                    // and July (Month % 6 == 1), over 240 days January, May and September (Month %
                    // 4 == 1), otherwise every month. At 900 days or more only the year row is
                    // drawn.
                    if (nDays < 900)
                    {
                        if (nDays > 500)
                        {
                            nPrevX = 0;
                            dTime = dFirstTimeScale;
                            for (int i = -1; i < m_nScreenDataPoints; i++)
                            {
                                nX = (int)(r.Left + fStep / 2 + r.Width * i / m_nScreenDataPoints);
                                if (i + m_nStartIndex < 0)
                                    continue;
                                oCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
                                dCurrTimeScale = oCandle.dtDateTime;
                                if (dCurrTimeScale.Date.Month != dTime.Date.Month && dCurrTimeScale.Date.Month % 6 == 1)
                                {
                                    if (nPrevX != 0)
                                    {
                                        sValue = dTime.ToString("MMM");
                                        size = g.MeasureString(sValue, oFont);
                                        g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50 + 2);
                                    }
                                    nPrevX = nX;
                                    g.DrawLine(penGrid, nX, r.Top - nHeight, nX, r.Bottom - r.Height / 2);
                                    dTime = dCurrTimeScale;
                                }
                            }
                            if (nPrevX != 0)
                            {
                                sValue = dTime.ToString("MMM");
                                g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50 + 2);
                            }
                        }
                        else if (nDays > 240)
                        {
                            nPrevX = 0;
                            dTime = dFirstTimeScale;
                            for (int i = -1; i < m_nScreenDataPoints; i++)
                            {
                                nX = (int)(r.Left + fStep / 2 + r.Width * i / m_nScreenDataPoints);
                                if (i + m_nStartIndex < 0)
                                    continue;
                                oCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
                                dCurrTimeScale = oCandle.dtDateTime;
                                if (dCurrTimeScale.Date.Month != dTime.Date.Month && dCurrTimeScale.Date.Month % 4 == 1)
                                {
                                    if (nPrevX != 0)
                                    {
                                        sValue = dTime.ToString("MMM");
                                        size = g.MeasureString(sValue, oFont);
                                        g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50 + 2);
                                    }
                                    nPrevX = nX;
                                    g.DrawLine(penGrid, nX, r.Top - nHeight, nX, r.Bottom - r.Height / 2);
                                    dTime = dCurrTimeScale;
                                }
                            }
                            if (nPrevX != 0)
                            {
                                sValue = dTime.ToString("MMM");
                                g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50 + 2);
                            }
                        }
                        else // Draw each month
                        {
                            nPrevX = 0;
                            dTime = dFirstTimeScale;
                            for (int i = -1; i < m_nScreenDataPoints; i++)
                            {
                                nX = (int)(r.Left + fStep / 2 + r.Width * i / m_nScreenDataPoints);
                                if (i + m_nStartIndex < 0)
                                    continue;
                                oCandle = (CCandle)m_oSymbol.m_arData[i + m_nStartIndex];
                                dCurrTimeScale = oCandle.dtDateTime;
                                if (dCurrTimeScale.Date.Month != dTime.Date.Month)
                                {
                                    if (nPrevX != 0)
                                    {
                                        sValue = dTime.ToString("MMM");
                                        size = g.MeasureString(sValue, oFont);
                                        g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50 + 2);
                                    }
                                    nPrevX = nX;
                                    g.DrawLine(penGrid, nX, r.Top - nHeight, nX, r.Bottom - r.Height / 2);
                                    dTime = dCurrTimeScale;
                                }
                            }
                            if (nPrevX != 0)
                            {
                                sValue = dTime.ToString("MMM");
                                g.DrawString(sValue, oFont, new SolidBrush(m_gridColor), nPrevX + 1, r.Top + r.Height / 50 + 2);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Redraws the whole chart into m_bitmap; nothing reaches the screen until OnPaint copies
        /// the bitmap. Layout heights are rebuilt here from the measured caption. The scale is
        /// drawn before the candles because DrawDataScale recomputes the visible range and returns
        /// the label width that the candle area needs.
        /// </summary>
        public void Update()
        {
            Graphics g = Graphics.FromImage(m_bitmap);
            System.Drawing.Pen oBlackPen = new Pen(m_gridColor);

            g.FillRectangle(Brushes.White, 0, 0, m_bitmap.Width, m_bitmap.Height);

            Font oFont = new Font("Tahoma", 8, FontStyle.Regular);

            string sCaption = m_oSymbol.oInstrument.sName + " " + m_oSymbol.oInstrument.cField.ToString() + " " + m_oSymbol.sPeriod;
            // Each indicator name is put in front, so the most recently added indicator is listed
            // first.
            foreach (CIndicator oIndicator in m_arIndicators)
            {
                sCaption = oIndicator.m_sName + ", " + sCaption;
            }

            SizeF oSize = g.MeasureString(sCaption, oFont);
            // The time-scale strip gets the caption's height, so both follow the caption font.
            m_nCaptionHeight = (int)(oSize.Height) + 4;
            m_nTimeScaleHeight = m_nCaptionHeight;
            g.DrawLine(oBlackPen, m_rect.Left, m_rect.Top + m_nCaptionHeight, m_rect.Right, m_rect.Top + m_nCaptionHeight);
            g.DrawString(sCaption, oFont, m_blackBrush, m_rect.Right - oSize.Width - 10, m_rect.Top + 2);

            g.DrawLine(oBlackPen, m_rect.Left, m_rect.Bottom - 3, m_rect.Right, m_rect.Bottom - 3);

            // Bar width and position are proportional to the window's place in the series.
            // Example: 600 px, 30 slots and 300 candles give a 60 px bar, and start 150 puts it at
            // x 300. The bar is kept at least 3 px wide and inside the right edge.
            if (m_oSymbol.m_arData.Count > 0)
            {
                // Draw scroll bar
                int nBarWidth = m_rect.Width * m_nScreenDataPoints / m_oSymbol.m_arData.Count;
                int nBarLeft = m_rect.Left + m_rect.Width * m_nStartIndex / m_oSymbol.m_arData.Count;
                if (nBarWidth < 3)
                    nBarWidth = 3;
                if (nBarLeft > m_rect.Right - nBarWidth)
                    nBarLeft = m_rect.Right - nBarWidth;
                g.FillRectangle(Brushes.Gray, nBarLeft, m_rect.Bottom - 5, nBarWidth, 5);
            }
            // Without indicators, the price area takes all the height left after the caption, time
            // scale and scroll bar. With indicators, the split set by drags and DeleteIndicator is
            // kept.
            if (m_arIndicators.Count == 0)
            {
                m_nSymbolAreaHeight = m_rect.Height - m_nTimeScaleHeight - m_nScrollBarHeight - m_nCaptionHeight;
            }

            nRightScaleWidth = DrawDataScale(g);

            // The strip stops at the label column, plus the same 3 px that the candle columns add.
            Rectangle rTimeScale = new Rectangle(m_rect.Left, m_rect.Bottom - m_nScrollBarHeight - m_nTimeScaleHeight, m_rect.Width - nRightScaleWidth + 3, m_nTimeScaleHeight);
            DrawTimeScale(g, rTimeScale);

            if (m_oSymbol.m_arData.Count > 0)
            {
                // Symbol area
                Rectangle rArea = new Rectangle(m_rect.Left, m_rect.Top + m_nCaptionHeight, m_rect.Width - nRightScaleWidth, m_rect.Height - m_nCaptionHeight - m_nScrollBarHeight - m_nTimeScaleHeight);
                // Candles use only m_nSymbolAreaHeight; separate panes fill the rest of rArea
                // below it.
                Rectangle rColumns = new Rectangle(rArea.Left, rArea.Top, rArea.Width + 3, m_nSymbolAreaHeight);

                // Row of a price is the bottom minus fK times (price minus min). Example: 300 px
                // over 0.9475 to 2.05 gives fK of about 272, so a price of 1.5 sits about 150 px
                // above the bottom.
                float fK = rColumns.Height / (m_fLocalMax - m_fLocalMin);
                Pen penDn = new Pen(m_oColorDown);
                Pen penUp = new Pen(m_oColorUp);
                SolidBrush brushDn = new SolidBrush(m_oColorDown);
                // Same slot arithmetic as the time scale, so candles line up with its gridlines;
                // each candle is centred fStep/2 into its slot.
                float fStep = (float)0.9 * rColumns.Width / m_nScreenDataPoints;
                for (int i = m_nStartIndex; i < m_nScreenDataPoints + m_nStartIndex; i++)
                {
                    // Each index is handled in its own try, so an exception on one candle skips
                    // only that candle.
                    try
                    {
                        if (i < 0 || i > m_oSymbol.m_arData.Count - 1)
                            continue;
                        CCandle oCandle = (CCandle)m_oSymbol.m_arData[i];
                        if (oCandle.fOpen != Single.MinValue)
                        {
                            switch (m_nShowType)
                            {
                                case SHOW_TYPE.CANDLE:
                                    int nX_Candle = (int)(fStep / 2) + rColumns.X + rColumns.Width * (i - m_nStartIndex) / m_nScreenDataPoints;
                                    int nOpen_Candle = rColumns.Bottom - (int)(fK * (oCandle.fOpen - m_fLocalMin));
                                    int nClose_Candle = rColumns.Bottom - (int)(fK * (oCandle.fClose - m_fLocalMin));
                                    int nHigh_Candle = rColumns.Bottom - (int)(fK * (oCandle.fHigh - m_fLocalMin));
                                    int nLow_Candle = rColumns.Bottom - (int)(fK * (oCandle.fLow - m_fLocalMin));
                                    // Down candle: a full wick and a filled body from the open row
                                    // (higher price, smaller y) down to the close row. Up candle:
                                    // the wick is drawn in two pieces, below the open and above
                                    // the close, leaving room for an outlined body. An open and
                                    // close on the same pixel row draw a flat line instead of a
                                    // body.
                                    if (oCandle.fOpen > oCandle.fClose)
                                    {
                                        g.DrawLine(penDn, nX_Candle, nHigh_Candle, nX_Candle, nLow_Candle);
                                        if (nOpen_Candle == nClose_Candle)
                                        {
                                            g.DrawLine(penDn, nX_Candle - (int)(fStep / 2) + 1, nOpen_Candle, nX_Candle + (int)(fStep / 2) - 1, nClose_Candle);
                                        }
                                        else
                                        {
                                            g.FillRectangle(brushDn, nX_Candle - (int)(fStep / 2) + 1, nOpen_Candle, (int)fStep - 1, nClose_Candle - nOpen_Candle + 1);
                                        }
                                    }
                                    else
                                    {
                                        g.DrawLine(penUp, nX_Candle, nOpen_Candle, nX_Candle, nLow_Candle);
                                        g.DrawLine(penUp, nX_Candle, nClose_Candle, nX_Candle, nHigh_Candle);
                                        if (nOpen_Candle == nClose_Candle)
                                        {
                                            g.DrawLine(penUp, nX_Candle - (int)(fStep / 2), nClose_Candle, nX_Candle + (int)(fStep / 2), nClose_Candle);
                                        }
                                        else
                                        {
                                            g.DrawRectangle(penUp, nX_Candle - (int)(fStep / 2), nClose_Candle, (int)fStep - 1, nOpen_Candle - nClose_Candle);
                                        }
                                    }
                                    break;
                                // Bar: a vertical high-low line with the open tick to its left and
                                // the close tick to its right.
                                case SHOW_TYPE.BAR:
                                    int nX_Bar = (int)(fStep / 2) + rColumns.X + rColumns.Width * (i - m_nStartIndex) / m_nScreenDataPoints;
                                    int nOpen_Bar = rColumns.Bottom - (int)(fK * (oCandle.fOpen - m_fLocalMin));
                                    int nClose_Bar = rColumns.Bottom - (int)(fK * (oCandle.fClose - m_fLocalMin));
                                    int nHigh_Bar = rColumns.Bottom - (int)(fK * (oCandle.fHigh - m_fLocalMin));
                                    int nLow_Bar = rColumns.Bottom - (int)(fK * (oCandle.fLow - m_fLocalMin));
                                    if (oCandle.fOpen > oCandle.fClose)
                                    {
                                        g.DrawLine(penDn, nX_Bar, nHigh_Bar, nX_Bar, nLow_Bar);
                                        g.DrawLine(penDn, nX_Bar - (int)(fStep / 2), nOpen_Bar, nX_Bar, nOpen_Bar);
                                        g.DrawLine(penDn, nX_Bar, nClose_Bar, nX_Bar + (int)(fStep / 2) - 1, nClose_Bar);
                                    }
                                    else
                                    {
                                        g.DrawLine(penUp, nX_Bar, nHigh_Bar, nX_Bar, nLow_Bar);
                                        g.DrawLine(penUp, nX_Bar - (int)(fStep / 2), nOpen_Bar, nX_Bar, nOpen_Bar);
                                        g.DrawLine(penUp, nX_Bar, nClose_Bar, nX_Bar + (int)(fStep / 2) - 1, nClose_Bar);
                                    }
                                    break;
                                case SHOW_TYPE.LINE:
                                    // Line: joins the previous close to this close. At the first
                                    // visible slot the previous candle lies before the window, so
                                    // that segment starts one slot left of the area; index 0 has
                                    // no predecessor and draws nothing.
                                    if (i >= 1)
                                    {
                                        CCandle oPrevCandle = (CCandle)m_oSymbol.m_arData[i - 1];
                                        if (oPrevCandle.fOpen != Single.MinValue)
                                        {
                                            int nX = (int)(fStep / 2) + rColumns.X + rColumns.Width * (i - m_nStartIndex) / m_nScreenDataPoints;
                                            int nPrevX = (int)(fStep / 2) + rColumns.X + rColumns.Width * (i - 1 - m_nStartIndex) / m_nScreenDataPoints;
                                            int nClose = rColumns.Bottom - (int)(fK * (oCandle.fClose - m_fLocalMin));
                                            int nPrevClose = rColumns.Bottom - (int)(fK * (oPrevCandle.fClose - m_fLocalMin));
                                            g.DrawLine(penDn, nPrevX, nPrevClose, nX, nClose);
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                    catch (KeyNotFoundException) { }
                    catch (Exception ex) { Program.ExceptionMessage(ex); }
                }
                // Separate panes stack down from the bottom of the price columns, each as high as
                // its m_nIndicatorAreaHeight and as wide as the columns plus the label column;
                // Offset moves the next pane down by that height.
                Rectangle rIndicatorArea = new Rectangle(rColumns.Left, rColumns.Bottom, rColumns.Width + nRightScaleWidth, 0);
                foreach (CIndicator oIndicator in m_arIndicators)
                {
                    if (oIndicator.m_bSymbolArea)
                    {
                        // false is passed for indicators that share the price area, true for those
                        // in their own pane.
                        oIndicator.Draw(g, rColumns, false);
                    }
                    else
                    {
                        rIndicatorArea.Height = oIndicator.m_nIndicatorAreaHeight;
                        oIndicator.Draw(g, rIndicatorArea, true);
                        rIndicatorArea.Offset(0, oIndicator.m_nIndicatorAreaHeight);
                    }
                }
                penDn.Dispose();
                penUp.Dispose();
                brushDn.Dispose();
            }
            // The Graphics is created per call from the bitmap, so it is released here with the
            // font and pen made in this method.
            oBlackPen.Dispose();
            oFont.Dispose();
            g.Dispose();
        }

        /// <summary>
        /// Only copies the last bitmap built by Update; a paint event does not redraw the chart.
        /// </summary>
        public void OnPaint(object sender, PaintEventArgs e)
        {
            e.Graphics.DrawImage(m_bitmap, 0, 0);
        }

        /// <summary>
        /// Carries out whichever drag OnMouseDown started. The separator modes are checked first,
        /// so panning runs only when neither is active. nDifY is positive when the mouse moves up.
        /// </summary>
        public void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (m_bSymbolAreaHeightChange)
            {
                int nMouseX = e.X;
                int nMouseY = e.Y;
                int nDifY = m_mouseDownLocation.Y - nMouseY;
                if (nDifY != 0)
                {
                    foreach (CIndicator oIndicator in m_arIndicators)    // Change first indicator height
                    {
                        if (!oIndicator.m_bSymbolArea)
                        {
                            // Moving up by nDifY grows the first separate pane and shrinks the
                            // price area by the same amount, so their total height stays the same.
                            oIndicator.m_nIndicatorAreaHeight += nDifY;
                            break;
                        }
                    }
                    m_nSymbolAreaHeight -= nDifY;
                    m_oForm.UpdateGraphic();
                    m_mouseDownLocation.X = nMouseX;
                    m_mouseDownLocation.Y = nMouseY;
                    return;
                }
            }
            else if (m_nIndicatorAreaHeightChangeNumber > 0)
            {
                int nMouseX = e.X;
                int nMouseY = e.Y;
                int nDifY = m_mouseDownLocation.Y - nMouseY;
                if (nDifY != 0)
                {
                    int nPaneIndex = 0;
                    CIndicator oPrevIndicator = null;
                    foreach (CIndicator oIndicator in m_arIndicators)
                    {
                        if (!oIndicator.m_bSymbolArea)
                        {
                            // Separator nPaneIndex lies between pane nPaneIndex - 1 and pane nPaneIndex.
                            // Dragging it moves height between those two panes.
                            if (nPaneIndex == m_nIndicatorAreaHeightChangeNumber && oPrevIndicator != null)
                            {
                                // Moving up enlarges the lower pane and shrinks the one above by
                                // the same amount. Pane 0 has no pane above it, so separator
                                // numbers start at 1.
                                oIndicator.m_nIndicatorAreaHeight += nDifY;
                                oPrevIndicator.m_nIndicatorAreaHeight -= nDifY;
                                break;
                            }
                            else
                            {
                                nPaneIndex++;
                                oPrevIndicator = oIndicator;
                            }
                        }
                    }
                    m_oForm.UpdateGraphic();
                    m_mouseDownLocation.X = nMouseX;
                    m_mouseDownLocation.Y = nMouseY;
                    return;
                }
            }
            else if (m_bMouseDown)
            {
                int nMouseX = e.X;
                int nMouseY = e.Y;

                // Candles to move = slots times horizontal pixels moved, divided by the chart
                // width and truncated. Example: 600 px and 30 slots need 20 px per candle, so
                // dragging 45 px left gives 2 and scrolls toward newer candles. The anchor moves
                // only when a step is applied, so leftover pixels carry into the next move.
                int nDif = m_nScreenDataPoints * (m_mouseDownLocation.X - nMouseX) / m_rect.Width;
                if (nDif != 0)
                {
                    Scroll(nDif);
                    m_mouseDownLocation.X = nMouseX;
                    m_mouseDownLocation.Y = nMouseY;
                }
            }
        }

        /// <summary>
        /// Shifts the window and clamps it to 0 through Count minus slots. When there are fewer
        /// candles than slots the upper bound is negative and the lower clamp makes the start 0.
        /// Redraws only when the start index actually changed.
        /// </summary>
        public void Scroll(int nDelta)
        {
            int nStartIndexOld = m_nStartIndex;
            m_nStartIndex += nDelta;
            if (m_nStartIndex > m_oSymbol.m_arData.Count - m_nScreenDataPoints)
            {
                m_nStartIndex = m_oSymbol.m_arData.Count - m_nScreenDataPoints;
            }
            if (m_nStartIndex < 0)
            {
                m_nStartIndex = 0;
            }
            if (nStartIndexOld != m_nStartIndex)
            {
                m_oForm.UpdateGraphic();
            }
        }
        public static Color GetNextColor(Color oColor)
        {
            // Adds 128 to the packed 32-bit ARGB value. Blue is its lowest byte, so blue rises by
            // 128 and, past 255, carries into green.
            return Color.FromArgb(oColor.ToArgb() + 128);
        }
        
        /// <summary>
        /// Rebuilds the layout rectangles from the values of the last Update to hit-test the press,
        /// then picks a mode. Caption presses are ignored, scroll-bar presses jump the window,
        /// presses near a separator start a resize, and other presses start panning.
        /// </summary>
        public void OnMouseDown(object sender, MouseEventArgs e)
        {
            Rectangle rArea = new Rectangle(m_rect.Left, m_rect.Top + m_nCaptionHeight, m_rect.Width - nRightScaleWidth, m_rect.Height - m_nCaptionHeight - m_nScrollBarHeight - m_nTimeScaleHeight);
            Rectangle rColumns = new Rectangle(rArea.Left, rArea.Top, rArea.Width + 3, m_nSymbolAreaHeight);
            Rectangle rIndicatorArea = new Rectangle(rColumns.Left, rColumns.Bottom, rColumns.Width + nRightScaleWidth, 0);

            // Maps x to a candle using the chart width minus the label column. Example: 570 px and
            // 30 slots put x 285 at start + 15. The index is accepted only if it is above 0,
            // inside the series and not past the window's end. This runs before the caption check,
            // so any press can cause it.
            int nClickedIndex = m_nStartIndex + e.X * m_nScreenDataPoints / (m_rect.Width - nRightScaleWidth);
            if (m_nLastClickedIndex != nClickedIndex && nClickedIndex <= m_nStartIndex + m_nScreenDataPoints && nClickedIndex > 0 && nClickedIndex < m_oSymbol.m_arData.Count)
            {
                m_nLastClickedIndex = nClickedIndex;
                m_oForm.UpdateGraphic();
            }

            if (!m_bMouseDown)
            {
                if (e.Y < m_nCaptionHeight)
                    return;     // clicked on caption

                if (e.Y > m_rect.Height - m_nScrollBarHeight)  // clicked on scroll bar 
                {
                    // Starts the window at the candle matching x's share of the full width.
                    // Example: x 300 of 600 px over 300 candles starts at 150, which is then
                    // clamped the same way Scroll clamps it.
                    m_nStartIndex = e.X * m_oSymbol.m_arData.Count / m_rect.Width;
                    if (m_nStartIndex > m_oSymbol.m_arData.Count - m_nScreenDataPoints)
                    {
                        m_nStartIndex = m_oSymbol.m_arData.Count - m_nScreenDataPoints;
                    }
                    if (m_nStartIndex < 0)
                    {
                        m_nStartIndex = 0;
                    }
                    m_oForm.UpdateGraphic();
                    return;
                }
                // check if clicked on indicator separator
                if (m_nAreaCount > 1 && Math.Abs(e.Y - rColumns.Bottom) < 5)
                {
                    // The price-area edge can be dragged only when m_nAreaCount shows at least one
                    // separate pane; the hit zone is 5 px on either side of the edge.
                    m_bSymbolAreaHeightChange = true;
                }
                else
                {
                    // Walks the panes in drawing order; nClickedSeparator ends as the 1-based
                    // number of the last pane whose bottom is within 5 px. The last pane's bottom
                    // has nothing below it, so that number is rejected and the press falls through
                    // to panning.
                    int nIndicatorAreas = 0;
                    int nClickedSeparator = 0;
                    foreach (CIndicator oIndicator in m_arIndicators)
                    {
                        if (!oIndicator.m_bSymbolArea)
                        {
                            nIndicatorAreas++;
                            rIndicatorArea.Height = oIndicator.m_nIndicatorAreaHeight;
                            if (Math.Abs(e.Y - rIndicatorArea.Bottom) < 5)
                            {
                                nClickedSeparator = nIndicatorAreas;
                            }
                            rIndicatorArea.Offset(0, oIndicator.m_nIndicatorAreaHeight);
                        }
                    }
                    if (nClickedSeparator < nIndicatorAreas)
                        m_nIndicatorAreaHeightChangeNumber = nClickedSeparator;
                    if (m_nIndicatorAreaHeightChangeNumber == 0)
                        m_bMouseDown = true;
                }

                // The press point becomes the anchor for whichever drag was started.
                m_mouseDownLocation.X = e.X;
                m_mouseDownLocation.Y = e.Y;
            }
        }
        
        /// <summary>
        /// Ends all three drag modes; OnMouseMove does nothing more until the next press.
        /// </summary>
        public void OnMouseUp(object sender, MouseEventArgs e)
        {
            if (m_bMouseDown)
            {
                m_bMouseDown = false;
            }
            if (m_bSymbolAreaHeightChange)
            {
                m_bSymbolAreaHeightChange = false;
            }
            if (m_nIndicatorAreaHeightChangeNumber > 0)
            {
                m_nIndicatorAreaHeightChangeNumber = 0;
            }
        }

        /// <summary>
        /// Reads the new symbol from the menu path: the clicked item's text is the period, the
        /// first character of its parent's text is the field, and the grandparent's text is the
        /// name. The old symbol is saved before it is replaced, and the static indicator line data
        /// is cleared before the new symbol loads.
        /// </summary>
        public void ChangeCurrentSymbolMenuClick(object sender, EventArgs e)
        {
            MenuItem oItem = (MenuItem)sender;
            string sPeriod = oItem.Text;
            char cField = ((MenuItem)oItem.Parent).Text[0];
            string sName = ((MenuItem)((MenuItem)oItem.Parent).Parent).Text;

            m_oSymbol.Save();
            m_oSymbol = Program.GetSymbol(sName, cField, sPeriod);
            CIndicator.ClearLinesData();
            m_oSymbol.Load();
            m_oSymbol.RequestData(100);
            // The window moves onto the newest candles of the new series, and the current zoom is
            // kept.
            ShowNewestCandles();

            // Check if instrument is in watch list. If not then subscribe to it.
            bool bInList = false;
            // Looks for "name field" among the subscribed entries, once for each configured tick
            // field. If none matches, the name is subscribed with fields 'A' and 'B' and the main
            // form's list is refreshed.
            for (int i = 0; i < Program.m_config.arSubscribedInstruments.Count; i++)
            {
                foreach (string sField in Program.m_config.arTickGraphField)
                {
                    string sInstrument = sName + " " + sField;
                    if (Program.m_config.arSubscribedInstruments[i] == sInstrument)
                    {
                        bInList = true;
                        break;
                    }
                }
                if (bInList) break;
            }
            if (!bInList)
            {
                Program.m_oQuotesServer.SubscribeInstrument(sName, 'A');
                Program.m_oQuotesServer.SubscribeInstrument(sName, 'B');
                Program.m_oQuotesServer.UpdateInstrumentsData();
                Program.m_oMainForm.UpdateSubscribedInstrument();
            }

            m_oForm.UpdateGraphic();

            // Stored last, so the config names the symbol now shown; the constructor reads these
            // values to choose the symbol.
            Program.m_config.GraphicsCurrentSymbolName = sName;
            Program.m_config.GraphicsCurrentSymbolField = cField;
            Program.m_config.GraphicsCurrentSymbolPeriod = sPeriod;
        }

        /// <summary>
        /// Fully recalculates every indicator. Adding, deleting and property changes use this,
        /// while ticks only update last values.
        /// </summary>
        public void CalculateIndicators()
        {
            foreach (CIndicator oIndicator in m_arIndicators)
            {
                oIndicator.CalculateData();
            }
        }

        void OnZoomIn(object sender, EventArgs e)
        {
            ZoomIn();
        }

        public void ZoomIn()
        {
            // Divides the slot count by 1.3 and rounds, keeping at least 5; 30 becomes 23. The
            // start index is kept, so the view narrows toward its left edge.
            m_nScreenDataPoints = (int)Math.Round((double)(m_nScreenDataPoints / 1.3f));
            if (m_nScreenDataPoints < 5) m_nScreenDataPoints = 5;
            m_oForm.UpdateGraphic();
        }

        void OnZoomOut(object sender, EventArgs e)
        {
            ZoomOut();
        }

        public void ZoomOut()
        {
            // Multiplies by 1.3 and rounds (30 becomes 39), then caps the result at 200 and at the
            // candle count. If the window would then run past the last candle, the start is pulled
            // back so the window ends on it.
            m_nScreenDataPoints = (int)Math.Round((double)(m_nScreenDataPoints * 1.3f));
            if (m_nScreenDataPoints > 200) m_nScreenDataPoints = 200;
            if (m_nScreenDataPoints > m_oSymbol.m_arData.Count)  m_nScreenDataPoints = m_oSymbol.m_arData.Count;
            if (m_nStartIndex + m_nScreenDataPoints > m_oSymbol.m_arData.Count)
            {
                m_nStartIndex = m_oSymbol.m_arData.Count - m_nScreenDataPoints;
            }
            m_oForm.UpdateGraphic();
        }

        /// <summary>
        /// Each add handler appends one indicator bound to this chart, recalculates every
        /// indicator, not only the new one, and redraws.
        /// </summary>
        void OnAddMAIndicator(object sender, EventArgs e)
        {
            m_arIndicators.Add(new CMAIndicator(this));
            CalculateIndicators();
            m_oForm.UpdateGraphic();
        }
        void OnAddMACDIndicator(object sender, EventArgs e)
        {
            m_arIndicators.Add(new CMACDIndicator(this));
            CalculateIndicators();
            m_oForm.UpdateGraphic();
        }
        void OnAddMACDHistoIndicator(object sender, EventArgs e)
        {
            m_arIndicators.Add(new CMACDHistoIndicator(this));
            CalculateIndicators();
            m_oForm.UpdateGraphic();
        }
        void OnAddRSIIndicator(object sender, EventArgs e)
        {
            m_arIndicators.Add(new CRSIIndicator(this));
            CalculateIndicators();
            m_oForm.UpdateGraphic();
        }
        void OnAddBollingerIndicator(object sender, EventArgs e)
        {
            m_arIndicators.Add(new CBollingerIndicator(this));
            CalculateIndicators();
            m_oForm.UpdateGraphic();
        }
        void OnAddAlligatorIndicator(object sender, EventArgs e)
        {
            m_arIndicators.Add(new CAlligatorIndicator(this));
            CalculateIndicators();
            m_oForm.UpdateGraphic();
        }
        void OnAddIchimokuIndicator(object sender, EventArgs e)
        {
            m_arIndicators.Add(new CIchimokuIndicator(this));
            CalculateIndicators();
            m_oForm.UpdateGraphic();
        }
        void OnAddStochasticIndicator(object sender, EventArgs e)
        {
            m_arIndicators.Add(new CStochasticIndicator(this));
            CalculateIndicators();
            m_oForm.UpdateGraphic();
        }
        void OnAddPriceOscillatorIndicator(object sender, EventArgs e)
        {
            m_arIndicators.Add(new CPriceOscillatorIndicator(this));
            CalculateIndicators();
            m_oForm.UpdateGraphic();
        }
        void OnAddRAVIIndicator(object sender, EventArgs e)
        {
            m_arIndicators.Add(new CRAVIIndicator(this));
            CalculateIndicators();
            m_oForm.UpdateGraphic();
        }
        void OnAddVolumeIndicator(object sender, EventArgs e)
        {
            m_arIndicators.Add(new CVolumeIndicator(this));
            CalculateIndicators();
            m_oForm.UpdateGraphic();
        }
        void OnAddMomentumIndicator(object sender, EventArgs e)
        {
            m_arIndicators.Add(new CMomentumIndicator(this));
            CalculateIndicators();
            m_oForm.UpdateGraphic();
        }
        void OnAddZigzagIndicator(object sender, EventArgs e)
        {
            m_arIndicators.Add(new CZigzagIndicator(this));
            CalculateIndicators();
            m_oForm.UpdateGraphic();
        }
        void OnAddPriceChannelIndicator(object sender, EventArgs e)
        {
            m_arIndicators.Add(new CPriceChannelIndicator(this));
            CalculateIndicators();
            m_oForm.UpdateGraphic();
        }
        void OnAddFractalIndicator(object sender, EventArgs e)
        {
            m_arIndicators.Add(new CFractalIndicator(this));
            CalculateIndicators();
            m_oForm.UpdateGraphic();
        }

        void OnProperties(object sender, EventArgs e)
        {
            ShowProperties();
        }

        /// <summary>
        /// Fills the properties form from the current state and shows it. Any exception is reported
        /// through Program.ExceptionMessage instead of being passed on.
        /// </summary>
        public void ShowProperties()
        {
            try
            {
                m_oPropertiesForm.Text = Program.m_oLocalization.sProperties;
                string sCaption = m_oSymbol.oInstrument.sName + " " + m_oSymbol.oInstrument.cField.ToString() + " " + m_oSymbol.sPeriod;
                m_oPropertiesForm.menuItemMainProperties.Text = sCaption;
                m_oPropertiesForm.comboBox5.SelectedIndex = (int)m_nShowType;
                if (m_oSymbol.m_arData.Count > 0)
                {
                    m_oPropertiesForm.dateTimePicker1.Enabled = true;
                    // The picker starts at the first loaded candle, and ApplyProperties treats an
                    // earlier choice as a request for older data.
                    m_oPropertiesForm.dateTimePicker1.Value = ((CCandle)m_oSymbol.m_arData[0]).dtDateTime;
                }
                else
                {
                    m_oPropertiesForm.dateTimePicker1.Enabled = false;
                }
                m_oPropertiesForm.comboBoxColorUp.BackColor = m_oColorUp;
                m_oPropertiesForm.comboBoxColorDown.BackColor = m_oColorDown;
                // Each indicator fills its own page of the form.
                foreach (CIndicator oIndicator in m_arIndicators)
                {
                    oIndicator.ShowProperties();
                }
                m_oPropertiesForm.Show();
            }
            catch (Exception ex) { Program.ExceptionMessage(ex); }
        }

        /// <summary>
        /// Writes the form back. The show type goes to both this chart and the config, and an
        /// earlier picker date requests the range from that date up to the first loaded candle.
        /// Indicators apply their own pages before the full recalculation and redraw.
        /// </summary>
        public void ApplyProperties(object sender, EventArgs e)
        {
            m_nShowType = Program.m_config.m_nShowType = (SHOW_TYPE)m_oPropertiesForm.comboBox5.SelectedIndex;
            // Check if we need to update data 
            if (m_oPropertiesForm.dateTimePicker1.Enabled && m_oSymbol.m_arData.Count > 0 &&
                m_oPropertiesForm.dateTimePicker1.Value < ((CCandle)m_oSymbol.m_arData[0]).dtDateTime)
            {
                m_oSymbol.RequestData(m_oPropertiesForm.dateTimePicker1.Value, ((CCandle)m_oSymbol.m_arData[0]).dtDateTime);
            }

            m_oColorUp = m_oPropertiesForm.comboBoxColorUp.BackColor;
            m_oColorDown = m_oPropertiesForm.comboBoxColorDown.BackColor;

            foreach (CIndicator oIndicator in m_arIndicators)
            {
                oIndicator.OnApplyProperties(sender, e);
            }
            CalculateIndicators();
            m_oForm.UpdateGraphic();
        }

        /// <summary>
        /// Takes the indicator's menu item and page off the properties form, and gives a pane's
        /// height back to the price area. The remaining indicators are recalculated and the chart
        /// redrawn after the removal.
        /// </summary>
        public void DeleteIndicator(CIndicator oIndicator)
        {
            m_arIndicators.Remove(oIndicator);
            m_oPropertiesForm.menuItem1.MenuItems.Remove(oIndicator.menuItem);
            m_oPropertiesForm.Controls.Remove(oIndicator.Page);
            m_oPropertiesForm.panel1.Show();
            if (!oIndicator.m_bSymbolArea)
                m_nSymbolAreaHeight += oIndicator.m_nIndicatorAreaHeight;
            CalculateIndicators();
            m_oForm.UpdateGraphic();
        }

        /// <summary>
        /// Has the object-parameter shape of a timer callback and ignores stateInfo; it only asks
        /// the symbol for data with argument 2.
        /// </summary>
        public void UpdateLastCandleCallback(Object stateInfo)
        {
            m_oSymbol.RequestData(2);
            // We can't access gui elements from background thread so 
            // connected UpdateGraphic to CSymbol  
        }

        /// <summary>
        /// Handles each tick in order. Empty free-space candles are removed, the converter merges
        /// the tick, and each indicator updates its last value; the empty candles are then added
        /// back, so both steps work on the series without them. Only the last indicator values are
        /// recomputed, not the full series.
        /// </summary>
        public void TickReceived() 
        { 
            m_oSymbol.RemoveEmptyFreeSpaceCandles();
            CTickToCandleConverter.OnTickResive(m_oSymbol);

            foreach (CIndicator oIndicator in m_arIndicators)
            {
                oIndicator.CalculateLastValue();
            }

            m_oSymbol.AddEmptyFreeSpaceCandles();

            m_oForm.UpdateGraphic(); 
        }
    }
}
