// Example: queries an Autodiscover endpoint (e.g. stubs/AutodiscoverStandIn) with LannoNex.PowerControls' AutodiscoverRequest for two
// mailboxes and an unknown address, and prints what it returns.
using System;
using System.Linq;
using LannoNex.PowerControls;

namespace AutodiscoverExample
{
    /// <summary>
    /// Runs one Autodiscover query per address against the URL in the first argument, then prints
    /// the fields the request holds afterwards, whether or not account data came back. With no
    /// argument it prints usage and returns 2. With a URL but no addresses it uses three built-in
    /// addresses. Each address gets its own AutodiscoverRequest object, and the loop returns 0
    /// whatever the queries found.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono AutodiscoverExample.exe <autodiscover url> [address...]");
                return 2;
            }
            string url = args[0];
            string[] addresses = args.Length > 1
                ? args.Skip(1).ToArray()
                : new[] { "jo.baxter@corp.example", "lee.chan@branch.example", "nobody@corp.example" };

            foreach (string address in addresses)
            {
                AutodiscoverRequest request = new AutodiscoverRequest();
                bool found = request.QueryAutodiscoverUrl(url, address);
                Console.WriteLine("{0}: account data {1}", address, found ? "returned" : "not returned");
                Console.WriteLine("  display name:   {0}", request.DisplayName);
                Console.WriteLine("  action:         {0}", request.Action);
                Console.WriteLine("  protocol count: {0}", request.GetProtocolCount());
                Console.WriteLine("  EXCH server:    {0}", request.GetServer(request.GetFirstProtocolIndex("EXCH")));
                Console.WriteLine("  error code:     {0}", request.ErrorCode);
            }
            return 0;
        }
    }
}
