/*
 * Declares the User32 calls InkBar uses to measure the browser and bar windows and to borrow the
 * browser's window device context for BitBlt.
 */
using System;
using System.Runtime.InteropServices;

namespace IEInk
{
public class User32
{ 
    [DllImport("User32",SetLastError = true)] 
    public static extern void GetClientRect(IntPtr hWnd, ref RECT lpRect); 

	
	[DllImport("User32",SetLastError = true)] 
	public static extern void GetWindowRect( IntPtr hWnd, ref RECT lpRect ); 
		
	[DllImport("User32.dll")] 
	public static extern Int32 GetDesktopWindow();
	/// <summary>
	/// Each DC obtained here must go back through ReleaseDC on the same window, as button1_Click
	/// does after copying.
	/// </summary>
	[DllImport("User32.dll")] 
	public static extern IntPtr GetWindowDC(System.IntPtr hWnd); 
	[DllImport("User32.dll")] 
	public static extern Int32 ReleaseDC(System.IntPtr hWnd,IntPtr hDC);
} 
}
