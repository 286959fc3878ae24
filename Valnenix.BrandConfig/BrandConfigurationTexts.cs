namespace Valnenix.BrandConfig
{
    /// <summary>
    /// The brand's texts. Each public string property is also a token: the licensing tokeniser
    /// replaces "{PropertyName}" by its value, so no value may be null or hold another token's
    /// name in braces, except IDS_TOKEN_* names inside the IDS_BRAND_* texts.
    /// </summary>
    public class BrandConfigurationTexts
    {
        public string IDS_TOKEN_PRODUCT_NAME
        {
            get { return "Valnenix PowerControls"; }
        }

        /// <summary>
        /// The version an OEM checker must find in the licence's encryption values.
        /// </summary>
        public string IDS_BRAND_COMPAT_STRINGV
        {
            get { return "7.1"; }
        }

        public string IDS_BRAND_LIC_INFO_PCEX_AGENTS
        {
            get { return "{IDS_TOKEN_PRODUCT_NAME} for Exchange"; }
        }

        /// <summary>
        /// {0} is the OEM check's reason code.
        /// </summary>
        public string IDS_BRAND_OEMCHECK_FAIL_SPECIFIC_REASON_CODE
        {
            get { return "The {IDS_TOKEN_PRODUCT_NAME} licence is not valid on this computer (reason code {0})."; }
        }
    }
}
