/*
 * Reads a license through an injected ILicenseDataProvider and turns its sections into typed
 * answers: product and key details, start date, subscription length, limits, server and database
 * lists, quota slots, the license id and agent status lists. Each query fetches either one value
 * (GetValue) or all lines of a section (GetSection). Most public methods report success through
 * their bool return, put the data in out parameters, and turn a LicensingException into a logged
 * false. The provider's Enforcement flags, tested through Enforced, decide whether a value is
 * optional and whether a limit applies. Dispose releases the provider, and most members then throw
 * ObjectDisposedException.
 */
namespace Valnenix.CLM.CLS {
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics;
	using System.Globalization;
	using System.Linq;

	using Valnenix.CLM.CLS.Exceptions;
	using Valnenix.CLM.CLS.Interfaces;
	using Valnenix.CLM.SharedTypes;
	using Valnenix.CLM.SharedTypes.PowerControlsAgents;
	using Valnenix.CLM.SharedTypes.Rules;
	using LannoNex.Diagnostics;

	/// <summary>
	/// Most public queries follow one pattern: log entry, check disposal, set the out parameters to
	/// defaults, then read the provider. Those defaults are what a caller sees after a false
	/// return, so they must stay set before the try block.
	/// </summary>
	public class LicenseReader : LicenseReaderBase, ILicenseReader, IDisposable {
		#region Private Constants

		/// <summary>
		/// Splits a line of the SharePoint database section into name and guid. Only the first
		/// occurrence counts, so "Db1|a|b" gives name "Db1" and guid "a|b".
		/// </summary>
		private const char DatabaseInfoSeparator = '|';
		/// <summary>
		/// Compared against the upper-cased subscription value, so "unlimited" and "Unlimited" also
		/// match.
		/// </summary>
		private const string LicenseUnlimited = "UNLIMITED";

		/// <summary>
		/// Titles read with GetValue are paired with a prefix constant, many of them empty. Titles
		/// read with GetSection (KeyId, agents, servers, databases, compatibility) have no prefix.
		/// </summary>
		private const string ProductSectionTitle = "Product";
		private const string ProductSectionPrefix = "Product=";
		private const string SubscriptionSectionTitle = "Licensed Subscription";
		private const string SubscriptionSectionPrefix = "";
		private const string StartDateSectionTitle = "License Start Date";
		private const string StartDateSectionPrefix = "";
		private const string KeyIdSectionTitle = "KeyId";
		private const string MailboxSectionTitle = "Licensed Mailboxes";
		private const string MailboxSectionPrefix = "";
		private const string TerabyteSectionTitle = "Licensed Terabytes";
		private const string TerabyteSectionPrefix = "";
		private const string AgentsSectionTitle = "Licensed Agents";
		private const string SlnSectionTitle = "SLN";
		private const string SlnSectionPrefix = "SLN=";
		private const string ServerSectionTitle = "Licensed Servers";
		private const string DatabaseSectionTitle = "Licensed SharePoint Databases";
		private const string SeatSectionTitle = "Simultaneous Active Sessions";
		private const string SeatSectionPrefix = "";
		private const string ClsSectionTitle = "Central Licensing Enforcement";
		private const string ClsSectionPrefix = "";
		/// <summary>
		/// Compared ordinally and case-sensitively against the value read in IsClsEnabled, so
		/// "enabled" does not count.
		/// </summary>
		private const string ClsEnabledValue = "Enabled";
		private const string DatabaseQuotaSectionTitle = "Licensed SharePoint Database Quota";
		private const string DatabaseQuotaSectionPrefix = "";
		private const string ServerQuotaSectionTitle = "Licensed Exchange Server Quota";
		private const string ServerQuotaSectionPrefix = "";
		private const string ClsServerCompatTitle = "Central Licensing Compatibility";
		private const string OnlineAuthorizationSectionTitle = "Online Authorization";
		private const string OnlineAuthorizationSectionPrefix = "LicenseID=";
		private const string LicensedSqlInstancesTitle = "Licensed Microsoft SQL Server Instances";
		private const string LicensedSqlInstancesPrefix = "";

		#endregion Private Constants

		/// <summary>
		/// Set once by Dispose(bool) and never cleared. ThrowIfDisposed checks it.
		/// </summary>
		private bool _disposed;
		/// <summary>
		/// Set to null by Dispose(true), after the provider itself has been disposed.
		/// </summary>
		private ILicenseDataProvider _licenseDataProvider;

		public LicenseReader(ILicenseDataProvider licenseDataProvider, IAgentNameProvider agentNameProvider, IOemValidAgentChecker oemValidAgentChecker) : base(agentNameProvider, oemValidAgentChecker) {
			Logger.MethodStart("LicenseReader::LicenseReader", new object[] { licenseDataProvider, oemValidAgentChecker });

			AgentNameProvider = agentNameProvider;
			_licenseDataProvider = licenseDataProvider;

			Logger.MethodEnd("LicenseReader::LicenseReader");
		}

		#region Public Properties

		/// <summary>
		/// Read from the provider on every access; nothing is cached here.
		/// </summary>
		public string Checksum {
			get { return _licenseDataProvider.Checksum; }
		}

		public IOemValidAgentChecker OemValidAgentChecker {
			get {
				ThrowIfDisposed();
				return OemAgentChecker;
			}
		}

		public ILicenseDataProvider LicenseDataProvider {
			get {
				ThrowIfDisposed();
				return _licenseDataProvider;
			}
		}

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// True when the compatibility section has a line that clsVersion starts with. A
		/// LicensingException while reading the section gives false rather than an exception.
		/// </summary>
		public bool ClsVersionIsLicensed(string clsVersion) {
			try {
				var licenseLines = _licenseDataProvider.GetSection(ClsServerCompatTitle, true);
				// Prefix match: a section line "3.2" accepts clsVersion "3.2.1" and also "3.21".
				// An empty line accepts every version, because IndexOf("") is 0.
				if (!FindVersionInSection(licenseLines, clsVersion)) {
					Logger.Write("Server license file does not allow this version of CLS to run.", TraceLevel.Info);
					return false;
				}
			} catch (LicensingException exception) {
				Logger.Write(String.Format("Problem reading [Central Licensing Compatibility] section. {0}", exception.Message));
				return false;
			}
			return true;
		}

