using System;
using System.IO;
using System.Reflection;
using System.Security.Principal;

namespace PhoneStick
{
	public sealed partial class App
	{
		/// <summary>
		/// True when the process runs with the administrators' rights.
		/// </summary>
		public bool IsUACElevated
		{
			get
			{
				using (var identity = WindowsIdentity.GetCurrent())
					return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
			}
		}

		private readonly ExecutableFiles appExecutableFile = new ExecutableFiles();
		public ExecutableFiles AppExecutableFile
		{
			get { return appExecutableFile; }
		}

		/// <summary>
		/// The product's programs installed beside this one.
		/// </summary>
		public sealed class ExecutableFiles
		{
			private static string Beside(string fileName)
			{
				return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName);
			}

			/// <summary>
			/// The setup program that installs and starts the PhoneStick service ("-start").
			/// </summary>
			public string PhoneStickInstaller()
			{
				return Beside("PhoneStickInstaller.exe");
			}
		}
	}
}
