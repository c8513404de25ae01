// Stand-in for the broker's servers: the news server's text protocol.
namespace BrokerStub
{
    public class CNewsConnection : CConnection
    {
        public override void Run() { }
    }
}
