// Stand-in for the broker's dealer server: price requests, deals, orders, OCO and If-Done orders
// on the accounts kept in memory. Positions net per instrument, and the profit of a reduced or
// closed position goes into the deposit, counted as the client's CPosition.GetProfit counts it.
using System;
using System.IO;
using System.Threading;
using BrameRo;

namespace BrokerStub
{
    /// <summary>
    /// The dealing of one signed-in connection; replies go back on it, account changes go where
    /// CBinaryConnection.Notify sends them.
    /// </summary>
    public class CDealing
    {
        // Indexes of the client's arsRejectReasons (rus.xml); REJECT_REASON names only 6 and 19
        // (rrCompetRestr, an order that breaks a restriction).
        const byte REJECT_GENERAL = 0;
        const byte REJECT_INSTRUMENT = 1;
        const byte REJECT_LOT = 2;
        const byte REJECT_PRICE = 3;
        const byte REJECT_NO_ORDER = 5;
        const byte ACCEPTED = 255;
        const int QUOTE_SECONDS = 5;
        const int ACTIVE = (int)ORDER_STATE.ACTIVE, DONE = (int)ORDER_STATE.DONE, CANCELLED = (int)ORDER_STATE.CANCELLED, SUSPEND = (int)ORDER_STATE.SUSPEND;
        static readonly DateTime IDS_EPOCH = new DateTime(2000, 1, 1);

        readonly CBinaryConnection m_oConnection;
        readonly CStubAccount m_oAccount;
        readonly CStubData m_oData;
        readonly CMarket m_oMarket;
        CStubInstrument m_oQuoted;
        int m_nQuotedBid, m_nQuotedAsk;
        DateTime m_dtQuoteEnd;

        public CDealing(CBinaryConnection oConnection)
        {
            m_oConnection = oConnection;
            m_oAccount = oConnection.m_oAccount;
            m_oData = oConnection.m_oServer.m_oData;
            m_oMarket = oConnection.m_oServer.m_oMarket;
        }

