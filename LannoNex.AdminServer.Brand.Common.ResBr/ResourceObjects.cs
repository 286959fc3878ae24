namespace LannoNex.AdminServer.Brand.Common.ResBr
{
    /// <summary>
    /// The admin server brand's resources (ResourceObjects.resx): the IDS_TOKEN_* values that the
    /// admin-server tokeniser puts in place of "{IDS_TOKEN_...}", and the brand strings below, which
    /// callers expand through that tokeniser.
    /// </summary>
    public class ResourceObjects
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal ResourceObjects()
        {
        }

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("LannoNex.AdminServer.Brand.Common.ResBr.ResourceObjects", typeof(ResourceObjects).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// The object URI under which the admin server publishes its connection provider.
        /// </summary>
        public static string IDS_BRAND_STR_WELLKNOWN
        {
            get { return ResourceManager.GetString("IDS_BRAND_STR_WELLKNOWN"); }
        }

        /// <summary>
        /// The prefix, before the server GUID, of the keywords an admin server advertises in
        /// Active Directory.
        /// </summary>
        public static string IDS_BRAND_STR_AD_SCP_MOD
        {
            get { return ResourceManager.GetString("IDS_BRAND_STR_AD_SCP_MOD"); }
        }
    }
}
