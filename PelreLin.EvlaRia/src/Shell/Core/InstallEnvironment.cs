using System.IO;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Utility;

namespace PelreLin.EvlaRia.Shell.Core
{
	/// <summary>
	/// The run's own temp folder under %TEMP%\EvlaRia: the extracted packages, and the downloads
	/// when they are not saved. Clear removes it when the shell exits.
	/// </summary>
	public class InstallEnvironment : IInstallEnvironment
	{
		private readonly string tempDirectory = WindowsOperation.GetEvlaRiaRandomTempFolder();

		public DirectoryInfo GetTempDirectory()
		{
			return Directory.CreateDirectory(tempDirectory);
		}

		public DirectoryInfo GetTempDownloadDirectory()
		{
			return Directory.CreateDirectory(Path.Combine(tempDirectory, "Downloads"));
		}

		public void Clear()
		{
			WindowsOperation.DeleteFolder(tempDirectory, 3);
		}
	}
}