		/// <summary>
		/// The return value only says whether the check could be made; clsEnabled holds the answer.
		/// With the enforcement flag clear it returns true and leaves clsEnabled false.
		/// </summary>
		public bool IsClsEnabled(out bool clsEnabled) {
			Logger.MethodStart("LicenseReader::IsClsEnabled");
			ThrowIfDisposed();
			bool result = false;
			clsEnabled = false;
			try {
				// Without the central licensing enforcement flag there is nothing to verify, so
				// the call succeeds without reading the section.
				if (Enforced(Enforcements.CentralLicensingEnforcement) == false) {
					// override
					result = true;
					return true;
				}

				// The flag is set, so the value must be present and equal "Enabled"; any other
				// value, including a different case, fails the call.
				if (ClsEnabledValue != _licenseDataProvider.GetValue(ClsSectionTitle, ClsSectionPrefix, true, false)) {
					// if enforcement bit is set but no cls-enable value, return failure
					Logger.Write("CLS enforcement flag set but CLS enabled value not present.", TraceLevel.Error);
					return false;
				}
				clsEnabled = true;
				result = true;
				return true;
			} catch (LicensingException exception) {
				Logger.Write(exception.Message, TraceLevel.Error);
				return result;
			} finally {
				Logger.MethodEnd("LicenseReader::IsClsEnabled", result);
			}
		}

		/// <summary>
		/// Re-reads the Agents section on every call. Each line is parsed into an Agent using the
		/// provider's agent letters, and lines that fail to parse are skipped. A LicensingException
		/// while reading gives false.
		/// </summary>
		public override bool CheckAgentKey(PowerControlsAgent agentId) {
			Logger.MethodStart("LicenseReader::CheckAgentKey", new object[] { agentId });
			ThrowIfDisposed();

			var agents = new List<string>();
			try {
				agents.AddRange(_licenseDataProvider.GetSection(AgentsSectionTitle, true));
			} catch (LicensingException exception) {
				Logger.MethodEnd("LicenseReader::CheckAgentKey", exception.Message);
				return false;
			}
			foreach (string key in agents) {
				bool success;
				// success is false for an unparseable key. Such an entry never matches, even if
				// its AgentID looks equal.
				var currentAgent = new Agent(key, AgentNameProvider.AgentLetters, out success);
				if (success && currentAgent.AgentID == agentId) {
					Logger.MethodEnd("LicenseReader::CheckAgentKey", true);
					return true;
				}
			}

			// Related to bug 5814:
			// The OEM license file for PC&M 7.1 specifies a different agent id rather than CLS.
			// Regardless of the agent id, we want the license to have agent 21 enabled.

			if (agentId.Equals(PowerControlsAgent.CsiLicenseServer) &&
					_licenseDataProvider is LocalLicenseDataProvider &&
					(_licenseDataProvider as LocalLicenseDataProvider).ProductName.Equals("Valnenix PowerControls 7.1")) {
				// Reached only for the license-server agent id, with a LocalLicenseDataProvider
				// whose ProductName equals that exact string (ordinal, case-sensitive).
				Logger.MethodEnd("LicenseReader::CheckAgentKey", true);
				return true;
			}

			Logger.MethodEnd("LicenseReader::CheckAgentKey", false);
			return false;
		}

		/// <summary>
		/// name stays "" when the section cannot be read.
		/// </summary>
		public bool GetProductName(out string name) {
			Logger.MethodStart("LicenseReader::GetProductName");
			ThrowIfDisposed();
			bool result = false;
			name = "";
			try {
				name = _licenseDataProvider.GetValue(ProductSectionTitle, ProductSectionPrefix, false, false);
				result = true;
				return true;
			} catch (LicensingException exception) {
				Logger.Write(exception.Message, TraceLevel.Error);
				return result;
			} finally {
				Logger.MethodEnd("LicenseReader::GetProductName", result);
			}
		}

		/// <summary>
		/// Same pattern as GetProductName, reading the value that follows the "SLN=" prefix.
		/// </summary>
		public bool GetSln(out string sln) {
			Logger.MethodStart("LicenseReader::GetSln");
			ThrowIfDisposed();
			sln = "";
			bool result = false;
			try {
				sln = _licenseDataProvider.GetValue(SlnSectionTitle, SlnSectionPrefix, false, false);
				result = true;
				return true;
			} catch (LicensingException exception) {
				Logger.Write(exception.Message, TraceLevel.Error);
				return result;
			} finally {
				Logger.MethodEnd("LicenseReader::GetSln", result);
			}
		}

