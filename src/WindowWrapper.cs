using System;
using System.Windows.Forms;

namespace ZW.NET
{
    /// <summary>
    /// Provide the Wrapper to get the parent window of a dialog,to set owner for the dialog
    /// </summary>
    public class WindowWrapper : IWin32Window
    {
        /// <summary>
        /// Holds the handle as given. It is not checked for a live window, and IntPtr.Zero passes
        /// through unchanged.
        /// </summary>
        IntPtr _hwnd; //store the a window handle

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="handle">a window handle</param>
        public WindowWrapper(IntPtr handle)//注意IntPtr和IWin32Window
        {
            this._hwnd = handle;
        }

        /// <summary>
        /// Get the dialod handle property
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                return _hwnd;
            }
        }
    }
}
