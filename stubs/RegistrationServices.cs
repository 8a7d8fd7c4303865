// Stand-in for System.Runtime.InteropServices.RegistrationServices, whose RegisterAssembly and
// UnregisterAssembly throw NotImplementedException on Mono. Compiled into IeInkInstaller.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace IeInkInstaller
{
	public class RegistrationServices
	{
		/// <summary>
		/// Writes each COM class's InprocServer32 entry and calls its [ComRegisterFunction].
		/// </summary>
		public bool RegisterAssembly(Assembly assembly, AssemblyRegistrationFlags flags)
		{
			bool any = false;
			foreach (Type t in ComClasses(assembly))
			{
				using (RegistryKey server = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + t.GUID.ToString("B") + @"\InprocServer32"))
				{
					server.SetValue(null, "mscoree.dll");
					server.SetValue("Class", t.FullName);
					server.SetValue("Assembly", assembly.FullName);
					server.SetValue("CodeBase", assembly.CodeBase);
				}
				Call(t, typeof(ComRegisterFunctionAttribute));
				any = true;
			}
			return any;
		}

		/// <summary>
		/// Calls each COM class's [ComUnregisterFunction] and removes what is left of its CLSID key.
		/// </summary>
		public bool UnregisterAssembly(Assembly assembly)
		{
			bool any = false;
			foreach (Type t in ComClasses(assembly))
			{
				Call(t, typeof(ComUnregisterFunctionAttribute));
				Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + t.GUID.ToString("B"), false);
				any = true;
			}
			return any;
		}

		static IEnumerable<Type> ComClasses(Assembly assembly)
		{
			return assembly.GetTypes().Where(t => t.IsPublic && t.IsClass && t.IsDefined(typeof(GuidAttribute), false));
		}

		static void Call(Type t, Type attribute)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (m.IsDefined(attribute, false))
				{
					m.Invoke(null, new object[] { t });
				}
			}
		}
	}
}
