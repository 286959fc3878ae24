using System.Diagnostics;
using LannoNex.Diagnostics;

namespace LannoNex.General
{
    /// <summary>
    /// Short-hand diagnostics: E writes an error line to the trace.
    /// </summary>
    public static class D
    {
        public static void E(string message)
        {
            Logger.Write(message, TraceLevel.Error);
        }
    }
}
