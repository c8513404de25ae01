using System;
using System.Collections.Generic;

namespace BrameRo
{
    /// <summary>
    /// Represents account object.
    /// </summary>
    public partial class CAccount
    {
        /// <summary>
        /// Login validation flag.
        /// </summary>
        private bool m_bIsLogined;

        /// <summary>
        /// Account login name.
        /// </summary>
        private string m_sLogin;

        /// <summary>
        /// Account password.
        /// </summary>
        private string m_sPassword;

        /// <summary>
        /// Login ID received from server.
        /// </summary>
        private int m_nLoginID;

        /// <summary>
        /// Deposit received from account information stored on server
        /// </summary>
        private float m_fDeposit = -1.0f;

        /// <summary>
        /// Account group name.
        /// </summary>
        private string m_sGroupName;

        /// <summary>
        /// Named array of positions.
        /// </summary>
        public List<CPosition> m_arPositions;

        /// <summary>
        /// Named array of orders.
        /// </summary>
        public List<COrder> m_arOrders;

        /// <summary>
        /// Named array of position restrictions.
        /// </summary>
        public List<CRestrict> m_arRectricts;
        /// <summary>
        /// Used only to read the client language.
        /// </summary>
        private CClient m_oClient;

        /// <summary>
        /// Class constructor.
        /// Creates new positions, restrictions and orders arrays.
        /// </summary>
        /// <param name="oClient">Client object.</param>
        /// <param name="sLogin">Login name.</param>
        /// <param name="sPassword">Password.</param>
        public CAccount(CClient oClient, string sLogin, string sPassword)
        {
            // A new account is not logged in and has LoginID -1 until the server supplies one.
            m_bIsLogined = false;
            m_oClient = oClient;

            m_sLogin = sLogin;
            m_sPassword = sPassword;

            m_nLoginID = -1;

            m_arPositions = new List<CPosition>();
            m_arRectricts = new List<CRestrict>();
            m_arOrders = new List<COrder>();
        }

        /// <summary>
        /// Gets/ sets account login name.
        /// </summary>
        public string sLogin
        {
            get
            {
                return m_sLogin;
            }
            set
            {
                m_sLogin = value;
            }
        }

        /// <summary>
        /// Gets/ sets account password.
        /// </summary>
        public string sPassword
        {
            get
            {
                return m_sPassword;
            }
            set
            {
                m_sPassword = value;
            }
        }

        /// <summary>
        /// Gets/ sets login ID.
        /// </summary>
        public int nLoginID
        {
            get
            {
                return m_nLoginID;
            }
            set
            {
                m_nLoginID = value;
            }
        }

        /// <summary>
        /// Gets/ sets deposit.
        /// </summary>
        public float fDeposit
        {
            get
            {
                return m_fDeposit;
            }
            set
            {
                m_fDeposit = value;
            }
        }

        /// <summary>
        /// Gets/ sets group name.
        /// </summary>
        public string sGroupName
        {
            get
            {
                return m_sGroupName;
            }
            set
            {
                m_sGroupName = value;
            }
        }
        /// <summary>
        /// Gets/ sets login validation flag.
        /// </summary>
        public bool IsLogined
        {
            get
            {
                return m_bIsLogined;
            }
            set
            {
                m_bIsLogined = value;
            }
        }

        /// <summary>
        /// Gets language.
        /// </summary>
        public LANGUAGE language
        {
            get
            {
                return m_oClient.nLanguage;
            }
            // The setter ignores the value; the language always comes from the client object.
            set
            {
            }
        }

