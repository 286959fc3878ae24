using System;
using System.Collections.ObjectModel;
using Valnenix.CLM.SharedTypes.Rules;

namespace Valnenix.CLM.CLS.Interfaces
{
    /// <summary>
    /// Licence data grouped into titled sections. Encryption is chosen per call, so the caller must
    /// know which sections are stored encrypted.
    /// </summary>
    public interface ILicenseDataProvider : IDisposable
    {
        // GetSection -- Get an entire section of data as a collection of strings.
        ReadOnlyCollection<string> GetSection(string sectionTitle, bool encrypted);
        // Perform validation also
        ReadOnlyCollection<string> GetSection(string sectionTitle, bool encrypted, bool performValidation);

        string GetValue( string sectionTitle, string valuePrefix, bool encrypted, bool valueIsOptional);

        Enforcements Enforcement { get; }

        EncryptionDictionary EncryptionMap { get; }

        ReadOnlyCollection<string> VersionCompatibility { get; }

        bool IsHealthy { get; }

        LicenseDataProviderState Status { get; }

        string Checksum { get; }
        string ProductName { get; }
        string LicenseString { get; }
    }
}
