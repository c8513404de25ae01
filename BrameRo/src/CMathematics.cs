/*
 * Computes simple, exponential and weighted moving averages over float series in which
 * Single.MinValue marks a missing point. The ArrayList overloads turn their input into a
 * List<float> through LogicMehanic.CConverter, optionally picking one candle field by
 * SOURCE_FIELD. They then pick SMA, EMA or WMA by MA_TYPE and, for the field overload, turn the
 * result back into an ArrayList. Each average adds one Single.MinValue per leading missing value,
 * so its output lines up index for index with its input. Sum helpers, which skip placeholders in
 * the float overloads, and min/max scans support the averages and callers.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace BrameRo
{
    static class CMathematics
    {
        static public List<float> CalculateMA(ArrayList Values, MA_TYPE nType, int Level, int Start, int End)
        {
            // The converted list is averaged from its first to its last element, so Start and End
            // only act through the conversion.
            List<float> list = LogicMehanic.CConverter.ArrayListToList(Values, Start, End);
            return CalculateMA(list, nType, Level, 0, list.Count - 1);
        }

        static public List<float> CalculateMA(ArrayList Values, MA_TYPE nType, int Level)
        {
           return  CalculateMA(Values, nType, Level, 0, Values.Count - 1);
        }

        static public List<float> CalculateMA(List<float> Values, MA_TYPE nType, int Level, int Start, int End)
        {
            // If nType matches none of the three cases, this empty list is returned.
            List<float> Result = new List<float>();
            switch (nType)
            {
                case MA_TYPE.SIMPLE:
                    {
                        Result = SMA(Values, Level, Start, End);
                        break;
                    }
                case MA_TYPE.EXPONENTIAL:
                    {
                        Result = EMA(Values, Level, Start, End);
                        break;
                    }
                case MA_TYPE.WEIGHTED:
                    {
                        Result = WMA(Values, Level, Start, End);
                        break;
                    }
            }
            return Result;
        }

        static public void CalculateMA(ArrayList Values, SOURCE_FIELD nField, out ArrayList Result, MA_TYPE nType, int Level, int Start, int End)
        {
            Result = CalculateMA(Values, nField, nType, Level, Start, End);
        }
        static public ArrayList CalculateMA(ArrayList Values, SOURCE_FIELD nField, MA_TYPE nType, int Level, int Start, int End)
        {
            // The average runs over the whole converted list, so its results are indexed from the
            // first converted candle.
            List<float> list = LogicMehanic.CConverter.ArrayListToList(Values, nField, Start, End);
            List<float> Result = CalculateMA(list, nType, Level, 0, list.Count - 1);
      
            return LogicMehanic.CConverter.ListToArrayList(Result);
        }
  

        /// <summary>
        /// Result keeps the same indexes as Values: leading missing values and the first Level-1
        /// positions are filled with Single.MinValue. A missing value inside a window is left
        /// out, and the window is averaged over the values present.
        /// </summary>
        static public List<float> SMA(List<float> Values, int Level, int Start, int End)
        {
            List<float> _Result = new List<float>();
            if (Values == null)
                return _Result;
            // Start moves forward once per leading missing value; with Start 0 the result has one
            // entry per index up to End. Example: Values [Single.MinValue, Single.MinValue, 1, 2,
            // 3], Level 2, Start 0, End 4 gives Start 2, one warm-up placeholder at index 2, then
            // 1.5 and 2.5, for a result of length 5.
            for (int i = 0; i < Values.Count && Values[i] == Single.MinValue; i++)
            {
                _Result.Add(Single.MinValue);
                Start++;
            }
            for (int i = Start; i < Start + Level - 1; i++)
                _Result.Add(Single.MinValue);
            for (int i = Start + Level - 1; i <= End; i++)
            {
                // Values[i] is present here, so the count of present values in the window is at
                // least one and the division is never by zero.
                if (Values[i] != Single.MinValue)
                    _Result.Add((float)(SumOfArray(Values, i - Level + 1, i) / Values.GetRange(i - Level + 1, Level).FindAll(f => f != Single.MinValue).Count));
                else
                    _Result.Add(Single.MinValue);
            }
            return _Result;
        }
        static public List<float> SMA(List<float> Values, int Level)
        {
            return SMA(Values, Level, 0, Values.Count - 1);
        }

        static public double SumOfArray(List<float> Values, int Start, int End)
        {
            // An empty range, with End below Start, returns 0.
            double res = 0;            
            for (int i = Start; i <= End; i++)
            {
				if (Values[i] != Single.MinValue)
					res += Values[i];
            }
            return res;
        }
        static public double SumOfArray(ArrayList Values, int Start, int End)
        {
            double res = 0;
            for (int i = Start; i <= End; i++)
            {
				if ((float)Values[i] != Single.MinValue)
					res += (float)Values[i];
            }
            return res;
        }
        static public double SumOfArray(ArrayList Values, SOURCE_FIELD nField,int Start, int End)
        {
            // This overload adds every candle's field without skipping Single.MinValue, and an
            // nField other than the five listed adds nothing.
            double res = 0;
            for (int i = Start; i <= End; i++)
            {
               switch (nField)
                {
                    case  SOURCE_FIELD.CLOSE:                   
                           {
                               res += ((CCandle) Values[i]).fClose;
                               break;
                           }
                    case SOURCE_FIELD.HIGH:
                           {
                               res += ((CCandle) Values[i]).fHigh;
                               break;
                           }
                    case SOURCE_FIELD.LOW:
                           {
                               res += ((CCandle) Values[i]).fLow;
                               break;
                           }
                    case SOURCE_FIELD.OPEN:
                           {
                               res += ((CCandle) Values[i]).fOpen;
                               break;
                           }                 
                    case SOURCE_FIELD.VOLUME:
                           {
                               res += ((CCandle) Values[i]).nVolume;
                               break;
                           }                
                }
            }
            return res;
        }
        static public double SumOfArray(List<float> Values)
        {
            return SumOfArray(Values, 0, Values.Count - 1);
        }

        static public List<float> EMA(List<float> Values, int Level, int Start, int End)
        {
            List<float> _Result = new List<float>();
            if (Values == null)
                return _Result;
            int i;
            for (i = 0; i < Values.Count && Values[i] == Single.MinValue; i++)
            {
                _Result.Add(Single.MinValue);
                Start++;
            }

            // Smoothing factor 2/(Level+1): Level 3 gives 0.5, so Values [2, 4, 6] yield 2, then 2
            // + 0.5·2 = 3, then 3 + 0.5·3 = 4.5.
            float fKoef = 2f / (Level + 1f);
            // When every value is missing, only the placeholders are returned.
            if (Values.Count == Start)
                return _Result;
            // The first present value seeds the average unchanged, so unlike SMA and WMA there are
            // no warm-up placeholders.
            _Result.Add(Values[Start]);
            float fLast = Values[Start];
            for (i = Start+1; i <= End; i++)
            {
                // A missing value gets Single.MinValue, and the next present value goes on from
                // the last present result.
                if (Values[i] != Single.MinValue)
                    _Result.Add(fLast += fKoef * (Values[i] - fLast));
                else
                    _Result.Add(Single.MinValue);
            }
            return _Result;
        }

        static public List<float> EMA(List<float> Values, int Level)
        {
            return EMA(Values, Level, 0, Values.Count - 1);
        }

        static public List<float> WMA(List<float> Values, int Level, int Start, int End)
        {
            List<float> _Result = new List<float>();
			if (Values == null)
				return _Result;
            int i;
            for (i = 0; i < Values.Count && Values[i] == Single.MinValue; i++)
            {
                _Result.Add(Single.MinValue);
                Start++;
            }
            // Level-1 warm-up placeholders follow the leading missing ones, and Start moves past
            // them so that with Start 0 every window below begins at or after the first present
            // value.
            for (i = 1; i < Level; i++)
            {
                _Result.Add(Single.MinValue);
                Start++;
            }
            
            List<float> Koefs = new List<float>();
            // Weights run 1..Level, oldest to newest: with Level 3 and window [1, 2, 4] the result
            // is (1·1 + 2·2 + 4·3) / 6 = 17/6 ≈ 2.83.
            for (i = 1; i <= Level; i++)
                Koefs.Add(i);

            List<float> arWeightedValues = new List<float>();
            List<float> TempKoefs = new List<float>();


            for (i = Start; i <= End; i++)
            {
                for (int j = i - Level + 1; j <= i; j++)
                {
                    // Weights are indexed so that j == i picks Koefs[Level-1], the largest weight.
                    // A missing value adds neither its product nor its weight.
                    if (Values[j] != Single.MinValue)
                    {
                        arWeightedValues.Add(Values[j] * Koefs[j - i + Level - 1]);
                        TempKoefs.Add(Koefs[j - i + Level - 1]);
                    }
                }
                // With Values[i] present, its weight Level is in TempKoefs, so the divisor is
                // positive for a positive Level.
                if (Values[i] != Single.MinValue)
                    _Result.Add((float)(SumOfArray(arWeightedValues) / SumOfArray(TempKoefs)));
                else
                    _Result.Add(Single.MinValue);
                // Both buffers are reused for each window and must be emptied before the next one.
                arWeightedValues.Clear();
                TempKoefs.Clear();
            }
            return _Result;
        }

        static public List<float> WMA(List<float> Values, int Level)
        {
            return WMA(Values, Level, 0, Values.Count - 1);
        }


        static public float GetNewPontSMA(float MA_Values, int Level, float NewValues)
        {
            return 0;
        }


        public static float FindMin(ArrayList Values, int Start, int End)
        {
            // Each element must be a boxed float, or the cast throws; placeholders are not
            // skipped, so a Single.MinValue in range becomes the minimum.
            float min = (float)(Values[Start]);
            for (int i = Start + 1; i <= End; i++)
            {
                if (min > ((float)(Values[i])))
                    min = (float)(Values[i]);
            }
            return min;
        }

        public static float FindMax(ArrayList Values, int Start, int End)
        {
            // Scans Start..End inclusive; Start must be a valid index, since its value seeds the
            // maximum.
            float max = (float)(Values[Start]);
            for (int i = Start + 1; i <= End; i++)
            {
                if (max < ((float)(Values[i])))
                    max = (float)(Values[i]);
            }
            return max;
        }
    }
}
