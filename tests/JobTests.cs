using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using IEInk;
using Microsoft.Win32;
using mshtml;
using SHDocVw;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// The jobs, run as their users run them: installer, stand-in browser with the bar, buttons.
	/// </summary>
	public class JobTests
	{
		const string Clsid = @"CLSID\{3C9B59D3-D9BA-476d-B061-FD7D2A64B683}";
		/// <summary>
		/// Per-user cache of component categories. The install test creates Enum keys here and
		/// expects the commit to delete them.
		/// </summary>
		const string Cache = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Discardable\PostSetup\Component Categories\";

		/// <summary>
		/// Exposes the protected commit step so it can run with an empty saved-state table, without
		/// a full install.
		/// </summary>
		class Setup : IeInkInstaller.Installer
		{
			public void Commit() { OnCommitted(new Hashtable()); }
		}

		/// <summary>
		/// Runs once before the first test of the class, so every test finds the bar registered.
		/// </summary>
		static JobTests() { new Setup().Commit(); }

		/// <summary>
		/// Runs a job on a thread of its own, failing it when it hangs.
		/// </summary>
		static void OnUi(Action job)
		{
			Exception error = null;
			// The exception is caught on the worker thread and rethrown by the caller, because an
			// exception left unhandled on the worker would not fail the test. Making the thread a
			// background thread means a hung thread does not keep the process alive.
			Thread thread = new Thread(() => { try { job(); } catch (Exception e) { error = e; } }) { IsBackground = true };
			// WinForms dialogs and the COM calls to the bar need a single-threaded apartment.
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			Assert.True(thread.Join(60000), "timed out");
			// Rethrowing through ExceptionDispatchInfo keeps the original stack trace.
			if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
		}

		/// <summary>
		/// Until stopped, hands each open dialog of the type named to the answer.
		/// </summary>
		static System.Windows.Forms.Timer Answer(string type, Action<Form> answer)
		{
			// A WinForms timer ticks on the thread that started it, and only while that thread
			// pumps messages. A modal dialog's own message loop pumps it, which is how a dialog
			// opened by PerformClick gets answered before PerformClick returns.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 300 };
			timer.Tick += delegate
			{
				// Copies OpenForms before answering, because closing a form changes the collection
				// during the loop. Forms that are not visible are skipped.
				foreach (Form f in Application.OpenForms.Cast<Form>().ToList().Where(f => f.GetType().Name == type && f.Visible)) answer(f);
			};
			timer.Start();
			return timer;
		}

		/// <summary>
		/// Presses or lets go a key on the X display, and lets the window see it.
		/// </summary>
		static void Xdotool(string arguments)
		{
			// Sends a real X key event, so the window sees Shift as actually held. Twenty 20 ms
			// rounds, 400 ms in all, let the event reach the window.
			System.Diagnostics.Process.Start("xdotool", arguments).WaitForExit();
			for (int i = 0; i < 20; i++) { Thread.Sleep(20); Application.DoEvents(); }
		}

		/// <summary>
		/// Walks the tree depth first, listing each control after its children, with c itself last.
		/// </summary>
		static IEnumerable<Control> All(Control c) { return c.Controls.Cast<Control>().SelectMany(All).Concat(new[] { c }); }
		/// <summary>
		/// Strips the mnemonic marker, so "&amp;About" matches "About". First throws if no button
		/// has that text.
		/// </summary>
		static Button Button(Control c, string text) { return All(c).OfType<Button>().First(b => b.Text.Replace("&", "") == text); }
		/// <summary>
		/// Reads a private instance field declared on the object's own type; a private field of a
		/// base class is not found this way.
		/// </summary>
		static object Field(object o, string name) { return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o); }

		static string Page(string html)
		{
			// A fresh GUID name keeps pages from different tests apart.
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".htm");
			File.WriteAllText(file, html);
			return file;
		}

		static WebBrowserClass Browse(string html, out InkBar bar)
		{
			// Open docks every bar registered in the Explorer Bar category, so Single below fails
			// unless exactly one InkBar was docked.
			WebBrowserClass browser = IExplore.Program.Open(new[] { Page(html) });
			browser.Show();
			// Lets the newly shown window handle its pending messages before the bar is looked up.
			Application.DoEvents();
			bar = browser.Controls.OfType<InkBar>().Single();
			return browser;
		}

		[Fact]
		public void InstallRegistersTheBarAndItsSettings()
		{
			// Creates the cached Enum keys for both category IDs so the commit has something to
			// delete.
			RegistryKey cache = Registry.CurrentUser.CreateSubKey(Cache);
			cache.CreateSubKey(@"{00021493-0000-0000-C000-000000000046}\Enum").Close();
			cache.CreateSubKey(@"{00021494-0000-0000-C000-000000000046}\Enum").Close();
			cache.Close();
			new Setup().Commit();
			RegistryKey bar = Registry.ClassesRoot.OpenSubKey(Clsid);
			Assert.Equal("IE Ink", bar.GetValue(null));
			Assert.Equal("IE Ink", bar.GetValue("MenuText"));
			Assert.Equal("IE Ink", bar.GetValue("HelpText"));
			Assert.NotNull(bar.OpenSubKey(@"Implemented Categories\{00021494-0000-0000-C000-000000000046}"));
			Assert.Equal("IEInk.InkBar", bar.OpenSubKey("InprocServer32").GetValue("Class"));
			// The commit must also write the settings key: DIR must name an existing directory and
			// Code must be set.
			RegistryKey settings = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Mellelia\IeInk");
			Assert.True(Directory.Exists((string)settings.GetValue("DIR")));
			Assert.NotNull(settings.GetValue("Code"));
			Assert.Null(Registry.CurrentUser.OpenSubKey(Cache + @"{00021493-0000-0000-C000-000000000046}\Enum"));
			Assert.Null(Registry.CurrentUser.OpenSubKey(Cache + @"{00021494-0000-0000-C000-000000000046}\Enum"));
		}

		[Fact]
		public void UninstallRemovesTheBar()
		{
			new IeInkInstaller.Installer().Uninstall(new Hashtable());
			Assert.Null(Registry.ClassesRoot.OpenSubKey(Clsid));
			// Test order is not fixed, so the bar is registered again for whichever tests come
			// next.
			new Setup().Commit();
		}

		[Fact]
		public void BarIsDockedInTheBrowser()
		{
			OnUi(() =>
			{
				InkBar bar;
				WebBrowserClass browser = Browse("<p>page</p>", out bar);
				Assert.Same(browser, Field(bar, "Explorer"));
				Assert.Equal(DockStyle.Bottom, bar.Dock);
				Assert.Equal(40, bar.Height);
				Label notice = bar.Controls.OfType<Label>().Single();
				Assert.True(notice.Visible);
				Assert.Equal("Unregistered", notice.Text);
				DESKBANDINFO info = new DESKBANDINFO();
				((IDeskBand)bar).GetBandInfo(0, 0, ref info);
				Assert.Equal("IE Ink", info.wszTitle);
				// The band's height is 40 (actual Y, minimum X and maximum Y), and it grows in
				// steps of 8 pixels (integral X).
				Assert.Equal(new[] { 40, 40, 40, 8 }, new[] { info.ptActual.Y, info.ptMinSize.X, info.ptMaxSize.Y, info.ptIntegral.X });
				browser.Close();
				// Closing the browser runs the host's CloseDW hook, and the test expects that to
				// dispose the bar.
				Assert.True(bar.IsDisposed);
			});
		}

		[Fact]
		public void KeysMoveThroughTheBar()
		{
			OnUi(() =>
			{
				InkBar bar;
				WebBrowserClass browser = Browse("<p>page</p>", out bar);
				TextBox outside = new TextBox();
				browser.Controls.Add(outside);
				IExplore.Program.KeyFilter keys = new IExplore.Program.KeyFilter { band = bar };
				// Builds a WM_KEYDOWN (0x0100) with the key code as wParam and passes it straight
				// to the host's filter. True means the filter consumed the key.
				Func<Keys, bool> press = key => { Message m = Message.Create(browser.Handle, 0x0100, (IntPtr)key, IntPtr.Zero); return keys.PreFilterMessage(ref m); };
				outside.Focus();
				// 1 is S_FALSE: the focus is in the text box outside the bar.
				Assert.Equal(1, ((IInputObject)bar).HasFocusIO());
				// With the focus outside, F6 makes the filter call UIActivateIO, which focuses the
				// bar's first button. Later keys go to TranslateAcceleratorIO, since the bar now
				// reports S_OK.
				Assert.True(press(Keys.F6));
				Assert.Equal(0, ((IInputObject)bar).HasFocusIO());
				Assert.Equal("Ink Mode", bar.ActiveControl.Text);
				Assert.True(press(Keys.Tab));
				Assert.Equal("Save Page with Ink", bar.ActiveControl.Text);
				// Inside the bar, F6 moves on as well, here from Save Page with Ink to About.
				Assert.True(press(Keys.F6));
				Assert.Equal("About", bar.ActiveControl.Text);
				// Tab from the last button is not handled, so the filter leaves it to the browser.
				Assert.False(press(Keys.Tab));
				MSG msg = new MSG();
				((IInputObject)bar).UIActivateIO(1, ref msg);
				Assert.Equal("Ink Mode", bar.ActiveControl.Text);
				browser.Activate();
				Xdotool("keydown shift");
				((IInputObject)bar).UIActivateIO(1, ref msg);
				Xdotool("keyup shift");
				Assert.Equal("About", bar.ActiveControl.Text);
				browser.Close();
			});
		}

		[Fact]
		public void AboutOpensOverTheBar()
		{
			OnUi(() =>
			{
				InkBar bar;
				WebBrowserClass browser = Browse("<p>page</p>", out bar);
				Form about = null;
				// The About dialog is modal, so PerformClick returns only after this answer has
				// pressed OK inside the dialog's loop.
				System.Windows.Forms.Timer answer = Answer("frmAbout", f => { about = f; Assert.True(f.Modal); Button(f, "OK").PerformClick(); });
				Button(bar, "About").PerformClick();
				// Stopping the timer keeps it from answering forms that later steps open.
				answer.Stop();
				Assert.Equal("About IE Ink", about.Text);
				Assert.Same(browser, about.Owner);
				Assert.Equal(DialogResult.OK, about.DialogResult);
				browser.Close();
			});
		}

		/// <summary>
		/// Clicks Save Page with Ink, closes the unregistered prompt and saves to a new file;
		/// gives the file and the texts of the message boxes after the prompt.
		/// </summary>
		static string Save(InkBar bar, List<string> messages)
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".htm");
			((SaveFileDialog)Field(bar, "saveFile")).FileName = file;
			// The first message is the unregistered prompt. It is checked and removed below, so
			// the caller sees only later messages.
			System.Windows.Forms.Timer prompt = Answer("MessageBoxForm", f => { messages.Add((string)Field(f, "msgbox_text")); f.Close(); });
			System.Windows.Forms.Timer dialog = Answer("DialogForm", f => Button(f, "Save").PerformClick());
			Button(bar, "Save Page with Ink").PerformClick();
			prompt.Stop();
			dialog.Stop();
			Assert.StartsWith("IE Ink is not registered yet", messages[0]);
			messages.RemoveAt(0);
			return file;
		}

		[Fact]
		public void SaveWritesTheLoadedPageWithAbsoluteUrls()
		{
			OnUi(() =>
			{
				InkBar bar;
				WebBrowserClass browser = Browse("<p>first</p>", out bar);
				// The page declares utf-16, so the saved bytes are read back as Encoding.Unicode.
				// Each relative URL must come out resolved against the page's file URL, for
				// example style.css next to the temp file.
				string page = Page("<html><head><meta charset=\"utf-16\"><link rel=\"stylesheet\" href=\"style.css\"></head><body><p>second</p><a href=\"a.htm\">a</a>"
					+ "<map><area href=\"area.htm\"></map><img src=\"pic.png\"><script src=\"s.js\">alert(1)</script></body></html>");
				// A second navigation checks that Save writes the current document, not the first
				// one loaded.
				browser.Navigate(page);
				List<string> messages = new List<string>();
				string saved = Encoding.Unicode.GetString(File.ReadAllBytes(Save(bar, messages)));
				Assert.Empty(messages);
				Func<string, string> absolute = url => new Uri(new Uri(page), url).AbsoluteUri;
				Assert.StartsWith("<html><head>", saved);
				Assert.Contains("href=\"" + absolute("style.css") + "\"", saved);
				Assert.Contains("<body><p>second</p><a href=\"" + absolute("a.htm") + "\">", saved);
				Assert.Contains("<area href=\"" + absolute("area.htm") + "\">", saved);
				Assert.Contains("<img src=\"" + absolute("pic.png") + "\">", saved);
				// The script's src and body are expected to be emptied.
				Assert.Contains("<script src=\"\"></script>", saved);
				browser.Close();
			});
		}

		[Fact]
		public void SaveWarnsOfAnUnknownCharset()
		{
			OnUi(() =>
			{
				InkBar bar;
				// The charset comes from the content attribute and names no known encoding.
				WebBrowserClass browser = Browse("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=no-such\"></head><body>x</body></html>", out bar);
				List<string> messages = new List<string>();
				string file = Save(bar, messages);
				Assert.StartsWith("Cannot save this page", messages.Single());
				// The file must exist but be empty; FileInfo.Length would throw if it did not
				// exist.
				Assert.Equal(0, new FileInfo(file).Length);
				browser.Close();
			});
		}

		[Fact]
		public void InkModeDrawsInkIntoThePage()
		{
			OnUi(() =>
			{
				InkBar bar;
				WebBrowserClass browser = Browse("<p>page</p>", out bar);
				Button(bar, "Ink Mode").PerformClick();
				InkCanvas canvas = Application.OpenForms.OfType<InkCanvas>().Single();
				// The canvas covers the whole browser, and its toolbar sits at the bar's top, 8
				// pixels narrower than the browser.
				Assert.Equal(browser.Size, canvas.Size);
				Assert.Equal(bar.Top, canvas.Pane.Top);
				Assert.Equal(browser.Width - 8, canvas.Pane.Width);
				// OnMouseDown and OnMouseMove are protected, so they are invoked by reflection to
				// raise the canvas's mouse events.
				MethodInfo mouse = typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance);
				typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(canvas, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0) });
				// Draws a stroke from (10,10) to (50,30). Its midpoint (30,20) must be inked,
				// while (5,5) must stay transparent with alpha 0.
				mouse.Invoke(canvas, new object[] { new MouseEventArgs(MouseButtons.Left, 0, 50, 30, 0) });
				Button(canvas.Pane, "Leave Ink Mode").PerformClick();
				Assert.True(canvas.IsDisposed);
				string body = ((IHTMLDocument2)browser.Document).body.innerHTML;
				// The anchor $ requires the image to be the last thing in the body. Group 1 holds
				// the file URL, and LocalPath turns it back into a path.
				string png = new Uri(System.Text.RegularExpressions.Regex.Match(body, "<img style=\"position:absolute;left:0;top:0\" src=\"([^\"]+)\">$").Groups[1].Value).LocalPath;
				// The PNG must be saved in the DIR directory from the settings key.
				Assert.Equal(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Mellelia\IeInk").GetValue("DIR"), Path.GetDirectoryName(png));
				using (System.Drawing.Bitmap ink = new System.Drawing.Bitmap(png))
				{
					Assert.Equal(canvas.Size, ink.Size);
					Assert.Equal(0, ink.GetPixel(5, 5).A);
					Assert.NotEqual(0, ink.GetPixel(30, 20).A);
				}
				browser.Close();
			});
		}
	}
}
