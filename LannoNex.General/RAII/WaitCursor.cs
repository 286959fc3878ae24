using System;
using System.Windows.Forms;

namespace LannoNex.General.RAII
{
    /// <summary>
    /// Shows the wait cursor while it lives and puts the previous cursor back when disposed.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private readonly Cursor myPreviousCursor;

        public WaitCursor()
        {
            myPreviousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            Cursor.Current = myPreviousCursor;
        }
    }
}
