/*
 * Holds one open position (instrument id, signed lot count and stored rate) and computes its
 * current profit against live quotes. The instrument is looked up by id through
 * Program.m_oDataServer on every access. The quote is fetched by instrument name plus a letter
 * chosen from the sign of the lot. Both profit methods return 0 when the instrument, the quote or
 * its validity is missing.
 */
using System;

namespace BrameRo
{
    /// <summary>
    /// Открытая позиция
    /// </summary>
    public class CPosition
    {
        private int m_nInstrumentID;    // Идентификатор инструмента
        /// <summary>
        /// The sign carries direction: a negative value selects letter 'A' and the reversed formula
        /// in GetPipsProfit, and it flips the sign of GetProfit through the multiplication.
        /// </summary>
        private float m_fLot;            // Кол-во лотов (Sign)
        private float m_fRate;           // Курс
        /// <summary>
        /// Only stored and returned here; nothing in this class computes it, and it starts at 0.
        /// </summary>
        private float m_fFullProfit;

        /// <summary>
        /// Конструктор
        /// </summary>
        public CPosition()
        {
            m_nInstrumentID = -1;
            m_fLot = 0;
            m_fRate = 0;
        }
        

        /// <summary>
        /// Идентификатор инструмента
        /// </summary>
        public int nInstrumentID
        {
            get { return m_nInstrumentID; }
            set { m_nInstrumentID = value; }
        }

        /// <summary>
        /// Кол-во лотов
        /// </summary>
        public float fLot
        {
            get { return m_fLot; }
            set { m_fLot = value; }
        }

        /// <summary>
        /// Курс
        /// </summary>
        public float fRate
        {
            get { return m_fRate; }
            set { m_fRate = value; }
        }

        /// <summary>
        /// Курс (с учетом точности)
        /// </summary>
        public float fCorrectRate
        {
            get { 
                    // The stored rate is scaled by 10 to the power of the precision digits, so it
                    // is divided back. For example, 12345 with 4 digits gives 1.2345.
                    if (oInstrument != null)
                        return m_fRate / (int)Math.Pow(10, oInstrument.nPrecisionDigits); 
                    else
                        return 0;
                }
        }

        /// <summary>
        /// Инструмент
        /// </summary>
        public CInstrument oInstrument
        {
            // The instrument is not cached, so each use of oInstrument repeats this lookup.
            get { return Program.m_oDataServer.GetInstrument(nInstrumentID); }
        }

        /// <summary>
        /// Буква кода инструмента
        /// </summary>
        public char cInstrumentRequestLetter
        {
            get
            {
                // A zero lot counts as the 'B' side.
                if (fLot < 0)
                    return 'A';
                else
                    return 'B';
            }
        }

        /// <summary>
        /// Полный профит
        /// </summary>
        public float fFullProfit
        {
            get { return m_fFullProfit; }
            set { m_fFullProfit = value; }
        }

        /// <summary>
        /// Получение профита в пунктах
        /// </summary>
        /// <returns></returns>
        public int GetPipsProfit()
        {
            if (oInstrument == null)
                return 0;

            CQuotesInstrument oQuotesInstrument = Program.GetInstrument(oInstrument.sName, cInstrumentRequestLetter);

            if (oQuotesInstrument == null)
                return 0;

            if (!oQuotesInstrument.bValidValue)
                return 0;

            int nMult = (int) Math.Pow(10, oInstrument.nPrecisionDigits);
            int nProfit = 0;

            // For example, a long lot with quote 1.2350, rate 1.2345 and 4 digits gives 0.0005 ×
            // 10000 = 5 pips. A zero lot takes the short branch, and Convert.ToInt32 rounds to the
            // nearest integer, with halves going to the even value.
            if (fLot > 0)
                nProfit = System.Convert.ToInt32((oQuotesInstrument.fValue - fCorrectRate) * nMult); 
            else
                nProfit = System.Convert.ToInt32((fCorrectRate - oQuotesInstrument.fValue) * nMult); 

            return nProfit;
        }
        
        /// <summary>
        /// Получение профита
        /// </summary>
        /// <returns></returns>
        public float GetProfit()
        {
            if (oInstrument == null)
                return 0; 

            CQuotesInstrument oQuotesInstrument = Program.GetInstrument(oInstrument.sName, cInstrumentRequestLetter);

            if (oQuotesInstrument == null)
                return 0;

            if (!oQuotesInstrument.bValidValue)
                return 0;

            float fProfit = 0;
            float fXQuote = 0;

            // With no cross quote, the divisor is 1 for a reversed instrument and the instrument's
            // own current quote otherwise. With a cross quote, that instrument's data is read with
            // the same letter and inverted when it is reversed.
            if (oInstrument.sXQuote.Trim() == "")
            {
                if (oInstrument.nReverse == 1)
                    fXQuote = 1;
                else
                    fXQuote = oQuotesInstrument.fValue;
            }
            else
            {
                CInstrument oInstrXQuote = Program.m_oDataServer.GetInstrument(oInstrument.sXQuote);
                float fInstrData = Program.m_oQuotesServer.GetInstrumentData(oInstrument.sXQuote, cInstrumentRequestLetter); 
                if (oInstrXQuote.nReverse == 1)
                    fXQuote = 1.0f / fInstrData;
                else
                    fXQuote = fInstrData;
            }

            // A non-positive divisor leaves the profit at 0 instead of dividing by it. For
            // example, a difference of 0.0005, lot 2 and divisor 1 gives 0.0005 × 1000000 × 2 =
            // 1000.
            if (fXQuote > 0)
                fProfit = ((oQuotesInstrument.fValue - fCorrectRate) * 1000000.0f * m_fLot) / fXQuote;

            return fProfit; 
        }
    }
}
