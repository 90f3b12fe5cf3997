using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Utility.Interface;
using System;
using System.Collections.Generic;

namespace PelreLin.EvlaRia.Shell.Interface
{
    /// <summary>
    /// Plugin 执行环境
    /// </summary>
    public interface IInstallContext
    {
        /// <summary>
        /// 安装方式，新安装、卸载、修改等
        /// </summary>
        InstallMode InstallMode { get; }

        /// <summary>
        /// 是否需要 Admin 权限
        /// </summary>
        bool IsRequireAdmin { get; }

        /// <summary>
        /// 是否是离线安装
        /// </summary>
        bool IsOfflineInstall { get; }

        bool IsCompleted { get; }

        bool IsRestartInstall { get; }

        /// <summary>
        /// 是否使用 Shell 执行安装
        /// </summary>
        bool UseShell { get; }

        /// <summary>
        /// 当前用户所属 Partner 的名字
        /// </summary>
        string UserToken { get; }

        /// <summary>
        /// 用户选择的服务器地区，国内、全球
        /// </summary>
        string ServerRegion { get; }

        /// <summary>
        /// 当前使用的安装包
        /// </summary>
        IPackage ProductPackage { get; }

        /// <summary>
        /// 安装配置信息
        /// </summary>
        IInstallConfiguration Configuration { get; }

        /// <summary>
        /// 安装状态
        /// </summary>
        InstallState InstallState { get; }

        /// <summary>
        /// Settable, unlike the other members, so the overall outcome can be written back into the
        /// shared context.
        /// </summary>
        IResult Result { get; set; }

        IPackageRepository PackageCache { get; }

        IList<IPackage> SelectedComponents { get; }

        /// <summary>
        /// Holds file paths as plain strings; IInstallContext2 adds a flag telling whether all of
        /// them already exist.
        /// </summary>
        IList<string> DependencyDownloadFiles { get; }

        IInstallImage InstallImage { get; }

        IList<string> Errors { get; }

        /// <summary>
        /// A concrete Dictionary rather than an interface, so callers index it directly and a
        /// missing key throws KeyNotFoundException.
        /// </summary>
        Dictionary<string, string> Arguments { get; }

        /// <summary>
        /// 是否是独立安装包
        /// </summary>
        bool IsStandalone { get; }

        /// <summary>
        /// 当安装完毕时触发
        /// </summary>
        event EventHandler<EventArgs> InstallCompleted;
    }

    /// <summary>
    /// Plugin 执行环境
    /// </summary>
    public interface IInstallContext2 : IInstallContext
    {
        /// <summary>
        /// 安装类型
        /// </summary>
        ShellInstallType ShellInstallType { get; }

        /// <summary>
        /// 是否全部依赖组件都已下载
        /// </summary>
        bool IsAllDependencyDownloadFilesExist { get; }

        /// <summary>
        /// 是否是静默安装模式
        /// </summary>
        bool IsSilentInstallMode { get; }

        /// <summary>
        /// 当卸载完毕时触发
        /// </summary>
        event EventHandler<EventArgs> UninstallCompleted;

        /// <summary>
        /// 当安装被取消时触发
        /// </summary>
        event EventHandler<EventArgs> InstallCanceled;
    }

    /// <summary>
    /// Plugin 执行环境
    /// </summary>
    public interface IInstallContext3 : IInstallContext2, IInstallContext
    {
        /// <summary>
        /// 是否可修改
        /// </summary>
        bool CanModify { get; }

        /// <summary>
        /// 当更改安装完毕时触发
        /// </summary>
        event EventHandler<EventArgs> ModifyCompleted;

        /// <summary>
        /// 当安装模式变化时触发
        /// </summary>
        event EventHandler<InstallModeChangedEventArgs> InstallModeChanged;
    }

    /// <summary>
    /// Plugin 执行环境
    /// </summary>
    public interface IInstallContext4 : IInstallContext3, IInstallContext2, IInstallContext
    {
        /// <summary>
        /// Its value matches the -VersionStatus switch defined in ShellArguments.
        /// </summary>
        VersionStatus VersionStatus { get; }
    }
}
