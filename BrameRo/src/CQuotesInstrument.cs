using System.Collections.Generic;

namespace BrameRo
{
	// Хранитель информации об одном инструменте
	public class CQuotesInstrument
	{
		// Имя
		private string m_sName;
		// Ключевое поле записи
		private char m_cField;
		// Тип
		private string m_sType;
		// Описание
		private string m_sDescription;
		// Признак что есть подписка
		private bool m_bIsSubscribed;
        // Количество десятичных знаков после запятой
        private int m_nPrecisionDigits = 4;
		
		// Текущее значение
		private float m_fValue;
		// Время текущего значения
		private System.DateTime m_dtValueTime;
		// Признак действительности текущего значения
		private bool m_bValidValue;
		
		// Прежнее значение
		private float m_fLastValue;
		// Предпрежнее значение
		private float m_fLastValue2;
		// Признак действительности прежнего значения
		private bool m_bValidLastValue;
		
		// Цена открытия
		private float m_fOpen;
		// Максимально значение
		private float m_fHigh;
		// Минимальное значинение
		private float m_fLow;
		// Время получения максимального значения
		private System.DateTime m_dtHighValueTime;
		// Время получения минимального значения
		private System.DateTime m_dtLowValueTime;
        // История тиков
        public List<CTickHistory> mTickHistory;
        // Список тиков для вывода в реалтайм.
        public List<CTickHistory> mTickListForRT;
        // Объем тиков
        private float m_fTickVolume;
        // Источник информации об инструменте
        private INSTRUMENT_INFO_SOURCE m_nInfoSource;


        /// <summary>
        /// Список свеч инструмента с разным таймфреймом.
        /// </summary>
        public List<CSymbol> m_arSymbols;

       /// <summary>
       /// Value fields start at -1 with their validity flags off, so -1 means "no value yet" only
       /// when read together with bValidValue and bValidLastValue.
       /// </summary>
       public CQuotesInstrument()
		{
			m_bIsSubscribed = false;
			
			m_fValue = -1;
			m_bValidValue = false;
			
			m_fLastValue = -1;
			m_fLastValue2 = -1;
			m_bValidLastValue = false;

            m_arSymbols = new List<CSymbol>();
            mTickHistory = new List<CTickHistory>();
            mTickListForRT = new List<CTickHistory>();
		}

		// Имя
		public string sName
		{
			get { return m_sName; }
			set { m_sName = value; } 
		}
		
		/// <summary>
		/// Maps the key character to a field name and returns null for any other character,
		/// including an unset field.
		/// </summary>
		public string sField
		{
			get 
            {
				switch (m_cField)
				{
				case 'A' : return "Ask";
				case 'B' : return "Bid";
				case 'L' : return "Last";
				case 'P' : return "Proc";
				default : return null;
				}
			}
		}

        // Источник информации об инструменте
        public INSTRUMENT_INFO_SOURCE nInfoSource
        {
            get { return m_nInfoSource; }
            set { m_nInfoSource = value; } 
        }

		// Ключевое поле записи
		public char cField
		{
			get 
			{
				return m_cField;
			}
			
			set 
			{
				m_cField = value;
			}
		}
		
		// Тип
		public string sType
		{
			get 
			{
				return m_sType;
			}
			
			set 
			{
				m_sType = value;
			}
		}
		
		// Описание
		public string sDescription
		{
			get 
			{
				return m_sDescription;
			}
			
			set 
			{
				m_sDescription = value;
			}
		}

        /// <summary>
        /// Количество десятичных знаков после запятой.
        /// </summary>
        public int nPrecisionDigits
        {
            get { return m_nPrecisionDigits; }
            set { m_nPrecisionDigits = value; }
        }

		// Признак что есть подписка
		public bool bIsSubscribed
		{
			get 
			{
				return m_bIsSubscribed;
			}
			
			set 
			{
				m_bIsSubscribed = value;
			}
		}

