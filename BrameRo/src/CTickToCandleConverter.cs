using System;

namespace BrameRo
{
    /// <summary>
    /// Builds candles from live ticks: a tick either extends the newest candle or opens a new one
    /// on the period grid.
    /// </summary>
    static class CTickToCandleConverter
    {
        private static CCandle GetLastCandle()
        {
            return (CCandle)Program.m_oMainForm.m_oGraphic.m_oSymbol.m_arData[Program.m_oMainForm.m_oGraphic.m_oSymbol.m_arData.Count - 1];
        }
        /// <summary>
        /// Steps forward from the last candle's time by whole periods until at or past the tick time.
        /// Example: last 10:00, period 5, tick 10:07 gives 10:10. Loops forever if nPeriodMinutes
        /// is zero or negative.
        /// </summary>
        private static DateTime GetCorrectCandleTime(DateTime dtValueTime, int nPeriodMinutes, DateTime dtLastCanleCorrectTime)
        {
            DateTime tempTime = dtLastCanleCorrectTime;
            bool bContinue = true;
            while (bContinue)
            {
                tempTime = tempTime.AddMinutes(nPeriodMinutes);
                // At or after the tick: a candle's time is its end, so a tick exactly on a
                // boundary time belongs to the candle that ends there.
                if (tempTime - dtValueTime >= TimeSpan.Zero)
                    bContinue = false;
            }
            return tempTime;
        }
        /// <summary>
        /// Does nothing when the symbol has no candles yet, because a new candle's time is derived
        /// from the previous one.
        /// </summary>
        public static void OnTickResive(CSymbol oSymbol)
        {
            CQuotesInstrument oInstrument = oSymbol.oInstrument;
            if (!oInstrument.bValidValue)
                return;

            CCandle ocandle = null;
            if (oSymbol.m_arData.Count > 0)
            {
                ocandle = (CCandle)oSymbol.m_arData[oSymbol.m_arData.Count - 1];
                // A candle's time is its end: a tick later than it belongs to a new candle, a tick
                // at or before it updates the current one.
                if (oInstrument.dtValueTime - ocandle.dtDateTime > TimeSpan.Zero)
                    ocandle = null;
                //---
                // если нет котира с таким временем создаем новый
                if (ocandle == null)
                {
                    ocandle = new CCandle();
                    ocandle.dtDateTime = GetCorrectCandleTime(oInstrument.dtValueTime, oSymbol.nPeriodMinutes, ((CCandle)oSymbol.m_arData[oSymbol.m_arData.Count - 1]).dtDateTime);
                    ocandle.fOpen = oInstrument.fValue;
                    ocandle.fHigh = oInstrument.fValue;
                    ocandle.fLow = oInstrument.fValue;
                    ocandle.fClose = oInstrument.fValue;
                    // The candle is added before its volume is set; CheckTheLimit runs after it is
                    // in the list.
                    oSymbol.m_arData.Add(ocandle);
                    ocandle.nVolume = (int)oInstrument.fTickVolume;
                    oSymbol.CheckTheLimit();
                }
                else
                {
                    // добавляем тик в свечу
                    ocandle.fClose = oInstrument.fValue;
                    if (oInstrument.fValue > ocandle.fHigh) ocandle.fHigh = oInstrument.fValue;
                    if (oInstrument.fValue < ocandle.fLow) ocandle.fLow = oInstrument.fValue;
                    // Volume is truncated to int on every tick, so fractional tick volumes are
                    // dropped.
                    ocandle.nVolume += (int)oInstrument.fTickVolume;
                }
            }
        }
    }
}
