// Stand-in for an Exchange Autodiscover endpoint: starts StandInServer on 127.0.0.1 at the port given on the command line.
using System;
using System.Threading;

namespace AutodiscoverStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: mono AutodiscoverStandIn.exe <port>");
                return 2;
            }
            var server = new StandInServer(port);
            server.Start();
            Console.WriteLine("Autodiscover stand-in listening on http://127.0.0.1:{0}/autodiscover/autodiscover.xml", server.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
