using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using LannoNex.AdminServer.Brand.Common.CamWrapper;
using LannoNex.AdminServer.Common.ServerInterface;
using LannoNex.PCAS.ServerInterface;

namespace CamExample
{
    /// <summary>
    /// Plays the native host of the client access module. There is no COM here, so the COM class is
    /// created directly and called through its COM interface: connect with the progress dialog and
    /// an explicit server, list the services, open them, run a command, dispose.
    /// Arguments: [address] [port] [seconds each connection task stays on screen].
    /// </summary>
    static class Program
    {
        private const string ProgressAssembly = "Valnenix.AdminServer.ConnectionProgress";

        [STAThread]
        static int Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "127.0.0.1";
            ushort port = args.Length > 1 ? ushort.Parse(args[1]) : (ushort)18087;
            int holdSeconds = args.Length > 2 ? int.Parse(args[2]) : 0;
            string server = new ServerInfo(address, port, ServerInfo.ServerLocationSource.Unknown).ToString();

            // App.config turns the module's trace on; each step is written to the console.
            Trace.Listeners.Add(new StepListener(holdSeconds));

            IKOAS_CamCom cam = new ClientAccessModuleComWrapper();
            bool automatic = false;
            bool connected = false;
            Console.WriteLine("Connect to " + server);
            try
            {
                connected = cam.Connect("CamExample", "1.0", ProgressAssembly, IntPtr.Zero, false, false, server, ref automatic);
                Console.WriteLine("Connect: " + connected + ", automatic: " + automatic);
            }
            catch (Exception e)
            {
                Console.WriteLine("Connect failed: " + e.GetType().FullName + ": " + e.Message);
            }

            if (connected)
            {
                Console.WriteLine("Server: " + cam.GetServerAddress() + ":" + cam.GetServerPort());
                string[] services;
                Console.WriteLine("GetArrayOfServiceInformationStrings: " + cam.GetArrayOfServiceInformationStrings(out services));
                foreach (string service in services)
                    Console.WriteLine("  " + service);
                string[] sessions;
                Console.WriteLine("OpenServicesByStringArrays: " + cam.OpenServicesByStringArrays(services, out sessions));
                foreach (string session in sessions)
                    Console.WriteLine("  " + session);
                object result;
                Console.WriteLine("DoServiceCommand: " + cam.DoServiceCommand(0, 1, "hello", out result) + ", result: " + result);
            }

            cam.Dispose();
            Console.WriteLine("Disposed");
            return connected ? 0 : 1;
        }

        /// <summary>
        /// Writes the module's trace to the console. After each connection task it keeps the
        /// progress window up for the given seconds, so the window can be looked at.
        /// </summary>
        private class StepListener : TraceListener
        {
            private readonly int myHoldSeconds;

            public StepListener(int holdSeconds)
            {
                myHoldSeconds = holdSeconds;
            }

            public override void Write(string message)
            {
                Console.Write(message);
            }

            public override void WriteLine(string message)
            {
                Console.WriteLine(message);
                if (myHoldSeconds > 0 && message.StartsWith("End method: 'ClientAccessModule::TaskProgress'"))
                {
                    DateTime until = DateTime.Now.AddSeconds(myHoldSeconds);
                    while (DateTime.Now < until)
                    {
                        Application.DoEvents();
                        Thread.Sleep(50);
                    }
                }
            }
        }
    }
}
