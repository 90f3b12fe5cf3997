namespace PelreLin.EvlaRia.Shell.Interface
{
    /// <summary>
    /// 安装模式
    /// </summary>
    public enum InstallMode
    {
        /// <summary>
        /// None is the default value, so an unset mode reads as None rather than Install.
        /// </summary>
        None,
        Install,
        UnInstall,
        Modify,
        SelfUpgrade,

        /// <summary>
        /// Spelling the shell uses for UnInstall, which the Hub sends; both parse to one value.
        /// </summary>
        Uninstall = UnInstall,

        /// <summary>
        /// The shell's name for an upgrade of EvlaRia itself, which the Hub sends as SelfUpgrade.
        /// </summary>
        Upgrade = SelfUpgrade,
        Reinstall,
        CompactInstall,
    }

    /// <summary>
    /// 执行操作
    /// </summary>
    public enum InstallAction
    {
        None,
        Add,
        Remove,
        Install = Add,
        Uninstall = Remove,
    }

    /// <summary>
    /// 安装重启方式
    /// </summary>
    public enum InstallRebootMode
    {
        /// <summary>
        /// 未指定
        /// </summary>
        None,

        /// <summary>
        /// 强行重启
        /// </summary>
        Force,

        /// <summary>
        /// 压制
        /// </summary>
        Suppress,

        /// <summary>
        /// 强行压制
        /// </summary>
        ReallySuppress
    }

    /// <summary>
    /// 状态
    /// </summary>
    public enum InstallState
    {
        /// <summary>
        /// 准备安装
        /// </summary>
        Prepare,

        /// <summary>
        /// 正在安装
        /// </summary>
        Processing,

        /// <summary>
        /// 完成
        /// </summary>
        Done,
    }

    /// <summary>
    /// Warning and PendingRestart are separate outcomes, so a finished install can still report
    /// problems or require a reboot.
    /// </summary>
    public enum FinishState
    {
        Success,
        Fail,
        Cancel,
        PendingRestart,
        Warning
    }

    /// <summary>
    /// Plugin 执行状态
    /// </summary>
    public enum PackageInstallState
    {
        None,

        Init,

        Executing,

        ExecuteFailure,

        ExecuteSuccess,

        /// <summary>
        /// Skip marks a package that was not executed, which differs from ExecuteFailure.
        /// </summary>
        Skip
    }

    /// <summary>
    /// Shell 安装类型
    /// </summary>
    public enum ShellInstallType
    {
        /// <summary>
        /// 产品包
        /// </summary>
        Product, // 仅包含 Product 组件，或同时包含必选组件

        /// <summary>
        /// 与原产品包同语言的补丁包
        /// </summary>
        Patch, // 和产品包一起安装

        /// <summary>
        /// 与原产品包不同语言的补丁包
        /// </summary>
        FullPatch,

        /// <summary>
        /// A product package, not a patch (the shell's name for Product).
        /// </summary>
        FromBase = Product,

        /// <summary>
        /// A patch for a product that is installed.
        /// </summary>
        FromPatch,

        /// <summary>
        /// A patch whose product is not installed, so the product is installed with it.
        /// </summary>
        UpdateRequirePatch,

        /// <summary>
        /// A .NET Framework package.
        /// </summary>
        DotNetFramework
    }
}
