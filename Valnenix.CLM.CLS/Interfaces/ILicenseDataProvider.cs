#region Using Directives

using System;
using System.Collections.ObjectModel;
using Valnenix.CLM.SharedTypes.Rules;

#endregion

namespace Valnenix.CLM.CLS.Interfaces
{
    /// <summary>
    /// Interface that provides the decrypted contents of a license file.
    /// </summary>
    public interface ILicenseDataProvider: IDisposable
    {
        /// <summary>
        /// gets an indication of whether license data has been successfully read
        /// </summary>
        bool IsHealthy { get; }

        /// <summary>
        /// gets the reason for the license data being unhealthy
        /// </summary>
        LicenseDataProviderState Status { get; }

        /// <summary>
        /// gets the license file checksum
        /// </summary>
        string Checksum { get; }

        /// <summary>
        /// returns the section with the requested title; dencrypt the section if it is labelled as encoded
        /// </summary>
        /// <param name="sectionTitle">section name</param>
        /// <param name="decode">whether the value is to be decoded</param>
        /// <returns>license module</returns>
        ReadOnlyCollection<string> GetSection(string sectionTitle, bool decode);
        // Perform validation also
        ReadOnlyCollection<string> GetSection(string sectionTitle, bool encrypted, bool performValidation);

        /// <summary>
        /// gets the specified value found within the specified section in the license file.
        /// </summary>
        /// <param name="sectionTitle">The section in which the value is located.</param>
        /// <param name="valuePrefix">The prefix of the value to return, i.e. where the value starts and the prefix ends.</param>
        /// <param name="decode">whether the value is to be decoded</param>
        /// <param name="optional">Indicates whether the value is optional or not.</param>
        /// <returns>Returns a string containing the specified value.  This will return an empty string if the section or value is not found and the value is specified as optional.</returns>
        string GetValue(string sectionTitle, string valuePrefix, bool decode, bool optional);

        Enforcements Enforcement { get; }

        EncryptionDictionary EncryptionMap { get; }

        ReadOnlyCollection<string> VersionCompatibility { get; }

        string ProductName { get; }
        string LicenseString { get; }
    }
}
