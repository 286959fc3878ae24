using System;

namespace LannoNex.General
{
    public static class Utility
    {
        /// <summary>
        /// The same time rounded down to the whole second; the kind is kept.
        /// </summary>
        public static DateTime DateTimeWithoutMS(DateTime dateTime)
        {
            return new DateTime(dateTime.Ticks - dateTime.Ticks % TimeSpan.TicksPerSecond, dateTime.Kind);
        }

        public static DateTime DateTimeWithoutMS(long ticks)
        {
            return new DateTime(ticks - ticks % TimeSpan.TicksPerSecond);
        }
    }
}
