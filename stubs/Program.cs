// Stand-in for the broker's servers: BrokerStub.exe [config.xml] listens on 127.0.0.1 on the
// ports that the terminal's config.xml names, until it is ended.
using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using BrameRo;

namespace BrokerStub
{
    static class Program
    {
        static void Main(string[] args)
        {
            string sFolder = AppDomain.CurrentDomain.BaseDirectory;
            string sConfig = args.Length > 0 ? args[0] : Path.Combine(sFolder, "config.xml");
            Config oConfig;
            using (FileStream fs = File.OpenRead(sConfig))
                oConfig = (Config)new XmlSerializer(typeof(Config)).Deserialize(fs);
            CStubServer oServer = new CStubServer(Path.Combine(sFolder, "data"));
            oServer.Start(oConfig);
            Console.WriteLine("broker stand-in listening on 127.0.0.1");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
