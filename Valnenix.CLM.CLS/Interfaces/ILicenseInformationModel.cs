/*
 * Declares the model side of the licence dialog. It receives licence text changes, file browsing
 * and close events, returns browse-dialog settings through out parameters, and checks licence
 * strings.
 */
using LannoNex.Controls;
using Valnenix.CLM.SharedTypes.ClientErrorCodes;

namespace Valnenix.CLM.CLS.Interfaces
{
    /// <summary>
    /// Model half of the licence dialog. Initialise supplies the view it works with.
    /// </summary>
    public interface ILicenseInformationModel : IHistoryComboBoxProvider
    {
        /// <summary>
        /// No other member takes the view, so this is the only place the model gets it.
        /// </summary>
        void Initialise(ILicenseInformationView view);

        void BuyNowClicked();

        ClientErrorCode OASAgentStateOnLastDisplay { get; }

        void LicenseFilePath_TextChanged(string licenseStringFromTexBox);
        
        void GetBrowseDialogSettings(  string licenseFilePath, out string title,
                                              out string filter, out string initalDirectory, out string fileName );
        
        bool BrowsedToFile( string licenseFilePath );
        
        bool ViewClosing( string licenseString );
        
        void ViewClosed();
        
        bool CheckLicenseIsValid(string licenseString);
    }
}