        public void Handle(PACKET_ID nID, BinaryReader r)
        {
            switch (nID)
            {
                case PACKET_ID.ntRequestNlf:
                    Quote(r.ReadByte());
                    break;
                case PACKET_ID.ntCancelRequest:
                    m_oQuoted = null;
                    break;
                case PACKET_ID.ntBuyNlf:
                case PACKET_ID.ntSellNlf:
                    {
                        int nInstrument = r.ReadByte();
                        r.ReadUInt16();
                        int nPrice = r.ReadUInt16();
                        Deal(nID == PACKET_ID.ntBuyNlf, nInstrument, nPrice, Math.Abs(r.ReadSingle() / 100));
                        break;
                    }
                case PACKET_ID.ntAddOrderNlf:
                    {
                        r.ReadUInt16();
                        int nInstrument = r.ReadByte();
                        int nPrice = r.ReadUInt16();
                        r.ReadByte();
                        lock (m_oAccount)
                        {
                            CStubOrder[] arOrders = Place(PACKET_ID.ntRejectOrder, nInstrument, ORDER_TYPE.SIMPLE, new[] { nPrice }, new[] { r.ReadSingle() / 100 });
                            if (arOrders == null)
                                break;
                            CStubOrder o = arOrders[0];
                            SendOrders();
                            m_oConnection.Send(PACKET_ID.ntConfirmAddNlf, w => { w.Write((ushort)o.nID); w.Write((byte)0); w.Write((ushort)o.nInstrumentID); w.Write((byte)o.nTypeID); w.Write(o.fLot * 100); });
                        }
                        break;
                    }
                case PACKET_ID.ntReplaceOrderNlf:
                    {
                        r.ReadUInt16();
                        uint nOrder = r.ReadUInt32();
                        int nPrice = r.ReadUInt16();
                        float fLot = r.ReadSingle() / 100;
                        lock (m_oAccount)
                        {
                            CStubOrder o = m_oAccount.arOrders.Find(x => x.nID == nOrder && x.nState == ACTIVE);
                            CStubInstrument oInstrument = o == null ? null : m_oData.GetInstrument(o.nInstrumentID);
                            byte nReason = o == null ? REJECT_NO_ORDER : Check(oInstrument, fLot, nPrice);
                            if (nReason != ACCEPTED)
                            {
                                Reject(PACKET_ID.ntRejectOrder, nReason);
                                break;
                            }
                            o.fPrice = nPrice / (double)oInstrument.nDivisor;
                            o.fLot = fLot;
                            o.dtTime = DateTime.Now;
                            SendOrders();
                            m_oConnection.Send(PACKET_ID.ntConfirmReplaceNlf, w => { w.Write((ushort)o.nID); w.Write(0u); w.Write((ushort)o.nID); w.Write(o.fLot * 100); w.Write((byte)o.nTypeID); });
                        }
                        break;
                    }
                case PACKET_ID.ntDelOrder:
                case PACKET_ID.ntClearOrder:
                    {
                        r.ReadUInt16();
                        uint nOrder = r.ReadUInt32();
                        bool bClear = nID == PACKET_ID.ntClearOrder;
                        lock (m_oAccount)
                        {
                            // An open order can be removed, a done or cancelled one cleared away.
                            CStubOrder o = m_oAccount.arOrders.Find(x => x.nID == nOrder);
                            if (o == null || (o.nState == ACTIVE || o.nState == SUSPEND) == bClear)
                            {
                                Reject(PACKET_ID.ntRejectOrder, REJECT_NO_ORDER);
                                break;
                            }
                            if (bClear)
                                m_oAccount.arOrders.Remove(o);
                            else
                            {
                                o.nState = CANCELLED;
                                Follow(o);
                            }
                            SendOrders();
                            if (!bClear)
                                m_oConnection.Send(PACKET_ID.ntConfirmRemove, w => { w.Write((ushort)o.nID); w.Write(0u); });
                        }
                        break;
                    }
                case PACKET_ID.ntAddOCONlf:
                case PACKET_ID.ntAddIfDoneNlf:
                    {
                        bool bOCO = nID == PACKET_ID.ntAddOCONlf;
                        r.ReadUInt16();
                        int nInstrument = r.ReadByte();
                        int[] arPrices = ReadLegs(r, bOCO ? 2 : 3, out float[] arLots);
                        lock (m_oAccount)
                        {
                            CStubOrder[] arOrders = Place(bOCO ? PACKET_ID.ntRejectOCO : PACKET_ID.ntRejectIfDone, nInstrument, bOCO ? ORDER_TYPE.ONE_CANCEL_ANOTHER : ORDER_TYPE.ON_ISSUE, arPrices, arLots);
                            if (arOrders == null)
                                break;
                            CStubOrder o1 = arOrders[arOrders.Length - 2], o2 = arOrders[arOrders.Length - 1];
                            if (bOCO)
                            {
                                o1.nLinked1 = o2.nID;
                                o2.nLinked1 = o1.nID;
                            }
                            else
                            {
                                // The opening order is active; the two If-Done orders wait for
                                // it, each linked to it and to the other.
                                CStubOrder oOpen = arOrders[0];
                                oOpen.nTypeID = ORDER_TYPE.SIMPLE;
                                oOpen.nLinked1 = o1.nID;
                                oOpen.nLinked2 = o2.nID;
                                o1.nState = o2.nState = SUSPEND;
                                o1.nLinked1 = o2.nLinked1 = oOpen.nID;
                                o1.nLinked2 = o2.nID;
                                o2.nLinked2 = o1.nID;
                            }
                            Confirm(bOCO ? PACKET_ID.ntConfirmOCONlf : PACKET_ID.ntConfirmIfDoneNlf, o1, o2);
                        }
                        break;
                    }
            }
        }

        static int[] ReadLegs(BinaryReader r, int nCount, out float[] arLots)
        {
            int[] arPrices = new int[nCount];
            arLots = new float[nCount];
            for (int i = 0; i < nCount; i++)
            {
                arPrices[i] = r.ReadUInt16();
                arLots[i] = r.ReadSingle() / 100;
            }
            return arPrices;
        }

