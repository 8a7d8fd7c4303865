/*
 * Declares the Win32 structures and COM interfaces through which a host browser and an Explorer
 * bar talk. The host first hands the bar a site through IObjectWithSite.SetSite, then reads its
 * sizes and title with IDeskBand.GetBandInfo into a DESKBANDINFO, takes its window handle and
 * shows or closes it, and passes key messages to it as MSG through IInputObject. Each Guid must
 * equal the COM interface ID, or casting a COM object to the interface fails.
 */
using System;
using System.Runtime.InteropServices;

namespace IEInk
{
	#region Structures
	[StructLayout(LayoutKind.Sequential)]
	public struct POINT
	{
		public int X;
		public int Y;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct MSG
	{
		public IntPtr hwnd;
		public int message;
		public int wParam;
		public int lParam;
		public int time;
		public POINT pt;
	}

	/// <summary>
	/// Flag bits that can be combined, for example MINSIZE | TITLE gives 0x0011.
	/// </summary>
	[Flags]
	public enum DBIM : uint
	{
		MINSIZE = 0x0001,
		MAXSIZE = 0x0002,
		INTEGRAL = 0x0004,
		ACTUAL = 0x0008,
		TITLE = 0x0010
	}

	/// <summary>
	/// Filled in place by GetBandInfo. With CharSet.Unicode, wszTitle marshals as an inline buffer
	/// of 255 UTF-16 characters rather than a pointer to a string.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct DESKBANDINFO
	{
		public POINT ptMinSize;
		public POINT ptMaxSize;
		public POINT ptIntegral;
		public POINT ptActual;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
		public string wszTitle;
		public DBIM dwModeFlags;
	}
	#endregion

	#region Interfaces
	[ComImport, Guid("FC4801A3-2BA9-11CF-A229-00AA003D7352"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IObjectWithSite
	{
		void SetSite([MarshalAs(UnmanagedType.IUnknown)] Object pUnkSite);
		void GetSite(ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out Object ppvSite);
	}

	[ComImport, Guid("00000114-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IOleWindow
	{
		void GetWindow(out IntPtr phwnd);
		void ContextSensitiveHelp([In] bool fEnterMode);
	}

	[ComImport, Guid("012DD920-7B26-11D0-8CA9-00A0C92DBFE8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IDockingWindow
	{
		void GetWindow(out IntPtr phwnd);
		void ContextSensitiveHelp([In] bool fEnterMode);
		void ShowDW([In] bool fShow);
		void CloseDW([In] uint dwReserved);
		void ResizeBorderDW(IntPtr prcBorder, [In, MarshalAs(UnmanagedType.IUnknown)] Object punkToolbarSite, bool fReserved);
	}

	/// <summary>
	/// Repeats the IOleWindow and IDockingWindow methods first because an interop interface
	/// declared with InterfaceIsIUnknown gets no inherited slots. Calls bind by vtable position, so
	/// reordering these methods sends every later call to the wrong slot.
	/// </summary>
	[ComImport, Guid("EB0FE172-1A3A-11D0-89B3-00A0C90A90AC"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IDeskBand
	{
		void GetWindow(out IntPtr phwnd);
		void ContextSensitiveHelp([In] bool fEnterMode);
		void ShowDW([In] bool fShow);
		void CloseDW([In] uint dwReserved);
		void ResizeBorderDW(IntPtr prcBorder, [In, MarshalAs(UnmanagedType.IUnknown)] Object punkToolbarSite, bool fReserved);
		void GetBandInfo(uint dwBandID, uint dwViewMode, ref DESKBANDINFO dbi);
	}

	[ComImport, Guid("68284FAA-6A48-11D0-8C78-00C04FD918B4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IInputObject
	{
		void UIActivateIO(int fActivate, ref MSG msg);
		[PreserveSig]
		int HasFocusIO();
		[PreserveSig]
		int TranslateAcceleratorIO(ref MSG msg);
	}

	[ComImport, Guid("F1DB8392-7331-11D0-8C99-00A0C92DBFE8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IInputObjectSite
	{
		[PreserveSig]
		int OnFocusChangeIS([MarshalAs(UnmanagedType.IUnknown)] Object punkObj, int fSetFocus);
	}

	/// <summary>
	/// COM's IServiceProvider, named apart from System.IServiceProvider.
	/// </summary>
	[ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IOleServiceProvider
	{
		void QueryService(ref Guid guidService, ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out Object ppvObject);
	}
	#endregion
}
