/*
 * Holds one tick of an instrument: its name, a one-letter field code, the value, the volume, the
 * time, a pair of X/Y coordinates and a list of symbols linked to the tick. Ticks sort by time
 * through CompareTo, so sorting a list of them puts it in time order. GetSymbol looks up a linked
 * symbol by its period string.
 */
using System;
using System.Collections.Generic;

namespace BrameRo
{
    //****************************************************************
    public class CTickHistory : System.IComparable
    {
        public CTickHistory()
        {
            // fValue starts at -1 rather than 0. Volume, time and name keep their defaults: 0,
            // DateTime.MinValue and null.
            m_fValue = -1;
            m_arSymbols = new List<CSymbol>();
            m_nX = 0;
            m_nY = 0;
        }
        public String sName
        {
            get { return m_sName; }
            set { m_sName = value; }
        }
        public String sField
        {
            get
            {
                // Turns the one-letter code into a display name, so 'B' gives "Bid". Any other
                // code, including the default '\0' of a new tick, gives null.
                switch (m_cField)
                {
                    case 'A':
                        return "Ask";
                    case 'B':
                        return "Bid";
                    case 'L':
                        return "Last";
                    case 'P':
                        return "Proc";
                }
                return null;
            }
        }
        public char cField
        {
            get { return m_cField; }
            set { m_cField = value; }
        }
        public float fValue
        {
            get { return m_fValue; }
            set { m_fValue = value; }
        }
        public float fVolume
        {
            get { return m_fVolume; }
            set { m_fVolume = value; }
        }
        public DateTime dtValueTime
        {
            get { return m_dtValueTime; }
            set { m_dtValueTime = value; }
        }
        //---
        public CSymbol GetSymbol(String sPeriod)
        {
            CSymbol oResult = null;
            // A linear scan with case-sensitive string equality. The first symbol with a matching
            // period wins, and null is returned when none matches.
            foreach (CSymbol oSymbol in m_arSymbols)
            {
                if (oSymbol.sPeriod == sPeriod)
                {
                    oResult = oSymbol;
                    break;
                }
            }
            return oResult;
        }
        //---
        public void AddSymbol(String sPeriod)
        {
        }
        //---
        public int X
        {
            get { return m_nX; }
            set { m_nX = value; }
        }
        //---
        public int Y
        {
            get { return m_nY; }
            set { m_nY = value; }
        }
        //---
        public int CompareTo(object obj)
        {
            CTickHistory oTick = (CTickHistory)obj;
            // Only the times are compared, so two ticks with the same time compare as 0 whatever
            // their values. obj must be a CTickHistory, or the cast throws.
            return this.m_dtValueTime.CompareTo(oTick.m_dtValueTime);
        }

        private String m_sName; // Имя инструмента
        private char m_cField; // Поля инструмента который брался по тику 
        private float m_fValue; // тик
        private DateTime m_dtValueTime; // время тика
        private float m_fVolume; // тик объема
        private int m_nX; // Координаты точки в ТРиглерах
        private int m_nY; // Координаты точки в ТРиглерах
        /// <summary>
        /// The list is public, so callers fill it directly.
        /// </summary>
        public List<CSymbol> m_arSymbols; // ссылки на symbol который строил и на кот. пришел триглер

    }
    //****************************************************************
}
