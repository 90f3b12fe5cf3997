using System;

namespace PelreLin.EvlaRia.Hub.Library
{
    #region MessageType Enum

    /// <summary>
    /// 消息类型枚举
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// 信息提示
        /// </summary>
        Info,

        /// <summary>
        /// 警告提示
        /// </summary>
        Warning,

        /// <summary>
        /// 成功提示
        /// </summary>
        Success
    }

    #endregion
}
