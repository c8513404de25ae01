// Stand-in for the broker's servers: the dealer and data servers' binary protocol.
namespace BrokerStub
{
    public class CBinaryConnection : CConnection
    {
        public CBinaryConnection(bool bData, bool bCHGK) { }
        public override void Run() { }
    }
}