        static int Raw(CStubInstrument oInstrument, double fPrice)
        {
            return (int)Math.Round(fPrice * oInstrument.nDivisor);
        }

        byte Check(CStubInstrument oInstrument, float fLot, int nPrice)
        {
            if (oInstrument == null)
                return REJECT_INSTRUMENT;
            float fSize = Math.Abs(fLot);
            if (fSize < oInstrument.fMinLot - 1e-5f || fSize > oInstrument.fMaxLot + 1e-5f)
                return REJECT_LOT;
            if (Restrict(oInstrument.nID, fLot) != null)
                return (byte)REJECT_REASON.rrCompetRestr;
            return nPrice == 0 ? REJECT_GENERAL : ACCEPTED;
        }

        void Reject(PACKET_ID nID, byte nReason)
        {
            m_oConnection.Send(nID, w => w.Write(nReason));
        }

        /// <summary>
        /// The account's restriction that fLot in the instrument breaks: a lot per operation above
        /// its limit (code 2) or a prohibited instrument (code 14); null when none. The other codes
        /// are only shown to the client.
        /// </summary>
        CStubRestrict Restrict(int nInstrument, float fLot)
        {
            return m_oAccount.arRestricts.Find(o => o.nInstrumentID == nInstrument && (o.nCode == (int)RESTRICT_TYPE.rstrIstrProhibit
                || o.nCode == (int)RESTRICT_TYPE.rstrMaxLotOper && Math.Abs(fLot) > o.fLot + 1e-5f));
        }

        /// <summary>
        /// Refuses a price request or a deal that breaks a restriction, with ntRejectRestr and its code.
        /// </summary>
        bool RejectRestricted(int nInstrument, float fLot)
        {
            CStubRestrict oRestrict = Restrict(nInstrument, fLot);
            if (oRestrict != null)
                m_oConnection.Send(PACKET_ID.ntRejectRestr, w => w.Write((byte)oRestrict.nCode));
            return oRestrict != null;
        }

        void Quote(int nInstrument)
        {
            CStubInstrument oInstrument = m_oData.GetInstrument(nInstrument);
            if (oInstrument == null)
            {
                Reject(PACKET_ID.ntReject, REJECT_INSTRUMENT);
                return;
            }
            if (RejectRestricted(nInstrument, 0))
                return;
            DateTime dtNow = DateTime.Now;
            m_nQuotedBid = Raw(oInstrument, m_oMarket.GetBid(oInstrument, dtNow));
            m_nQuotedAsk = Raw(oInstrument, m_oMarket.GetAsk(oInstrument, dtNow));
            m_oQuoted = oInstrument;
            // A second's grace for the way back.
            m_dtQuoteEnd = dtNow.AddSeconds(QUOTE_SECONDS + 1);
            m_oConnection.Send(PACKET_ID.ntPrice, w => { w.Write((byte)oInstrument.nID); w.Write((ushort)0); w.Write((ushort)m_nQuotedBid); w.Write((ushort)m_nQuotedAsk); w.Write((byte)QUOTE_SECONDS); });
        }

        /// <summary>
        /// A buy or sell at the price quoted last on this connection, while it is valid.
        /// </summary>
        void Deal(bool bBuy, int nInstrument, int nPrice, float fLot)
        {
            CStubInstrument oInstrument = m_oData.GetInstrument(nInstrument);
            if (RejectRestricted(nInstrument, fLot))
                return;
            byte nReason = Check(oInstrument, fLot, nPrice);
            if (nReason == ACCEPTED && (oInstrument != m_oQuoted || DateTime.Now > m_dtQuoteEnd || nPrice != (bBuy ? m_nQuotedAsk : m_nQuotedBid)))
                nReason = REJECT_PRICE;
            if (nReason != ACCEPTED)
            {
                Reject(PACKET_ID.ntReject, nReason);
                return;
            }
            m_oQuoted = null;
            lock (m_oAccount)
                Execute(oInstrument, bBuy ? fLot : -fLot, nPrice / (double)oInstrument.nDivisor);
            m_oConnection.Send(bBuy ? PACKET_ID.ntBoughtNlf : PACKET_ID.ntSoldNlf, w => { w.Write((byte)oInstrument.nID); w.Write((ushort)0); w.Write((ushort)nPrice); w.Write(fLot * 100); });
        }

