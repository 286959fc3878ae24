// Filer stand-in program: starts the stand-in filer (Filer.cs) on 127.0.0.1 with the state given on the command
// line and prints each ASUP message it receives, until it is stopped (Ctrl+C).
using System;
using System.Collections.Generic;
using System.Threading;

namespace FilerStandIn
{
    /// <summary>
    /// Takes port, user and password, then flags: --clustered and repeated --vserver name=uuid (no
    /// '=' gives an empty uuid); any other argument prints the usage and returns 2.
    /// </summary>
    public static class Program
    {
        private const string Usage = "usage: FilerStandIn.exe <port> <user> <password> [--clustered] [--vserver <name>=<uuid>]...";

        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 3 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            bool clustered = false;
            var vservers = new List<Vserver>();
            for (int i = 3; i < args.Length; i++)
            {
                if (args[i] == "--clustered")
                {
                    clustered = true;
                }
                else if (args[i] == "--vserver" && i + 1 < args.Length)
                {
                    string[] parts = args[++i].Split(new[] { '=' }, 2);
                    vservers.Add(new Vserver(parts[0], parts.Length > 1 ? parts[1] : ""));
                }
                else
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
            }

            var filer = new Filer(args[1], args[2], clustered, vservers, Console.Out);
            filer.Start(port);
            Console.WriteLine("Filer stand-in on 127.0.0.1:{0} (user {1}, {2}, {3} vserver(s))", port, args[1],
                clustered ? "clustered" : "not clustered", vservers.Count);
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
