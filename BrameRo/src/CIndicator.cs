/*
 * Two abstract bases for a charting client: CIndicator runs a chart indicator made of
 * CIndicatorLine series, and CServer holds a socket connection and its byte handling. An indicator
 * registers a menu entry and a hidden panel on its graphic's properties form, and it may also take
 * half of the symbol area's height. Subclasses fill the lines' m_arData, and float.MinValue
 * entries in that data mean "no value". Draw draws the value scale first, then draws the lines in
 * the space that is left. CServer subclasses supply Connect, Start and Stop and use TopUp to read
 * framed data from m_oSocket.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;

namespace BrameRo
{
    /// <summary>
    /// Base for chart indicators: it owns the lines, the properties page, the value range used for
    /// scaling and the number of decimals used for labels.
    /// </summary>
    public abstract class CIndicator
    {
        public CGraphic m_oGraphic;
        /// <summary>
        /// Subclasses add their series here, and every loop in this class walks this list in order.
        /// </summary>
        protected List<CIndicatorLine> m_arIndicatorLines = new List<CIndicatorLine>();
        public Panel Page;
        public int m_nIndicatorAreaHeight;
        public bool m_bNewArea = false;
        public string m_sName;
        public bool m_bSymbolArea;
        public MenuItem menuItem;
        /// <summary>
        /// A fixed culture keeps the decimal separator a dot in labels, whatever the machine's
        /// locale.
        /// </summary>
        CultureInfo m_oCulture = new CultureInfo("en-US");
        /// <summary>
        /// Sentinel starting values that no real data can produce, so a range still at these values
        /// means nothing has been measured.
        /// </summary>
        public float m_fLocalMin = float.MaxValue;
        public float m_fLocalMax = float.MinValue;
        /// <summary>
        /// The constructor overwrites this default with the instrument's precision.
        /// </summary>
        public int m_nPrecisionDigits = 4;
        /// <summary>
        /// Wires the indicator into its graphic's properties form, adding a menu item and a hidden
        /// page that has a Delete button. An indicator that is not drawn in the symbol area halves
        /// m_nSymbolAreaHeight, so each extra separate-area indicator halves it again, and the
        /// indicator takes the new value as its own height.
        /// </summary>
        public CIndicator(string sName, CGraphic oGraphic, bool bSymbolArea)
        {
            m_sName = sName;
            m_bSymbolArea = bSymbolArea;
            m_oGraphic = oGraphic;
            // m_oGraphic must already have m_oSymbol and its instrument set, or this line throws.
            m_nPrecisionDigits = m_oGraphic.m_oSymbol.oInstrument.nPrecisionDigits;
            menuItem = new MenuItem();
            menuItem.Text = sName;
            m_oGraphic.m_oPropertiesForm.menuItem1.MenuItems.Add(menuItem);
            menuItem.Click += new EventHandler(menuItem_Click);
            Page = new Panel();
            m_oGraphic.m_oPropertiesForm.Controls.Add(Page);
            m_oGraphic.m_oPropertiesForm.SuspendLayout();
            m_oGraphic.m_oPropertiesForm.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            m_oGraphic.m_oPropertiesForm.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            m_oGraphic.m_oPropertiesForm.AutoScroll = true;
            m_oGraphic.m_oPropertiesForm.ClientSize = new System.Drawing.Size(240, 268);
            
            Page.Location = new Point(0, 0);
            Page.Size = new Size(240, 245);
            Page.Hide();
            Button oDeleteButton = new Button();
            oDeleteButton.Location = new Point(133, 215);
            oDeleteButton.Size = new Size(85, 22);
            oDeleteButton.Text = Program.m_oLocalization.sDelete;
            oDeleteButton.Click += new EventHandler(OnDeleteIndicator);
            Page.Controls.Add(oDeleteButton);
            if (bSymbolArea == false)
            {
                oGraphic.m_nSymbolAreaHeight = oGraphic.m_nSymbolAreaHeight / 2;
            }
            m_nIndicatorAreaHeight = oGraphic.m_nSymbolAreaHeight;
        }
        /// <summary>
        /// Shows only this indicator's page by hiding the form's main panel and every indicator
        /// page, this one included, before showing this one.
        /// </summary>
        void menuItem_Click(object sender, EventArgs e)
        {
            m_oGraphic.m_oPropertiesForm.panel1.Hide();
            foreach (CIndicator oIndicator in m_oGraphic.m_arIndicators)
            {
                oIndicator.Page.Hide();
            }
            Page.Show();
        }
        /// <summary>
        /// Rebuilds the range from the lines, skipping any line still at the sentinels, and pads
        /// it. With lines spanning 10 to 20, the result is 9.5 to 20.5. With a flat value of 5 and
        /// 4 decimals, it is 4.9999 to 5.0001. If no line has data, the sentinels stay and no
        /// padding is added.
        /// </summary>
        public void UpdateLocalMinMax()
        {
            m_fLocalMin = float.MaxValue;
            m_fLocalMax = float.MinValue;
            foreach (CIndicatorLine oIndicatorLine in m_arIndicatorLines)
            {
                oIndicatorLine.UpdateLocalMinMax();
                if (oIndicatorLine.m_fLocalMin != float.MaxValue && oIndicatorLine.m_fLocalMax != float.MinValue)
                {
                    if (oIndicatorLine.m_fLocalMin < m_fLocalMin)
                    {
                        m_fLocalMin = oIndicatorLine.m_fLocalMin;
                    }
                    if (oIndicatorLine.m_fLocalMax > m_fLocalMax)
                    {
                        m_fLocalMax = oIndicatorLine.m_fLocalMax;
                    }
                }
            }
            if (m_fLocalMax != float.MinValue && m_fLocalMin != float.MaxValue)
            {
                // 5% on each side; a flat range gets one step of the shown precision, so its scale
                // stays finite.
                float fPad = m_fLocalMax > m_fLocalMin ? (m_fLocalMax - m_fLocalMin) * 0.05F : (float)Math.Pow(10, -m_nPrecisionDigits);
                m_fLocalMax += fPad;
                m_fLocalMin -= fPad;
            }
        }
        /// <summary>
        /// Only the data scale refreshes the range here, so with bDrawDataScale false the lines use
        /// whatever range was last computed. The lines get the width left after the scale labels
        /// and a 3-pixel margin.
        /// </summary>
        public virtual void Draw(Graphics g, Rectangle r, bool bDrawDataScale)
        {
            int nDataScaleWidth = 0;
            if (bDrawDataScale)
            {
                nDataScaleWidth = DrawDataScale(g, r);
            }
            Rectangle rect = new Rectangle(r.Left, r.Top, r.Width - nDataScaleWidth - 3, r.Height);
            foreach (CIndicatorLine oIndicatorLine in m_arIndicatorLines)
            {
                oIndicatorLine.Draw(g, rect);
            }
        }
        /// <summary>
        /// Draws horizontal grid lines with right-aligned value labels clipped to rect, and returns
        /// the widest label width plus 2 pixels, or 0 if no label fits.
        /// </summary>
        public int DrawDataScale(Graphics g, Rectangle rect)
        {
            UpdateLocalMinMax();
            Region oPrevRegion = g.Clip;
            g.SetClip(rect);
            int nWidth = 0;
            Font oFont = new Font("Tahoma", 7, FontStyle.Regular);
            SizeF oSize = new SizeF();
            oSize = g.MeasureString("00", oFont);
            int height = rect.Height;
            float fGridPrecision = (float)Math.Pow(10, -m_nPrecisionDigits);
            // The number of rows that fit: each row is one label height plus 4 pixels.
            int nHorLines = (int)(height / (oSize.Height + 4));
            float fGap = (float)((m_fLocalMax - m_fLocalMin) * 0.02);
            float fMin = m_fLocalMin + fGap;
            float fMax = m_fLocalMax - fGap;
            // This step is rounded below to 1, 2 or 5 times a power of ten. For example, 0.08
            // becomes 0.1, 0.03 becomes 0.05, and 3 becomes 5. The step is never below one unit of
            // the shown precision.
            float fVertGridStep = (fMax - fMin) / nHorLines;
            if (fVertGridStep > fGridPrecision)
            {
                float fCellHeight = (float)Math.Pow(10, (int)(Math.Log10(fVertGridStep)));
                if (fCellHeight < fVertGridStep)
                {
                    fCellHeight *= 10;
                }
                if (fCellHeight / 2.0 > fVertGridStep)
                {
                    fCellHeight /= 2;
                }
                if (fCellHeight / 2.0 > fVertGridStep)
                {
                    fCellHeight /= 2;
                }
                fVertGridStep = fCellHeight;
            }
            else
            {
                fVertGridStep = fGridPrecision;
            }
            // For positive values, both ends are truncated to whole multiples of the step. For
            // example, with a step of 0.1, 1.02 becomes 1.0 and 1.98 becomes 1.9, which gives 9
            // cells whose labels run from 1.1 to 1.9.
            fMin = (int)((fMin / fVertGridStep) + ((fMin < 0) ? -0.5 : 1.0) - 1) * fVertGridStep;
            fMax = (int)((fMax / fVertGridStep) - ((fMax < 0) ? 2.0 : 1) + 1) * fVertGridStep;
            int nNumCells = (int)((fMax - fMin) / fVertGridStep + 0.2);
            // Pixels per unit over the full padded range, so the grid lines match the scaling used
            // for the data.
            float fScale = height / (m_fLocalMax - m_fLocalMin);
            Color oGridColor = m_oGraphic.m_gridColor;
            // A darker variant of the grid colour, with each channel reduced by 40 and clamped at
            // 0.
            Color oDarkGridColor = Color.FromArgb(Math.Max(0, oGridColor.R - 40), Math.Max(0, oGridColor.G - 40), Math.Max(0, oGridColor.B - 40));
            Pen oGridPen = new Pen(oGridColor);
            Pen oDarkGridPen = new Pen(oDarkGridColor);
            // With no data the range is still at the sentinels, so only the top border is drawn.
            if (m_fLocalMax != float.MinValue && m_fLocalMin != float.MaxValue)
            {
                float fValue = fMin;
                for (int i = 0; i < nNumCells; i++)
                {
                    fValue += fVertGridStep;
                    int y = 1 + (int)(rect.Bottom - fScale * (fValue - m_fLocalMin));
                    // Lines that would fall on or outside the top or bottom edge are skipped,
                    // along with their labels.
                    if (y > rect.Top && y < rect.Bottom)
                    {
                        string sValue = fValue.ToString("F" + m_nPrecisionDigits.ToString(), m_oCulture);
                        oSize = g.MeasureString(sValue, oFont);
                        if (nWidth < oSize.Width + 2)
                        {
                            nWidth = (int)oSize.Width + 2;
                        }
                        // Values within 0.9 of a precision step of a multiple of 100 steps, for
                        // example multiples of 0.01 at 4 decimals, get the dark pen and dark
                        // label; continue keeps them from being drawn a second time in the normal
                        // colour.
                        if (Math.Abs(100.0 * fGridPrecision * (int)(Math.Abs(fValue) / (100.0 * fGridPrecision) + 0.5) - Math.Abs(fValue)) < fGridPrecision - fGridPrecision / 10)
                        {
                            g.DrawLine(oDarkGridPen, rect.Right - 3, y, rect.Left, y);
                            using (SolidBrush oBrush = new SolidBrush(oDarkGridColor))
                                g.DrawString(sValue, oFont, oBrush, rect.Right - nWidth + 1, y + 2);
                            continue;
                        }

                        g.DrawLine(oGridPen, rect.Right - 3, y, rect.Left, y);
                        using (SolidBrush oBrush = new SolidBrush(oGridColor))
                            g.DrawString(sValue, oFont, oBrush, rect.Right - nWidth + 1, y + 2);
                    }
                }
            }
            g.DrawLine(oDarkGridPen, rect.Left, rect.Top, rect.Right, rect.Top);
            // The clip that was saved is put back before that region object is disposed.
            g.Clip = oPrevRegion;
            oPrevRegion.Dispose();
            oFont.Dispose();
            oGridPen.Dispose();
            oDarkGridPen.Dispose();
            return nWidth;
        }
        public void OnDeleteIndicator(object sender, EventArgs e)
        {
            m_oGraphic.DeleteIndicator(this);
        }
        public virtual void OnApplyProperties(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// The base only empties each line; overrides recompute the values.
        /// </summary>
        public virtual void CalculateData()
        {
            foreach (CIndicatorLine oIndicatorLine in m_arIndicatorLines)
            {
                oIndicatorLine.m_arData.Clear();
            }
        }
        /// <summary>
        /// Works on the main form's graphic, not on this instance's graphic, and clears every line
        /// of every indicator in it.
        /// </summary>
        public static void ClearLinesData()
        {
            foreach (CIndicator oIndicator in Program.m_oMainForm.m_oGraphic.m_arIndicators)
            {
                foreach (CIndicatorLine oIndicatorLine in oIndicator.m_arIndicatorLines)
                {
                    oIndicatorLine.m_arData.Clear();
                }
            }
        }
        /// <summary>
        /// Drops trailing float.MinValue entries from each line and stops at the last real value,
        /// so a recalculation of the newest value starts from the end of the real data.
        /// </summary>
        public virtual void CalculateLastValue()
        {
            foreach (CIndicatorLine oIndicatorLine in m_arIndicatorLines)
            {
                for (int i = oIndicatorLine.m_arData.Count - 1; i >= 0; i--)
                {
                    float f = (float)oIndicatorLine.m_arData[i];
                    if (f != float.MinValue)
                    {
                        break;
                    }
                    oIndicatorLine.m_arData.RemoveAt(i);
                }
            }
        }
        public virtual void ShowProperties()
        {
        }
        /// <summary>
        /// Builds one " value\r\n" entry per line that has a real value at nIndex. Lines where the
        /// index is out of range or the value is the sentinel are skipped, so the result can be an
        /// empty string.
        /// </summary>
        public virtual string GetIndicatorString(int nIndex)
        {
            string sRetString = "";
            foreach (CIndicatorLine oIndicatorLine in m_arIndicatorLines)
            {
                if (nIndex < oIndicatorLine.m_arData.Count && nIndex >= 0)
                {
                    float f = (float)oIndicatorLine.m_arData[nIndex];
                    if (f != float.MinValue)
                    {
                        sRetString += " " + f.ToString("F" + m_nPrecisionDigits.ToString(), m_oCulture) + "\r\n";
                    }
                }
            }
            return sRetString;
        }
    }
    //--------------------------------------
    public abstract class CServer
    {
        /// <summary>
        /// The socket that TopUp reads from; it must be connected before TopUp is used.
        /// </summary>
        public System.Net.Sockets.Socket m_oSocket = null;
        public string m_sName;
        public int m_nPort;
        protected List<System.Net.IPEndPoint> m_arHostEndPoints;
        /// <summary>
        /// Starts unsignaled, so waiters block until a subclass sets it.
        /// </summary>
        public System.Threading.ManualResetEvent m_oServerLoginedEvent = new System.Threading.ManualResetEvent(false);
        public CServer(string sName, int nPort)
        {
            m_sName = sName;
            m_nPort = nPort;
            m_arHostEndPoints = new List<System.Net.IPEndPoint>();
        }

        public CServer()
        {
            m_arHostEndPoints = new List<System.Net.IPEndPoint>();
        }


        /// <summary>
        /// Reverses src, replaces each byte b with (256 − b) as a byte, XORs it with the key byte
        /// at the same output position (the key repeats), and appends a zero byte. For a 3-byte
        /// input, output[0] comes from src[2] and key[0], and the result is 4 bytes long.
        /// </summary>
        public byte[] Encrypt(byte[] src)
        {
            byte[] enc_key = Program.m_oEncoding.GetBytes("ENCRYPTION_KEY_PLACEHOLDER");
            int len = src.Length;
            byte[] dest = new byte[len + 1];
            for (int i = len - 1; i >= 0; i--)
            {
                int j = len - i - 1;
                if (j >= enc_key.Length)
                {
                    j %= enc_key.Length;
                }
                byte b = enc_key[j];
                dest[len - 1 - i] = (byte)((256 - src[i]) ^ b);
            }
            dest[len] = (byte)0;
            return dest;
        }
        /// <summary>
        /// Tops the stream up with blocking reads from m_oSocket until nNeeded bytes follow the
        /// read position, appending at the end and then restoring the position. False when the
        /// peer has closed the connection.
        /// </summary>
        protected bool TopUp(System.IO.Stream oStream, ref int nRecv, long nNeeded)
        {
            // nRecv counts every byte appended to the stream, so nRecv minus Position is the
            // number of unread bytes. For example, with nRecv at 100, Position at 90 and 20 bytes
            // needed, the loop blocks in Receive until at least 10 more bytes arrive.
            while (nNeeded > nRecv - oStream.Position)
            {
                byte[] arBuffer = new byte[5000];
                int nRead = m_oSocket.Receive(arBuffer);
                if (nRead == 0)
                    return false;
                nRecv += nRead;
                long nLastPosition = oStream.Position;
                oStream.Seek(0, System.IO.SeekOrigin.End);
                oStream.Write(arBuffer, 0, nRead);
                oStream.Seek(nLastPosition, System.IO.SeekOrigin.Begin);
            }
            return true;
        }
        /// <summary>
        /// The base class cannot connect and returns false; subclasses provide the real connection.
        /// </summary>
        protected virtual bool Connect()
        {
            return false;
        }
        public virtual void Start()
        {
        }
        public virtual void Stop()
        {
        }
    }
}
