/*
 * Holds one news item: an identifier, text, timestamp and the bRed and bExtended flags, taken from
 * the five-argument constructor or the setters. bIsPublished is set only through its property and
 * starts false. m_bReaded is a bare public field.
 */
using System;

namespace BrameRo
{
    //****************************************************************
    public class CNews
    {
        /// <summary>
        /// Leaves every field at its default: ID zero, null text, DateTime.MinValue and all flags
        /// false.
        /// </summary>
        public CNews()
        {
        }
        //---
        public CNews(int nID, string sText, DateTime dtDateTime, bool bRed, bool bExtended)
        {
            m_nID = nID;
            m_sText = sText;
            m_dtDateTime = dtDateTime;
            m_bRed = bRed;
            m_bExtended = bExtended;
        }
        //---
        public int nID
        {
            get { return m_nID; }
            set { m_nID = value; }
        }
        //---
        public string sText
        {
            get { return m_sText; }
            set { m_sText = value; }
        }
        //---
        public DateTime dtDateTime
        {
            get { return m_dtDateTime; }
            set { m_dtDateTime = value; }
        }
        //---
        public bool bRed
        {
            get { return m_bRed; }
            set { m_bRed = value; }
        }
        //---
        public bool bExtended
        {
            get { return m_bExtended; }
            set { m_bExtended = value; }
        }
        //---
        public bool bIsPublished
        {
            get { return m_bIsPublished; }
            set { m_bIsPublished = value; }
        }
        //---
        public bool m_bReaded;
        private int m_nID;
        private string m_sText;
        private DateTime m_dtDateTime;
        private bool m_bRed;
        private bool m_bExtended;
        private bool m_bIsPublished;
    }
    //****************************************************************
}
