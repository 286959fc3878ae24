// Stand-in for ko.dll, the backup product's library that Valnenix.CLM.OCA's Allezo check loads from
// <SSPRODIR>\tools\ko.dll and asks through pcArm.pcArm.PcExQuery(string) whether the licence's
// machine hash is licensed here. It is a licence check, so it always refuses: it returns a
// non-zero code for every hash and knows of no licensed machine.
using System;

namespace pcArm
{
    public class pcArm
    {
        /// <summary>Hash that is not Base64: the licence line is malformed.</summary>
        public const int MalformedHash = 1;

        /// <summary>Well-formed hash: no machine is licensed here.</summary>
        public const int MachineNotLicensed = 2;

        /// <summary>
        /// Checks a licence key hash; 0 would mean licensed, which this stand-in never answers.
        /// </summary>
        public int PcExQuery(string licenseKeyHash)
        {
            try
            {
                Convert.FromBase64String(licenseKeyHash ?? string.Empty);
            }
            catch (FormatException)
            {
                return MalformedHash;
            }
            return MachineNotLicensed;
        }
    }
}
