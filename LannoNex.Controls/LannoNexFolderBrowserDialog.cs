using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LannoNex.Controls
{
	/// <summary>
	/// Folder selection dialog built on the native shell folder browser.
	/// </summary>
	public class LannoNexFolderBrowserDialog : CommonDialog
	{
		#region Constants
		// Browsing for directory.
		private const int BIF_NEWDIALOGSTYLE = 0x0040;
        /// <summary>
        /// Hides the new-folder button; only added when ShowNewFolderButton is false.
        /// </summary>
        private const int BIF_NONEWFOLDERBUTTON = 0x0200;
        // Message from browser
        private const int BFFM_SETSELECTION = 1127;
        /// <summary>
        /// Both messages take a path string in lParam, so they go through the Unicode SendMessage
        /// overload.
        /// </summary>
        private const int BFFM_SETEXPANDED = 1130;
		#endregion

		#region Class Data
		private string			descriptionText;
		private	string			selectedPath;
		private	bool			showNewFolderButton;
		/// <summary>
		/// Held in a field so the delegate stays alive while native code may still call it during
		/// SHBrowseForFolder.
		/// </summary>
		private BrowseCallback	callback;
		#endregion

		#region DLL Imports
		[DllImport("shell32.dll")]
		private	static extern int SHGetMalloc 
			([Out, MarshalAs(UnmanagedType.LPArray)] IMalloc[] ppMalloc);

		// overloaded SendMessage definitions to help with 
		// marshalling, since we use SendMessage to talk 
		// to the native browse dialog.
		[DllImport("user32.dll", CharSet=CharSet.Unicode)]
		private	static extern IntPtr SendMessage(IntPtr hWnd, 
			int msg, int wParam, string lParam);
 
		/// <summary>
		/// Used with integer lParam; the string overload is the one used for path messages.
		/// </summary>
		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		private	static extern IntPtr SendMessage(IntPtr hWnd, 
			int msg, int wParam, int lParam);

		[DllImport("shell32.dll", CharSet=CharSet.Auto)]
		private static extern bool SHGetPathFromIDList(IntPtr pidl, IntPtr pszPath);

		[DllImport("shell32.dll", CharSet=CharSet.Auto)]
		private static extern IntPtr SHBrowseForFolder([In]BROWSEINFO lpbi);
		#endregion

		#region Constructors
		public LannoNexFolderBrowserDialog() 
		{
			// Puts every field in a known state, so SelectedPath and Description are never null.
			Reset();
		}
		#endregion

		#region Main Methods
		// Reset force the property values to their initial settings.
		public override void Reset()
		{
			descriptionText		= String.Empty;
			selectedPath		= String.Empty;
			showNewFolderButton	= false;
		}

		///
		/// <summary> Our main driver.  Shows the native folder browser
		///			  and records the folder the user picked.
		/// </summary> 
		protected override bool RunDialog(IntPtr hwndOwner) {
			bool bRet			= false;

			// Set up flags for new style
			int flags = BIF_NEWDIALOGSTYLE;
			
			// Flags are distinct bits, so adding equals OR-ing here.
			if (!showNewFolderButton) {
				flags += BIF_NONEWFOLDERBUTTON;
			}

			// Allocations -- native memory we _must_ free.
			IntPtr iIDList		= IntPtr.Zero;
			// Buffers are sized for 260 characters; a longer path cannot be held in them.
			IntPtr iMem			= IntPtr.Zero; 
			IntPtr iDispName	= IntPtr.Zero;
			
			// All three pointers start at zero so the finally block frees only what was actually
			// allocated, even if an allocation throws.
			try {
				// Create a fresh BROWSEINFO structure to interop with SH*
				BROWSEINFO bInfo = new BROWSEINFO();

				// Create a buffer to hold our current selection.
				iDispName = 
					Marshal.AllocHGlobal(260 * 
					Marshal.SystemDefaultCharSize);

				// Create a buffer to hold our browse text.
				iMem = 
					Marshal.AllocHGlobal(260 * 
					Marshal.SystemDefaultCharSize);

				// Look below in FolderBrowserDialog_BrowseCallback,
				// where we handle the initialization message.
				callback = 
					new BrowseCallback(FolderBrowserDialog_BrowseCallback);

				// And fill in those fields.
				bInfo.pidlRoot		= IntPtr.Zero; // Start from Desktop.

				bInfo.hwndOwner		= hwndOwner;
				bInfo.pszDisplayName= iDispName;
				bInfo.lpszTitle		= descriptionText;
				bInfo.ulFlags		= flags;
				bInfo.lpfn			= callback;

				// Set up default value
				bInfo.lParam		= IntPtr.Zero;
				bInfo.iImage		= 0;

				// Show exactly once.
				iIDList = SHBrowseForFolder(bInfo);

				// Zero means the user cancelled; the selected path is then left unchanged and
				// false is returned.
				if (iIDList != IntPtr.Zero) {					
					
					// Get it in readable format. A folder with no file system path (Control Panel,
					// Network) fails here; nothing is recorded and false is returned.
					if (SHGetPathFromIDList(iIDList, iMem)) {
						// And record it for future reference.
						selectedPath = Marshal.PtrToStringAuto(iMem);

						// We actually got something, set this to true.
						bRet = true;
					}
				}
			} finally {
				// Free allocated memory
				IMalloc shm = GetSHMalloc();

				// CoTaskMemAlloc was used in SHBrowseForFolder to allocate our PIDL, so we
				// can use CoTaskFree here.
				if (iIDList != IntPtr.Zero) {
					// The PIDL comes from the shell allocator, so it must go back to it rather
					// than to FreeHGlobal.
					shm.Free(iIDList);
				}

				// Our buffers use the vanilla allocator, so clean them up
				// with FreeHGlobal.				
				if (iMem != IntPtr.Zero) {
					// These buffers came from AllocHGlobal, so FreeHGlobal is the matching
					// release.
					Marshal.FreeHGlobal(iMem);
				}

				if(iDispName != IntPtr.Zero) {
					Marshal.FreeHGlobal(iDispName);
				}

				// Be sticklers about memory -- set this to null.
				callback  = null;
			}
			
			return bRet;
		}		
		#endregion

		#region Event Handlers
		// This function catches messages from the Browse window,
		// notably .. BFFM_INITIALIZED.


		// A FolderBrowserCallback which is capable of setting the 
		// initial directory, based on the selected path .. which 
		// should be a full pathname.  

		private int FolderBrowserDialog_BrowseCallback(IntPtr hwnd, int msg, IntPtr lParam, IntPtr lpData)
		{

			// Only on initialization, and only when a starting path was given; an empty path
			// leaves the dialog at the Desktop root.
			if (msg == (int) BFFM.Initialized && selectedPath.Length != 0)
				{
					// Expands first so the tree opens down to the folder, then selects it; wParam
					// 1 marks lParam as a path rather than a PIDL.
					SendMessage(hwnd, BFFM_SETEXPANDED, 1, selectedPath);
                    SendMessage(hwnd, BFFM_SETSELECTION, 1, selectedPath);
				}
		
			// The callback always returns zero to the shell.
			return 0;
		}
		#endregion
 
		#region Worker Routines
		///
		/// <summary> Return an IMalloc which we can use to free our allocated memory. </summary>
		///
		private static IMalloc GetSHMalloc() {
			IMalloc[] ppMalloc = new IMalloc[1];
			
			// Get allocator to free native memory.
			SHGetMalloc(ppMalloc);

			return ppMalloc[0];
		}	
		#endregion

		#region Properties
		///
		/// <summary> Text shown in the dialog above the folder tree </summary>
		/// 
		public string Description {
			set	{
				// Null becomes empty so the length check in the callback never sees null.
				descriptionText = value == null ? String.Empty : value;
			}
			get	{
				return descriptionText;
			}
		}

		///
		/// <summary> Return the directory the user selected </summary>
		///
		public string SelectedPath {
			set {
				// Null becomes empty; this value also seeds the dialog's initial selection.
				selectedPath = value == null ? String.Empty : value;
			}
			get {
				return selectedPath;
			}
		}

		///
		/// <summary> Allow new folder button in the dialog </summary>
		///
		public bool ShowNewFolderButton {
			set {				
				showNewFolderButton = value;
			}
			get {
				return showNewFolderButton;
			}
		}
		#endregion
	}
}
