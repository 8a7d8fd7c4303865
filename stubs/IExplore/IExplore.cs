// Stand-in for Internet Explorer, the host that loads Explorer bars (Windows only): it does IE's
// part and no more: finds the registered bars, sites, shows and docks them in the stand-in
// browser, and hands them the keys as IE does.
using System;
using System.Windows.Forms;
using IEInk;
using Microsoft.Win32;
using SHDocVw;

namespace IExplore
{
	public class Program
	{
		const string ExplorerBar = "{00021494-0000-0000-C000-000000000046}";
		const int WM_KEYDOWN = 0x0100;
		const int VK_F6 = 0x75;

		[STAThread]
		public static void Main(string[] args)
		{
			Application.Run(Open(args));
		}

		/// <summary>
		/// Creates the browser with its bars and loads the address given, if any.
		/// </summary>
		public static WebBrowserClass Open(string[] args)
		{
			WebBrowserClass browser = new WebBrowserClass();
			RegistryKey classes = Registry.ClassesRoot.OpenSubKey("CLSID");
			foreach (string clsid in classes == null ? new string[0] : classes.GetSubKeyNames())
			{
				RegistryKey server = classes.OpenSubKey(clsid + @"\InprocServer32");
				if (classes.OpenSubKey(clsid + @"\Implemented Categories\" + ExplorerBar) != null && server != null)
				{
					Dock(browser, Activator.CreateInstance((string)server.GetValue("Assembly"), (string)server.GetValue("Class")).Unwrap());
				}
			}
			if (args.Length > 0)
			{
				browser.Navigate(args[0]);
			}
			return browser;
		}

		static void Dock(WebBrowserClass browser, object band)
		{
			Site site = new Site { browser = browser };
			((IObjectWithSite)band).SetSite(site);
			DESKBANDINFO info = new DESKBANDINFO();
			((IDeskBand)band).GetBandInfo(0, 0, ref info);
			IntPtr window;
			((IDeskBand)band).GetWindow(out window);
			Control bar = Control.FromHandle(window);
			bar.Height = info.ptActual.Y;
			bar.Dock = DockStyle.Bottom;
			browser.Controls.Add(bar);
			((IDeskBand)band).ShowDW(true);
			browser.FormClosed += delegate { ((IDeskBand)band).CloseDW(0); };
			Application.AddMessageFilter(new KeyFilter { band = (IInputObject)band });
		}

		/// <summary>
		/// The bar's site: it hands out the browser.
		/// </summary>
		class Site : IInputObjectSite, IOleServiceProvider
		{
			public WebBrowserClass browser;

			public void QueryService(ref Guid guidService, ref Guid riid, out object ppvObject)
			{
				ppvObject = browser;
			}

			public int OnFocusChangeIS(object punkObj, int fSetFocus)
			{
				return 0;
			}
		}

		/// <summary>
		/// Hands key presses to the bar while it has the focus; F6 outside it activates it.
		/// </summary>
		public class KeyFilter : IMessageFilter
		{
			public IInputObject band;

			public bool PreFilterMessage(ref Message m)
			{
				if (m.Msg != WM_KEYDOWN)
				{
					return false;
				}
				MSG msg = new MSG { hwnd = m.HWnd, message = m.Msg, wParam = (int)m.WParam, lParam = (int)m.LParam };
				if (band.HasFocusIO() == 0)
				{
					return band.TranslateAcceleratorIO(ref msg) == 0;
				}
				if (msg.wParam == VK_F6)
				{
					band.UIActivateIO(1, ref msg);
					return true;
				}
				return false;
			}
		}
	}
}
