using System;

namespace BrameRo
{
    /// <summary>
    /// One candle of a symbol. A new candle has its four prices at float.MinValue, which marks the
    /// blank "free space" candles of CSymbol.AddEmptyFreeSpaceCandles.
    /// </summary>
    public class CCandle
    {
        public DateTime dtDateTime;
        public float fOpen;
        public float fHigh;
        public float fLow;
        public float fClose;
        public int nVolume;

        public CCandle()
        {
            fOpen = float.MinValue;
            fHigh = float.MinValue;
            fLow = float.MinValue;
            fClose = float.MinValue;
        }
    }
}
