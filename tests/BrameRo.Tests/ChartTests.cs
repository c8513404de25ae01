/*
 * Tests candle building from ticks, chart indicators and symbol switching against the app's static
 * Program state. Each test's constructor sets the Config and CLocalization instances, and Dispose
 * clears the main form and history server. Helpers build a symbol from closing prices, set a tick
 * on its instrument, and let CTickToCandleConverter or CGraphic.TickReceived apply it. They also
 * read each indicator's private line lists by reflection. Most indicator tests compare the values
 * left by live tick updates with those of a fresh CalculateData or CalculateIndicators on the same
 * candles, so both paths must agree exactly. MIN marks both a missing indicator value and a blank
 * candle's open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrameRo.Indicators;
using Xunit;

namespace BrameRo.Tests
{
    /// <summary>
    /// The chart on a fresh symbol of known hourly candles plus its blank free-space candles, as a
    /// history reply leaves it. The history server object is never started, so the chart's
    /// request only waits in its queue.
    /// </summary>
    public class ChartTests : IDisposable
    {
        /// <summary>
        /// A whole hour; candle i of NewSymbol and every tick offset are counted from it.
        /// </summary>
        static readonly DateTime s_dtStart = new DateTime(2013, 5, 2, 10, 0, 0);
        const float MIN = float.MinValue;

        /// <summary>
        /// xUnit makes a new instance for every test, so these statics are set again before each
        /// one.
        /// </summary>
        public ChartTests()
        {
            Program.m_config = Config.Instance;
            Program.m_oLocalization = CLocalization.Instance;
        }

        /// <summary>
        /// Only the per-test objects are cleared; m_config and m_oLocalization stay set for the
        /// next test.
        /// </summary>
        public void Dispose()
        {
            Program.m_oMainForm = null;
            Program.m_oHistoryServer = null;
        }

        /// <summary>
        /// Candle i closes at arCloses[i] at s_dtStart + i periods, with open, high and low apart
        /// from the close.
        /// </summary>
        static CSymbol NewSymbol(string sPeriod, params float[] arCloses)
        {
            CQuotesInstrument oInstrument = new CQuotesInstrument();
            oInstrument.sName = "TST";
            oInstrument.cField = 'B';
            // The period text fixes nPeriodMinutes, which spaces the candles below, so "H" candles
            // are one hour apart, as the AddHours offsets of the tick helpers assume.
            CSymbol oSymbol = new CSymbol(oInstrument, sPeriod);
            for (int i = 0; i < arCloses.Length; i++)
            {
                CCandle oCandle = new CCandle();
                oCandle.dtDateTime = s_dtStart.AddMinutes(i * oSymbol.nPeriodMinutes);
                // Close 1.25, for example, gives open 0.75, high 2.25 and low 0.25, the figures
                // the tick-conversion test starts from; the volume of 10 + i tells the candles
                // apart.
                oCandle.fOpen = arCloses[i] - 0.5f;
                oCandle.fHigh = arCloses[i] + 1;
                oCandle.fLow = arCloses[i] - 1;
                oCandle.fClose = arCloses[i];
                oCandle.nVolume = 10 + i;
                oSymbol.AddCandle(oCandle, false);
            }
            return oSymbol;
        }

        static float[] Wave(int nCount)
        {
            // Closes swing by 5 around 100 and drift up by 0.1 per candle, so indicators see both
            // gains and losses; i = 0 gives 100, and i = 30 gives about 100 + 5·sin(10) + 3 ≈
            // 100.28.
            return Enumerable.Range(0, nCount).Select(i => 100 + 5 * (float)Math.Sin(i / 3.0) + i / 10f).ToArray();
        }

        static CGraphic NewGraphic(params float[] arCloses)
        {
            // The MainForm and the unstarted history server must exist before the graphic is built
            // on the form.
            Program.m_oHistoryServer = new CHistoryServer();
            Program.m_oMainForm = new MainForm();
            CGraphic oGraphic = Program.m_oMainForm.m_oGraphic = new CGraphic(new Rectangle(0, 0, 240, 268), Program.m_oMainForm);
            oGraphic.m_oSymbol = NewSymbol("H", arCloses);
            // Blank candles are appended after the real ones before Update; with 8 closes the
            // price-oscillator test expects 13 values, 5 of them for blank candles.
            oGraphic.m_oSymbol.UpdateEmptyFreeSpaceCandles();
            oGraphic.Update();
            return oGraphic;
        }

        static void Tick(CSymbol oSymbol, DateTime dtTime, float fValue)
        {
            // Sets only the instrument's last quote, with a tick volume of 1; no candle changes
            // until the caller converts it.
            oSymbol.oInstrument.dtValueTime = dtTime;
            oSymbol.oInstrument.fValue = fValue;
            oSymbol.oInstrument.fTickVolume = 1;
        }

        static T Field<T>(Type oType, object oObject, string sName)
        {
            // GetField finds only fields that oType itself declares, so fields of CIndicator are
            // read through typeof(CIndicator); a wrong name gives null from GetField and then a
            // NullReferenceException.
            return (T)oType.GetField(sName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oObject);
        }

        static T Add<T>(CGraphic oGraphic, T oIndicator) where T : CIndicator
        {
            // Adding the indicator to the graphic before computing it lets later TickReceived
            // calls update it live.
            oGraphic.m_arIndicators.Add(oIndicator);
            oIndicator.CalculateData();
            return oIndicator;
        }

        /// <summary>A tick at s_dtStart + fHours: at or before the last candle's time it updates it.</summary>
        static void Tick(CGraphic oGraphic, double fHours, float fValue)
        {
            // With 30 hourly candles the last one is at hour 29, so 28.5 updates it, while 29.5
            // would open a candle at hour 30.
            Tick(oGraphic.m_oSymbol, s_dtStart.AddHours(fHours), fValue);
            oGraphic.TickReceived();
        }

        /// <summary>Every line's values for the real candles.</summary>
        static List<List<float>> Lines(CIndicator oIndicator, CGraphic oGraphic)
        {
            // Real candles are taken to come before the blank ones, so Take(nReal) drops the
            // values of the blank free-space candles from the comparison.
            int nReal = oGraphic.m_oSymbol.m_arData.Cast<CCandle>().Count(o => o.fOpen != MIN);
            return Field<List<CIndicatorLine>>(typeof(CIndicator), oIndicator, "m_arIndicatorLines")
                .Select(o => o.m_arData.Cast<float>().Take(nReal).ToList()).ToList();
        }

        static void AssertLiveEqualsFull(CIndicator oIndicator, CGraphic oGraphic)
        {
            // ToList copies the live values before CalculateData overwrites the same line lists in
            // place.
            List<List<float>> arLive = Lines(oIndicator, oGraphic);
            oIndicator.CalculateData();
            Assert.Equal(Lines(oIndicator, oGraphic), arLive);
        }

        static List<float> Values(CIndicator oIndicator, int nLine)
        {
            List<CIndicatorLine> arLines = Field<List<CIndicatorLine>>(typeof(CIndicator), oIndicator, "m_arIndicatorLines");
            return nLine < arLines.Count ? arLines[nLine].m_arData.Cast<float>().ToList() : new List<float>();
        }

        [Fact]
        public void TicksExtendTheLastCandleOrOpenTheNextOne()
        {
            CSymbol oSymbol = NewSymbol("M5", 1.25f);
            // The tick at -2 minutes falls into the candle at 0, making close 1.5 and volume 11
            // while high 2.25 and low 0.25 stay. The ticks at 7, 8 and 9 minutes form one candle
            // stamped 10 minutes, which shows that a candle's time is the end of its period. It
            // gets open 2.0, high 2.5, low 1.75, close 1.75 and volume 3.
            foreach (var oTick in new[] { Tuple.Create(-2, 1.5f), Tuple.Create(7, 2.0f), Tuple.Create(8, 2.5f), Tuple.Create(9, 1.75f) })
            {
                Tick(oSymbol, s_dtStart.AddMinutes(oTick.Item1), oTick.Item2);
                CTickToCandleConverter.OnTickResive(oSymbol);
            }

            CCandle[] arCandles = oSymbol.m_arData.Cast<CCandle>().ToArray();
            Assert.Equal(2, arCandles.Length);
            Assert.Equal(new object[] { 0.75f, 2.25f, 0.25f, 1.5f, 11 }, new object[] { arCandles[0].fOpen, arCandles[0].fHigh, arCandles[0].fLow, arCandles[0].fClose, arCandles[0].nVolume });
            Assert.Equal(s_dtStart.AddMinutes(10), arCandles[1].dtDateTime);
            Assert.Equal(new object[] { 2.0f, 2.5f, 1.75f, 1.75f, 3 }, new object[] { arCandles[1].fOpen, arCandles[1].fHigh, arCandles[1].fLow, arCandles[1].fClose, arCandles[1].nVolume });
        }

        [Fact]
        public void EveryIndicatorOfTheAddMenuComputesValues()
        {
            CGraphic oGraphic = NewGraphic(Wave(80));
            // The menu is found by its localized text, so the test depends on CLocalization's
            // sAddIndicator.
            MenuItem oAddMenu = oGraphic.m_oForm.m_oGraphicMenuItem.MenuItems.Cast<MenuItem>().Single(o => o.Text == Program.m_oLocalization.sAddIndicator);
            // Each click adds one indicator to the graphic; 15 is the number of items under all
            // groups together.
            foreach (MenuItem oGroup in oAddMenu.MenuItems)
                foreach (MenuItem oItem in oGroup.MenuItems)
                    oItem.PerformClick();

            Assert.Equal(15, oGraphic.m_arIndicators.Count);
            // Fractal keeps its marks apart from its lines.
            foreach (CIndicator oIndicator in oGraphic.m_arIndicators)
                Assert.True(oIndicator is CFractalIndicator
                    ? Field<ArrayList>(typeof(CFractalIndicator), oIndicator, "m_arCoverData").Cast<object>().Any(o => o.ToString() != "NONE")
                    : Enumerable.Range(0, 5).Any(n => Values(oIndicator, n).Any(f => f != MIN)), oIndicator.m_sName + " has no values");
        }

        [Fact]
        public void PriceOscillatorIsShortAverageMinusLongAverage()
        {
            CGraphic oGraphic = NewGraphic(1, 2, 4, 7, 11, 16, 22, 29);
            CIndicator oIndicator = new CPriceOscillatorIndicator(oGraphic);
            // Index 6 is the first value, as SMA(7) needs seven closes; the 5 blank candles make
            // the 13 entries.
            oIndicator.CalculateData();

            // SMA(5) - SMA(7) of the closes: (4+7+11+16+22)/5 - (1+2+4+7+11+16+22)/7 = 12 - 9, then
            // (7+11+16+22+29)/5 - (2+4+7+11+16+22+29)/7 = 17 - 13; the blank candles have none.
            Assert.Equal(new[] { MIN, MIN, MIN, MIN, MIN, MIN, 3f, 4f, MIN, MIN, MIN, MIN, MIN }, Values(oIndicator, 0));
        }

        [Fact]
        public void RsiLiveUpdateEqualsTheFullCalculation()
        {
            CGraphic oGraphic = NewGraphic(Wave(60));
            CIndicator oIndicator = new CRSIIndicator(oGraphic);
            oGraphic.m_arIndicators.Add(oIndicator);
            oIndicator.CalculateData();

            // The 60 candles end at hour 59, so a tick at 59.5 opens candle 60, the one whose RSI
            // is compared.
            Tick(oGraphic.m_oSymbol, s_dtStart.AddHours(59.5), 103);
            oGraphic.TickReceived();
            float fLive = Values(oIndicator, 0)[60];
            oIndicator.CalculateData();

            Assert.Equal(Values(oIndicator, 0)[60], fLive);
        }

        [Fact]
        public void MovingAveragesKeepAMissingValueInItsPlace()
        {
            List<float> arValues = new List<float> { 2, MIN, 4, 6 };

            // The expectations show a MIN input leaving MIN at its index and being skipped
            // afterwards: SMA(2) at index 2 averages only the 4, then (4+6)/2 = 5.
            Assert.Equal(new[] { MIN, MIN, 4f, 5f }, CMathematics.SMA(arValues, 2));
            // Weights 1 and 2 give (4 + 2·6)/3 = 16/3 at the last index.
            Assert.Equal(new[] { MIN, MIN, 4f, (float)(16.0 / 3) }, CMathematics.WMA(arValues, 2));
            // The numbers fit a factor of 2/(3+1) = 0.5: 2, then 0.5·4 + 0.5·2 = 3, then 0.5·6 +
            // 0.5·3 = 4.5.
            Assert.Equal(new[] { 2f, MIN, 3f, 4.5f }, CMathematics.EMA(arValues, 3));
        }

        [Fact]
        public void LiveUpdatesEqualTheFullCalculation()
        {
            CGraphic oGraphic = NewGraphic(Wave(62));
            CMAIndicator oEMA = new CMAIndicator(oGraphic), oShiftedMA = new CMAIndicator(oGraphic);
            // ShowProperties creates the property controls that are set here, and
            // OnApplyProperties reads them into the indicator.
            oEMA.ShowProperties();
            oEMA.oTypeComboBox.SelectedIndex = (int)MA_TYPE.EXPONENTIAL;
            oEMA.OnApplyProperties(null, EventArgs.Empty);
            oShiftedMA.ShowProperties();
            oShiftedMA.oYShiftTextBox.Text = "2";
            oShiftedMA.OnApplyProperties(null, EventArgs.Empty);
            CStochasticIndicator oStochastic = new CStochasticIndicator(oGraphic);
            oStochastic.m_nType = MA_TYPE.EXPONENTIAL;
            // RAVI's slow period of 65 is reached only by the live candles.
            oGraphic.m_arIndicators.AddRange(new CIndicator[] { oEMA, oShiftedMA, new CMACDIndicator(oGraphic),
                new CMACDHistoIndicator(oGraphic), oStochastic, new CRAVIIndicator(oGraphic), new CAlligatorIndicator(oGraphic) });
            oGraphic.CalculateIndicators();

            // Ticks every half hour from 61.5 to 66 with values 100, 101, 102 in turn: each
            // half-past tick opens a new candle and each whole-hour tick updates it, so candles 62
            // to 66 are added.
            for (int i = 0; i < 10; i++)
            {
                Tick(oGraphic.m_oSymbol, s_dtStart.AddHours(61.5 + i / 2.0), 100 + i % 3);
                oGraphic.TickReceived();
            }
            // Values use round-trip format and trailing MIN entries are cut, so only values up to
            // the last computed one must match; the assertion lists the names of indicators that
            // differ.
            Func<CIndicator, string> LineTexts = o => string.Join(" | ", Enumerable.Range(0, 3).Select(n =>
                string.Join(" ", Values(o, n).Select(f => f.ToString("R")).Reverse().SkipWhile(s => s == MIN.ToString("R")).Reverse())));
            List<string> arLive = oGraphic.m_arIndicators.Select(LineTexts).ToList();
            oGraphic.CalculateIndicators();

            Assert.Empty(oGraphic.m_arIndicators.Where((o, i) => LineTexts(o) != arLive[i]).Select(o => o.m_sName));
        }

        [Fact]
        public void TextThatIsNoNumberInAnIndicatorBoxIsDiscarded()
        {
            CGraphic oGraphic = NewGraphic(Wave(40));
            CRSIIndicator oRSI = new CRSIIndicator(oGraphic);
            // RSI keeps its smoothing length in this box alone, so it has no stored value to show.
            TextBox oRSILevel = Field<TextBox>(typeof(CRSIIndicator), oRSI, "MetodsFieldLevel");
            foreach (CIndicator oIndicator in new CIndicator[] { new CMAIndicator(oGraphic), new CMACDIndicator(oGraphic),
                new CMACDHistoIndicator(oGraphic), new CStochasticIndicator(oGraphic), new CRAVIIndicator(oGraphic),
                new CAlligatorIndicator(oGraphic), new CVolumeIndicator(oGraphic), new CFractalIndicator(oGraphic),
                new CMomentumIndicator(oGraphic), new CPriceChannelIndicator(oGraphic), new CZigzagIndicator(oGraphic),
                oRSI, new CBollingerIndicator(oGraphic), new CIchimokuIndicator(oGraphic), new CPriceOscillatorIndicator(oGraphic) })
            {
                // Add computes the indicator first; ShowProperties then fills Page with the boxes
                // that are overwritten below.
                Add(oGraphic, oIndicator).ShowProperties();
                foreach (TextBox oBox in oIndicator.Page.Controls.OfType<TextBox>().Where(o => o != oRSILevel))
                    oBox.Text = "x";

                oIndicator.OnApplyProperties(null, EventArgs.Empty);

                // After applying, no box may still show the rejected text.
                Assert.DoesNotContain("x", oIndicator.Page.Controls.OfType<TextBox>().Select(o => o.Text));
            }
        }

        [Fact]
        public void RsiUpdateOfTheLastCandleEqualsTheFullCalculation()
        {
            CGraphic oGraphic = NewGraphic(Enumerable.Range(0, 30).Select(i => 100 + 5 * (float)Math.Sin(i / 3.0)).ToArray());
            CIndicator oIndicator = Add(oGraphic, new CRSIIndicator(oGraphic));

            // Candle 29 is the last, so hour 28.5 updates it; 90 lies below the wave's lowest
            // close of about 95.
            Tick(oGraphic, 28.5, 90);
            AssertLiveEqualsFull(oIndicator, oGraphic);
        }

        [Fact]
        public void RsiOfOnlyRisingPricesIsHundred()
        {
            CGraphic oGraphic = NewGraphic(Enumerable.Range(1, 20).Select(i => (float)i).ToArray());
            CIndicator oIndicator = Add(oGraphic, new CRSIIndicator(oGraphic));

            // Closes 1 to 20 never fall, so each value after the first 14 must be exactly 100.
            Assert.All(Lines(oIndicator, oGraphic)[0].Skip(14), f => Assert.Equal(100f, f));
        }

        [Fact]
        public void ZigzagLiveUpdateAfterAVertexOnTheLastCandleEqualsTheFullCalculation()
        {
            // Closes 10, 12, 11, 13 put the last vertex on candle 3; a tick at 2.5 updates that
            // candle, and one at 3.5 opens candle 4.
            CGraphic oGraphic = NewGraphic(10, 12, 11, 13);
            CIndicator oIndicator = Add(oGraphic, new CZigzagIndicator(oGraphic));

            // A tick into the vertex's own candle, then one that opens the next candle.
            Tick(oGraphic, 2.5, 12.5f);
            AssertLiveEqualsFull(oIndicator, oGraphic);
            Tick(oGraphic, 3.5, 12.5f);
            AssertLiveEqualsFull(oIndicator, oGraphic);
        }

        [Fact]
        public void ZigzagWithoutReversalStaysInThePriceRange()
        {
            CGraphic oGraphic = NewGraphic(10, 10, 10, 10);
            CIndicator oIndicator = Add(oGraphic, new CZigzagIndicator(oGraphic));

            // All closes are 10, so highs are 11 and lows 9, and every drawn point must lie
            // between them.
            Assert.All(Lines(oIndicator, oGraphic)[0].Where(f => f != MIN), f => Assert.InRange(f, 9, 11));
        }

        [Fact]
        public void FractalLiveUpdateMarksEqualHighsAsTheFullCalculation()
        {
            // Highs are 2, 3, 4, 6, 6, 5, so candles 3 and 4 share the top high; the tick at 5.5
            // opens candle 6, making 7 candles whose marks are compared.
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
            // Bollinger's period is 20, Momentum needs 22 candles and Stochastic 7; the ticks open candles 4 to 22.
            CGraphic oGraphic = NewGraphic(Enumerable.Range(0, 3).Select(i => 100 + (float)Math.Sin(i)).ToArray());
            CIndicator[] arIndicators = { Add(oGraphic, new CBollingerIndicator(oGraphic)), Add(oGraphic, new CMomentumIndicator(oGraphic)),
                Add(oGraphic, new CStochasticIndicator(oGraphic)) };
            // Ticks at 2.5 to 20.5 each open one new candle, taking the 3 candles to 22 while the
            // indicators update live.
            for (int i = 3; i < 22; i++)
                Tick(oGraphic, i - 0.5, 100 + i % 3);

            foreach (CIndicator oIndicator in arIndicators)
                AssertLiveEqualsFull(oIndicator, oGraphic);
        }

        [Fact]
        public void NewCandleAfterOnlyBlankCandlesReplacesThem()
        {
            // The log sits next to the assembly's module; an unchanged length shows AddCandle
            // logged nothing.
            string sLog = Path.GetDirectoryName(typeof(CSymbol).Assembly.GetModules()[0].FullyQualifiedName) + "\\BrameRo.log";
            Func<long> LogLength = () => File.Exists(sLog) ? new FileInfo(sLog).Length : 0;
            CSymbol oSymbol = NewSymbol("H");
            oSymbol.UpdateEmptyFreeSpaceCandles();
            CCandle oCandle = new CCandle();
            // The symbol has blank candles only, and the new candle lies a day ahead of the
            // current time.
            oCandle.dtDateTime = DateTime.Now.AddDays(1);
            oCandle.fOpen = oCandle.fHigh = oCandle.fLow = oCandle.fClose = 1;
            long nLogLength = LogLength();

            oSymbol.AddCandle(oCandle, true);

            // The blank candles are dropped, leaving just the added one.
            Assert.Equal(new[] { oCandle }, oSymbol.m_arData.Cast<CCandle>());
            Assert.Equal(nLogLength, LogLength());
        }

        [Fact]
        public void CandleWithTheLastTimeOverwritesTheLastCandle()
        {
            CSymbol oSymbol = NewSymbol("H", 1, 2);
            CCandle oCandle = new CCandle();
            // The same time as the second candle, hour 1, so no candle is appended.
            oCandle.dtDateTime = s_dtStart.AddHours(1);

            oSymbol.AddCandle(oCandle, true);

            // The object itself replaces the old candle instead of its values being copied over.
            Assert.Same(oCandle, oSymbol.m_arData[1]);
        }

        [Fact]
        public void AlligatorRaisesTheFreeSpaceToItsLargestShiftOnce()
        {
            CGraphic oGraphic = NewGraphic(Wave(40));
            oGraphic.m_arIndicators.Add(new CAlligatorIndicator(oGraphic));
            oGraphic.CalculateIndicators();
            // The second run must not raise the blank-candle count again.
            oGraphic.CalculateIndicators();

            // Eight is the largest of the Alligator's shifts.
            Assert.Equal(8, oGraphic.m_oSymbol.nFreeSpaceCandles);
        }

        [Fact]
        public void ShiftedMovingAverageReplacesItsLastValueOnTicks()
        {
            CGraphic oGraphic = NewGraphic(Wave(40));
            CMAIndicator oIndicator = new CMAIndicator(oGraphic);
            oGraphic.m_arIndicators.Add(oIndicator);
            oIndicator.ShowProperties();
            // The box text is read when the properties are applied.
            oIndicator.oTimeShiftUpDown.Text = "3";
            oIndicator.OnApplyProperties(null, EventArgs.Empty);

            // Both ticks fall before hour 39, the last candle, so they update it twice without
            // opening a candle.
            Tick(oGraphic.m_oSymbol, s_dtStart.AddHours(38.5), 103);
            oGraphic.TickReceived();
            Tick(oGraphic.m_oSymbol, s_dtStart.AddHours(38.6), 104);
            oGraphic.TickReceived();

            // 40 candles plus the shift of 3; a second tick that appended a value would make 44.
            Assert.Equal(40 + 3, Values(oIndicator, 0).Count);
        }

        [Fact]
        public void SwitchedSymbolOpensOnItsOwnCandles()
        {
            CGraphic oGraphic = NewGraphic(Wave(80));
            // A start index valid for 80 candles but past the end of the shorter symbol's 40.
            oGraphic.m_nStartIndex = 60;
            // GetSymbol gives the "TS2" symbol that the menu click looks up by name, field and
            // period.
            CSymbol oShorter = Program.GetSymbol("TS2", 'B', "H");
            foreach (CCandle oCandle in NewSymbol("H", Wave(40)).m_arData)
                oShorter.AddCandle(oCandle, false);
            // Items nested as name, field, period, so the click handler can read all three from
            // the period item and its parents.
            MenuItem oName = new MenuItem("TS2"), oField = new MenuItem("B"), oPeriod = new MenuItem("H");
            oName.MenuItems.Add(oField);
            oField.MenuItems.Add(oPeriod);
            // Config.Instance is shared by all tests, so its subscription list is saved here and
            // restored in finally.
            List<string> arSaved = Program.m_config.arSubscribedInstruments;
            Program.m_config.arSubscribedInstruments = new List<string>();
            // A new, unstarted quotes server for the switch to use.
            Program.m_oQuotesServer = new CQuotesServer();
            try
            {
                oGraphic.ChangeCurrentSymbolMenuClick(oPeriod, EventArgs.Empty);

                Assert.Same(oShorter, oGraphic.m_oSymbol);
                // Its 40 candles and the blank ones after them, 30 to a window.
                Assert.Equal(oShorter.m_arData.Count - 30, oGraphic.m_nStartIndex);
            }
            finally
            {
                Program.m_config.arSubscribedInstruments = arSaved;
                Program.m_oQuotesServer = null;
            }
        }
    }
}
