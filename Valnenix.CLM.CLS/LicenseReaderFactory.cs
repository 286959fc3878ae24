/*
 * Chooses which reader type to build from a single flag. Keys get a LicenseKeyReader and files get
 * a LicenseReader, both built with the same three arguments, so a non-null reader is always
 * returned.
 */
namespace Valnenix.CLM.CLS
{
    using Valnenix.CLM.CLS.Interfaces;

    /// <summary>
    /// Factory that creates a license reader.
    /// </summary>
    public static class LicenseReaderFactory
    {
        /// <summary>
        /// Returns the appropriate License Reader based on the dataProvider passed in.
        /// </summary>
        /// <param name="dataProvider">The source of the license.</param>
        /// <param name="agentNameProvider">This object will provide agent names based on the compiled code variant.</param>
        /// <param name="oemValidAgentChecker">This interface gives us the ability to confirm if an agent is valid for a given variant</param>
        /// <param name="isReaderForKey">Ths flag determines ehether we are processing a key or a file.</param>
        /// <returns>An object that properly parses the data provider.</returns>
        public static ILicenseReader GetLicenseReader(ILicenseDataProvider dataProvider, IAgentNameProvider agentNameProvider, IOemValidAgentChecker oemValidAgentChecker, bool isReaderForKey)
        {
            ILicenseReader reader = null;
            // Only the flag decides; the data provider's type is not inspected.
            if (isReaderForKey)
            {
                reader = new LicenseKeyReader(dataProvider, agentNameProvider, oemValidAgentChecker);
            }
            else
            {
                reader = new LicenseReader(dataProvider, agentNameProvider, oemValidAgentChecker);
            }

            return reader;
        }
    }
}
