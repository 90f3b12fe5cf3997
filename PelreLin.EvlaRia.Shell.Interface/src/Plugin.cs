using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Utility.Interface;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Controls;

namespace PelreLin.EvlaRia.Shell.Interface
{
    public interface IShellView
    {
        string ViewName { get; }

        /// <summary>
        /// The WPF control the shell hosts for this view.
        /// </summary>
        Control Control { get; }

        IResult Validate();

        /// <summary>
        /// Takes a culture name such as the one in IInstallConfiguration.CultureName, so the title
        /// can follow a language change.
        /// </summary>
        string GetViewDisplayName(string cultureName);

        /// <summary>
        /// 当有效性更改时触发
        /// </summary>
        event EventHandler<IsValidChangedEventArgs> IsValidChanged;
    }

    public interface IPluginView : IShellView
    {
        /// <summary>
        /// The returned values are keyed by name and are expected to end up in the configuration's
        /// Parameters.
        /// </summary>
        IDictionary<string, object> GetArguments();
    }

    /// <summary>
    /// Plugin 信息
    /// </summary>
    public interface IPlugin
    {
        Guid Id { get; }

        string Name { get; }

        string Description { get; }

        Version Version { get; }
    }

    /// <summary>
    /// IPlugin 文件
    /// </summary>
    public interface IPluginFile
    {
        Assembly Assembly { get; }

        /// <summary>
        /// The plug-in is built through the given service provider, so it can resolve the shell
        /// services it depends on.
        /// </summary>
        IPlugin GetPluginInstance(IServiceProvider sp);

        /// <summary>
        /// 组件清单
        /// </summary>
        IPackageManifest Manifest { get; }

        /// <summary>
        /// 安装包名。
        /// </summary>
        string TargetPackageId { get; }
    }

    /// <summary>
    /// Plugin 管理器
    /// </summary>
    public interface IPluginManager
    {
        /// <summary>
        /// 添加 Plugin 文件
        /// </summary>
        void AddPluginFile(IPluginFile pluginFile);

        /// <summary>
        /// 获取全部 Plugins
        /// </summary>
        IList<IPlugin> GetAllPlugins();

        /// <summary>
        /// 获取指定组件的 Plugins
        /// </summary>
        IList<IPlugin> GetPlugins(string packageId);

        /// <summary>
        /// 获取指定组件的视图
        /// </summary>
        IList<IShellView> GetPluginConfigViews(string packageId);
    }
}