		// текущее значение
		public float fValue
		{

			get { return m_fValue; }

			// Each assignment shifts the history one step back: the value before last takes the
			// previous value, and the previous value takes the current one. The very first
			// assignment only sets bValidValue, so fLastValue stays -1 and bValidLastValue stays
			// false until the second assignment.
			set
			{
			    if (m_bValidValue)
				{
					m_fLastValue2 = m_fLastValue;
					m_fLastValue = m_fValue;
					m_bValidLastValue = true;
				}
				else
				{
					m_bValidValue = true;
				}
				
				m_fValue = value;

                // High and low are compared against whatever fHigh and fLow hold. Both start at 0,
                // so with positive prices fLow never moves unless it is set from outside first.
                if (m_fValue > m_fHigh)
				{
					m_fHigh = m_fValue;
					// The recorded time is whatever dtValueTime holds now, so it should be set
					// before fValue.
					m_dtHighValueTime = m_dtValueTime;
				}
				
				if (m_fValue < m_fLow)
				{
					m_fLow = m_fValue;
					m_dtLowValueTime = m_dtValueTime;
				}
			}
		}

        // Объем тиков
        public float fTickVolume
        {
            get
            {
                return m_fTickVolume;
            }

            set
            {
                m_fTickVolume = value;
            }
        }

		// Время текущего значения
		public System.DateTime dtValueTime
		{
			get 
			{
				return m_dtValueTime;
			}
			set
            {
				m_dtValueTime = value;
			}
		}
		
		// Признак действительности текущего значения
		public bool bValidValue
		{
			get 
			{
				return m_bValidValue;
			}
		}

		// Прежнее значение
		public float fLastValue
		{
			get 
			{
				return m_fLastValue;
			}
		}
		
		// Предпрежнее значение
		public float fLastValue2
		{
			get 
			{
				return m_fLastValue2;
			}
		}
		
		// Признак действительности прежнего значения
		public bool bValidLastValue
		{
			get 
			{
				return m_bValidLastValue;
			}
		}

        /// <summary>
        /// Возвращает CSymbol (серию свечей) для периода sPeriod, создавая его при отсутствии
        /// </summary>
        public CSymbol GetSymbol(string sPeriod)
        {
            CSymbol oSymbol = null;
            foreach (CSymbol oCandidate in m_arSymbols)
            {
                if (oCandidate.sPeriod == sPeriod)
                {
                    oSymbol = oCandidate;
                    break;
                }
            }

            if (oSymbol == null)
            {
                oSymbol = new CSymbol(this, sPeriod);
                m_arSymbols.Add(oSymbol);
            }

            return oSymbol;
        }

        /// <summary>
        /// Adds a symbol without checking for one with the same period, so GetSymbol returns
        /// whichever of the duplicates was added first.
        /// </summary>
        public void AddSymbol(string sPeriod)
        {
            m_arSymbols.Add(new CSymbol(this, sPeriod));
        }

        // Цена открытия
        public float fOpen
        {
            get
            {
                return m_fOpen;
            }
            
            set
            {
                m_fOpen = value;
            }
        }
        
        // Максимально значение
        public float fHigh
        {
            get
            {
                return m_fHigh;
            }
        
            set
            {
                m_fHigh = value;
            }
        }
        
        // Минимальное значинение
        public float fLow
        {
            get
            {
                return m_fLow;
            }
        
            set
            {
                m_fLow = value;
            }
        }

        // Время получения максимального значения
        public System.DateTime dtHighValueTime
        {
            get
            {
                return m_dtHighValueTime;
            }
            
            set
            {
                m_dtHighValueTime = value;
            }
        }
        
        // Время получения минимального значения
        public System.DateTime dtLowValueTime
        {
            get
            {
                return m_dtLowValueTime;
            }
            
            set
            {
                m_dtLowValueTime = value;
            }
        }
	}
}
