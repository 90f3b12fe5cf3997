using PelreLin.EvlaRia.Utility.Interface;

namespace PelreLin.EvlaRia.Shell.Interface
{
    /// <summary>
    /// 安装初始化运行接口
    /// </summary>
    public interface IInitInstall : IInstallLifecycle
    {
        /// <summary>
        /// 初始化时执行
        /// </summary>   
        IResult OnInit();
    }

    /// <summary>
    /// 安装前执行接口
    /// </summary>
    public interface IBeforePackageInstall : IInstallLifecycle
    {
        /// <summary>
        /// 安装前执行
        /// </summary>            
        IResult BeforeInstall(IInstallConfiguration configuration, ref string installArgument);
    }

    /// <summary>
    /// 安装后执行接口
    /// </summary>
    public interface IAfterPackageInstall : IInstallLifecycle
    {
        /// <summary>
        /// 安装后执行
        /// </summary>     
        IResult AfterInstall(IInstallConfiguration configuration);
    }

    /// <summary>
    /// 退出安装运行接口
    /// </summary>
    public interface IExitInstall : IInstallLifecycle
    {
        /// <summary>
        /// 执行操作
        /// </summary> 
        IResult OnExit();
    }
}
