/*
 * Shared definitions for the license service: result codes, display names for the service and its
 * modules, and numbered command sets. It also has a helper that casts an untyped result to a
 * requested type, with logging.
 */
using System;
using Valnenix.CLM.CLS;
using LannoNex.Diagnostics;
using Valnenix.BrandConfig;

namespace Valnenix.CLM.CLS
{
	public static class Definitions
	{
		/// <summary>
		/// Each member has a pinned number, so the int carried in a response keeps its meaning only
		/// while these values stay unchanged.
		/// </summary>
		public enum ServerErrorCode : int
		{
			None = 0,
			Okay = 1,
			ServerNotAccesible = 2,
			NoLicenseService = 3,
			ServerNotHealthyLicenseMissing = 4,
			ServerNotHealthyLicenseInvalid = 5,
			ServerNotHealthyHaspMissing = 6,
			ServerNotHealthyHaspInvalid = 7,
			ServerNotHealthy = 8,
			IdentityNotValidated = 9,
			IdentityInvalidSuite = 10,
			IdentityInvalidApplication = 11,
			IdentityInvalidVersion = 12,
			BadModuleId = 13,
			BadCommandId = 14,
			BadModCommandArgs = 15,
			Fail = 16,
			BadOrMissingLicensingSection = 17
		}

		public const string LicenseServiceName = "Central License Service";
		public const string SubscriptionModuleName = "License Service Subscription Module";
		public const string SeatModuleName = "License Service Seat Module";
		public const string ExchangeQuotaModuleName = "License Service Exchange Quota Module";
		public const string SharePointQuotaModuleName = "License Service SharePoint Quota Module";

		/// <summary>
		/// Returns true only when the cast succeeds and gives a non-null value. A boxed 5 with T =
		/// int gives true and 5. The string "x" with T = int throws InvalidCastException and gives
		/// false with 0. A null input fails for both value types, where unboxing throws, and
		/// reference types, where GetType throws.
		/// </summary>
		public static bool CrackTypedValueOutOfGenericObject<T>(object genericObject, out T value)
		{
			string strMethod = "Definitions::CrackTypedValueOutOfGenericObject";
			Logger.MethodStart(strMethod, new object[]{genericObject});
			// Assigned before the try so the out parameter is defined on every return path.
			value = default(T);
            bool succeeded = false;
			try
			{
				value = (T)genericObject;
				// The result is unused; the call makes a null cast result throw so null is
				// reported as failure.
				value.GetType();
				succeeded = true;
				return succeeded;
			}
			catch(NullReferenceException e)
			{
				Logger.Write(e.Message);
				return succeeded;
			}
			catch(InvalidCastException e)
			{
				Logger.Write(e.Message);
				return succeeded;
			}
			finally
			{
				// Runs on every exit, including exceptions other than the two caught above, which
				// still propagate.
				Logger.MethodEnd(strMethod, succeeded);
			}
		}

		public enum Command : uint
		{
			None = 0,
			ValidateIdentity = 1,
			GetListOfAvailableModules = 2,
			OpenModuleByIndex = 3,
			DispatchCommandToModule = 4,
			ReadLicenseFileSection = 5,
			ReadLicenseFileValue = 6,
			ReadLicenseFileEnforcement = 7
		}
	   
		/// <summary>
		/// Each module command set restarts at None = 0. For example, 3 means GetStartDate for
		/// subscriptions and GetSeatsInUse for seats, so the module id decides the meaning.
		/// </summary>
		public enum SubscriptionCommand : int
		{
			None = 0,
			GetDaysRemaining = 1,
			GetDaysInLicense = 2,
			GetStartDate = 3
		}

		public enum SeatCommand : int
		{
			None = 0,
			DoesClientHaveSeat = 1,
			GetSeatsInLicense = 2,
			GetSeatsInUse = 3,
			GetListOfSeatsForDisplay = 4,
			ReleaseSeat = 5
		}

		public enum ExchangeQuotaCommand : int
		{
			None = 0,
			IsServerLicensed = 1,
			AddServerToLicense = 2,
			GetSlotsInLicense = 3,
			GetSlotsInUse = 4,
			GetListOfItemsForDisplay = 5,
			GetAddItemsPermission = 6,
			SetAddItemsPermission = 7
		}

		public enum SharePointQuotaCommand : int
		{
			None = 0,
			IsDbaseLicensed = 1,
			AddDbaseToLicense = 2,
			GetSlotsInLicense = 3,
			GetSlotsInUse = 4,
			GetListOfItemsForDisplay = 5,
			GetAddItemsPermission = 6,
			SetAddItemsPermission = 7
		}

		/// <summary>
		/// A separate result set from ServerErrorCode, with Fail at 5 rather than 16.
		/// </summary>
		public enum QuotaErrorCode : int
		{
			None = 0,
			Licensed = 1,
			NotLicensedAccessDenied = 2,
			NotLicensedEmptySlots = 3,
			NotLicensedFullSlots = 4,
			Fail = 5
		}

		public enum ConfigCommand : uint
		{
			None = 0,
			GetServiceStatus = 1,
			GetListOfAvailableModules = 2,
			GetLicenseString = 3,
			GetLicenseFileStatus = 4,
			GetHaspVsLicenseFileStatus = 5,
			GetLicenseFileKeyId = 6,
			GetLicenseFileSln = 7,
			GetHaspKeyHealthy = 8,
			GetHaspKeyErrorCode = 9,
			GetHaspKeyId = 10,
			GetHaspKeySln = 11,
			GetHaspKeyTimeTicks = 12,
			GetHaspKeyInstallDateTicks = 13,
			DispatchCommandToModule = 14,
			WriteLicenseFilePathToRegistry = 15,
			OpenCurrentLicense = 16
		}
	}
}
