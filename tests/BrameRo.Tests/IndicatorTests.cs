using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrameRo.Indicators;
using Xunit;

namespace BrameRo.Tests
{
    /// <summary>
    /// Indicators on a chart of known hourly candles (open, high and low apart from the close) plus
    /// the blank free-space candles; a live update must give what a full calculation gives.
    /// </summary>
    public class IndicatorTests : IDisposable
    {
        static readonly DateTime s_dtStart = new DateTime(2013, 5, 2, 10, 0, 0);
        const float MIN = float.MinValue;

        public IndicatorTests()
        {
            Program.m_config = Config.Instance;
            Program.m_oLocalization = CLocalization.Instance;
        }

        public void Dispose()
        {
            Program.m_oForm1 = null;
            Program.m_oHistoryServer = null;
        }

        static CGraphic NewGraphic(params float[] arCloses)
        {
            Program.m_oHistoryServer = new CHistoryServer();
            Program.m_oForm1 = new MainForm();
            CGraphic oGraphic = Program.m_oForm1.m_oGraphic = new CGraphic(new Rectangle(0, 0, 240, 268), Program.m_oForm1);
            CQuotesInstrument oInstrument = new CQuotesInstrument();
            oInstrument.sName = "TST";
            oInstrument.cField = 'B';
            oGraphic.m_oSymbol = new CSymbol(oInstrument, "H");
            for (int i = 0; i < arCloses.Length; i++)
            {
                CCandle oCandle = new CCandle();
                oCandle.dtDateTime = s_dtStart.AddHours(i);
                oCandle.fOpen = arCloses[i] - 0.5f;
                oCandle.fHigh = arCloses[i] + 1;
                oCandle.fLow = arCloses[i] - 1;
                oCandle.fClose = arCloses[i];
                oCandle.nVolume = 10 + i;
                oGraphic.m_oSymbol.AddCandle(oCandle, false);
            }
            oGraphic.m_oSymbol.UpdateEmptyFreeSpaceCandles();
            oGraphic.Update();
            return oGraphic;
        }

        static T Add<T>(CGraphic oGraphic, T oIndicator) where T : CIndicator
        {
            oGraphic.m_arIndicators.Add(oIndicator);
            oIndicator.CalculateData();
            return oIndicator;
        }

        /// <summary>A tick at s_dtStart + fHours: at or before the last candle's time it updates it.</summary>
        static void Tick(CGraphic oGraphic, double fHours, float fValue)
        {
            oGraphic.m_oSymbol.oInstrument.dtValueTime = s_dtStart.AddHours(fHours);
            oGraphic.m_oSymbol.oInstrument.fValue = fValue;
            oGraphic.m_oSymbol.oInstrument.fTickVolume = 1;
            oGraphic.TickReceived();
        }

        static T Field<T>(Type oType, object oObject, string sName)
        {
            return (T)oType.GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oObject);
        }

        /// <summary>Every line's values for the real candles.</summary>
        static List<List<float>> Lines(CIndicator oIndicator, CGraphic oGraphic)
        {
            int nReal = oGraphic.m_oSymbol.m_arData.Cast<CCandle>().Count(o => o.fOpen != MIN);
            return Field<List<CIndicatorLine>>(typeof(CIndicator), oIndicator, "m_arIndicatorLines")
                .Select(o => o.m_arData.Cast<float>().Take(nReal).ToList()).ToList();
        }

        static void AssertLiveEqualsFull(CIndicator oIndicator, CGraphic oGraphic)
        {
            List<List<float>> arLive = Lines(oIndicator, oGraphic);
            oIndicator.CalculateData();
            Assert.Equal(Lines(oIndicator, oGraphic), arLive);
        }

        [Fact]
        public void RsiUpdateOfTheLastCandleEqualsTheFullCalculation()
        {
            CGraphic oGraphic = NewGraphic(Enumerable.Range(0, 30).Select(i => 100 + 5 * (float)Math.Sin(i / 3.0)).ToArray());
            CIndicator oIndicator = Add(oGraphic, new CRSIIndicator(oGraphic));

            Tick(oGraphic, 28.5, 90);
            AssertLiveEqualsFull(oIndicator, oGraphic);
        }

