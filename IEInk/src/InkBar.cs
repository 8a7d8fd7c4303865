using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using mshtml;
using System.Text;
using System.IO;
using SHDocVw;
namespace IEInk
{
	/// <summary>
	/// The Guid is the CLSID that Register writes under HKCR; changing it leaves earlier
	/// registrations pointing at a class that no longer exists.
	/// </summary>
	[Guid("3C9B59D3-D9BA-476d-B061-FD7D2A64B683")]
	public class InkBar : System.Windows.Forms.UserControl, IObjectWithSite, IDeskBand, IDockingWindow, IOleWindow, IInputObject
	{
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.SaveFileDialog saveFile;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.Label notice;
		private System.ComponentModel.Container components = null;

		static string title = "IE Ink";
		private string dir;
		private EventHandler explorerAttached;
		public InkBar()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		/// <summary>
		/// components is disposed only on the managed path (disposing true), but the base control
		/// is always disposed.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null ) components.Dispose();
			}
			base.Dispose( disposing );
		}

		public event EventHandler ExplorerAttached
		{
			// Synchronized locks on this instance, so adding and removing handlers from different
			// threads cannot lose a subscription.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { explorerAttached += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { explorerAttached -= value; }
		}

		/// <summary>
		/// Reads Explorer.Document rather than pDisp, so a frame finishing also just refreshes the
		/// top-level document that Save and Ink Mode use.
		/// </summary>
		private void Explorer_DocumentComplete(object pDisp, ref object URL)
		{
			doc = (IHTMLDocument2)Explorer.Document ;
		}
		
		#region Register
		[ComRegisterFunction]
		public static void Register(Type t)
		{
			string clsid = t.GUID.ToString("B");
			// The band's title goes in as the key's default value, MenuText and HelpText.
			RegistryKey rk = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + clsid);
			RegistryKey rkInner = rk.CreateSubKey("Implemented Categories");
			rk.SetValue(null, title);
			rk.SetValue("MenuText", title);
			rk.SetValue("HelpText", title);
			rkInner.CreateSubKey("{00021494-0000-0000-C000-000000000046}").Close();
			rkInner.Close();
			rk.Close();
		}
		[ComUnregisterFunction]
		public static void Unregister(Type t)
		{
			string clsid = t.GUID.ToString("B");
			RegistryKey rk = Registry.ClassesRoot.CreateSubKey(@"CLSID");
			// Deletes the whole CLSID subtree, including the Implemented Categories entry added by
			// Register.
			rk.DeleteSubKeyTree(clsid);
			rk.Close();
		}
		#endregion

		#region IDeskBand Members

		/// <summary>
		/// Specifies the activation action of the input object's UIActivateIO method.
		/// </summary>
		/// <param name="fActivate">Specifies UI activation. TRUE if the user interface is being activated;
		/// FALSE if it is being deactivated.</param>
		/// <param name="Msg">Contains information about the pressed key.</param>
		public void UIActivateIO(int fActivate, ref MSG Msg)
		{
			if (fActivate != 0)
			{
				Control nextControl = GetNextControl(this, true);		// First system.windows.forms control
				Control modifierControl = nextControl;
				// The test is for exact equality, so Shift combined with Ctrl or Alt counts as no
				// modifier.
				if (Control.ModifierKeys == Keys.Shift)					// If shift modifier then reverse the first control to focus
				{
					SelectNextControl(nextControl, false, true, true, true);	// Backwards from the first wraps round to the last
					modifierControl = ActiveControl;
				}
				// If the lookup yields null, no button is selected, but the bar itself still takes
				// focus below.
				if (modifierControl != null)
				{
					modifierControl.Select();							// Select the first or last component (based on shift-key)
				}
				Focus();												// Focus UserControl
			}
		}

		/// <summary>
		/// Tells a window, such as an Explorer bar, to close itself.
		/// </summary>
		/// <param name="dwReserved">Reserved; must be zero.</param>
		public void CloseDW(uint dwReserved)
		{
			Console.WriteLine("CloseDW called");
			// After this the control is disposed and cannot be shown again; the host must create a
			// new band.
			Dispose(true);
		}

		/// <summary>
		/// Retrieves information for a band.
		/// </summary>
		/// <param name="dwBandID">Variable that receives the ID of the band about which information is needed.</param>
		/// <param name="dwViewMode">Display mode of the band. Can be one of the following values.</param>
		/// <param name="dbi">DESKBANDINFO structure to receive information about the band.</param>
		/// 
		public void GetBandInfo(uint dwBandID, uint dwViewMode, ref DESKBANDINFO dbi)
		{
			//Title of Band
			//If this member is null or empty, then there is no title displayed.
			dbi.wszTitle = title;
			//The ideal size of the band. 
			//Set values to zero for any of these members to have the desk band host
			//determine the size, or to ignore the member.
			dbi.ptActual.X = 40;
			dbi.ptActual.Y = 40;
			//The maximum size of the band. A width or height of 0x7FFFFFFF will show no 
			//border around the band.
			dbi.ptMaxSize.X = 40;
			// Min, max and actual are all 40 by 40, so the host has no range to resize the band
			// in.
			dbi.ptMaxSize.Y = 40;
			//This is the minimum size of the band. 
			dbi.ptMinSize.X = 40;
			dbi.ptMinSize.Y = 40;

			//If there is a border around the window, the sizing steps will be 
			//determined by the size of the border.
			//The height or width increments between which the window can be sized.
			//This would generally be the size of a toolbar button.
			//Snapping.
			dbi.ptIntegral.X = 8 ;
			dbi.ptIntegral.Y = 8 ;

			//Which of the band's attributes to modify.
			dbi.dwModeFlags = DBIM.MINSIZE | DBIM.MAXSIZE | DBIM.INTEGRAL | DBIM.ACTUAL | DBIM.TITLE;
		}

		/// <summary>
		/// Retrieves the handle to a window.
		/// </summary>
		/// <param name="phwnd">Requested window handle.</param>
		public void GetWindow(out IntPtr phwnd)
		{
			// Reading Handle creates the window if it does not exist yet.
			phwnd = this.Handle;
		}

		/// <summary>
		/// Allows the container to allocate border space.
		/// </summary>
		/// <param name="prcBorder">Pointer to the requested border width.</param>
		/// <param name="punkToolbarSite">An interface pointer that points to the object 
		/// that hosts the toolbar. That is, the container to be affected by 
		/// the allocation of border space.</param>
		/// <param name="fReserved">Reserved; must be FALSE.</param>
		public void ResizeBorderDW(IntPtr prcBorder, object punkToolbarSite, bool fReserved)
		{
		}

		/// <summary>
		/// Determines whether to enter context-sensitive help mode.
		/// </summary>
		/// <param name="fEnterMode">Specifies the context for help. 
		/// If this parameter is TRUE, the method is entering the mode.
		/// If it is FALSE, the method is exiting the mode.This parameter is always FALSE
		/// in Windows Shell.</param>
		public void ContextSensitiveHelp(bool fEnterMode)
		{
		}

		#endregion
		#region IObjectWithSite Members

		/// <summary>
		/// Retrieves the most recently set site pointer.
		/// </summary>
		/// <param name="riid">Reference to the IID of the interface pointer to be retrieved in ppvSite.</param>
		/// <param name="ppvSite">Address of a pointer variable that receives the interface pointer requested in riid. 
		/// The implementation should ensure this pointer is valid when passed into this method.</param>
		public void GetSite(ref Guid riid, out Object ppvSite)
		{
			// Returns the control's Site whatever interface riid asks for.
			ppvSite = Site;
		}

		/// <summary>
		/// Provides the site's IUnknown pointer to the object.
		/// </summary>
		/// <param name="pUnkSite">The site; null when the browser lets the bar go.</param>
		public void SetSite(Object pUnkSite)
		{
			ObjectSite = (IInputObjectSite)pUnkSite;
			if (pUnkSite == null)
			{
				return;
			}
			Guid guid = ExplorerGUIDs.IID_IWebBrowserApp;
			Guid riid = ExplorerGUIDs.IID_IUnknown;
			Object browser;
			((IOleServiceProvider)pUnkSite).QueryService(ref guid, ref riid, out browser);
			Explorer = (WebBrowserClass)browser;
			Explorer.DocumentComplete += new DWebBrowserEvents2_DocumentCompleteEventHandler(Explorer_DocumentComplete);
			if (explorerAttached != null)
			{
				explorerAttached(this, EventArgs.Empty);
			}
		}

		#endregion
		#region IInputObject Members

		/// <summary>
		/// Translates accelerator messages (keyboard shortcuts).
		/// </summary>
		/// <param name="msg">Pointer to an MSG structure that contains the accelerator message to be processed.</param>
		/// <returns></returns>
		public int TranslateAcceleratorIO(ref MSG msg)
		{
			const int WM_KEYDOWN = 0x0100;
			const int VK_TAB = 0x09;
			const int VK_F6 = 0x75;

			if (msg.message == WM_KEYDOWN)
			{
				// F6 is treated exactly like Tab.
				if (msg.wParam == VK_TAB || msg.wParam == VK_F6)
				{
					// wrap is false, so at the last button (or the first with Shift) this fails
					// and 1 is returned, letting the browser move focus out of the band.
					if (SelectNextControl(ActiveControl,		// Must be TOP-LEVEL: If any modifier then go the other way
						Control.ModifierKeys == Keys.Shift ? false : true,
						true, true, false))
					{
						return 0;									// Message translated, done
					}
				}
			}
			return 1;											// Message not translated
		}

		#endregion
		#region IDockingWindow Members

		/// <summary>
		/// Tells a window to show itself.
		/// </summary>
		/// <param name="fShow">Indicates whether to show or hide the band. FALSE to hide the window; TRUE to show it.</param>
		public void ShowDW(bool fShow)
		{
			if (fShow)
			{
				this.Show();
			}
			else
			{
				this.Hide();
			}
		}

		#endregion
		#region IInputObject members

		/// <summary>
		/// Determines whether the band has the focus.
		/// </summary>
		/// <returns>S_OK if the object or one of its windows has focus; 
		/// otherwise, S_FALSE if the method succeeds or returns an OLE error code if it fails (for example, E_FAIL).</returns>
		public int HasFocusIO()
		{
			// ContainsFocus also counts the child buttons, so focus on any button reports 0.
			if (!ContainsFocus)
			{
				return 1;
			}
			return 0;
		}
		#endregion
		#region Component Designer generated code

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources= new System.Resources.ResourceManager(typeof(InkBar));
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.saveFile = new System.Windows.Forms.SaveFileDialog();
			this.button3 = new System.Windows.Forms.Button();
			this.notice = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.button1.Image = ((System.Drawing.Image)(resources.GetObject("button1.Image")));
			this.button1.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.button1.Location = new System.Drawing.Point(416, 4);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(80, 32);
			this.button1.TabIndex = 0;
			this.button1.Text = "Ink Mode";
			this.button1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.button2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.button2.Image = ((System.Drawing.Image)(resources.GetObject("button2.Image")));
			this.button2.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.button2.Location = new System.Drawing.Point(280, 4);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(128, 32);
			this.button2.TabIndex = 1;
			this.button2.Text = "Save Page with Ink";
			this.button2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.button2.Click += new System.EventHandler(this.button2_Click_1);
			// 
			// saveFile
			// 
			this.saveFile.DefaultExt = "htm";
			this.saveFile.Filter = "HTML (*.htm; *.html) |*.htm;*.html|All File (*.*)|*.*";
			// 
			// button3
			// 
			this.button3.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.button3.Image = ((System.Drawing.Image)(resources.GetObject("button3.Image")));
			this.button3.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.button3.Location = new System.Drawing.Point(8, 4);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(64, 32);
			this.button3.TabIndex = 2;
			this.button3.Text = "About";
			this.button3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// notice
			// 
			this.notice.ForeColor = System.Drawing.Color.Red;
			this.notice.Location = new System.Drawing.Point(80, 16);
			this.notice.Name = "notice";
			this.notice.Size = new System.Drawing.Size(64, 16);
			this.notice.TabIndex = 3;
			this.notice.Text = "Unregistered";
			// 
			// InkBar
			// 
			this.Controls.Add(this.notice);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Name = "InkBar";
			this.Size = new System.Drawing.Size(504, 40);
			this.Load += new System.EventHandler(this.InkBar_Load);
			this.ResumeLayout(false);

		}
		#endregion
		SHDocVw.WebBrowserClass Explorer;

		private void button1_Click(object sender, System.EventArgs e)
		{
			RECT explorerRect;
			explorerRect = new RECT() ;
			User32.GetWindowRect((IntPtr)Explorer.HWND, ref explorerRect);

			InkCanvas canvas = new InkCanvas();
			canvas.doc = doc;
			canvas.dir = dir;
			canvas.Explorer = Explorer;

			RECT barRect;
			barRect = new RECT();
			User32.GetWindowRect(this.Handle, ref barRect);

			canvas.Show();
			// The canvas takes the browser's full window size, e.g. left 100 and right 1124 give a
			// width of 1024.
			canvas.Width = explorerRect.right - explorerRect.left;
			canvas.Height = explorerRect.bottom - explorerRect.top;
			// Pane spans the width less 4 px on each side, e.g. 1024 - 8 = 1016, and starts at
			// this bar's offset in the browser, e.g. tops 160 - 100 = 60.
			canvas.Pane.Left = 4 ;
			canvas.Pane.Top = barRect.top - explorerRect.top ;
			canvas.Pane.Width = explorerRect.right - explorerRect.left - 4 - 4;
			// GetWindowDC covers the whole browser window, frame included; it is released with
			// ReleaseDC on the same hWnd.
			IntPtr explorerDC= User32.GetWindowDC((IntPtr)Explorer.HWND) ;
			Graphics g = canvas.CreateGraphics();
			IntPtr hDC = g. GetHdc() ;
			GDI32.BitBlt(hDC, 0, 0, canvas.Width, canvas.Height, explorerDC, 0, 0, 13369376);
			g.ReleaseHdc(hDC);
			g.Dispose();
			User32.ReleaseDC((IntPtr)Explorer.HWND, explorerDC);
			// Positioned last, after the snapshot is copied, so the canvas ends up covering the
			// browser window it mirrors.
			canvas.SetDesktopLocation(explorerRect.left, explorerRect.top);
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			int x = 0 ;
			int y = 0 ;
			Explorer.ClientToWindow (ref x , ref y) ;
			MessageBox.Show (x.ToString() + " : " + y.ToString()) ;
		}
		private void button2_Click_1(object sender, System.EventArgs e)
		{
			#region 为了小小的钱
			// The notice stays visible unless InkBar_Load accepted the stored code.
			if (notice.Visible)
			{
				// On even days answering Yes opens the registration page, and on odd days
				// answering No does; e.g. on day 14 the first prompt is shown.
				if (DateTime.Now.Day % 2 == 0)
				{
					if (MessageBox.Show("IE Ink is not registered yet, do you want to register now?", "IE Ink", 
						MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
						Process.Start("IExplore.exe", "http://www.register.example/English/DesktopDefault.aspx?tabid=49");
				}
				else
				{
					if (MessageBox.Show("IE Ink is not registered yet, do you still want to answer this question again?", "IE Ink", 
						MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
						Process.Start("IExplore.exe", "http://www.register.example/English/DesktopDefault.aspx?tabid=49");
				}
			}
			#endregion
			try
			{
				if (saveFile.ShowDialog() == DialogResult.OK)
				{
					IHTMLDocument3 hdoc = (IHTMLDocument3)doc;
					IHTMLElementCollection eles = hdoc.getElementsByTagName("head");
					string head = "";
					// The href of each link in the head is rewritten in the displayed page's own
					// DOM, and only the last head's outerHTML is kept.
					foreach (IHTMLElement ele in eles)
					{
						Uri currentPath = new Uri(Explorer.LocationURL);
						foreach (IHTMLElement node in (IHTMLElementCollection)ele.children)
						{
							if (node.tagName.ToLower() == "link")
							{
								string linkS = (string)node.getAttribute("href", 0);
								Uri link = new Uri(currentPath, linkS);
								node.setAttribute("href", link.AbsoluteUri, 0);
							}
						}
						head = ele.outerHTML;
					}

					// Only the head and the body are written; any other markup outside them is
					// dropped.
					string html = "<html>" + head + ConvertToAbsoluteUrls(doc, Explorer.LocationURL) + "</html>";
					Stream s;
					if ((s = saveFile.OpenFile()) != null)
					using (s)
					{
						// An unknown charset makes GetEncoding throw, which lands in the catch
						// below like any other failure while saving.
						byte[] bs = Encoding . GetEncoding(doc.charset) . GetBytes(html);
						s.Write(bs, 0, bs.Length);
						s.Close();
					}
				}
			}
			catch(Exception ept)
			{
				MessageBox.Show ("Cannot save this page, the reasion is:\n\n" + ept.Message , "IE Ink" , MessageBoxButtons.OK , MessageBoxIcon.Warning) ;
			}
		}

		/// <summary>
		/// Works on a copy of the body written into a detached document, so blanking scripts and
		/// rewriting URLs leave the shown page untouched. URL must be absolute, or new Uri throws.
		/// </summary>
		private string  ConvertToAbsoluteUrls(IHTMLDocument2 HD2, string URL)
		{
			string body = HD2 . body . innerHTML ;
			IHTMLDocument2 html = new HTMLDocumentClass();
			html . write (body);
			html.close ();
			//Remove All Scripts:
			foreach (IHTMLElement script in html.scripts)
			{
				IHTMLScriptElement sc =(IHTMLScriptElement) script ;
				// Script elements are emptied rather than removed, so their tags stay in the
				// output.
				sc.text = "" ;
				sc.src = "" ;
			}

			Uri currenturl = new Uri(URL);

			foreach (IHTMLElement ele in html.links)
			{
				// Flag 2 asks MSHTML for the href as written, so relative values are resolved
				// against the page URL here.
				string sSrc = (string)ele.getAttribute("href", 2);
				if (sSrc == null)
					continue;
				try
				{
					Uri newpath = new Uri (currenturl, sSrc);
					// MSHTML reports tag names in upper case, and html.links holds both A and AREA
					// elements.
					if (ele.tagName == "A")
					{
						IHTMLAnchorElement lnk = (IHTMLAnchorElement)ele;
						lnk.href = newpath.AbsoluteUri;
					}
					if (ele.tagName == "AREA")
					{
						IHTMLAreaElement lnk = (IHTMLAreaElement)ele;
						lnk.href = newpath.AbsoluteUri;
					}
				}
				catch (Exception ex)
				{
					// A bad link is only logged and skipped; a bad image src below has no such
					// guard and aborts the whole save.
					Console.WriteLine("Warning: " + ex.Message);
				}
			}

			foreach (IHTMLElement ele in html.images)
			{
				IHTMLImgElement element = (IHTMLImgElement)ele;
				string sSrc = (string)((IHTMLElement)element).getAttribute("src", 2);
				if (sSrc != null)
				{
					Uri newpath = new Uri(currenturl, sSrc);
					element.src = newpath.AbsoluteUri;
				}
			}
			return html.body.outerHTML ;
		}

		private void button3_Click(object sender, System.EventArgs e)
		{
			frmAbout frmabout = new frmAbout();
			frmabout.ShowDialog (this) ;
		}

		private IHTMLDocument2 doc = null ;

		private void InkBar_Load(object sender, System.EventArgs e)
		{
			#region 为了小小的钱
			{
				// A missing key or value makes GetValue or OpenSubKey return null, so the ToString
				// calls throw and Load fails.
				RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Mellelia\IeInk\");
				dir = rk.GetValue("DIR") . ToString ();
				string sn = rk.GetValue ("Code").ToString ();
				// The code counts as valid only if it has exactly 10 characters and the sum of
				// their char codes is a multiple of 26.
				if (sn.Length == 10)
				{
					int sum = 0 ;
					char[] chs = sn.ToCharArray () ;
					for (int i = 0 ; i < 10 ; i++)
						sum += chs[i] ;
					if (sum % 26 == 0)
						notice.Visible = false ;
				}
			}
			#endregion
		}

		private IInputObjectSite ObjectSite;
	}
}
