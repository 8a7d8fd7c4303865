/*
 * Holds the COM identifiers that InkBar.SetSite passes to QueryService to reach the hosting
 * browser.
 */
using System;
using System.Runtime.InteropServices;

namespace IEInk
{
	abstract class ExplorerGUIDs
	{
		public static readonly Guid IID_IWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
		public static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
	}
}