        /// <summary>
        /// Nets a signed lot into the instrument's position at fPrice, books the profit of the part
        /// it closes, and tells the client the position and the deposit.
        /// </summary>
        void Execute(CStubInstrument oInstrument, float fLot, double fPrice)
        {
            CStubPosition oPosition = m_oAccount.arPositions.Find(o => o.nInstrumentID == oInstrument.nID);
            if (oPosition == null)
            {
                oPosition = new CStubPosition { nInstrumentID = oInstrument.nID, fRate = fPrice };
                m_oAccount.arPositions.Add(oPosition);
            }
            float fOld = oPosition.fLot;
            float fNew = (float)Math.Round(fOld + fLot, 2);
            if (fOld * fLot < 0)
            {
                float fClosed = Math.Sign(fOld) * Math.Min(Math.Abs(fOld), Math.Abs(fLot));
                m_oAccount.fDeposit += (float)Profit(oInstrument, oPosition.fRate, fPrice, fClosed);
                if (fNew * fOld < 0)
                    oPosition.fRate = fPrice;
            }
            else if (fOld != 0)
                oPosition.fRate = Math.Round((fOld * oPosition.fRate + fLot * fPrice) / fNew, oInstrument.nPrecision);
            oPosition.fLot = fNew;
            if (fNew == 0)
                m_oAccount.arPositions.Remove(oPosition);
            m_oConnection.Notify(PACKET_ID.ntChangePosNlf, w => { w.Write((ushort)0); w.Write((byte)oInstrument.nID); w.Write(fNew * 100); w.Write((ushort)Raw(oInstrument, oPosition.fRate)); });
            m_oConnection.SendDeposit();
        }

        /// <summary>
        /// CPosition.GetProfit at the closing price: the move times 1,000,000 per lot, in the
        /// instrument's own currency unless it is reversed, or through its cross quote.
        /// </summary>
        double Profit(CStubInstrument oInstrument, double fRate, double fClose, float fLot)
        {
            double fXQuote = oInstrument.nReverse == 1 ? 1 : fClose;
            CStubInstrument oCross = m_oData.GetInstrument(oInstrument.sXQuote);
            if (oCross != null)
            {
                fXQuote = m_oMarket.GetValue(oCross, fLot > 0 ? 'B' : 'A', DateTime.Now);
                if (oCross.nReverse == 1)
                    fXQuote = 1 / fXQuote;
            }
            return (fClose - fRate) * 1000000.0 * fLot / fXQuote;
        }

        /// <summary>
        /// New orders of one instrument, ACTIVE and of type nType, or null after the refusal nReject.
        /// </summary>
        CStubOrder[] Place(PACKET_ID nReject, int nInstrument, int nType, int[] arPrices, float[] arLots)
        {
            CStubInstrument oInstrument = m_oData.GetInstrument(nInstrument);
            for (int i = 0; i < arLots.Length; i++)
            {
                byte nReason = Check(oInstrument, arLots[i], arPrices[i]);
                if (nReason != ACCEPTED)
                {
                    Reject(nReject, nReason);
                    return null;
                }
            }
            CStubOrder[] arOrders = new CStubOrder[arLots.Length];
            for (int i = 0; i < arLots.Length; i++)
                arOrders[i] = new CStubOrder { nID = (uint)Interlocked.Increment(ref m_oData.nLastOrderID), nInstrumentID = nInstrument, fLot = arLots[i], fPrice = arPrices[i] / (double)oInstrument.nDivisor, nTypeID = nType, nState = ACTIVE, dtTime = DateTime.Now };
            m_oAccount.arOrders.AddRange(arOrders);
            return arOrders;
        }

