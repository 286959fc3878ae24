/*
 * Declares the dialog the licence model drives: setters for product name, edition, licence details
 * and licence string, toggles for the buy-now button, key-code input and location drop-down, and
 * the window handle and accelerator organiser it exposes, with message boxes inherited from
 * IMessageBoxView.
 */
using System.Collections.ObjectModel;
using System.Windows.Forms;

using LannoNex.General;

namespace Valnenix.CLM.CLS.Interfaces
{
    /// <summary>
    /// The dialog surface the model drives. InsertOEMUI hosts a control supplied by the caller.
    /// </summary>
    public interface ILicenseInformationView : IMessageBoxView
    {
        void SetProductName( string name );

        AcceleratorOrganiser AccleratorOrganisers { get; }

        void SetEdition( string edition );

        void SetLicenseDetailsTitle(string header);

        void SetLicenseDetails( ReadOnlyCollection<string> details );

        IWin32Window WindowHandle { get; }

        void InsertOEMUI( UserControl oemUI );

        bool ShowBuyNowButton { set; get; }

        bool UseLicenseKeyCode { set; get; }

        bool ShowLocationDropDown { set; get; }

        void SetLicenseString( string licenseString );

        void SetClsActiveMessage(string message);
    }
}
