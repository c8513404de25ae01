/*
 * Holds the candle series for one instrument and period in m_arData, kept ascending by time, and
 * stores it in a binary file under a Data folder beside the running assembly. All candles go
 * through AddCandle, whether loaded, received from the history server, or empty placeholders.
 * AddCandle inserts each one by time and lets a real candle absorb the empty ones just before it.
 * Candles whose fOpen equals float.MinValue count as empty. A run of them at the tail reserves
 * free space on the chart, and UpdateEmptyFreeSpaceCandles rebuilds that run after a load or when
 * its size changes. Indicators read the series by index through GetFieldData, GetListByFild and
 * the time/index lookups.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;
using System.IO;



namespace BrameRo
{
    public class CSymbol
    {
        private CQuotesInstrument m_oInstrument;
        private string m_sPeriod;
        /// <summary>
        /// CCandle objects, ascending by dtDateTime, with any placeholders at the tail; public so
        /// indicators index it directly.
        /// </summary>
        public System.Collections.ArrayList m_arData;
        /// <summary>
        /// Number of placeholder candles kept after the last real one.
        /// </summary>
        private int m_nFreeSpaceCandles = 5;

        /// <summary>
        /// Leaves instrument and period unset; nPeriodMinutes then falls back to 1.
        /// </summary>
        public CSymbol()
        {
            m_arData = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Reuses the instrument registered under this name and field letter. Otherwise it creates
        /// one with 4 precision digits and the eight periods M1 to Y, and adds it to
        /// Program.m_arQuotesInstruments so the next lookup finds it.
        /// </summary>
        public CSymbol(string sName, char cField, string sPeriod)
        {
            m_arData = new System.Collections.ArrayList();
            m_oInstrument = Program.GetInstrument(sName, cField);
            if (m_oInstrument == null)
            {
                m_oInstrument = new CQuotesInstrument();
                // oInstrument is a getter over m_oInstrument, so these lines fill in the instance
                // just created.
                oInstrument.sName = sName;
                oInstrument.cField = cField;
                oInstrument.nPrecisionDigits = 4;
                oInstrument.AddSymbol("M1");
                oInstrument.AddSymbol("M5");
                oInstrument.AddSymbol("M10");
                oInstrument.AddSymbol("H");
                oInstrument.AddSymbol("H3");
                oInstrument.AddSymbol("D");
                oInstrument.AddSymbol("M"); 
                oInstrument.AddSymbol("Y");
                Program.m_arQuotesInstruments.Add(oInstrument);

            }
            m_sPeriod = sPeriod;
        }

        public CSymbol(CQuotesInstrument oInstrument, string sPeriod)
        {
            m_arData = new System.Collections.ArrayList();
            m_oInstrument = oInstrument;
            m_sPeriod = sPeriod;
        }



        public CQuotesInstrument oInstrument
        {
            get { return m_oInstrument; }
        }

        /// <summary>
        /// Setting the count rebuilds the trailing placeholders at once.
        /// </summary>
        public int nFreeSpaceCandles
        {
            get
            {
                return m_nFreeSpaceCandles;
            }
            set
            {
                m_nFreeSpaceCandles = value;
                UpdateEmptyFreeSpaceCandles();
            }
        }

        public string sPeriod
        {
            get { return m_sPeriod; }
        }

		
        public static string GetFieldName(SOURCE_FIELD nField)
        {
            switch (nField)
            {
                case SOURCE_FIELD.OPEN: return "Open";
                case SOURCE_FIELD.HIGH: return "High";
                case SOURCE_FIELD.LOW: return "Low";
                case SOURCE_FIELD.CLOSE: return "Close";
                default: return "Volume";
            }
        }



        /// <summary>
        /// Candle length in minutes: a month is taken as 30 × 1440 = 43200 and a year as 365 × 1440
        /// = 525600. Unknown or null codes give 1.
        /// </summary>
        public int nPeriodMinutes
        {
            get
            {
                switch (m_sPeriod)
                {
                    case "M1": return 1;
                    case "M5": return 5;
                    case "M10": return 10;
                    case "H": return 60;
                    case "H3": return 180;
                    case "D": return 1440;
                    case "M": return 43200;
                    case "Y": return 525600;
                    default: return 1;
                }
            }
        }



        /// <summary>
        /// Built from the folder of the assembly's first module plus Data, then instrument name,
        /// field letter, period and .dat; for example, name ABC, field X and period H3 give
        /// ABCXH3.dat. Reading this property creates the folder if it is absent.
        /// </summary>
        private string sFileName
        {
            get
            {
                string sPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\Data\\";
                if (!Directory.Exists(sPath))
                    Directory.CreateDirectory(sPath); 
                return sPath + m_oInstrument.sName + m_oInstrument.cField.ToString() + m_sPeriod + ".dat";
            }
        }


        public void RequestData(int nDataCount)
        {
            if (Program.m_oHistoryServer != null)
                Program.m_oHistoryServer.RequestData(this, nDataCount);
        }

        public void RequestData(DateTime dtFrom, DateTime dtTo)
        {
            if (Program.m_oHistoryServer != null)
                Program.m_oHistoryServer.RequestData(this, dtFrom, dtTo);
        }




        /// <summary>
        /// Reads one Int32 of precision digits, then 28-byte records (Int64 UTC file time, four
        /// Singles, Int32 volume) until EndOfStreamException ends the loop. Candles merge into
        /// m_arData with bOverwrite false, so a time already present keeps the existing candle. A
        /// missing file is ignored and leaves the data as it was.
        /// </summary>
        public void Load()
        {
            try
            {
                using (BinaryReader oReader = new BinaryReader(new FileStream(sFileName, FileMode.Open)))
                {
                    int nDigits = oReader.ReadInt32();
                    // The file's precision is taken only while the instrument still has default
                    // info. Marking it DATAFILE keeps later file loads from changing it again.
                    if (m_oInstrument.nInfoSource == INSTRUMENT_INFO_SOURCE.DEFAULT)
                    {
                        m_oInstrument.nPrecisionDigits = nDigits;
                        m_oInstrument.nInfoSource = INSTRUMENT_INFO_SOURCE.DATAFILE;
                    }
                    while (true)
                    {
                        CCandle oCandle = new CCandle();

                        oCandle.dtDateTime = DateTime.FromFileTimeUtc(oReader.ReadInt64());
                        oCandle.fOpen = oReader.ReadSingle();
                        oCandle.fHigh = oReader.ReadSingle();
                        oCandle.fLow = oReader.ReadSingle();
                        oCandle.fClose = oReader.ReadSingle();
                        oCandle.nVolume = oReader.ReadInt32();

                        AddCandle(oCandle, false);
                    }
                }
            }
            catch (System.IO.EndOfStreamException)
            {
            }
            catch (System.IO.FileNotFoundException)
            {
            }
            catch (Exception oEx)
            {
                Program.ExceptionMessage(oEx);
            }

            // Placeholders are rebuilt after the merge so they follow the newest time, even when
            // nothing was read.
            UpdateEmptyFreeSpaceCandles();

            if (Program.m_oMainForm != null && Program.m_oMainForm.m_oGraphic != null)
                Program.m_oMainForm.m_oGraphic.CalculateIndicators();
        }



        /// <summary>
        /// Writes the layout Load reads and replaces any existing file. Placeholders in m_arData
        /// are written too, and Load strips trailing ones again through
        /// UpdateEmptyFreeSpaceCandles.
        /// </summary>
        public void Save()
        {
            try
            {
                using (BinaryWriter oWriter = new BinaryWriter(new FileStream(sFileName, FileMode.Create)))
                {
                    oWriter.Write(m_oInstrument.nPrecisionDigits);
                    if (m_arData.Count > 0)
                    {
                        foreach (CCandle oCandle in m_arData)
                        {
                            oWriter.Write(oCandle.dtDateTime.ToFileTimeUtc());
                            oWriter.Write(oCandle.fOpen);
                            oWriter.Write(oCandle.fHigh);
                            oWriter.Write(oCandle.fLow);
                            oWriter.Write(oCandle.fClose);
                            oWriter.Write(oCandle.nVolume);
                        }
                    }
                }
            }
            catch (Exception oEx)
            {
                Program.ExceptionMessage(oEx);
            }

        }



        /// <summary>
        /// Drops the oldest candles in chunks of GraphicsCurrentSymbolCandlesCountToDel until the
        /// count is within the limit. With a limit of 1000, chunks of 100 and 1150 candles, two
        /// chunks go and 950 remain. Indicators are recalculated only when something was removed,
        /// since every index has shifted.
        /// </summary>
        public void CheckTheLimit()
        {
            int nLimit = Program.m_config.GraphicsCurrentSymbolCandlesCount;
            if (m_arData.Count > nLimit)
            {
                while (m_arData.Count > nLimit)
                {
                    m_arData.RemoveRange(0, Program.m_config.GraphicsCurrentSymbolCandlesCountToDel);
                }

                Program.m_oMainForm.m_oGraphic.CalculateIndicators();
            }
        }





        /// <summary>
        /// A candle later than the last is appended, and one earlier than the first goes to index
        /// 0. Any other candle is placed by a linear scan: an equal time replaces the stored candle
        /// only when bOverwrite is true, otherwise it goes before the first later candle. After an
        /// append, replace or middle insert, RemoveEmptySpaces clears placeholders just before it;
        /// an insert at index 0 skips that.
        /// </summary>
        public void AddCandle(CCandle oCandle, bool bOverwrite)
        {
            try
            {
                if (m_arData.Count > 0)
                {
                    if (oCandle.dtDateTime > ((CCandle)m_arData[m_arData.Count - 1]).dtDateTime)
                    {
                        //получили новую свечку
                        m_arData.Add(oCandle);
                        RemoveEmptySpaces(m_arData.Count - 1);
                    }
                    //а это исторические данные которые не полезли на экран
                    else
                        if (oCandle.dtDateTime < ((CCandle)m_arData[0]).dtDateTime)
                        {
                            m_arData.Insert(0, oCandle);
                        }

                        else
                        {
                            for (int i = 0; i < m_arData.Count; i++)
                            {
                                if (oCandle.dtDateTime == ((CCandle)m_arData[i]).dtDateTime)
                                {
                                    if (!bOverwrite) break;
                                    m_arData[i] = oCandle;
                                    RemoveEmptySpaces(i);
                                    break;
                                }
                                if (oCandle.dtDateTime < ((CCandle)m_arData[i + 1]).dtDateTime)
                                {
                                    m_arData.Insert(i + 1, oCandle);
                                    RemoveEmptySpaces(i + 1);
                                    break;
                                }

                            }
                        }
                }
                else
                    m_arData.Add(oCandle);
            }
            catch (Exception oEx)
            {
                Program.ExceptionMessage(oEx);
            }
        }





        /// <summary>
        /// Walks back while the candle at i is real and the one before it is empty, removing the
        /// empty one each time. For [A, e, e, B] with B at 3, both empties go and [A, B] remains.
        /// Index 0 returns at once.
        /// </summary>
        private void RemoveEmptySpaces(int nLastAddedIndex)
        {
            try
            {
                if (nLastAddedIndex == 0) return;
                int i = nLastAddedIndex;
                while (i > 0 &&
                    (((CCandle)m_arData[i]).fOpen != float.MinValue &&
                       ((CCandle)m_arData[i - 1]).fOpen == float.MinValue))
                    m_arData.RemoveAt(--i);
            }
            catch (Exception oEx)
            {
                Program.ExceptionMessage(oEx);
            }

        }




        /// <summary>
        /// Any field other than the four prices returns the volume as a float.
        /// </summary>
        public float GetFieldData(int nDataIndex, SOURCE_FIELD nField)
        {
            CCandle oCandle = (CCandle)m_arData[nDataIndex];
            switch (nField)
            {
                case SOURCE_FIELD.OPEN: return oCandle.fOpen;
                case SOURCE_FIELD.HIGH: return oCandle.fHigh;
                case SOURCE_FIELD.LOW: return oCandle.fLow;
                case SOURCE_FIELD.CLOSE: return oCandle.fClose;
                default: return (float)oCandle.nVolume;
            }
        }



        /// <summary>
        /// Removing before adding keeps one set of placeholders at the tail instead of stacking a
        /// new set after the old.
        /// </summary>
        public void UpdateEmptyFreeSpaceCandles()
        {
            RemoveEmptyFreeSpaceCandles();
            AddEmptyFreeSpaceCandles();
        }




        public void RemoveEmptyFreeSpaceCandles()
        {
            while (m_arData.Count > 0 && ((CCandle)m_arData[m_arData.Count - 1]).fOpen == float.MinValue)
            {
                 m_arData.RemoveAt(m_arData.Count - 1);
            }
        }




        /// <summary>
        /// Adds candles with only dtDateTime set, one period apart, after the last candle or after
        /// the current local time when the series is empty. With the last candle at 10:00, period
        /// H3 and 5 candles, they fall at 13:00, 16:00, 19:00, 22:00 and 01:00.
        /// </summary>
        public void AddEmptyFreeSpaceCandles()
        {
            int nNextMinutes = nPeriodMinutes;
            DateTime dtNext = DateTime.Now;
            if (m_arData.Count > 0)
                dtNext = ((CCandle)m_arData[m_arData.Count - 1]).dtDateTime;

            for (int i = 0; i < m_nFreeSpaceCandles; i++)
            {
                dtNext = dtNext.AddMinutes(nNextMinutes);
                CCandle oCandle = new CCandle();
                oCandle.dtDateTime = dtNext;
                AddCandle(oCandle, false);
            }
        }




        /// <summary>
        /// Binary search for the first candle at or after oDateTime. A later time gives the last
        /// index rather than Count, and an empty series gives 0. For times t0 to t3 and a query
        /// between t1 and t2, nHigh narrows to 2 and 2 is returned.
        /// </summary>
        public int GetIndexByTime(DateTime oDateTime)
        {
            if (m_arData.Count == 0)
                return 0;

            int nLow = -1; // Lower boundary
            int nHigh = m_arData.Count; // Upper boundary
            int nFound = 0; // The found position in array

            while (nLow + 1 < nHigh)
            {
                // Rounds the midpoint up: nLow = -1, nHigh = 4 gives nFound = 2.
                nFound = nLow + (int)((nHigh - nLow) / 2.0 + 0.5);
                if (((CCandle)m_arData[nFound]).dtDateTime >= oDateTime)
                    nHigh = nFound;
                else nLow = nFound;
            }

            nFound = nHigh;
            if (nFound != 0 && nFound == m_arData.Count)
                nFound--;

            return nFound;
        }
        



        /// <summary>
        /// Out-of-range indexes return the current local time instead of throwing.
        /// </summary>
        public DateTime GetTimeByIndex(int nIndex)
        {
            if (nIndex >= m_arData.Count || nIndex < 0)
                return DateTime.Now;
            
            return ((CCandle)m_arData[nIndex]).dtDateTime;
        }
        
        /// <summary>
        /// Unlike GetFieldData, a field matching none of the five cases adds nothing to the list.
        /// </summary>
        public List<float> GetListByFild(SOURCE_FIELD nField)
        {
            List<float> arList = new List<float>();
            foreach (CCandle oCandle in m_arData)
            {
                switch(nField)
                {
                    case SOURCE_FIELD.CLOSE:
                        arList.Add(oCandle.fClose);
                        break;
                    case SOURCE_FIELD.HIGH:
                        arList.Add(oCandle.fHigh);
                        break;
                    case SOURCE_FIELD.OPEN:
                        arList.Add(oCandle.fOpen);
                        break;
                    case SOURCE_FIELD.LOW:
                        arList.Add(oCandle.fLow);
                        break;
                    case SOURCE_FIELD.VOLUME:
                        arList.Add((float)oCandle.nVolume);
                        break;
                }
            }
            return arList; 
        }

    }
}
