using System;
using System.Runtime.InteropServices;

namespace LannoNex.Controls
{
    /// <summary>
    /// Callback that the shell folder browser calls with its messages.
    /// </summary>
    internal delegate int BrowseCallback(IntPtr hwnd, int msg, IntPtr lParam, IntPtr lpData);

    /// <summary>
    /// Messages the folder browser sends to BrowseCallback.
    /// </summary>
    internal enum BFFM
    {
        Initialized = 1
    }

    /// <summary>
    /// The shell's BROWSEINFO; a class, so it is passed to SHBrowseForFolder by reference.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal class BROWSEINFO
    {
        public IntPtr hwndOwner;
        public IntPtr pidlRoot;
        public IntPtr pszDisplayName;
        public string lpszTitle;
        public int ulFlags;
        public BrowseCallback lpfn;
        public IntPtr lParam;
        public int iImage;
    }

    /// <summary>
    /// The shell allocator (COM IMalloc), up to Free, in its vtable order.
    /// </summary>
    [ComImport]
    [Guid("00000002-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IMalloc
    {
        [PreserveSig]
        IntPtr Alloc(int cb);

        [PreserveSig]
        IntPtr Realloc(IntPtr pv, int cb);

        [PreserveSig]
        void Free(IntPtr pv);
    }
}
