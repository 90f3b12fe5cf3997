using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Detector
{
    /// <summary>
    /// 默认检测器
    /// </summary>
    class DefaultDetector : InstallDetector
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultDetector"/> class.
        /// </summary>
        public DefaultDetector(IPackageDetection detection):base(detection) { }

        
        /// <summary>
        /// Executes the actual detection test.
        /// </summary>
        /// <returns>true if installed; otherwise false.</returns>
        public override bool Detect()
        {
            // Always reports not installed, so a package using this detector is never treated as
            // installed.
            return false;
        }
    }
}