        void Confirm(PACKET_ID nID, CStubOrder o1, CStubOrder o2)
        {
            SendOrders();
            m_oConnection.Send(nID, w => { w.Write((ushort)o1.nID); w.Write((byte)o1.nTypeID); w.Write((ushort)o2.nID); w.Write((byte)o2.nTypeID); w.Write(0f); });
        }

        /// <summary>
        /// What hangs on an order that is done or cancelled: its OCO partner or If-Done sibling is
        /// cancelled when it is done; the If-Done orders of an opening order become active when it
        /// is done and are cancelled with it.
        /// </summary>
        void Follow(CStubOrder oOrder)
        {
            bool bDone = oOrder.nState == DONE;
            foreach (CStubOrder o in m_oAccount.arOrders)
            {
                bool bPartner = oOrder.nTypeID == ORDER_TYPE.ONE_CANCEL_ANOTHER && o.nID == oOrder.nLinked1 || oOrder.nTypeID == ORDER_TYPE.ON_ISSUE && o.nID == oOrder.nLinked2;
                if (o.nTypeID == ORDER_TYPE.ON_ISSUE && o.nState == SUSPEND && o.nLinked1 == oOrder.nID)
                    o.nState = bDone ? ACTIVE : CANCELLED;
                else if (bDone && bPartner && (o.nState == ACTIVE || o.nState == SUSPEND))
                    o.nState = CANCELLED;
            }
        }

        /// <summary>
        /// Executes, at the market, the account's ACTIVE orders whose price the market has reached:
        /// a buy when the ask is at or below its price, a sell when the bid is at or above it.
        /// </summary>
        public void CheckOrders()
        {
            if (m_oConnection.m_nSession != m_oAccount.nSession)
                return;
            lock (m_oAccount)
            {
                bool bChanged = false;
                DateTime dtNow = DateTime.Now;
                foreach (CStubOrder o in m_oAccount.arOrders.ToArray())
                {
                    CStubInstrument oInstrument = m_oData.GetInstrument(o.nInstrumentID);
                    if (o.nState != ACTIVE || oInstrument == null)
                        continue;
                    double fMarket = o.fLot > 0 ? m_oMarket.GetAsk(oInstrument, dtNow) : m_oMarket.GetBid(oInstrument, dtNow);
                    int nMarket = Raw(oInstrument, fMarket), nPrice = Raw(oInstrument, o.fPrice);
                    if (o.fLot > 0 ? nMarket > nPrice : nMarket < nPrice)
                        continue;
                    o.nState = DONE;
                    o.dtTime = dtNow;
                    Execute(oInstrument, o.fLot, fMarket);
                    Follow(o);
                    bChanged = true;
                }
                if (bChanged)
                    SendOrders();
            }
        }

        public void SendOrders()
        {
            m_oConnection.Notify(PACKET_ID.ntLinkedOrdersExNlf, Orders);
        }

        public void Orders(BinaryWriter w)
        {
            foreach (CStubOrder o in m_oAccount.arOrders)
            {
                w.Write(o.nID);
                w.Write((byte)o.nInstrumentID);
                w.Write(o.fLot * 100);
                w.Write((uint)Raw(m_oData.GetInstrument(o.nInstrumentID), o.fPrice));
                w.Write((byte)o.nTypeID);
                w.Write((byte)o.nState);
                w.Write((ushort)(o.dtTime - IDS_EPOCH).Days);
                w.Write((ushort)o.dtTime.TimeOfDay.TotalMinutes);
                w.Write(o.nLinked1);
                w.Write(o.nLinked2);
                // Orders execute as limits: "Limit" in the client's list.
                w.Write((byte)(o.fLot > 0 ? ORDER_SLTP_TYPE.TP_BUY : ORDER_SLTP_TYPE.TP_SELL));
            }
        }

        public void Positions(BinaryWriter w)
        {
            foreach (CStubPosition o in m_oAccount.arPositions)
            {
                w.Write((byte)o.nInstrumentID);
                w.Write(o.fLot * 100);
                w.Write((uint)Raw(m_oData.GetInstrument(o.nInstrumentID), o.fRate));
                w.Write(0f);
            }
        }
    }
}
