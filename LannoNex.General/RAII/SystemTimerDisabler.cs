using System;
using System.Threading;

namespace LannoNex.General.RAII
{
    /// <summary>
    /// Stops a timer while it lives, so a tick cannot run again during the work it guards, and
    /// restarts it when disposed: first after RestartInterval milliseconds, then every period.
    /// </summary>
    public class SystemTimerDisabler : IDisposable
    {
        private readonly Timer myTimer;
        private readonly int myPeriod;

        public SystemTimerDisabler(Timer timer, int restartDueTime, int period)
        {
            myTimer = timer;
            myPeriod = period;
            RestartInterval = restartDueTime;
            myTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public int RestartInterval { get; set; }

        public void Dispose()
        {
            myTimer.Change(RestartInterval, myPeriod);
        }
    }
}
