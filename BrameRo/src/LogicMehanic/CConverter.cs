/*
 * Converts between untyped ArrayList data and List<float>, either from boxed floats or by picking
 * one field (close, high, low, open or volume) out of each CCandle. Ranges include both Start and
 * End, and the whole-list overloads pass 0 and Count - 1, so an empty ArrayList gives an empty
 * list.
 */
using System.Collections;
using System.Collections.Generic;
using System;

namespace BrameRo.LogicMehanic
{
    static class CConverter
    {
        public static List<float> ArrayListToList(ArrayList Values, SOURCE_FIELD nField)
        {
            return ArrayListToList(Values, nField, 0, Values.Count - 1);
        }

        /// <summary>
        /// Each element must be a boxed float: unboxing a boxed double or int throws
        /// InvalidCastException, which this overload does not catch.
        /// </summary>
        public static List<float> ArrayListToList(ArrayList Values, int Start, int End)
        {
            List<float> listRetVal = new List<float>();
            for (int i = Start; i <= End; i++)
            {
                listRetVal.Add((float)Values[i]);
            }

            return listRetVal;
        }

        public static List<float> ArrayListToList(ArrayList Values)
        {
            return ArrayListToList(Values, 0, Values.Count - 1);
        }

        /// <summary>
        /// Errors such as an index past the end or an element that is not a CCandle are logged, and
        /// the values gathered so far are returned; for example Start 2, End 4 on a 3-item list
        /// yields one value.
        /// </summary>
        public static List<float> ArrayListToList(ArrayList Values, SOURCE_FIELD nField, int Start, int End)
        {
            List<float> listRetVal = new List<float>();
            try
            {
                // A field with no case here yields an empty list.
                switch (nField)
                {
                    case SOURCE_FIELD.CLOSE:
                        for (int i = Start; i <= End; i++)
                        {
                            listRetVal.Add(((CCandle)Values[i]).fClose);
                        }
                        break;
                    case SOURCE_FIELD.HIGH:
                        for (int i = Start; i <= End; i++)
                        {
                            listRetVal.Add(((CCandle)Values[i]).fHigh);
                        }
                        break;
                    case SOURCE_FIELD.LOW:
                        for (int i = Start; i <= End; i++)
                        {
                            listRetVal.Add(((CCandle)Values[i]).fLow);
                        }
                        break;
                    case SOURCE_FIELD.OPEN:
                        for (int i = Start; i <= End; i++)
                        {
                            listRetVal.Add(((CCandle)Values[i]).fOpen);
                        }
                        break;
                    case SOURCE_FIELD.VOLUME:
                        for (int i = Start; i <= End; i++)
                        {
                            // nVolume is converted to float when added.
                            listRetVal.Add(((CCandle)Values[i]).nVolume);
                        }
                        break;
                }
            }
            catch (Exception oException)
            {
                Program.Log("Ошибка конвертирования Массива обектов к листу объектов - " + oException.Message);
            }

            return listRetVal;
        }

        /// <summary>
        /// Boxes each float, so the result reads back through ArrayListToList(ArrayList).
        /// </summary>
        public static ArrayList ListToArrayList(List<float> Values)
        {
            ArrayList listRetVal = new ArrayList();
            foreach (float fValue in Values)
            {
                listRetVal.Add(fValue);
            }

            return listRetVal;
        }
    }
}
