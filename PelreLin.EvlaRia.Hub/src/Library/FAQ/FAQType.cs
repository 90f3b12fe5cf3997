using System;

namespace PelreLin.EvlaRia.Hub.Library.FAQ
{
    #region FAQType Enum

    /// <summary>
    /// FAQItem类型枚举
    /// </summary>
    public enum FAQType
    {
        /// <summary>
        /// Web页面
        /// </summary>
        Web,

        /// <summary>
        /// PDF文档
        /// </summary>
        PDF,

        /// <summary>
        /// 菜单操作
        /// </summary>
        Menu
    }

    #endregion
}
