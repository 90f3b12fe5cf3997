using System;

namespace PelreLin.EvlaRia.Shell.Interface
{
    /// <summary>
    /// Combine with bitwise OR: Equal | Greater gives 0x0003, meaning greater than or equal.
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
