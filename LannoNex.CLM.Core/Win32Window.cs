namespace LannoNex.CLM.Core
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Wraps a raw window handle as an <see cref="IWin32Window"/>.
    /// </summary>
    public class Win32Window : IWin32Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Win32Window"/> class.
        /// </summary>
        /// <param name="handle">
        /// The handle of the window.
        /// </param>
        public Win32Window(IntPtr handle)
        {
            // The handle is stored as given with no check, so IntPtr.Zero is accepted; it can be
            // passed wherever an IWin32Window owner is needed, such as a MessageBox or ShowDialog
            // owner.
            this.Handle = handle;
        }

        /// <summary>
        /// Gets or sets the handle.
        /// Gets the handle to the window represented by the
        /// implementor.
        /// </summary>
        /// <returns>
        /// A handle representing the window.
        /// </returns>
        public IntPtr Handle { get; set; }
    }
}
