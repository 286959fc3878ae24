using System;
using LannoNex.Diagnostics;

namespace LannoNex.General
{
    /// <summary>
    /// A named diagnostic scope: its start, each line written through Wl and its end go to the
    /// trace, each line prefixed with the scope's name.
    /// </summary>
    public class Diag : IDisposable
    {
        private readonly string myName;

        public Diag(string name)
        {
            myName = name;
            Logger.MethodStart(myName);
        }

        public void Wl(string line)
        {
            Logger.Write(myName + ": " + line);
        }

        public void Dispose()
        {
            Logger.MethodEnd(myName);
        }
    }
}
