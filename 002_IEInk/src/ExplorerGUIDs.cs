using System;
using System.Runtime.InteropServices;

namespace IEInk
{
	/// <summary>
	/// Abstract, so it is never instantiated; it only holds static identifiers.
	/// </summary>
	abstract class ExplorerGUIDs
	{
		public static readonly Guid IID_IWebBrowserApp;
		public static readonly Guid IID_IUnknown;
	}
}
