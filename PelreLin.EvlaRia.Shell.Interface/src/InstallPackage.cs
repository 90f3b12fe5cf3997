using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Shell.Interface
{
    /// <summary>
    /// Plugin 执行结果。
    /// </summary>
    public interface IInstallPackage
    {
        /// <summary>
        /// 安装包
        /// </summary>
        IPackage Package { get; }

        /// <summary>
        /// 是否是关键组件
        /// </summary>
        bool IsCritical { get; }

        /// <summary>
        /// 安装状态
        /// </summary>
        PackageInstallState State { get; }

        /// <summary>
        /// 错误信息
        /// </summary>
        string ErrorMessage { get; }

        /// <summary>
        /// 安装执行名称
        /// </summary>
        string Name { get; }

        /// <summary>
        /// 退出码
        /// </summary>
        int ExitCode { get; set; }
    }

    /// <summary>
    /// Plugin 执行结果。
    /// </summary>
    public interface IInstallPackage2 : IInstallPackage
    {
        /// <summary>
        /// 执行操作
        /// </summary>
        InstallAction Action { get; set; }
    }
}