        [Fact]
        public void RsiOfOnlyRisingPricesIsHundred()
        {
            CGraphic oGraphic = NewGraphic(Enumerable.Range(1, 20).Select(i => (float)i).ToArray());
            CIndicator oIndicator = Add(oGraphic, new CRSIIndicator(oGraphic));

            Assert.All(Lines(oIndicator, oGraphic)[0].Skip(14), f => Assert.Equal(100f, f));
        }

        [Fact]
        public void ZigzagLiveUpdateAfterAVertexOnTheLastCandleEqualsTheFullCalculation()
        {
            CGraphic oGraphic = NewGraphic(10, 12, 11, 13);
            CIndicator oIndicator = Add(oGraphic, new CZigzagIndicator(oGraphic));

            Tick(oGraphic, 3.5, 12.5f);
            AssertLiveEqualsFull(oIndicator, oGraphic);
        }

        [Fact]
        public void ZigzagWithoutReversalStaysInThePriceRange()
        {
            CGraphic oGraphic = NewGraphic(10, 10, 10, 10);
            CIndicator oIndicator = Add(oGraphic, new CZigzagIndicator(oGraphic));

            Assert.All(Lines(oIndicator, oGraphic)[0].Where(f => f != MIN), f => Assert.InRange(f, 9, 11));
        }

        [Fact]
        public void FractalLiveUpdateMarksEqualHighsAsTheFullCalculation()
        {
            CGraphic oGraphic = NewGraphic(1, 2, 3, 5, 5, 4);
            CIndicator oIndicator = Add(oGraphic, new CFractalIndicator(oGraphic));
            Func<List<object>> Marks = () => new[] { "m_arCoverData", "m_arColorData" }
                .SelectMany(s => Field<ArrayList>(typeof(CFractalIndicator), oIndicator, s).Cast<object>().Take(7)).ToList();

            Tick(oGraphic, 5.5, 3);
            List<object> arLive = Marks();
            oIndicator.CalculateData();

            Assert.Equal(Marks(), arLive);
        }

        [Fact]
        public void ShortHistoryGrowsLiveAsTheFullCalculation()
        {
            // Bollinger's period is 20 and Momentum needs 22 candles; the ticks open candles 17 to 22.
            CGraphic oGraphic = NewGraphic(Enumerable.Range(0, 16).Select(i => 100 + (float)Math.Sin(i)).ToArray());
            CIndicator[] arIndicators = { Add(oGraphic, new CBollingerIndicator(oGraphic)), Add(oGraphic, new CMomentumIndicator(oGraphic)) };
            for (int i = 16; i < 22; i++)
                Tick(oGraphic, i - 0.5, 100 + i % 3);

            foreach (CIndicator oIndicator in arIndicators)
                AssertLiveEqualsFull(oIndicator, oGraphic);
        }

        [Fact]
        public void ApplyingNonNumericPropertiesThrowsNothing()
        {
            CGraphic oGraphic = NewGraphic(Enumerable.Range(0, 30).Select(i => 100 + (float)Math.Sin(i)).ToArray());
            foreach (CIndicator oIndicator in new CIndicator[] { new CVolumeIndicator(oGraphic), new CFractalIndicator(oGraphic),
                new CMomentumIndicator(oGraphic), new CPriceChannelIndicator(oGraphic), new CZigzagIndicator(oGraphic),
                new CRSIIndicator(oGraphic), new CBollingerIndicator(oGraphic), new CIchimokuIndicator(oGraphic) })
            {
                Add(oGraphic, oIndicator).ShowProperties();
                foreach (TextBox oBox in oIndicator.Page.Controls.OfType<TextBox>())
                    oBox.Text = "x";
                oIndicator.OnApplyProperties(null, EventArgs.Empty);
            }
        }
    }
}
