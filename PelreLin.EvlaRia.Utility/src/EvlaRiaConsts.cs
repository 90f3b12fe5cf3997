namespace PelreLin.EvlaRia.Utility
{
    /// <summary>
    /// Fixed values of the EvlaRia hub itself, shared by the hub, the shell and the package library.
    /// </summary>
    public static class EvlaRiaConsts
    {
        /// <summary>
        /// Identity/ComponentId of the EvlaRia package, compared ignoring case.
        /// </summary>
        public static readonly string EvlaRiaCategoryId = "ecd292b2-74a7-4184-be5f-9319518a16ec";

        /// <summary>
        /// Value name of the hub under the Run and RunOnce registry keys.
        /// </summary>
        public static readonly string EvlaRiaRunOnceKey = "EvlaRia";

        /// <summary>
        /// Extension, with its dot, of the lock file the hub puts in a temporary shell folder.
        /// </summary>
        public static readonly string EvlaRiaTempLockExt = ".lock";
    }
}
