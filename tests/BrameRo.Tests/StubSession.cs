using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BrokerStub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrameRo.Tests
{
    /// <summary>
    /// Starts the broker stand-in on fresh loopback ports, points the terminal's Config at it and
    /// signs in as Program.Main does; closes the message boxes the client shows, keeping their
    /// texts. Dispose stops both sides.
    /// </summary>
    public sealed class StubSession : IDisposable
    {
        // Below the system's ephemeral ports (32768 and up), which a client socket may hold.
        static int s_nNextPort = 20000 + (System.Diagnostics.Process.GetCurrentProcess().Id % 600) * 20;
        public CStubServer m_oStub;
        public List<string> m_arMessages = new List<string>();
        Thread m_oCloser;
        volatile bool m_bDisposed;

        public StubSession()
        {
            Program.m_bExit = false;
            Program.m_oEncoding = Encoding.GetEncoding(1251);
            Program.m_config = Config.Instance;
            Program.m_oLocalization = CLocalization.Instance;
            Dictionary<string, int> arPorts = new Dictionary<string, int>();
            foreach (FieldInfo oField in typeof(Config).GetFields())
            {
                if (oField.Name.EndsWith("IP"))
                    oField.SetValue(Program.m_config, "127.0.0.1");
                if (oField.Name.EndsWith("IPPort"))
                {
                    string sKind = oField.Name.Substring(0, oField.Name.IndexOf("Server"));
                    if (!arPorts.ContainsKey(sKind))
                        arPorts[sKind] = s_nNextPort++;
                    oField.SetValue(Program.m_config, arPorts[sKind]);
                }
            }
            m_oStub = new CStubServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            m_oStub.Start(Program.m_config);
            m_oCloser = new Thread(CloseMessageBoxes);
            m_oCloser.IsBackground = true;
            m_oCloser.Start();
        }

        /// <summary>
        /// Brings the servers up in Program.Main's order and waits for the logins Main waits for.
        /// With bTextServers false only the dealer and data servers start; the quotes server
        /// object is there, unstarted, for the handlers that reach it.
        /// </summary>
        public CAccount SignIn(string sLogin, string sPassword, bool bTextServers = true)
        {
            Program.m_oClient = new CClient(LANGUAGE.RUSSIAN);
            Program.m_oClient.CreateAccount(sLogin, sPassword);
            CAccount oAccount = Program.m_oClient.oAccount;
            if (bTextServers)
            {
                Program.m_oHistoryServer = new CHistoryServer();
                Program.m_oHistoryServer.Start();
            }
            Program.m_oQuotesServer = new CQuotesServer();
            if (bTextServers)
                Program.m_oQuotesServer.Start();
            Program.m_oDealerServer = new CDealerServer(oAccount);
            Program.m_oDealerServer.Start();
            Program.m_oDataServer = new CDataServer(oAccount);
            if (oAccount.nType != ACCOUNT_TYPE.CHGK)
                Program.m_oDataServer.Start();
            if (bTextServers)
            {
                Program.m_oNewsServer = new CNewsServer(oAccount);
                Program.m_oNewsServer.Start();
                Assert.True(Program.m_oQuotesServer.m_oServerLoginedEvent.WaitOne(10000), "quotes login");
            }
            Assert.True(Program.m_oDealerServer.m_oServerLoginedEvent.WaitOne(10000), "dealer login");
            if (oAccount.nType != ACCOUNT_TYPE.CHGK)
                Assert.True(Program.m_oDataServer.m_oServerLoginedEvent.WaitOne(10000), "data login");
            else
                Program.m_oDataServer.m_oSocket = Program.m_oDealerServer.m_oSocket;
            return oAccount;
        }

        public static void WaitFor(Func<bool> oCondition, string sWhat, int nMilliseconds = 10000)
        {
            DateTime dtEnd = DateTime.Now.AddMilliseconds(nMilliseconds);
            while (!oCondition())
            {
                Assert.True(DateTime.Now < dtEnd, "timed out waiting for " + sWhat);
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Waits for a message box whose text contains sText, and takes it from the list.
        /// </summary>
        public void WaitForMessage(string sText)
        {
            WaitFor(() => { lock (m_arMessages) return m_arMessages.RemoveAll(s => s.Contains(sText)) > 0; }, "message " + sText);
        }

        void CloseMessageBoxes()
        {
            FieldInfo oText = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            // Each box is closed once: one still closing is seen again on the next pass.
            List<Form> arClosed = new List<Form>();
            while (!m_bDisposed)
            {
                Thread.Sleep(50);
                try
                {
                    foreach (Form oForm in new List<Form>(Application.OpenForms.Cast<Form>()))
                    {
                        if (oForm.GetType().DeclaringType != typeof(MessageBox) || !oForm.IsHandleCreated || arClosed.Contains(oForm))
                            continue;
                        arClosed.Add(oForm);
                        lock (m_arMessages) m_arMessages.Add((string)oText.GetValue(oForm));
                        oForm.BeginInvoke((Action)oForm.Close);
                    }
                }
                catch (InvalidOperationException) { }
            }
        }

        public void Dispose()
        {
            // As on exit: a client server that loses its connection doesn't reconnect (to the next
            // session's stand-in), and the stand-in stops when the clients have quit, or after a second.
            Program.m_bExit = true;
            foreach (CServer oServer in new CServer[] { Program.m_oNewsServer, Program.m_oDataServer, Program.m_oDealerServer, Program.m_oQuotesServer, Program.m_oHistoryServer })
            {
                try { if (oServer != null && oServer.m_oSocket != null) oServer.Stop(); } catch (Exception) { }
            }
            for (int i = 0; i < 20 && m_oStub.m_arConnections.Count > 0; i++)
                Thread.Sleep(50);
            m_oStub.Stop();
            m_bDisposed = true;
            // Its last pass must not take the next session's boxes.
            m_oCloser.Join(2000);
            Program.m_oNewsServer = null;
            Program.m_oDataServer = null;
            Program.m_oDealerServer = null;
            Program.m_oQuotesServer = null;
            Program.m_oHistoryServer = null;
            Program.m_oClient = null;
        }
    }

    /// <summary>
    /// A plain listener in place of one kind of the terminal's servers: every configured port of
    /// that kind names it. Dispose sets the exit flag first, so the client does not reconnect to
    /// the closed listener.
    /// </summary>
    public class CPlainListener : IDisposable
    {
        protected TcpListener m_oListener = new TcpListener(IPAddress.Loopback, 0);
        protected List<Socket> m_arSockets = new List<Socket>();

        public CPlainListener(string sKind)
        {
            m_oListener.Start();
            foreach (FieldInfo oField in typeof(Config).GetFields())
                if (oField.Name.StartsWith(sKind) && oField.Name.EndsWith("IPPort"))
                    oField.SetValue(Program.m_config, ((IPEndPoint)m_oListener.LocalEndpoint).Port);
        }

        public void Dispose()
        {
            Program.m_bExit = true;
            foreach (Socket oSocket in m_arSockets)
                oSocket.Close();
            m_oListener.Stop();
        }
    }
}
