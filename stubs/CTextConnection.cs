// Stand-in for the broker's servers: what the quotes, history and news servers' text protocols
// share: CRLF lines read from the socket, one write per reply, the greeting, USER, OPT, HELO,
// STAR/STOP and QUIT.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BrokerStub
{
    public abstract class CTextConnection : CConnection
    {
        /// <summary>
        /// The client sets its state only after sending some requests, so
        /// their replies wait this long.
        /// </summary>
        protected const int REPLY_DELAY_MS = 50;
        /// <summary>
        /// "HH:mm:ss dd/MM/yyyy", the quotes and history servers' time, both ways.
        /// </summary>
        protected const string TIME_FORMAT = "HH':'mm':'ss dd'/'MM'/'yyyy";
        protected Encoding m_oEncoding = Encoding.ASCII;
        protected bool m_bStreaming;
        bool m_bClosed;
        List<byte> m_arReceived = new List<byte>();

        /// <summary>
        /// Answers one command line that the shared loop doesn't.
        /// </summary>
        protected abstract void Command(string sCommand, string sArgs);

        /// <summary>
        /// Called about every 200 ms between STAR and STOP.
        /// </summary>
        protected virtual void Stream() { }

        public override void Run()
        {
            Send("OK " + GetType().Name + " (broker stand-in) ready\r\n");
            while (!m_bClosed)
            {
                string sLine = ReadLine(m_bStreaming ? 200 : -1);
                if (sLine != null)
                {
                    int i = sLine.IndexOf(' ');
                    string sCommand = i < 0 ? sLine : sLine.Substring(0, i);
                    string sArgs = i < 0 ? "" : sLine.Substring(i + 1);
                    if (sCommand == "QUIT")
                        return;
                    if (sCommand == "USER")
                        Send("OK\r\n");
                    else if (sCommand == "OPT")
                    {
                        // Quotes and history send a block ended by "."; news one line of options.
                        if (sArgs == "")
                            ReadBlock();
                        Send("OK\r\n");
                    }
                    else if (sCommand == "STAR")
                        m_bStreaming = true;
                    else if (sCommand == "STOP")
                    {
                        m_bStreaming = false;
                        Thread.Sleep(REPLY_DELAY_MS);
                        Send("OK\r\n");
                    }
                    else if (sCommand != "HELO")
                        Command(sCommand, sArgs);
                }
                if (m_bStreaming)
                    Stream();
            }
        }

        /// <summary>
        /// The next line without its CRLF; null when none came within nWaitMs (-1: no limit) or the
        /// client has gone.
        /// </summary>
        protected string ReadLine(int nWaitMs = -1)
        {
            DateTime dtEnd = DateTime.Now.AddMilliseconds(nWaitMs);
            while (!m_bClosed)
            {
                for (int i = 1; i < m_arReceived.Count; i++)
                    if (m_arReceived[i - 1] == '\r' && m_arReceived[i] == '\n')
                    {
                        string sLine = Encoding.ASCII.GetString(m_arReceived.ToArray(), 0, i - 1);
                        m_arReceived.RemoveRange(0, i + 1);
                        return sLine;
                    }
                int nLeftMs = nWaitMs < 0 ? -1 : (int)(dtEnd - DateTime.Now).TotalMilliseconds;
                if (nWaitMs >= 0 && nLeftMs <= 0)
                    return null;
                byte[] arBuffer = new byte[4096];
                try
                {
                    if (!m_oSocket.Poll(nLeftMs < 0 ? -1 : nLeftMs * 1000, SelectMode.SelectRead))
                        return null;
                    int nRead = m_oSocket.Receive(arBuffer);
                    m_bClosed = nRead == 0;
                    for (int i = 0; i < nRead; i++)
                        m_arReceived.Add(arBuffer[i]);
                }
                catch (Exception) { m_bClosed = true; }
            }
            return null;
        }

        /// <summary>
        /// The lines up to the "." that ends a client block.
        /// </summary>
        protected List<string> ReadBlock()
        {
            List<string> arLines = new List<string>();
            string sLine;
            while ((sLine = ReadLine()) != null && sLine != ".")
                arLines.Add(sLine);
            return arLines;
        }

        /// <summary>
        /// One write, so that the client's single Receive gets the whole reply.
        /// </summary>
        protected void Send(string sText)
        {
            try { m_oSocket.Send(m_oEncoding.GetBytes(sText)); }
            catch (Exception) { m_bClosed = true; }
        }

        /// <summary>
        /// Now, to the whole second that the text protocols carry.
        /// </summary>
        protected static DateTime Now()
        {
            DateTime dt = DateTime.Now;
            return dt.AddTicks(-(dt.Ticks % TimeSpan.TicksPerSecond));
        }

        protected static string Time(DateTime dt)
        {
            return dt.ToString(TIME_FORMAT);
        }

        protected static string Price(CStubInstrument oInstrument, double fValue)
        {
            return fValue.ToString("F" + oInstrument.nPrecision, CStubData.m_oCulture);
        }
    }
}
