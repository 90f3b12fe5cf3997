using System;
using System.Collections.Generic;
using System.Linq;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Utility;
using PelreLin.EvlaRia.Utility.Interface;

namespace PelreLin.EvlaRia.Shell.Core
{
	/// <summary>
	/// Holds the plug-ins the init task loaded and runs them at the install lifecycle events. Each
	/// plug-in is created once, on first use, with the shell's service provider.
	/// </summary>
	public class PluginManager : IPluginManager
	{
		private readonly IServiceProvider serviceProvider;
		private readonly List<IPluginFile> pluginFiles = new List<IPluginFile>();
		private readonly Dictionary<IPluginFile, IPlugin> plugins = new Dictionary<IPluginFile, IPlugin>();

		public PluginManager(IServiceProvider serviceProvider)
		{
			this.serviceProvider = serviceProvider;
		}

		public void AddPluginFile(IPluginFile pluginFile)
		{
			pluginFiles.Add(pluginFile);
		}

		public IList<IPlugin> GetAllPlugins()
		{
			return GetPlugins(pluginFiles);
		}

		public IList<IPlugin> GetPlugins(string packageId)
		{
			return GetPlugins(pluginFiles.Where(f => string.Equals(f.TargetPackageId, packageId, StringComparison.OrdinalIgnoreCase)));
		}

		public IList<IShellView> GetPluginConfigViews(string packageId)
		{
			return GetPlugins(packageId).OfType<IShellView>().ToList();
		}

		/// <summary>
		/// Runs OnInit of every plug-in in load order; the first failure stops the run and is
		/// returned with the plug-in's message.
		/// </summary>
		public IResult OnInit()
		{
			return Run(GetAllPlugins().OfType<IInitInstall>().Select(p => (Func<IResult>)p.OnInit));
		}

		/// <summary>
		/// Runs BeforeInstall of the package's plug-ins, which may change the install arguments.
		/// </summary>
		public IResult BeforeInstall(string packageId, IInstallConfiguration configuration, ref string installArgument)
		{
			foreach (IBeforePackageInstall plugin in GetPlugins(packageId).OfType<IBeforePackageInstall>())
			{
				IResult result = plugin.BeforeInstall(configuration, ref installArgument);
				if (result != null && !result.Success)
				{
					return result;
				}
			}

			return ActionResult.SuccessResult;
		}

		public IResult AfterInstall(string packageId, IInstallConfiguration configuration)
		{
			return Run(GetPlugins(packageId).OfType<IAfterPackageInstall>().Select(p => (Func<IResult>)(() => p.AfterInstall(configuration))));
		}

		public IResult OnExit()
		{
			return Run(GetAllPlugins().OfType<IExitInstall>().Select(p => (Func<IResult>)p.OnExit));
		}

		private static IResult Run(IEnumerable<Func<IResult>> steps)
		{
			foreach (Func<IResult> step in steps)
			{
				IResult result = step();
				if (result != null && !result.Success)
				{
					return result;
				}
			}

			return ActionResult.SuccessResult;
		}

		private IList<IPlugin> GetPlugins(IEnumerable<IPluginFile> files)
		{
			var list = new List<IPlugin>();
			foreach (IPluginFile file in files)
			{
				if (!plugins.TryGetValue(file, out IPlugin plugin))
				{
					plugin = file.GetPluginInstance(serviceProvider);
					plugins[file] = plugin;
				}

				if (plugin != null)
				{
					list.Add(plugin);
				}
			}

			return list;
		}
	}
}
