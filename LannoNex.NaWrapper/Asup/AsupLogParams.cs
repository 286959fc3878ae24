/*
 * Carries the values for one event log entry, which AsupSender copies field by field into an
 * ems-autosupport-log request.
 */
namespace LannoNex.NaWrapper.Asup
{
	public class AsupLogParams
	{
		public string ComputerName { get; set; }

		public uint EventId { get; set; }

		public string EventSource { get; set; }

		public string AppVersion { get; set; }

		public string Category { get; set; }

		public string EventDescription { get; set; }

		public LogLevel LogLevel { get; set; }

		public bool AutoSupport { get; set; }

		public string EdbName { get; set; }
	}
}
