using System;

namespace PelreLin.EvlaRia
{
    /// <summary>
    /// Kinds of message exchanged while an installation runs; values are fixed numbers, so keep
    /// them stable.
    /// </summary>
    public enum InstallMessageType
    {
        None = 0x00000000,
        /// <summary>
        /// Initialize();
        /// </summary>
        Initialize = 0x00000001,
        /// <summary>
        /// Progress();
        /// </summary>
        Progress = 0x00000002,
        /// <summary>
        /// Terminate();
        /// </summary>
        Terminate = 0x00000003
    }
}
