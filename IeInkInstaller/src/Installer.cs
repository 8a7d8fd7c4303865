using System;
using System.Collections;
using System.Configuration.Install;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Reflection;
using Microsoft.Win32;

namespace IeInkInstaller
{
	[RunInstaller(true)]
	public class Installer : System.Configuration.Install.Installer {
		// called on uninstallation to permanently remove
		// registration of the Component Object Model (COM) class
		// Called during an uninstallation. 
		public override void Uninstall(IDictionary savedState) {
			// Always run the base Uninstall method when deriving from the Installer class.
			base.Uninstall(savedState); 
			RegistrationServices reg = new RegistrationServices();
			reg.UnregisterAssembly(IEInkAssembly);
			InvalidateExplorerBarsList();
		}
		public static void Main() { }

		/// <summary>
		/// Loads the toolbar assembly that is registered for COM
		/// </summary>
		private Assembly IEInkAssembly {
			get {
				return AppDomain.CurrentDomain.Load("IEInk, Version=1.0.0.0, Culture=neutral, PublicKeyToken=e0363df3ee16b4f1");
			}
		}
		/// <summary>
		/// This method is called after
		/// the install method of each of the 
		/// installers has completed and 
		/// the solution has been committed.
		/// This exposes our explorer bar
		/// as a COM object.
		/// </summary>
		/// <param name="savedState"></param>
		protected override void OnCommitted(IDictionary savedState)	{
			// Always run the base Commited method when deriving from the Installer class.
			base.OnCommitted(savedState); 

			// Interop the managed code as a built-in unmanaged COM Object.
			RegistrationServices reg = new RegistrationServices();
			Assembly bar = IEInkAssembly;
			reg.RegisterAssembly(bar, AssemblyRegistrationFlags.None);
			// The settings that the bar reads; a stored Code is kept.
			RegistryKey settings = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Mellelia\IeInk");
			settings.SetValue("DIR", System.IO.Path.GetDirectoryName(bar.Location));
			if (settings.GetValue("Code") == null)
				settings.SetValue("Code", "");
			settings.Close();
			InvalidateExplorerBarsList();
		}

		protected void InvalidateExplorerBarsList() {
			try {
				using (RegistryKey categories = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Discardable\PostSetup\Component Categories", true)) {
					using (RegistryKey subKey = categories.OpenSubKey(@"{00021493-0000-0000-C000-000000000046}", true))
						subKey.DeleteSubKey("Enum", false);
					using (RegistryKey subKey = categories.OpenSubKey(@"{00021494-0000-0000-C000-000000000046}", true))
						subKey.DeleteSubKey("Enum", false);
				}
			} catch (Exception) {
			}
		}
	}
}
