// Stand-in for the broker's servers: listens on 127.0.0.1 on every port the terminal's config
// names and hands each connection to the class that speaks that server's protocol.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BrameRo;

namespace BrokerStub
{
    /// <summary>
    /// One client connection; Run is called on its own thread and ends when the client goes.
    /// </summary>
    public abstract class CConnection
    {
        public Socket m_oSocket;
        public CStubServer m_oServer;

        public abstract void Run();

        public virtual void Close()
        {
            try { m_oSocket.Close(); } catch (Exception) { }
        }
    }

    public class CStubServer
    {
        public CStubData m_oData;
        public CMarket m_oMarket;
        public List<CConnection> m_arConnections = new List<CConnection>();
        List<TcpListener> m_arListeners = new List<TcpListener>();
        List<int> m_arPorts = new List<int>();
        volatile bool m_bStopped;

        public CStubServer(string sDataFolder)
        {
            m_oData = new CStubData(sDataFolder);
            m_oMarket = new CMarket(1);
        }

        /// <summary>
        /// Listens on the ports of oConfig (its hosts are the terminal's business).
        /// </summary>
        public void Start(Config oConfig)
        {
            foreach (int nPort in new[] { oConfig.TickerServerPrimaryIPPort, oConfig.TickerServerSecondaryIPPort, oConfig.TickerServerThirdIPPort })
                Listen(nPort, () => new CQuotesConnection());
            foreach (int nPort in new[] { oConfig.HistoryServerPrimaryIPPort, oConfig.HistoryServerSecondaryIPPort, oConfig.HistoryServerThirdIPPort })
                Listen(nPort, () => new CHistoryConnection());
            foreach (int nPort in new[] { oConfig.NewsServerPrimaryIPPort, oConfig.NewsServerSecondaryIPPort })
                Listen(nPort, () => new CNewsConnection());
            foreach (int nPort in new[] { oConfig.VirtualDealerServerPrimaryIPPort, oConfig.VirtualDealerServerSecondaryIPPort, oConfig.RealDealerServerPrimaryIPPort, oConfig.RealDealerServerSecondaryIPPort, oConfig.RealFBDealerServerPrimaryIPPort, oConfig.RealFBDealerServerSecondaryIPPort })
                Listen(nPort, () => new CBinaryConnection(false, false));
            foreach (int nPort in new[] { oConfig.CHGKDealerServerPrimaryIPPort, oConfig.CHGKDealerServerSecondaryIPPort })
                Listen(nPort, () => new CBinaryConnection(false, true));
            foreach (int nPort in new[] { oConfig.VirtualDataServerPrimaryIPPort, oConfig.VirtualDataServerSecondaryIPPort, oConfig.RealDataServerPrimaryIPPort, oConfig.RealDataServerSecondaryIPPort, oConfig.RealFBDataServerPrimaryIPPort, oConfig.RealFBDataServerSecondaryIPPort })
                Listen(nPort, () => new CBinaryConnection(true, false));
        }

        void Listen(int nPort, Func<CConnection> oCreate)
        {
            if (m_arPorts.Contains(nPort))
                return;
            m_arPorts.Add(nPort);
            TcpListener oListener = new TcpListener(IPAddress.Loopback, nPort);
            oListener.Start();
            m_arListeners.Add(oListener);
            Thread oThread = new Thread(() =>
            {
                while (!m_bStopped)
                {
                    Socket oSocket;
                    try { oSocket = oListener.AcceptSocket(); }
                    catch (Exception) { return; }
                    CConnection oConnection = oCreate();
                    oConnection.m_oSocket = oSocket;
                    oConnection.m_oServer = this;
                    lock (m_arConnections) m_arConnections.Add(oConnection);
                    Thread oWorker = new Thread(() =>
                    {
                        try { oConnection.Run(); }
                        catch (Exception e) { Console.WriteLine("stub: " + oConnection.GetType().Name + ": " + e.Message); }
                        oConnection.Close();
                        lock (m_arConnections) m_arConnections.Remove(oConnection);
                    });
                    oWorker.IsBackground = true;
                    oWorker.Start();
                }
            });
            oThread.IsBackground = true;
            oThread.Start();
        }

        public void Stop()
        {
            m_bStopped = true;
            foreach (TcpListener oListener in m_arListeners)
                oListener.Stop();
            lock (m_arConnections)
                foreach (CConnection oConnection in m_arConnections.ToArray())
                    oConnection.Close();
        }
    }
}
