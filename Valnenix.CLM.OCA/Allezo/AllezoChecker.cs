/*
 * Validates an Allezo OEM license by reading the key line from the license's target information
 * section, turning '!' back into '=', and handing the result to a helper library located through
 * the registry. Check wraps VerifyDPXLicenseKeyHash and turns any unexpected exception into the
 * misc error code. It always builds a branded message carrying the numeric code, and it succeeds
 * only when that code is 0. The codes come from AllezoDefinitions, where 0 is success and failures
 * are negative.
 */
using Valnenix.BrandConfig;
using Valnenix.CLM.CLS.Exceptions;
using Valnenix.CLM.CLS.Interfaces;
using Valnenix.CLM.Tokeniser;
using LannoNex.Diagnostics;
using LannoNex.CLM.Core;
using System;
using System.Diagnostics;
using System.Security.Cryptography;

namespace Valnenix.CLM.OCA.Allezo
{
    internal class AllezoChecker
    {
        // section title that should be in the license (and in the right place)
        private const string LIC_TARGET_SECTION_TITLE = "Target System";
        /// <summary>
        /// The license section that VerifyDPXLicenseKeyHash reads the key line from.
        /// </summary>
        private const string LIC_HASH_SECTION_TITLE = "Target Information";
        // prefix of line that should have the key in the license file
        private const string LIC_HASH_PRE = "License=";
        /// <summary>
        /// Returns true only for code 0. errorMessage is replaced by the branded reason-code text
        /// even on success, so the message alone does not tell success from failure. For example, a
        /// missing key line returns false with the text formatted with -4.
        /// </summary>
        public static bool Check(IOEMCheckInformation oemInformation, out String errorMessage)
        {
            string FUNC = "AllezoChecker::Check";
            Logger.MethodStart(FUNC);

            int failCode = AllezoDefinitions.ERR_NO_ERROR;

            errorMessage = "No error.";

            try
            {
                // The inner try catches anything the verification throws, such as a reflection
                // failure while loading or invoking the helper DLL, and maps it to -3. The message
                // below is then still built.
                try
                {
                    failCode = VerifyDPXLicenseKeyHash(oemInformation.LicenseDataProvider);
                }
                catch (Exception x)
                {
                    Logger.Write(String.Format("Misc error: {0}", x.Message), TraceLevel.Error);

                    failCode = AllezoDefinitions.ERR_REASON_MISC_ERROR;
                }

                // The message is formatted once, after either path, so it always carries the final
                // code.
                errorMessage = string.Format(Expander.ExpandTokenisedString(BrandResourceWrapper.BrandSpecific.Texts.IDS_BRAND_OEMCHECK_FAIL_SPECIFIC_REASON_CODE),
                    failCode.ToString());

                return (failCode == AllezoDefinitions.ERR_NO_ERROR);
            }
            finally
            {
                Logger.MethodEnd(FUNC, failCode);
            }
        }

        /// <summary>
        /// Returns 0 only when the key line is present, the helper library is found, and its query
        /// returns 0. Otherwise it returns one of the negative AllezoDefinitions codes.
        /// </summary>
        private static int VerifyDPXLicenseKeyHash(ILicenseDataProvider licenseDataProvider)
        {
            string FUNC = "AllezoChecker::VerifyDPXLicenseKeyHash";
            Logger.MethodStart(FUNC);

            var failCode = AllezoDefinitions.ERR_NO_ERROR;

            try
            {
                var lic = "";
                try
                {
                    // A null or empty value and a LicensingException both give -4 (bad license
                    // file). In that case the hash is never passed to the helper.
                    lic = licenseDataProvider.GetValue(LIC_HASH_SECTION_TITLE, LIC_HASH_PRE, false, false);
                    if (String.IsNullOrEmpty(lic))
                        failCode = AllezoDefinitions.ERR_REASON_BAD_LICENSE_FILE;
                }
                catch (LicensingException)
                {
                    failCode = AllezoDefinitions.ERR_REASON_BAD_LICENSE_FILE;
                }
                if (failCode == AllezoDefinitions.ERR_NO_ERROR)
                {
                    var licenseKeyHash = DecryptTargetSystemString(lic);

                    var pcArmResult = 0;

                    // There are two levels of result here. The helper returns -1 when the DLL path
                    // cannot be found; otherwise it returns 0 and puts the library's own answer in
                    // pcArmResult.
                    failCode = MachineInformation.LicenseKeyHashValidation(licenseKeyHash, out pcArmResult);

                    // Any nonzero library answer becomes -5 (bad license key hash). Zero passes,
                    // so the method returns 0.
                    if ((failCode == AllezoDefinitions.ERR_NO_ERROR) && (pcArmResult != 0))
                    {
                        Logger.Write(String.Format("Dll failed with: {0}", pcArmResult.ToString()), TraceLevel.Error);
                        failCode = AllezoDefinitions.ERR_REASON_BAD_LICENSEKEYHASH;
                    }
                }
                return failCode;
            }
            finally
            {
                Logger.MethodEnd(FUNC, failCode);
            }
        }

        private const string LIC_PRODUCT = "Product";
        private const string LIC_PRODUCT_PRE = "Product=";

        // This fixes the problem whereby you can't have equals in .ini options as that is the delimiting char
        internal static string DecryptTargetSystemString(string str)
        {
            // For example, "abc!!" becomes "abc==". The caller only passes a non-empty value here.
            return str.Replace('!', '=');
        }
    }
}
