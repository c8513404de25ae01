// Stand-in for the broker's servers: the quotes server's text protocol.
namespace BrokerStub
{
    public class CQuotesConnection : CConnection
    {
        public override void Run() { }
    }
}
