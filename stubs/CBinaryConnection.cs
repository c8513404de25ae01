// Stand-in for the broker's dealer and data servers: their binary frames, the sign-in, what they
// push after it and the settings requests. The trading itself is in CDealing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using BrameRo;

namespace BrokerStub
{
    /// <summary>
    /// One dealer or data connection. Frames are "u8 id | u16 len | payload | u8 id", each written
    /// with one Send; what the client sends is read as a byte stream.
    /// </summary>
    public class CBinaryConnection : CConnection
    {
        /// <summary>
        /// The key of the client's CServer.Encrypt, whose inverse the login and
        /// password frames need.
        /// </summary>
        static readonly byte[] m_arKey = Encoding.ASCII.GetBytes("ENCRYPTION_KEY_PLACEHOLDER");
        static readonly Encoding m_oEncoding = Encoding.GetEncoding(1251);
        const int LOGIN_ID_BASE = 100;
        const int NOTICE_SECONDS = 2;

        readonly bool m_bData;
        readonly bool m_bCHGK;
        public CStubAccount m_oAccount;
        public int m_nSession;
        CDealing m_oDealing;
        DateTime m_dtNotices = DateTime.MaxValue;
        DateTime m_dtNextCheck;
        readonly object m_oSendLock = new object();

        public CBinaryConnection(bool bData, bool bCHGK)
        {
            m_bData = bData;
            m_bCHGK = bCHGK;
        }

        public override void Run()
        {
            List<byte> arInput = new List<byte>();
            byte[] arChunk = new byte[8192];
            while (true)
            {
                if (m_oSocket.Poll(200000, SelectMode.SelectRead))
                {
                    int nCount = m_oSocket.Receive(arChunk);
                    if (nCount == 0)
                        return;
                    arInput.AddRange(new ArraySegment<byte>(arChunk, 0, nCount));
                    while (arInput.Count >= 4 && arInput.Count >= 4 + (arInput[1] | arInput[2] << 8))
                    {
                        int nLength = arInput[1] | arInput[2] << 8;
                        if (arInput[3 + nLength] != arInput[0])
                            throw new Exception("frame " + arInput[0] + " has a wrong trailer");
                        byte[] arPayload = arInput.GetRange(3, nLength).ToArray();
                        PACKET_ID nID = (PACKET_ID)arInput[0];
                        arInput.RemoveRange(0, 4 + nLength);
                        Handle(nID, arPayload);
                    }
                }
                if (m_oDealing != null && !m_bData)
                    Tick();
            }
        }

        /// <summary>
        /// What a signed-in dealer connection does by itself: the account's notices once the
        /// client's main window is up (the client drops them before), and the order check about
        /// once a second.
        /// </summary>
        void Tick()
        {
            if (DateTime.Now >= m_dtNotices)
            {
                m_dtNotices = DateTime.MaxValue;
                PushNotices();
            }
            if (DateTime.Now >= m_dtNextCheck)
            {
                m_dtNextCheck = DateTime.Now.AddSeconds(1);
                m_oDealing.CheckOrders();
            }
        }

        void Handle(PACKET_ID nID, byte[] arPayload)
        {
            BinaryReader oReader = new BinaryReader(new MemoryStream(arPayload));
            if (nID == PACKET_ID.ntLogin182)
            {
                Login(Decrypt(arPayload, 2));
                return;
            }
            if (m_oAccount == null)
                return;
            switch (nID)
            {
                case PACKET_ID.ntInit:
                    PushAccount();
                    break;
                case PACKET_ID.ntChangePassEx:
                case PACKET_ID.ntChangePWDinUserSpecalCondition:
                    ChangePassword(Decrypt(arPayload, 0), nID == PACKET_ID.ntChangePWDinUserSpecalCondition);
                    break;
                case PACKET_ID.ntChDepo:
                    lock (m_oAccount)
                    {
                        m_oAccount.fDeposit = oReader.ReadSingle();
                        SendDeposit();
                    }
                    Send(PACKET_ID.ntChangeDepoConfirm);
                    break;
                default:
                    // Pings, the terminal info and frames of no use here go through the dealing,
                    // which answers only what it trades.
                    m_oDealing.Handle(nID, oReader);
                    break;
            }
        }

        /// <summary>
        /// The inverse of CServer.Encrypt: XOR with the key, negate mod 256, reverse the bytes.
        /// </summary>
        static string Decrypt(byte[] arPayload, int nStart)
        {
            int nCount = arPayload.Length - nStart;
            byte[] arText = new byte[nCount];
            for (int k = 0; k < nCount; k++)
                arText[nCount - 1 - k] = (byte)(256 - (arPayload[nStart + k] ^ m_arKey[k % m_arKey.Length]));
            return m_oEncoding.GetString(arText);
        }

