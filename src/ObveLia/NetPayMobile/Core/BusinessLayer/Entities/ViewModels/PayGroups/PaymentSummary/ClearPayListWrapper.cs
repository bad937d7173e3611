/*
 * Request body for clearing pay: a list of pay packets, each holding only its id, that callers
 * build up and look up by id before posting.
 */
using System.Collections.Generic;

namespace ObveLia.NetPayMobile.Core.BusinessLayer.Entities.ViewModels.PayGroups.PaymentSummary
{
    /// <summary>
    /// Body of the clear-pay call: the pay packets to delete.
    /// </summary>
    public class ClearPayListWrapper
    {
        public List<PayPacket> PayPackets { get; set; }

        public ClearPayListWrapper()
        {
            PayPackets = new List<PayPacket>();
        }

        public bool Contains(int payPacketId)
        {
            return PayPackets.Exists(p => p.PayPacketId == payPacketId);
        }

        public void Remove(int payPacketId)
        {
            // Every packet with that id is removed, so duplicates added earlier all go. An id that
            // is absent changes nothing.
            PayPackets.RemoveAll(p => p.PayPacketId == payPacketId);
        }
    }

    public class PayPacket
    {
        public int PayPacketId { get; set; }

        public PayPacket(int payPacketId)
        {
            PayPacketId = payPacketId;
        }
    }
}
