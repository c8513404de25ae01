/*
 * Holds a client's language and account; CreateAccount builds the account from a login and
 * password and passes this client to it, replacing any account held before.
 */
namespace BrameRo
{
    public class CClient
    {
        private CAccount m_oAccount;
        private LANGUAGE m_nLanguage;

        public CClient(LANGUAGE nLanguage)
        {
            m_nLanguage = nLanguage;
        }

        public LANGUAGE nLanguage
        {
            get { return m_nLanguage; }
            set { m_nLanguage = value; }
        }

        public CAccount oAccount
        {
            get { return m_oAccount; }
            set { m_oAccount = value; }
        }

        public void CreateAccount(string sLogin, string sPassword)
        {
            m_oAccount = new CAccount(this, sLogin, sPassword);

        }

    }
}