        void Login(string sText)
        {
            int nSpace = sText.IndexOf(' ');
            string sLogin = nSpace < 0 ? sText : sText.Substring(0, nSpace);
            string sPassword = nSpace < 0 ? "" : sText.Substring(nSpace + 1);
            CStubAccount oAccount = m_oServer.m_oData.GetAccount(sLogin);
            LOGIN_REJECT_REASON nReason = oAccount == null || oAccount.sPassword != sPassword ? LOGIN_REJECT_REASON.lrBadPassword : LOGIN_REJECT_REASON.lrAccountDisabled;
            if (nReason == LOGIN_REJECT_REASON.lrBadPassword || oAccount.bDisabled)
            {
                Send(PACKET_ID.ntLoginReject, w => w.Write((byte)nReason));
                return;
            }
            lock (oAccount)
            {
                // Another connection of this kind on the account means another terminal: the one
                // connected so far is told to close, once, and the account moves to the new one.
                List<CBinaryConnection> arOwn = Connections(oAccount).FindAll(o => o != this);
                if (arOwn.Exists(o => o.m_bData == m_bData))
                {
                    oAccount.nSession++;
                    Target(arOwn).Send(PACKET_ID.ntNeedClose_AnotherLogon);
                }
                m_oAccount = oAccount;
                m_nSession = oAccount.nSession;
                m_oDealing = new CDealing(this);
            }
            ushort nLoginID = (ushort)(LOGIN_ID_BASE + m_oServer.m_oData.arAccounts.IndexOf(oAccount));
            Send(m_bCHGK ? PACKET_ID.ntLoginAcceptCHGK : PACKET_ID.ntLoginAccept, w => w.Write(nLoginID));
            m_dtNotices = DateTime.Now.AddSeconds(NOTICE_SECONDS);
            if (m_bCHGK)
            {
                // No data server and no ntInit for CHGK: the dealer pushes the account itself, a
                // moment after the accept, when the client has its data and quotes objects.
                System.Threading.Thread.Sleep(300);
                PushAccount();
            }
        }

        /// <summary>
        /// The account's connections of its current terminal.
        /// </summary>
        List<CBinaryConnection> Connections(CStubAccount oAccount)
        {
            List<CBinaryConnection> arResult = new List<CBinaryConnection>();
            lock (m_oServer.m_arConnections)
                foreach (CConnection oConnection in m_oServer.m_arConnections)
                {
                    CBinaryConnection oBinary = oConnection as CBinaryConnection;
                    if (oBinary != null && oBinary.m_oAccount == oAccount && oBinary.m_nSession == oAccount.nSession)
                        arResult.Add(oBinary);
                }
            return arResult;
        }

        /// <summary>
        /// Where a terminal takes in what concerns all of it: its data connection, whose parser
        /// refreshes the main window, closes it through Invoke and is not held up by the dealer's
        /// message boxes; the dealer connection where there is no data server (CHGK).
        /// </summary>
        static CBinaryConnection Target(List<CBinaryConnection> arOwn)
        {
            return arOwn.Find(o => o.m_bData) ?? (arOwn.Count > 0 ? arOwn[0] : null);
        }

        /// <summary>
        /// Sends an account change to the account's terminal.
        /// </summary>
        public void Notify(PACKET_ID nID, Action<BinaryWriter> oWrite)
        {
            (Target(Connections(m_oAccount)) ?? this).Send(nID, oWrite);
        }

        public void Send(PACKET_ID nID, Action<BinaryWriter> oWrite = null)
        {
            MemoryStream oStream = new MemoryStream();
            BinaryWriter oWriter = new BinaryWriter(oStream);
            oWriter.Write((byte)nID);
            oWriter.Write((ushort)0);
            if (oWrite != null)
                oWrite(oWriter);
            oWriter.Write((byte)nID);
            byte[] arFrame = oStream.ToArray();
            arFrame[1] = (byte)(arFrame.Length - 4);
            arFrame[2] = (byte)((arFrame.Length - 4) >> 8);
            try
            {
                lock (m_oSendLock)
                    m_oSocket.Send(arFrame);
            }
            catch (Exception e)
            {
                Console.WriteLine("stub: send " + nID + ": " + e.Message);
            }
        }

        static void WriteName(BinaryWriter oWriter, string sName)
        {
            byte[] arName = new byte[7];
            m_oEncoding.GetBytes(sName, 0, Math.Min(sName.Length, 7), arName, 0);
            oWriter.Write(arName);
        }

