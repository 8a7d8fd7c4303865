// Stand-in for SHDocVw's WebBrowserClass, Internet Explorer's browser (Windows only): a plain
// window that loads a page into an mshtml stand-in document and renders nothing.
using System;
using System.Net;
using System.Text;
using System.Windows.Forms;
using mshtml;

namespace SHDocVw
{
	public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object pDisp, ref object URL);

	public class WebBrowserClass : Form
	{
		public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;

		public WebBrowserClass()
		{
			this.Size = new System.Drawing.Size(800, 600);
		}

		public int HWND { get { return (int)Handle; } }
		public string LocationURL { get; private set; }
		public object Document { get; private set; }

		/// <summary>
		/// Adds the window's frame to a client size.
		/// </summary>
		public void ClientToWindow(ref int pcx, ref int pcy)
		{
			pcx += Width - ClientSize.Width;
			pcy += Height - ClientSize.Height;
		}

		/// <summary>
		/// Loads a file path, a file: URL or an http: URL; a page that can't be fetched leaves an
		/// empty document.
		/// </summary>
		public void Navigate(string URL)
		{
			Uri uri = new Uri(new Uri(Environment.CurrentDirectory + "/"), URL);
			HTMLDocumentClass page = new HTMLDocumentClass();
			try
			{
				page.write(new WebClient { Encoding = Encoding.UTF8 }.DownloadString(uri));
			}
			catch (Exception)
			{
			}
			page.close();
			Document = page;
			LocationURL = uri.AbsoluteUri;
			Text = LocationURL;
			object url = LocationURL;
			if (DocumentComplete != null) DocumentComplete(this, ref url);
		}
	}
}
