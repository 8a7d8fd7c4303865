/*
 * Exposes the Win32 GetSystemMetrics function from User32 as a static method for managed callers.
 */
using System;
using System.Windows.Forms;
using System.Configuration.Install;

namespace IeInkInstaller
{
    public class User32x
    {
        /// <summary>
        /// SetLastError lets callers read the Win32 error through Marshal.GetLastWin32Error
        /// afterwards.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32", SetLastError = true)]
        public static extern Int32 GetSystemMetrics(Int32 nIndex);
    }
}