        /// <summary>
        /// The account, its positions and orders, then the instruments (whose frame subscribes the
        /// positions' quotes), trading terms, the lot limits and the special condition, whose
        /// dialogs are modal, last.
        /// </summary>
        void PushAccount()
        {
            lock (m_oAccount)
            {
                Send(PACKET_ID.ntUserInfo, w =>
                {
                    w.Write((ushort)0);
                    w.Write(m_oAccount.fDeposit);
                    w.Write(m_oEncoding.GetBytes(m_oAccount.sGroup));
                });
                Send(PACKET_ID.ntPositionsExNlf, m_oDealing.Positions);
                Send(PACKET_ID.ntLinkedOrdersExNlf, m_oDealing.Orders);
            }
            List<CStubInstrument> arInstruments = m_oServer.m_oData.arInstruments;
            Send(PACKET_ID.ntInstr, w =>
            {
                foreach (CStubInstrument o in arInstruments)
                {
                    WriteName(w, o.sName);
                    WriteName(w, o.sXQuote);
                    w.Write((ushort)o.nDivisor);
                    w.Write((byte)o.nReverse);
                    w.Write((byte)o.nPrecision);
                    w.Write((byte)o.nID);
                }
            });
            Send(PACKET_ID.ntInstrInfo, w =>
            {
                foreach (CStubInstrument o in arInstruments)
                {
                    WriteName(w, o.sName);
                    w.Write((ushort)o.nSpread);
                    w.Write(o.nLongSwap);
                    w.Write(o.nShortSwap);
                    w.Write(o.nPipPrice);
                }
            });
            float fMin = float.MaxValue, fMax = 0;
            foreach (CStubInstrument o in arInstruments)
            {
                fMin = Math.Min(fMin, o.fMinLot);
                fMax = Math.Max(fMax, o.fMaxLot);
            }
            Send(PACKET_ID.ntMaxMinLotNlf, w => { w.Write(fMin * 100); w.Write(fMax * 100); });
            // Only the data parser knows the special condition. Its text is UTF-16 with one unit
            // more than the length says: a NUL.
            if (m_bData && m_oAccount.nCondition != (int)CDataServer.WORK_STATION.WORK)
                Send(PACKET_ID.ntUserSpecalCondition, w =>
                {
                    byte[] arText = Encoding.Unicode.GetBytes(m_oAccount.sConditionText);
                    w.Write((ushort)0);
                    w.Write(0f);
                    w.Write((byte)m_oAccount.nCondition);
                    w.Write((ushort)arText.Length);
                    w.Write(arText);
                    w.Write((ushort)0);
                });
        }

        /// <summary>
        /// The restrictions, the dealer message and the not-work-time text, on the dealer
        /// connection, whose parser knows all three; the client shows them modally.
        /// </summary>
        void PushNotices()
        {
            if (m_oAccount.arRestricts.Count > 0)
                Send(PACKET_ID.ntRestricts, w =>
                {
                    foreach (CStubRestrict o in m_oAccount.arRestricts)
                    {
                        w.Write((byte)o.nInstrumentID);
                        w.Write((short)Math.Round(o.fLot * 100));
                        w.Write((byte)o.nCode);
                        w.Write(o.fDeposit);
                    }
                });
            if (m_oAccount.sMessage != "")
                Send(PACKET_ID.ntMessage, w => w.Write(m_oEncoding.GetBytes(m_oAccount.sMessage)));
            if (m_oAccount.sNotWorkTime != "")
                Send(PACKET_ID.ntNotWorkTime, w => w.Write(m_oEncoding.GetBytes(m_oAccount.sNotWorkTime)));
        }

        public void SendDeposit()
        {
            Notify(PACKET_ID.ntChangeDepo, w => { w.Write((short)0); w.Write(m_oAccount.fDeposit); });
        }

        /// <summary>
        /// "old\rnew": with the right old password the new one is kept. The settings' change is
        /// answered on the dealer; the forced change clears the condition and has no answer the
        /// data parser knows.
        /// </summary>
        void ChangePassword(string sText, bool bCondition)
        {
            string[] arParts = sText.Split(new[] { '\r' }, 2);
            bool bDone = false;
            lock (m_oAccount)
                if (arParts.Length == 2 && arParts[0] == m_oAccount.sPassword && arParts[1] != "")
                {
                    m_oAccount.sPassword = arParts[1];
                    if (bCondition)
                        m_oAccount.nCondition = (int)CDataServer.WORK_STATION.WORK;
                    bDone = true;
                }
            if (bCondition)
                return;
            if (bDone)
                Send(PACKET_ID.ntPasswordChanged);
            else
                Send(PACKET_ID.ntPasswordChangedFailed, w => w.Write((byte)LOGIN_REJECT_REASON.lrBadPassword));
        }
    }
}
