using PelreLin.EvlaRia.Utility.Interface;
using System;
using System.Collections.Generic;
using System.IO;

namespace PelreLin.EvlaRia.Shell.Interface
{
    /// <summary>
    /// Plugin 安装配置信息
    /// </summary>
    public interface IInstallConfiguration
    {
        /// <summary>
        /// 安装包
        /// </summary>
        IList<IInstallPackage> PackagesToInstall { get; }

        /// <summary>
        /// 语言
        /// </summary>
        string CultureName { get; set; }

        /// <summary>
        /// 安装路径
        /// </summary>
        string InstallPath { get; set; }

        /// <summary>
        /// 扩展信息
        /// </summary>
        IDictionary<string, object> Parameters { get; }

        /// <summary>
        /// Raised with a PackagesChangedEventArgs that lists the removed packages in Old and the
        /// added ones in New.
        /// </summary>
        event EventHandler<PackagesChangedEventArgs> PackagesToInstallChanged;
        event EventHandler<EventArgs> InstallPathChanged;
        /// <summary>
        /// When true, downloads are kept in SavingDownloadsDirectory instead of the temporary
        /// download directory.
        /// </summary>
        bool IsSavingDownloads { get; set; }
        string SavingDownloadsDirectory { get; set; }
    }

    /// <summary>
    /// Plugin 安装配置信息
    /// </summary>
    public interface IInstallConfiguration2 : IInstallConfiguration
    {
        /// <summary>
        /// Maps onto the -Reboot switch values; None means no reboot switch was given.
        /// </summary>
        InstallRebootMode RebootMode { get; set; }

        bool IsKeepEarlierProductVersion { get; set; }
    }

    /// <summary>
    /// 清理接口
    /// </summary>
    public interface IInstallEnvironment : ICleanup
    {
        /// <summary>
        /// Returns DirectoryInfo objects, so callers must check Exists or create the directory
        /// before writing to it.
        /// </summary>
        DirectoryInfo GetTempDirectory();

        DirectoryInfo GetTempDownloadDirectory();
    }

    /// <summary>
    /// 清理接口增强
    /// </summary>
    public interface IInstallEnvironment2 : IInstallEnvironment, ICleanup
    {
        /// <summary>
        /// 删除临时目录时保留其它状态（RunOnceInfo、InstallImage）
        /// </summary>
        void KeepRestartState();

        /// <summary>
        /// 清除资源目录时保留相应状态
        /// </summary>
        void KeepClearState();

        /// <summary>
        /// 删除自身
        /// </summary>
        void RemoveSelf();
    }

    /// <summary>
    /// 清理接口增强
    /// </summary>
    public interface IInstallEnvironment3 : IInstallEnvironment2, IInstallEnvironment, ICleanup
    {
        /// <summary>
        /// Clears only the run-once information, unlike KeepRestartState which keeps it while the
        /// temporary directory is deleted.
        /// </summary>
        void ClearRunOnceTempInfo();
    }

    /// <summary>
    /// 安装器
    /// </summary>
    public interface IInstallExecutor
    {
        /// <summary>
        /// 执行产品安装程序，通过 EvlaRia.exe 安装
        /// </summary>
        /// <param name="arguments">安装参数</param>
        /// <returns>安装结果</returns>
        IResult Install(string arguments);

        /// <summary>
        /// 使用指定 Installer 执行产品安装程序
        /// </summary>
        /// <param name="filePath"> EvlaRia.exe 路径 </param>
        /// <param name="arguments">安装参数</param>
        /// <returns>安装结果</returns>
        IResult Install(string filePath, string arguments);

        /// <summary>
        /// 执行产品卸载程序
        /// </summary>
        /// <param name="arguments">卸载参数</param>
        /// <returns>卸载结果</returns>
        IResult Uninstall(string arguments);

        /// <summary>
        /// Takes a single argument string, like Install and Uninstall, rather than a parsed switch
        /// set.
        /// </summary>
        IResult Configure(string arguments);
    }

    /// <summary>
    /// 安装镜像
    /// </summary> 
    public interface IInstallImage
    {
        List<string> ComponentIds { get; set; }

        void Save();

        /// <summary>
        /// Returns whether loading succeeded; IsLoaded then reports the same state to later
        /// readers.
        /// </summary>
        bool Load();

        bool IsLoaded { get; }
    }
}
