namespace LannoNex.NaWrapper.Asup
{
    /// <summary>
    /// LOG_EMERG (0) system is unusable
    /// LOG_ALERT (1) action must be taken immediately
    /// LOG_CRIT (2) critical conditions
    /// LOG_ERR (3) error conditions
    /// LOG_WARNING (4) warning conditions
    /// LOG_NOTICE (5) normal, but significant condition
    /// LOG_INFO (6) informational message
    /// LOG_DEBUG (7) debug-level message
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Numbers match the syslog severities listed above and are sent as-is, so they must not be
        /// renumbered.
        /// </summary>
        Emergency = 0,
        Alert = 1,
        Critical = 2,
        Error = 3,
        Warning = 4,
        Notice = 5,
        Info = 6,
        Debug = 7
    }
}
