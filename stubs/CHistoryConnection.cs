// Stand-in for the broker's servers: the history server's text protocol.
namespace BrokerStub
{
    public class CHistoryConnection : CConnection
    {
        public override void Run() { }
    }
}
