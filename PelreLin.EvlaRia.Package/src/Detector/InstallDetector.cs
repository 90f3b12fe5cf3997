using System;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Detector
{
    /// <summary>
    /// 安装检测器
    /// </summary>
    public abstract class InstallDetector
    {
        protected IPackageDetection detection;

        /// <summary>
        /// Executes the actual detection test.
        /// </summary>
        /// <returns>true if installed; otherwise false.</returns>
        public abstract bool Detect();

        protected InstallDetector(IPackageDetection detection)
        {
            this.detection = detection;
        }

        /// <summary>
        /// 比较两个版本号
        /// </summary>
        /// <param name="comparison">The comparison to make the comparison. </param>
        /// <param name="installedVersion">The version that is installed.</param>
        /// <param name="expectedVersion">The version expected for comparison.</param>
        /// <returns>true detected version is same</returns>
        protected bool Compare(DetectionComparisons comparison, Version installedVersion, Version expectedVersion)
        {
            // A missing version on either side counts as no match.
            if (installedVersion == null || expectedVersion == null) return false;
            switch (comparison)
            {
                case DetectionComparisons.Equal:
                    return installedVersion == expectedVersion;
                case DetectionComparisons.LessThan:
                    return installedVersion < expectedVersion;
                case DetectionComparisons.GreaterThan:
                    return installedVersion > expectedVersion;
                // Undefined accepts any version; combined flag values are tested flag by flag
                // below, so Equal | GreaterThan means at least the expected version.
                case DetectionComparisons.Undefined:
                    return true;
            }
            return installedVersion == expectedVersion && comparison.HasFlag(DetectionComparisons.Equal)
                   || installedVersion > expectedVersion && comparison.HasFlag(DetectionComparisons.GreaterThan)
                   || installedVersion < expectedVersion && comparison.HasFlag(DetectionComparisons.LessThan);
        }

    }
}
