// Stand-in for the dongle (HASP key) API that Valnenix.CLM.CLS's HaspWrapper calls. It holds only the members
// HaspWrapper uses and answers as a machine with no dongle attached: every call that would reach
// a key reports HaspNotFound. No key data is held or made here.
using System;

namespace Aladdin.HASP
{
    public enum HaspStatus
    {
        StatusOk = 0,
        InvalidFormat,
        FeatureNotFound,
        OperationFailed,
        HaspNotFound,
    }

    public enum FeatureOptions
    {
        Default = 0,
        NotRemote,
    }

    public enum HaspFileId
    {
        Main = 0,
    }

    /// <summary>
    /// The feature (licensed program number) a session logs in to, with its search options.
    /// </summary>
    public struct HaspFeature
    {
        private readonly int featureId;
        private FeatureOptions options;

        private HaspFeature(int featureId)
        {
            this.featureId = featureId;
            options = FeatureOptions.Default;
        }

        public static HaspFeature ProgNumDefault
        {
            get { return new HaspFeature(0); }
        }

        public void SetOptions(FeatureOptions add, FeatureOptions remove)
        {
            options = add;
        }
    }

    /// <summary>
    /// A session with a dongle. With no dongle attached, Login fails and the session stays closed.
    /// </summary>
    public class Hasp : IDisposable
    {
        /// <summary>
        /// Format name asking GetSessionInfo for the key information XML.
        /// </summary>
        public static readonly string KeyInfo = "keyinfo";

        private readonly HaspFeature feature;
        private bool loggedIn;

        public Hasp(HaspFeature feature)
        {
            this.feature = feature;
        }

        public HaspStatus Login(byte[] vendorCode)
        {
            if (vendorCode == null || vendorCode.Length == 0)
            {
                return HaspStatus.InvalidFormat;
            }
            // No dongle is attached to this machine.
            loggedIn = false;
            return HaspStatus.HaspNotFound;
        }

        public HaspStatus Logout()
        {
            bool wasLoggedIn = loggedIn;
            loggedIn = false;
            return wasLoggedIn ? HaspStatus.StatusOk : HaspStatus.HaspNotFound;
        }

        public HaspStatus GetRtc(ref DateTime time)
        {
            return HaspStatus.HaspNotFound;
        }

        public HaspStatus GetSessionInfo(string format, ref string info)
        {
            return HaspStatus.HaspNotFound;
        }

        public HaspFile GetFile(HaspFileId fileId)
        {
            return new HaspFile(fileId);
        }

        public void Dispose()
        {
            loggedIn = false;
        }
    }

    /// <summary>
    /// A file in the dongle's memory. With no dongle attached, every access reports HaspNotFound.
    /// </summary>
    public class HaspFile : IDisposable
    {
        internal HaspFile(HaspFileId fileId)
        {
        }

        public int FilePos { get; set; }

        public HaspStatus FileSize(ref int size)
        {
            size = 0;
            return HaspStatus.HaspNotFound;
        }

        public HaspStatus Read(byte[] buffer, int offset, int length)
        {
            return HaspStatus.HaspNotFound;
        }

        public HaspStatus Write(byte[] buffer, int offset, int length)
        {
            return HaspStatus.HaspNotFound;
        }

        public void Dispose()
        {
        }
    }
}
