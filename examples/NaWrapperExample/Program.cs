// Example: runs each job of LannoNex.NaWrapper against a filer (e.g. stubs/FilerStandIn) at host:port.
using System;
using LannoNex.NaWrapper;
using LannoNex.NaWrapper.Asup;
using LannoNex.NaWrapper.Interfaces;

namespace NaWrapperExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Any other count of arguments prints the usage and returns 2; a failed check below
            // returns 1.
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: NaWrapperExample.exe <host:port> <user> <password>");
                return 2;
            }
            string address = args[0], user = args[1], password = args[2];

            // The filer check comes first, and the credentials are tried only once the address
            // answers as a filer.
            bool isFiler = NaFacade.DoNaCheck(address);
            Console.WriteLine("Is a filer:             {0}", isFiler);
            if (!isFiler)
            {
                return 1;
            }
            var checker = new NaServerAvailabilityChecker();
            bool credentialsWork = checker.CheckAvailability(address, user, password);
            Console.WriteLine("Credentials work:       {0}", credentialsWork);
            if (!credentialsWork)
            {
                return 1;
            }
            // The same user with a changed password is expected to print False; its answer is
            // printed but does not change the exit code.
            Console.WriteLine("Wrong password works:   {0}", checker.CheckAvailability(address, user, password + "-wrong"));

            // The server from the factory carries the user and password and is shared by the
            // cluster query and the ASUP sender.
            INaServer server = new NaServerFactory().CreateServer(address, user, password);
            var info = new NaServerInfo();
            Console.WriteLine("Clustered:              {0}", info.IsClustered(server));

            // AutoSupport is false and LogLevel is Notice; the filer receives the description
            // together with the event id, source and computer name.
            var asup = new AsupLogParams
            {
                ComputerName = Environment.MachineName,
                EventId = 4100,
                EventSource = "NaWrapperExample",
                AppVersion = "1.0",
                Category = "Example",
                EventDescription = "Test message from the example",
                LogLevel = LogLevel.Notice,
                AutoSupport = false
            };
            Console.WriteLine("ASUP message sent:      {0}", new AsupSender(info, server).LogMessage(asup));
            // Prints "(none)" when the server has no Vserver set.
            Console.WriteLine("Vserver used:           {0}", server.Vserver ?? "(none)");
            return 0;
        }
    }
}