        /// <summary>
        /// Gets type of account.
        /// </summary>
        public ACCOUNT_TYPE nType
        {
            // The type is derived from the login text alone. A first character from '1' to '9'
            // means VIRTUAL. "0" followed by two digits means CHGK. "F", then "B" or "X", then an
            // uppercase letter and a digit means BUKA. Anything else is REAL. Logins shorter than
            // the characters checked throw IndexOutOfRangeException, and an empty login throws on
            // the first test. RM is never returned here.
            get
            {
                if (m_sLogin[0] > '0' && m_sLogin[0] <= '9')

                    return ACCOUNT_TYPE.VIRTUAL;
                else if (m_sLogin[0] == '0' && m_sLogin[1] >= '0' && m_sLogin[1] <= '9' && m_sLogin[2] >= '0' && m_sLogin[2] <= '9')
                {
                    return ACCOUNT_TYPE.CHGK;
                }
                else if (m_sLogin[0] == 'F' && (m_sLogin[1] == 'B' || m_sLogin[1] == 'X') && m_sLogin[2] >= 'A' && m_sLogin[2] <= 'Z' && m_sLogin[3] >= '0' && m_sLogin[3] <= '9')
                {
                    return ACCOUNT_TYPE.BUKA;
                }
                else
                    return ACCOUNT_TYPE.REAL;
            }
        }


        #region Position manipulation operations

        /// <summary>
        /// Gets position for specified instrument..
        /// </summary>
        /// <param name="oInstrument">Instrument.</param>
        /// <returns>Position object if position found or null otherwise.</returns>
        public CPosition GetPosition(CInstrument oInstrument)
        {
            // Returns the first position with a matching instrument ID; a null instrument throws
            // NullReferenceException.
            foreach(CPosition oPosition in m_arPositions)
            {
                if (oPosition.nInstrumentID == oInstrument.nID)
                    return oPosition;
            }

            return null;
        }

        #endregion

        #region orders manipulation

        public void SortOrderList()
        {
            // List.Sort is not stable, but this does not matter for distinct IDs.
            m_arOrders.Sort(CompareOrdersByID);
        }
        /// <summary>
        /// Ascending by order ID. IDs are compared explicitly rather than subtracted, so large IDs
        /// of opposite sign cannot overflow.
        /// </summary>
        static int CompareOrdersByID(COrder order1, COrder order2)
        {
            if (order1.nID > order2.nID)
                return 1;
            else if (order1.nID < order2.nID)
                return -1;
            else
                return 0;
        }
        #endregion

        /// <summary>
        /// Subscribes existing positions instruments on Tick server.
        /// </summary>
        public void SubscribePositionsInstruments()
        {
            // The positions list must not be modified while this runs, or the foreach throws.
            foreach (CPosition oPosition in m_arPositions)
            {
                SubscribePositionInstruments(oPosition);
            }
        }

        /// <summary>
        /// Subscribes both the 'A' and 'B' sides of the instrument and, if present, of its
        /// cross-quote symbol. Positions whose instrument is unknown to the data server are
        /// silently skipped.
        /// </summary>
        public void SubscribePositionInstruments(CPosition oPosition)
        {
            CInstrument oInstrument = Program.m_oDataServer.GetInstrument(oPosition.nInstrumentID);
            if (oInstrument != null)
            {
                Program.m_oQuotesServer.SubscribeInstrument(oInstrument.sName, 'A');
                Program.m_oQuotesServer.SubscribeInstrument(oInstrument.sName, 'B');

                // Trim throws if sXQuote is null, so the data server must supply an empty string
                // when there is no cross quote.
                if (oInstrument.sXQuote.Trim() != "")
                {
                    Program.m_oQuotesServer.SubscribeInstrument(oInstrument.sXQuote, 'A');
                    Program.m_oQuotesServer.SubscribeInstrument(oInstrument.sXQuote, 'B');
                }
            }
        }

        /// <summary>
        /// Deletes position from positions array.
        /// </summary>
        /// <param name="oPosition">Position object.</param>
        public void DeletePosition(CPosition oPosition)
        {
            m_arPositions.Remove(oPosition);
        }
      
        /// <summary>
        /// Gets order by specified ID.
        /// </summary>
        /// <param name="nOrderID">Order ID.</param>
        /// <returns>Order object if found or null otherwise.</returns>
        public COrder GetOrder(int nOrderID)
        {
            // Linear search that returns the first order with the given ID.
            foreach (COrder oOrder in m_arOrders)
                if (oOrder.nID == nOrderID)
                    return oOrder;

            return null;
        }

        /// <summary>
        /// Deletes order from orders array.
        /// </summary>
        /// <param name="oOrder">Order object.</param>
        public void DeleteOrder(COrder oOrder)
        {
            m_arOrders.Remove(oOrder);
        }
    }
}
