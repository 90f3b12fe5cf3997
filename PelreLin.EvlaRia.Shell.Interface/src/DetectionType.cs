/*
 * Enumerations naming kinds of detection checks and the comparisons they may use; every nonzero
 * value sits on its own bit.
 */
using System;

namespace PelreLin.EvlaRia.Shell.Interface
{
    /// <summary>
    /// 检测类型
    /// </summary>
    public enum DetectionType
    {
        None = 0,

        RegistryExistence = 1 << 0,

        RegistryKeyValue = 1 << 1,

        /// <summary>
        /// 程序集文件版本
        /// </summary>
        AssemblyFileVersion = 1 << 4,

        MsiProductCode = 1 << 5
    }

    /// <summary>
    /// The Flags attribute lets comparisons combine, so Equal | Greater gives 3.
    /// </summary>
    [Flags]
    public enum DetectionComparsion
    {
        None = 0x0000,

        Equal = 0x0001,

        Greater = 0x0002,

        Less = 0x0004,
    }
}
