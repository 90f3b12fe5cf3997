using System;
using System.Linq;
using System.Reflection;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Shell.Interface;

namespace PelreLin.EvlaRia.Shell.Core
{
	/// <summary>
	/// A plug-in assembly loaded from a package's Plugins folder.
	/// </summary>
	public class PluginFile : IPluginFile
	{
		private readonly IPackage package;

		public PluginFile(IPackage package, Assembly assembly)
		{
			this.package = package;
			Assembly = assembly;
		}

		public Assembly Assembly { get; }

		public IPackageManifest Manifest => package.Manifest;

		public string TargetPackageId => package.GetPackageId();

		/// <summary>
		/// Creates the first public IPlugin class of the assembly, passing the service provider to a
		/// constructor that takes one; null when the assembly has no plug-in class.
		/// </summary>
		public IPlugin GetPluginInstance(IServiceProvider sp)
		{
			Type type = Assembly.GetExportedTypes()
				.FirstOrDefault(t => t.IsClass && !t.IsAbstract && typeof(IPlugin).IsAssignableFrom(t));
			if (type == null)
			{
				return null;
			}

			return (IPlugin)(type.GetConstructor(new[] { typeof(IServiceProvider) }) != null
				? Activator.CreateInstance(type, sp)
				: Activator.CreateInstance(type));
		}
	}
}
