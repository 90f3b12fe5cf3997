/*
 * Event argument types carrying a validity flag, a new install mode, or the old and new package
 * lists. Each property is fixed at construction, apart from the contents of the lists.
 */
using System;
using System.Collections.Generic;

namespace PelreLin.EvlaRia.Shell.Interface
{
    /// <summary>
    /// 是否有效事件参数
    /// </summary>
    public class IsValidChangedEventArgs : EventArgs
    {
        public IsValidChangedEventArgs(bool valid)
        {
            IsValid = valid;
        }

        public bool IsValid
        {
            get;
        }
    }

    public class InstallModeChangedEventArgs : EventArgs
    {
        public InstallModeChangedEventArgs(InstallMode installMode)
        {
            InstallMode = installMode;
        }

        public InstallMode InstallMode { get; }
    }

    public class PackagesChangedEventArgs : EventArgs
    {
        public PackagesChangedEventArgs()
        {
            // Both lists start empty rather than null, so handlers can read them without checks,
            // and the lists can be filled through the getters after construction.
            Old = new List<IInstallPackage>();
            New = new List<IInstallPackage>();
        }

        public IList<IInstallPackage> Old { get; }

        public IList<IInstallPackage> New { get; }
    }
}