		/// <summary>
		/// The value is hex text holding a Windows file time (100-nanosecond ticks since 1601). On
		/// any failure startDateUtc keeps its default, which is local DateTime.Now, not UTC.
		/// </summary>
		public bool GetStartDate(out DateTime startDateUtc) {
			Logger.MethodStart("LicenseReader::GetStartDate");
			ThrowIfDisposed();
			// Default that callers receive on failure, and that the finally block logs.
			startDateUtc = DateTime.Now;
			bool result = false;
			try {
				string startDateValue = _licenseDataProvider.GetValue(StartDateSectionTitle, StartDateSectionPrefix, true, false);
				try {
					// there are currently two ways to represent an offline license start date
					// - a 64 bit integral value, currently 16 characters, stored in heximal as with license ids
					// - a date and time response from the online authorization service (14 characters)
					long dateOffset;
					// Values shorter than 16 characters are split into two unsigned halves. Values
					// of 16 characters or more go straight to long.Parse.
					if (startDateValue.Length < 16) {
						// parse the the hex string using unsigned ints to avoid issues with 
						// the long type maintaining negative numbers when represented in a 
						// signed hex value.  if negative values are parsed as longs and inserted
						// using the desired bit operations, we'd get back an invalid number.

						UInt32 upper = UInt32.Parse(startDateValue.Substring(0, 7), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
						// Everything after the first 7 characters is the low half, so with 15
						// characters it is 8 hex digits. For "1D2A3B4C5D6E7F8", upper = 0x1D2A3B4
						// and lower = 0xC5D6E7F8.
						UInt32 lower = UInt32.Parse(startDateValue.Substring(7), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);

						// rebuild the 64 into a long

						dateOffset = upper;
						// Moves the high half into bits 32 and up. With the example, dateOffset
						// becomes 0x1D2A3B400000000.
						dateOffset <<= 32;
						// Adding the unsigned low half fills bits 0 to 31 without sign extension,
						// giving 0x1D2A3B4C5D6E7F8.
						dateOffset += lower;
					} else {
						// With AllowHexSpecifier, a 16-digit value whose top digit is 8 or more
						// parses as a negative long.
						dateOffset = long.Parse(startDateValue, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
					}
					// FromFileTime yields local time, which ToUniversalTime converts back to UTC.
					startDateUtc = DateTime.FromFileTime(dateOffset).ToUniversalTime();
					result = true;
					return true;
				} catch (FormatException exception) {
					Logger.Write(String.Format(CultureInfo.InvariantCulture, "Failed to parse start date value {0}, : {1}", startDateValue, exception.Message), TraceLevel.Error);
					return result;
				}
			} catch (LicensingException exception) {
				Logger.Write(exception.Message, TraceLevel.Error);
				return result;
			} finally {
				// Logged on every exit, so failures log the DateTime.Now default.
				Logger.Write(startDateUtc.ToString("F"), TraceLevel.Info);
				Logger.MethodEnd("LicenseReader::GetStartDate", result);
			}
		}

		/// <summary>
		/// Returns true in three shapes: unlimited (length 0, unlimited true), default (length 0,
		/// default true) or a positive length. False means an unreadable or unparseable value.
		/// </summary>
		public bool GetSubscriptionLength(out uint subscriptionLength, out bool subscriptionIsUnlimited, out bool subscriptionIsDefault) {
			Logger.MethodStart("LicenseReader::GetSubscriptionLength");
			ThrowIfDisposed();

			subscriptionIsUnlimited = false;
			subscriptionIsDefault = false;
			subscriptionLength = 0;
			try {
				// The value is optional only when none of the three product enforcement flags is
				// set. If any one is set, Enforced returns true and the value is required.
				var isOptional = !Enforced(Enforcements.PcExchangeEnforcement | Enforcements.PcSharePointEnforcement | Enforcements.CentralLicensingEnforcement);

				string value = _licenseDataProvider.GetValue(SubscriptionSectionTitle, SubscriptionSectionPrefix, true, isOptional);

				// An absent optional value is treated as unlimited, not as the default length.
				if (isOptional && String.IsNullOrEmpty(value)) {
					subscriptionLength = 0;
					subscriptionIsUnlimited = true;
					Logger.MethodEnd("LicenseReader::GetSubscriptionLength", "Optional subscription length is unspecified.");
					return true;
				}

				// if UNLIMITED keyword in the license file
				if (LicenseUnlimited == value.ToUpperInvariant()) {
					// Unlimited is signalled by the flag; the length stays 0.
					subscriptionLength = 0;
					subscriptionIsUnlimited = true;
					Logger.MethodEnd("LicenseReader::GetSubscriptionLength", value);
					return true;
				}
				try {
					// The target is unsigned, so "-5" throws OverflowException and "30" gives 30.
					subscriptionLength = Convert.ToUInt32(value, CultureInfo.InvariantCulture);
					// For a uint, "<= 0" only matches 0, so a literal "0" marks the default
					// subscription.
					if (subscriptionLength <= 0) {
						subscriptionIsDefault = true;
					}
					Logger.MethodEnd("LicenseReader::GetSubscriptionLength", value);
					return true;
				} catch (FormatException exception) {
					Logger.MethodEnd("LicenseReader::GetSubscriptionLength", "Failed to convert subscription length to int: " + exception.Message);
					return false;
				} catch (OverflowException exception) {
					Logger.MethodEnd("LicenseReader::GetSubscriptionLength", "Failed to convert subscription length to int: " + exception.Message);
					return false;
				}
			} catch (LicensingException) {
				Logger.MethodEnd("LicenseReader::GetSubscriptionLength", false);
				return false;
			}
		}

		/// <summary>
		/// Succeeds only when the KeyId section has exactly one line. Zero lines and two or more
		/// lines both return false with id left "".
		/// </summary>
		public bool GetHaspKeyId(out string id) {
			Logger.MethodStart("LicenseReader::GetHaspKeyId");
			ThrowIfDisposed();

			id = "";
			bool result = false;
			try {
				var lines = new List<string>();
				lines.AddRange(_licenseDataProvider.GetSection(KeyIdSectionTitle, false));

				// look for the key id line
				if (1 == lines.Count) {
					id = lines[0];
					result = true;
					return true;
				}
				Logger.Write("Reading KeyId section from license returned list of strings with count <> 1", TraceLevel.Error);
				return false;
			} catch (LicensingException exception) {
				Logger.Write(exception.Message, TraceLevel.Error);
				return result;
			} finally {
				Logger.MethodEnd("LicenseReader::GetHaspKeyId", result);
			}
		}

		/// <summary>
		/// enforced reports whether a limit value is present, not the enforcement flag itself. An
		/// empty value returns true with limit 0 and enforced false.
		/// </summary>
		public bool GetExchangeMailboxLimit(out int mailboxLimit, out bool enforced) {
			Logger.MethodStart("LicenseReader::GetExchangeMailboxLimit");
			ThrowIfDisposed();

			mailboxLimit = 0;
			enforced = false;
			bool result = false;
			try {
				// The value is optional unless the email enforcement flag is set.
				var value = _licenseDataProvider.GetValue(MailboxSectionTitle, MailboxSectionPrefix, true, !Enforced(Enforcements.PcEmailEnforcement));

				// unlimited subscription
				if (string.IsNullOrEmpty(value)) {
					result = true;
					return true;
				}

				// we need to see if the mailbox limit pertains to us
				enforced = true;
				// enforced is already true here, so a parse failure returns false with enforced
				// true and mailboxLimit 0. The parse uses the current culture.
				if (!int.TryParse(value, out mailboxLimit)) {
					Logger.Write(String.Format(CultureInfo.CurrentCulture, "Failed parsing mailbox limit string {0}.", value), TraceLevel.Error);
					return false;
				}

				result = true;
				return true;
			} catch (LicensingException exception) {
				Logger.Write(exception.Message, TraceLevel.Error);
				return result;
			} finally {
				Logger.MethodEnd("LicenseReader::GetExchangeMailboxLimit", result);
			}
		}

		/// <summary>
		/// Same rules as GetExchangeMailboxLimit, reading a decimal terabyte limit gated by the
		/// SharePoint terabyte enforcement flag.
		/// </summary>
		public bool GetSharePointTerabyteLimit(out decimal terabyteLimit, out bool enforced) {
			Logger.MethodStart("LicenseReader::GetSharePointTerabyteLimit");
			ThrowIfDisposed();
			terabyteLimit = 0.0M;
			enforced = false;
			var result = false;
			try {
				string value;

				value = _licenseDataProvider.GetValue(TerabyteSectionTitle, TerabyteSectionPrefix, true, !Enforced(Enforcements.ClsSharePointTerabyteEnforcement));

				// unlimited subscription
				if (string.IsNullOrEmpty(value)) {
					result = true;
					return true;
				}

				// we need to see if the terabyte limit pertains to us.
				enforced = true;
				// A fresh NumberFormatInfo uses culture-neutral symbols, so "1,500.25" parses as
				// 1500.25 whatever the machine locale.
				if (!decimal.TryParse(value, NumberStyles.Number, new NumberFormatInfo(), out terabyteLimit)) {
					Logger.Write(String.Format(CultureInfo.CurrentCulture, "Failed parsing terabyte limit string {0}.", value), TraceLevel.Error);
					return false;
				}

				result = true;
				return true;
			} catch (LicensingException exception) {
				Logger.Write(exception.Message, TraceLevel.Error);
				return result;
			} finally {
				Logger.MethodEnd("LicenseReader::GetSharePointTerabyteLimit", result);
			}
		}

		/// <summary>
		/// Same rules as GetExchangeMailboxLimit, reading the simultaneous-session limit gated by
		/// the CLS servers enforcement flag.
		/// </summary>
		public bool GetSeatLimit(out int seatLimit, out bool enforced) {
			Logger.MethodStart("LicenseReader::GetSeatLimit");
			ThrowIfDisposed();

			bool result = false;
			seatLimit = 0;
			enforced = false;
			try {
				var seatValue = _licenseDataProvider.GetValue(SeatSectionTitle, SeatSectionPrefix, true, !Enforced(Enforcements.ClsServersEnforcement));

				// if unlimited seats, return our success without updating seatLimit
				if (string.IsNullOrEmpty(seatValue)) {
					result = true;
					return true;
				}

				// if the enforcement bit is not set, then the optional seat limit
				// is present but shouldn't be enforced
				//
				enforced = true;

				// As with the other limits, a parse failure leaves enforced true and seatLimit 0.
				if (!int.TryParse(seatValue, out seatLimit)) {
					Logger.Write(String.Format(CultureInfo.CurrentCulture, "Failed parsing seat limit string {0}.", seatValue), TraceLevel.Error);
					return false;
				}

				result = true;
				return true;
			} catch (LicensingException exception) {
				Logger.Write(exception.Message, TraceLevel.Error);
				return result;
			} finally {
				Logger.MethodEnd("LicenseReader::GetSeatLimit", result);
			}
		}

		/// <summary>
		/// Unlike the limit getters, this one is driven by the enforcement flag. With the flag
		/// clear it returns true, count 0 and not enforced, without reading the section.
		/// </summary>
		public bool GetExchangeServerCount(out int serverCount, out bool enforced) {
			Logger.MethodStart("LicenseReader::GetExchangeServerCount");
			ThrowIfDisposed();

			var result = false;
			serverCount = 0;
			enforced = false;
			try {
				if (!Enforced(Enforcements.ClsExchangeServersEnforcement)) {
					Logger.Write("Exchange Server enforcement flag is not set in license file.", TraceLevel.Info);
					result = true;
					return true;
				}

				enforced = true;
				List<string> lines;
				if (GetExchangeServerNames(out lines)) {
					// The count is the number of lines in the Licensed Servers section, blank or
					// duplicate lines included.
					serverCount = lines.Count;
					result = true;
					return true;
				}
				Logger.Write("Failed to obtain list of Exchange Server names from license.", TraceLevel.Error);
				return false;
			} catch (LicensingException exception) {
				Logger.Write(exception.Message, TraceLevel.Error);
				return result;
			} finally {
				Logger.MethodEnd("LicenseReader::GetExchangeServerCount", result);
			}
		}

		/// <summary>
		/// Reads the Licensed Servers section again on each call, so looping over n servers reads
		/// the section n times.
		/// </summary>
		public bool GetExchangeServerName(int index, out string name) {
			Logger.MethodStart("LicenseReader::GetExchangeServerName", new object[] { index });
			ThrowIfDisposed();
			bool result = false;
			name = "";
			try {
				List<string> lines;
				if (GetExchangeServerNames(out lines)) {
					// Indexes at or beyond the line count fail with a log entry.
					if (index >= lines.Count) {
						Logger.Write(String.Format(CultureInfo.InvariantCulture, "Bad exchange server index: {0}", index), TraceLevel.Error);
						return false;
					}
					name = lines[index];
					result = true;
					return true;
				}
				Logger.Write("Failed to obtain list of Exchange Server names from license.", TraceLevel.Error);
				return false;
			} catch (LicensingException exception) {
				Logger.Write(exception.Message, TraceLevel.Error);
				return result;
			} finally {
				Logger.MethodEnd("LicenseReader::GetExchangeServerName", result);
			}
		}

		/// <summary>
		/// Same as GetExchangeServerCount, gated by the SharePoint enforcement flag and counting
		/// lines of the database section.
		/// </summary>
		public bool GetSharePointDatabaseCount(out int count, out bool enforced) {
			Logger.MethodStart("LicenseReader::GetSharePointDatabaseCount");
			ThrowIfDisposed();

			count = 0;
			enforced = false;
			var result = false;
			try {
				if (!Enforced(Enforcements.ClsSharePointEnforcement)) {
					Logger.Write("Database enforcement flag is not set.", TraceLevel.Info);
					result = true;
					return true;
				}
				enforced = true;
				List<string> lines;
				if (GetSharePointDatabases(out lines)) {
					count = lines.Count;
					result = true;
					return true;
				}
				Logger.Write("Failed to obtain list of databases from license.", TraceLevel.Error);
				return false;
			} catch (LicensingException exception) {
				Logger.Write(exception.Message, TraceLevel.Error);
				return result;
			} finally {
				Logger.MethodEnd("LicenseReader::GetSharePointDatabaseCount", result);
			}
		}

		/// <summary>
		/// Returns the part of the database line before the first separator.
		/// </summary>
		public bool GetSharePointDatabaseName(int index, out string name) {
			Logger.MethodStart("LicenseReader::GetSharePointDatabaseName", new object[] { index });
			ThrowIfDisposed();
			var result = false;
			name = "";
			try {
				List<string> lines;
				if (GetSharePointDatabases(out lines)) {
					if (index >= lines.Count) {
						Logger.Write(String.Format(CultureInfo.InvariantCulture, "Bad SharePoint database index : {0}", index), TraceLevel.Error);
						return false;
					}
					// A line without a separator gives "" but the call still returns true.
					name = GetNameFromDatabaseInfo(lines[index]);
					result = true;
					return true;
				}
				Logger.Write("Failed to obtain list of databases from license.", TraceLevel.Error);
				return false;
			} catch (LicensingException exception) {
				Logger.Write(exception.Message, TraceLevel.Error);
				return result;
			} finally {
				Logger.MethodEnd("LicenseReader::GetSharePointDatabaseName", result);
			}
		}

		/// <summary>
		/// Returns the part of the database line after the first separator. A line without one
		/// gives "" with a true result.
		/// </summary>
		public bool GetSharePointDatabaseGuid(int index, out string identifier) {
			Logger.MethodStart("LicenseReader::GetSharePointDatabaseGuid", new object[] { index });
			ThrowIfDisposed();
			var result = false;
			identifier = "";
			try {
				List<string> lines;
				if (GetSharePointDatabases(out lines)) {
					if (index >= lines.Count) {
						Logger.Write(String.Format(CultureInfo.InvariantCulture, "Bad SharePoint database index : {0}", index), TraceLevel.Error);
						return false;
					}
					identifier = GetGuidFromDatabaseInfo(lines[index]);
					result = true;
					return true;
				}
				return false;
			} catch (LicensingException exception) {
				Logger.Write(exception.Message, TraceLevel.Error);
				return result;
			} finally {
				Logger.MethodEnd("LicenseReader::GetSharePointDatabaseGuid", result);
			}
		}

		/// <summary>
		/// On failure listOfAgents stays null, not an empty collection.
		/// </summary>
		public bool GetListOfAgents(out ReadOnlyCollection<string> listOfAgents)
		{
			Logger.MethodStart("LicenseReader::GetListOfAgents");
			ThrowIfDisposed();

			var result = false;
			listOfAgents = null;
			try {
				var agentsList = new List<string>();
				agentsList.AddRange(_licenseDataProvider.GetSection(AgentsSectionTitle, true));

				// For a local provider with this exact product name, one extra agent line is
				// added, so lookups through this list see it as licensed.
				if (_licenseDataProvider is LocalLicenseDataProvider &&
						(_licenseDataProvider as LocalLicenseDataProvider).ProductName.Equals("Valnenix PowerControls 7.1")) {
					agentsList.Add("AGENT73-45AAHH");
				}
				// The read-only wrapper stays backed by the local list built here.
				listOfAgents = agentsList.AsReadOnly();
				result = true;
				return true;
			} catch (LicensingException exception) {
				Logger.Write(exception.Message, TraceLevel.Error);
				return false;
			} finally {
				Logger.MethodEnd("LicenseReader::GetListOfAgents", result);
			}
		}

		/// <summary>
		/// Unlike the limit getters, an empty quota value is a failure, not unlimited.
		/// </summary>
		public bool GetExchangeServerQuotaSlots(out int slots) {
			Logger.MethodStart("LicenseReader::GetExchangeServerQuotaSlots");
			ThrowIfDisposed();

			var result = false;
			slots = 0;
			try {
				var value = _licenseDataProvider.GetValue(ServerQuotaSectionTitle, ServerQuotaSectionPrefix, true, false);

				// No log entry on this path; only the parse failure below is logged.
				if (string.IsNullOrEmpty(value)) {
					return false;
				}

				if (!int.TryParse(value, out slots)) {
					Logger.Write(String.Format(CultureInfo.CurrentCulture, "Failed parsing slots string {0}.", value), TraceLevel.Error);
					return false;
				}

				result = true;
				return true;
			} catch (LicensingException exception) {
				Logger.Write(exception.Message, TraceLevel.Error);
				return result;
			} finally {
				Logger.MethodEnd("LicenseReader::GetExchangeServerQuotaSlots", result);
			}
		}

		/// <summary>
		/// Same rules as GetExchangeServerQuotaSlots, reading the SharePoint database quota.
		/// </summary>
		public bool GetSharePointDbaseQuotaSlots(out int slots) {
			Logger.MethodStart("LicenseReader::GetSharePointDbaseQuotaSlots");
			ThrowIfDisposed();

			var result = false;
			slots = 0;
			try {
				var value = _licenseDataProvider.GetValue(DatabaseQuotaSectionTitle, DatabaseQuotaSectionPrefix, true, false);

				if (string.IsNullOrEmpty(value)) {
					return false;
				}

				if (!int.TryParse(value, out slots)) {
					Logger.Write(String.Format(CultureInfo.CurrentCulture, "Failed parsing slots string {0}.", value), TraceLevel.Error);
					return false;
				}

				result = true;
				return true;
			} catch (LicensingException exception) {
				Logger.Write(exception.Message, TraceLevel.Error);
				return result;
			} finally {
				Logger.MethodEnd("LicenseReader::GetSharePointDbaseQuotaSlots", result);
			}
		}

		/// <summary>
		/// Null means absent, unparseable or unreadable. Each of these returns false, and only the
		/// LicensingException case is logged.
		/// </summary>
		public bool GetLicensedSqlInstanceCount(out int? licensedSqlInstances)
		{
			Logger.MethodStart("LicenseReader::GetSharePointDbaseQuotaSlots");
			// Set before ThrowIfDisposed, so the out parameter is assigned even when the call
			// throws.
			licensedSqlInstances = null;

			ThrowIfDisposed();

			try
			{
				var licensedSqlInstancesString = _licenseDataProvider.GetValue(LicensedSqlInstancesTitle, LicensedSqlInstancesPrefix, true, false);

				if (string.IsNullOrEmpty(licensedSqlInstancesString))
				{
					return false;
				}
				int licensedSqlInstancesInteger;
				if (!int.TryParse(licensedSqlInstancesString, out licensedSqlInstancesInteger))
				{
					return false;
				}
				licensedSqlInstances = licensedSqlInstancesInteger;
				return true;
			}
			catch (LicensingException exception)
			{
				Logger.Write(exception.Message, TraceLevel.Error);
				return false;
			}
			finally
			{
				Logger.MethodEnd("LicenseReader::GetSharePointDbaseQuotaSlots");
			}
		}

		/// <summary>
		/// The final true passes the value as optional, so an absent license id is a success with
		/// enforced false and licenseId null.
		/// </summary>
		public bool GetLicenseId(out string licenseId, out bool enforced)
		{
			Logger.MethodStart("LicenseReader::GetLicenseId");
			ThrowIfDisposed();
			enforced = false;
			licenseId = null;
			var result = false;
			try {
				var licenseIdString = _licenseDataProvider.GetValue(OnlineAuthorizationSectionTitle, OnlineAuthorizationSectionPrefix, false, true);

				// Null and empty both mean no online authorization.
				if (string.IsNullOrEmpty(licenseIdString)) {
					result = true;
					return true;
				}

				// Here enforced only means a license id exists; GetSaltForGuidHash relies on this.
				enforced = true;
				licenseId = licenseIdString;
				result = true;
				return true;
			} catch (LicensingException exception) {
				Logger.Write(exception.Message, TraceLevel.Error);
				return result;
			} finally {
				Logger.MethodEnd("LicenseReader::GetLicenseId", result);
			}
		}

		/// <summary>
		/// Uses the four-argument GetAgentNamesWithStatus, passing the optional AgentChecker
		/// callback and false along with the Exchange umbrella agent and agent list.
		/// </summary>
		public ReadOnlyCollection<string> GetPcexAgentNamesAndStatus(Func<PowerControlsAgent, bool, bool> AgentChecker =  null)
		{
			Logger.MethodStart("LicenseReader::GetPcexAgentNamesAndStatus");
			ThrowIfDisposed();

			// The umbrella agent is built on each call, while the agent list comes from the cache
			// filled by GetPcexAgents.
			var listOfAgents = GetAgentNamesWithStatus(new AgentInfo(AgentNameProvider.GetAgentName(PowerControlsAgent.CsiExchange), PowerControlsAgent.CsiExchange), GetPcexAgents(), AgentChecker, false);

			Logger.MethodEnd("LicenseReader::GetPcexAgentNamesAndStatus", listOfAgents);
			return listOfAgents.AsReadOnly();
		}

		/// <summary>
		/// Uses the two-argument GetAgentNamesWithStatus, so every entry is judged by CheckAgentKey
		/// and the OEM checker.
		/// </summary>
		public ReadOnlyCollection<string> GetPcspAgentNamesAndStatus() {
			Logger.MethodStart("LicenseReader::GetPcspAgentNamesAndStatus");
			ThrowIfDisposed();

			var listOfAgents = GetAgentNamesWithStatus(new AgentInfo (AgentNameProvider.GetAgentName(PowerControlsAgent.CsiSharePoint), PowerControlsAgent.CsiSharePoint), GetPcspAgents ());

			Logger.MethodEnd("LicenseReader::GetPcspAgentNamesAndStatus", listOfAgents);
			return listOfAgents.AsReadOnly();
		}

		/// <summary>
		/// Always returns an empty collection, whatever the license holds.
		/// </summary>
		public ReadOnlyCollection<string> GetPcewAgentNamesAndStatus() {
			Logger.MethodStart("LicenseReader::GetPcewAgentNamesAndStatus");
			ThrowIfDisposed();

			var listOfAgents = new List <string>();

			Logger.MethodEnd("LicenseReader::GetPcewAgentNamesAndStatus", listOfAgents);
			return listOfAgents.AsReadOnly();
		}

		/// <summary>
		/// Same as the SharePoint variant, with the SQL umbrella agent and agent list.
		/// </summary>
		public ReadOnlyCollection<string> GetPcSqlAgentNamesAndStatus()
		{
			Logger.MethodStart("LicenseReader::GetPcspAgentNamesAndStatus");
			ThrowIfDisposed();

			var listOfAgents = GetAgentNamesWithStatus(new AgentInfo(AgentNameProvider.GetAgentName(PowerControlsAgent.CsiSql), PowerControlsAgent.CsiSql), GetPcSqlAgents());

			Logger.MethodEnd("LicenseReader::GetPcspAgentNamesAndStatus", listOfAgents);
			return listOfAgents.AsReadOnly();
		}

		/// <summary>
		/// Needs no license data; it only maps the key through the agent name provider.
		/// </summary>
		public bool GetAgentNameByKey(PowerControlsAgent agentKey, out string agentName)
		{
			return AgentInfo.GetAgentNameByKey(agentKey, AgentNameProvider, out agentName);
		}

		#endregion Public Methods

		#region IDisposable

		/// <summary>
		/// Runs the disposing path and stops the finalizer from running it again.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The finalizer path skips the provider, so a reader that is never disposed leaves the
		/// provider to its own cleanup.
		/// </summary>
		~LicenseReader() {
			Dispose(false);
		}

		#endregion IDisposable

		#region Private Methods

		/// <summary>
		/// Ordinal prefix test: true when versionOfCls starts with any entry, false for an empty
		/// list.
		/// </summary>
		private static bool FindVersionInSection(IEnumerable<string> listOfVersions, string versionOfCls)
		{
			return listOfVersions.Any(str => versionOfCls.IndexOf(str, StringComparison.Ordinal) == 0);
		}

		/// <summary>
		/// Called first by most public members, so no provider work starts on a disposed reader.
		/// </summary>
		private void ThrowIfDisposed() {
			if (_disposed) {
				Logger.Write("Attempted to use disposed LicenseReader object");
				throw new ObjectDisposedException("LicenseReader");
			}
		}

		/// <summary>
		/// Idempotent: later calls only log. The provider is disposed only on the explicit path.
		/// </summary>
		private void Dispose(bool disposing) {
			Logger.MethodStart("LicenseReader::Dispose(bool)");
			if (!_disposed) {
				// Nulling the field stops a second Dispose from disposing the provider twice.
				if (disposing && _licenseDataProvider != null) {
					_licenseDataProvider.Dispose();
					_licenseDataProvider = null;
				}
				_disposed = true;
			}
			Logger.MethodEnd("LicenseReader::Dispose(bool)");
		}

		/// <summary>
		/// Catches LicensingException itself and returns false, so callers see an empty list
		/// instead of an exception.
		/// </summary>
		private bool GetExchangeServerNames(out List<string> names) {
			Logger.MethodStart("LicenseReader::GetExchangeServerNames");

			bool result = false;
			names = new List<string>();
			try {
				names.AddRange(_licenseDataProvider.GetSection(ServerSectionTitle, true));
				result = true;
				return true;
			} catch (LicensingException exception) {
				Logger.Write(exception.Message, TraceLevel.Error);
				return result;
			} finally {
				Logger.MethodEnd("LicenseReader::GetExchangeServerNames", result);
			}
		}

		/// <summary>
		/// Same as GetExchangeServerNames, reading the SharePoint database section.
		/// </summary>
		private bool GetSharePointDatabases(out List<string> databases) {
			Logger.MethodStart("LicenseReader::GetSharePointDatabases");

			bool result = false;
			databases = new List<string>();
			try {
				databases.AddRange(_licenseDataProvider.GetSection(DatabaseSectionTitle, true));
				result = true;
				return true;
			} catch (LicensingException exception) {
				Logger.Write(exception.Message, TraceLevel.Error);
				return result;
			} finally {
				Logger.MethodEnd("LicenseReader::GetSharePointDatabases", result);
			}
		}

		/// <summary>
		/// Example: "Content01|abc" gives "Content01"; a line with no separator gives "".
		/// </summary>
		private static string GetNameFromDatabaseInfo(string databaseInfo) {
			Logger.MethodStart("LicenseReader::GetNameFromServerInfo", new object[] { databaseInfo });
			var name = "";
			try {
				var index = databaseInfo.IndexOf(DatabaseInfoSeparator);
				if (index == -1) {
					Logger.Write(String.Format(CultureInfo.InvariantCulture, "Unable to get name from database info : {0}", databaseInfo), TraceLevel.Error);
					return name;
				}
				// Substring(0, 0) for a line starting with the separator gives an empty name.
				name = databaseInfo.Substring(0, index);
				return name;
			} finally {
				Logger.MethodEnd("LicenseReader::GetNameFromServerInfo", name);
			}
		}

		/// <summary>
		/// Example: "Content01|abc" gives "abc"; a trailing separator gives "".
		/// </summary>
		private static string GetGuidFromDatabaseInfo(string databaseInfo) {
			Logger.MethodStart("LicenseReader::GetGuidFromDatabaseInfo", new object[] { databaseInfo });
			var identifier = "";
			try {
				var index = databaseInfo.IndexOf(DatabaseInfoSeparator);
				if (index == -1) {
					Logger.Write(String.Format(CultureInfo.InvariantCulture, "Unable to get guid from database info : {0}", databaseInfo), TraceLevel.Error);
					return identifier;
				}
				identifier = databaseInfo.Substring(index + 1);
				return identifier;
			} finally {
				Logger.MethodEnd("LicenseReader::GetGuidFromDatabaseInfo", identifier);
			}
		}

		/// <summary>
		/// Builds display strings, each a prefix plus an agent name. Agents that the OEM checker
		/// rejects are left out entirely, not listed as inactive.
		/// </summary>
		private List<string> GetAgentNamesWithStatus(AgentInfo umbrellaAgent, List<AgentInfo> agents) {
			Logger.MethodStart("LicenseReader::GetAgentNamesWithStatus", new object[] { umbrellaAgent, agents });

			var activeAgentList = new List<string>();
			// The copy keeps the sort from reordering the shared cached list passed in.
			var localAgents = new List<AgentInfo>(agents);
			localAgents.Sort();

			//Let's insert the umbrella agent at top of the list - Bug 11225.
			if (umbrellaAgent != null)
			{
				// Inserted after sorting, so the umbrella agent stays first whatever its sort
				// order.
				localAgents.Insert(0, umbrellaAgent);
			}

			foreach (var agent in localAgents)
			{
				var active = false;
				// The OEM check runs before CheckAgentKey, but both run for every agent, and each
				// CheckAgentKey call reads the Agents section again.
				var isAValidOemAgent = OemValidAgentChecker.IsAValidAgentID(agent.AgentID);
				try
				{
					// A LicensingException here leaves active false, so the agent is listed as
					// inactive instead of aborting the whole list.
					active = CheckAgentKey(agent.AgentID);
				}
				catch (LicensingException exception)
				{
					Logger.Write(exception.Message, TraceLevel.Error);
				}

				// Agents failing the OEM check are dropped even when the license enables them.
				if (isAValidOemAgent)
				{
					if (active)
					{
						activeAgentList.Add(AgentNameProvider.AgentEnabledPrefix + agent.AgentName);
					}
					else
					{
						activeAgentList.Add(AgentNameProvider.AgentInactivePrefix + agent.AgentName);
					}
				}
			}
			Logger.MethodEnd("LicenseReader::GetAgentNamesWithStatus", activeAgentList);
			return activeAgentList;
		}

		/// <summary>
		/// Fills the base class's PcExchangeAgents list while it is still null and returns it. Its
		/// order does not matter, because GetAgentNamesWithStatus sorts a copy.
		/// </summary>
		private List<AgentInfo> GetPcexAgents ()
		{
			Logger.MethodStart("LicenseReader::GetPcexAgents");

			if (PcExchangeAgents == null)
			{
				lock (AgentLock)
				{
					// The assignment happens inside AgentLock, but the null test above runs
					// outside the lock.
					PcExchangeAgents = new List<AgentInfo>
					{
						new AgentInfo (AgentNameProvider.GetAgentName(PowerControlsAgent.CSEX), PowerControlsAgent.CSEX),
						new AgentInfo (AgentNameProvider.GetAgentName(PowerControlsAgent.ESE), PowerControlsAgent.ESE),
						new AgentInfo (AgentNameProvider.GetAgentName(PowerControlsAgent.CsiLicenseServer), PowerControlsAgent.CsiLicenseServer),
						new AgentInfo (AgentNameProvider.GetAgentName(PowerControlsAgent.ClsServer), PowerControlsAgent.ClsServer),
						new AgentInfo (AgentNameProvider.GetAgentName(PowerControlsAgent.AutoForwarder), PowerControlsAgent.AutoForwarder),
						new AgentInfo (AgentNameProvider.GetAgentName(PowerControlsAgent.IEEExchMerge), PowerControlsAgent.IEEExchMerge),
						new AgentInfo (AgentNameProvider.GetAgentName(PowerControlsAgent.IEEEOutlook), PowerControlsAgent.IEEEOutlook),
						new AgentInfo (AgentNameProvider.GetAgentName(PowerControlsAgent.IEE), PowerControlsAgent.IEE),
						new AgentInfo (AgentNameProvider.GetAgentName(PowerControlsAgent.IEEMerge), PowerControlsAgent.IEEMerge),
						new AgentInfo (AgentNameProvider.GetAgentName(PowerControlsAgent.IEEConvert), PowerControlsAgent.IEEConvert),
						new AgentInfo (AgentNameProvider.GetAgentName(PowerControlsAgent.IEEMaster), PowerControlsAgent.IEEMaster),
						new AgentInfo (AgentNameProvider.GetAgentName(PowerControlsAgent.PCSQL), PowerControlsAgent.PCSQL),
						new AgentInfo (AgentNameProvider.GetAgentName(PowerControlsAgent.API), PowerControlsAgent.API),
						new AgentInfo (AgentNameProvider.GetAgentName(PowerControlsAgent.IFS), PowerControlsAgent.IFS),
						new AgentInfo (AgentNameProvider.GetAgentName(PowerControlsAgent.PDF), PowerControlsAgent.PDF)
					};
				}
			}

			Logger.MethodEnd("LicenseReader::GetPcexAgents", PcExchangeAgents);
			return PcExchangeAgents;
		}

		/// <summary>
		/// The license id becomes the salt only when GetLicenseId succeeds and reports a present
		/// id; otherwise the result is null.
		/// </summary>
		public string GetSaltForGuidHash()
		{
			string licenseId;
			bool enforced;

			if (GetLicenseId(out licenseId, out enforced) && enforced)
			{
				return licenseId;
			}

			return null;
		}

		#endregion Private Methods

		/// <summary>
		/// True when any of the given flags is set. Enforced(A | B) is true with A alone, which
		/// GetSubscriptionLength relies on.
		/// </summary>
		public bool Enforced(Enforcements enforcements)
		{
			// Reads the provider's flags on every call, so it reflects the current license data.
			return (_licenseDataProvider.Enforcement & enforcements) != Enforcements.None;
		}
	}
}
