// Stand-in for the broker's servers: the price path of each instrument. The path is a seeded
// random walk built from value noise at time scales from seconds to decades, so the price at any
// moment, past or present, is one fixed number: live ticks, ELST, history candles and the dealer's
// quotes all read the same path.
using System;

namespace BrokerStub
{
    public class CCandleData
    {
        public DateTime dtTime;
        public double fOpen, fHigh, fLow, fClose;
        public DateTime dtHigh, dtLow;
        public int nVolume;
    }

    public class CMarket
    {
        const int OCTAVES = 16;
        const double SCALE_BASE = 2.0;
        const double GROWTH = 3.0;
        const double SIGMA_PER_SQRT_SECOND = 4e-5;
        const double LONGEST_SWING_SECONDS = 86400.0;
        static readonly DateTime EPOCH = new DateTime(2000, 1, 1);

        int m_nSeed;

        public CMarket(int nSeed)
        {
            m_nSeed = nSeed;
        }

        /// <summary>
        /// The bid of the instrument at that moment, rounded to its precision.
        /// </summary>
        public double GetBid(CStubInstrument oInstrument, DateTime dtTime)
        {
            double t = (dtTime - EPOCH).TotalSeconds;
            double fShift = 0;
            double fScale = SCALE_BASE;
            for (int k = 0; k < OCTAVES; k++, fScale *= GROWTH)
            {
                double x = t / fScale;
                long i = (long)Math.Floor(x);
                double f = x - i;
                double fNoise = Noise(oInstrument.nID, k, i) * (1 - f) + Noise(oInstrument.nID, k, i + 1) * f;
                fShift += fNoise * SIGMA_PER_SQRT_SECOND * Math.Sqrt(Math.Min(fScale, LONGEST_SWING_SECONDS));
            }
            return Math.Round(oInstrument.fStartPrice * Math.Exp(fShift), oInstrument.nPrecision);
        }

        public double GetAsk(CStubInstrument oInstrument, DateTime dtTime)
        {
            return Math.Round(GetBid(oInstrument, dtTime) + oInstrument.nSpread / (double)oInstrument.nDivisor, oInstrument.nPrecision);
        }

        /// <summary>
        /// The value of field 'B' (bid) or 'A' (ask) at that moment.
        /// </summary>
        public double GetValue(CStubInstrument oInstrument, char cField, DateTime dtTime)
        {
            return cField == 'A' ? GetAsk(oInstrument, dtTime) : GetBid(oInstrument, dtTime);
        }

        /// <summary>
        /// The candle of [dtFrom, dtTo), sampled at up to 120 points of the path, with the times of its high and low.
        /// </summary>
        public CCandleData GetCandle(CStubInstrument oInstrument, char cField, DateTime dtFrom, DateTime dtTo)
        {
            CCandleData oCandle = new CCandleData();
            oCandle.dtTime = dtFrom;
            int nSamples = (int)Math.Max(2, Math.Min(120, (dtTo - dtFrom).TotalSeconds));
            double fStep = (dtTo - dtFrom).TotalSeconds / nSamples;
            oCandle.fHigh = double.MinValue;
            oCandle.fLow = double.MaxValue;
            for (int i = 0; i < nSamples; i++)
            {
                DateTime dtSample = dtFrom.AddSeconds(i * fStep);
                double fValue = GetValue(oInstrument, cField, dtSample);
                if (i == 0) oCandle.fOpen = fValue;
                oCandle.fClose = fValue;
                if (fValue > oCandle.fHigh) { oCandle.fHigh = fValue; oCandle.dtHigh = dtSample; }
                if (fValue < oCandle.fLow) { oCandle.fLow = fValue; oCandle.dtLow = dtSample; }
            }
            oCandle.nVolume = nSamples;
            return oCandle;
        }

        /// <summary>
        /// A fixed pseudo-random number in [-1, 1] for (instrument, octave, step).
        /// </summary>
        double Noise(int nInstrument, int nOctave, long nStep)
        {
            ulong h = (ulong)nStep * 0x9E3779B97F4A7C15UL ^ (ulong)(m_nSeed * 7919 + nInstrument * 104729 + nOctave * 15485863);
            h ^= h >> 33; h *= 0xff51afd7ed558ccdUL; h ^= h >> 33; h *= 0xc4ceb9fe1a85ec53UL; h ^= h >> 33;
            return (h >> 11) / (double)(1UL << 53) * 2 - 1;
        }
    }
}
