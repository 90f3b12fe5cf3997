using PelreLin.EvlaRia.Package.Interface;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Shell;

namespace PelreLin.EvlaRia.Shell.Interface
{
    public interface IShellViewManager
    {
        /// <summary>
        /// 当前活动视图
        /// </summary>
        string CurrentView { get; }

        /// <summary>
        /// Returns to the previous view; Goto takes a view name such as the ShellConsts view
        /// constants.
        /// </summary>
        void Back();

        /// <summary>
        /// 跳转
        /// </summary>
        void Goto(string viewName);
    }

    /// <summary>
    /// 任务栏
    /// </summary>
    public interface IShellNotification
    {
        /// <summary>
        /// 进度条进度
        /// </summary>
        double? TaskBarProgress
        {
            // Null leaves the taskbar progress value unset rather than forcing it to zero.
            get; set;
        }

        /// <summary>
        /// 进度条状态
        /// </summary>
        TaskbarItemProgressState? TaskBarProgressState
        {
            // Uses the WPF TaskbarItemProgressState values; null means no state has been applied.
            get; set;
        }

        /// <summary>
        /// TaskBar 闪烁
        /// </summary>
        void FlashTaskBar();
    }

    public interface IShellSettings
    {
        /// <summary>
        /// 是否开启安装完成提醒
        /// </summary>
        bool IsInstallCompleteReminderEnabled { get; set; }

        /// <summary>
        /// 支持的语言
        /// </summary>
        IList<CultureInfo> SupportedCultures { get; }

        /// <summary>
        /// 当前语言
        /// </summary>
        CultureInfo SelectedCulture { get; set; }

        /// <summary>
        /// 安装服务器地区：海外、大陆
        /// </summary>
        string RemoteServerUrl { get; set; }

        /// <summary>
        /// 当 Culture 发生变化时触发
        /// </summary>
        event EventHandler<EventArgs> CultureChanged;

        /// <summary>
        /// 当服务器地区发生变化时触发
        /// </summary>
        event EventHandler<EventArgs> RemoteServerUrlChanged;
    }
}
