namespace LannoNex.Controls.Properties
{
    /// <summary>
    /// The strings of Resources.resx, looked up by name.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("LannoNex.Controls.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string STR_CANCEL_BUTTON_TEXT
        {
            get { return ResourceManager.GetString("STR_CANCEL_BUTTON_TEXT", resourceCulture); }
        }

        internal static string STR_CLOSE_BUTTON_TEXT
        {
            get { return ResourceManager.GetString("STR_CLOSE_BUTTON_TEXT", resourceCulture); }
        }

        internal static string STR_UNABLE_TO_SAVE_REPORT_MSG
        {
            get { return ResourceManager.GetString("STR_UNABLE_TO_SAVE_REPORT_MSG", resourceCulture); }
        }

        internal static string STR_UNABLE_TO_SAVE_REPORT_CAPTION
        {
            get { return ResourceManager.GetString("STR_UNABLE_TO_SAVE_REPORT_CAPTION", resourceCulture); }
        }

        internal static string STR_FILE_EXISTS_ERR_FORMAT
        {
            get { return ResourceManager.GetString("STR_FILE_EXISTS_ERR_FORMAT", resourceCulture); }
        }

        internal static string STR_FILE_EXISTS_CAPTION
        {
            get { return ResourceManager.GetString("STR_FILE_EXISTS_CAPTION", resourceCulture); }
        }

        internal static string STR_INVALID_FILE_NAME_MSG
        {
            get { return ResourceManager.GetString("STR_INVALID_FILE_NAME_MSG", resourceCulture); }
        }

        internal static string STR_INVALID_FILE_NAME_CAPTION
        {
            get { return ResourceManager.GetString("STR_INVALID_FILE_NAME_CAPTION", resourceCulture); }
        }

        internal static string STR_PROGRESS_REPORT_PAGE_HEADER
        {
            get { return ResourceManager.GetString("STR_PROGRESS_REPORT_PAGE_HEADER", resourceCulture); }
        }

        internal static string STR_PROGRESS_REPORT_PAGE_FOOTER_FMT
        {
            get { return ResourceManager.GetString("STR_PROGRESS_REPORT_PAGE_FOOTER_FMT", resourceCulture); }
        }
    }
}
