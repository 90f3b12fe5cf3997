/*
 * Decides whether a file counts as installed by reading its file version and comparing it with a
 * configured version. The constructor copies the path, the expected version and the comparison
 * flags from the detection. Detect expands a %...% token in the path through MapFolder, reads the
 * four numeric file-version parts, and tests the ordering against each flag that is set.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Utility.Win32;

namespace PelreLin.EvlaRia.Package.Detector
{
    /// <summary>
    /// 文件版本检测器
    /// </summary>
    public class FileVersionDetector : InstallDetector
    {
        private readonly string filePath;
        private readonly Version fileVersion;
        private readonly DetectionComparisons comparison;

        /// <summary>
        /// A null detection leaves all three fields at their defaults; otherwise Version.Parse
        /// throws during construction when Value is null or not a dotted version.
        /// </summary>
        public FileVersionDetector(IPackageDetection detection) : base(detection)
        {

            if (detection != null)
            {
                filePath = detection.Path;
                comparison = detection.Comparison;
                fileVersion = Version.Parse(detection.Value);
            }
        }
        
        public override bool Detect()
        {
            var file = MapFolder(filePath);
            var fileInfo = new FileInfo(file);
            LogService.Debug(nameof(FileVersionDetector), "filePath : " + file);
            // A missing file counts as not installed, and no version is read.
            if (!fileInfo.Exists) return false;
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(fileInfo.FullName);
            // Built from the four numeric file parts rather than from a version string, so for
            // example parts 1, 2, 10 and 0 give 1.2.10.0.
            var currentFileVersion = new Version(fileVersionInfo.FileMajorPart, fileVersionInfo.FileMinorPart,
                fileVersionInfo.FileBuildPart, fileVersionInfo.FilePrivatePart);
            LogService.Debug(nameof(Detect), $"CurrentFileVersion:{currentFileVersion},DetectVersion:{fileVersion}");
            //按数值逐段比较版本号，所以<version1.2.10.0>会大于<version1.2.9.0>
            int compareResult = currentFileVersion.CompareTo(fileVersion);
            LogService.Debug(nameof(Detect), $"Compare Result : {compareResult}");
            //根据比较结果与detection指定的比较方式判断
            return compareResult == 0 && comparison.HasFlag(DetectionComparisons.Equal)
                   || compareResult > 0 && comparison.HasFlag(DetectionComparisons.GreaterThan)
                   || compareResult < 0 && comparison.HasFlag(DetectionComparisons.LessThan);
        }
        /// <summary>
        /// 根据xml配置得到filePath
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>默认在SPEC中配置此路径为绝对路径</returns>
        private string MapFolder(string filePath)
        {
            //使路径斜杆一致
            filePath = filePath.Replace('/', '\\');
            // Looks for a %-delimited token followed by a backslash. The greedy group runs from
            // the first % to the last % that is followed by a backslash, so %SystemFolder%\app.dll
            // captures %SystemFolder%.
            var regex = new Regex(@"(%[\s\S]*%)\\[\s\S]*");
            var match = regex.Match(filePath);
            if (!match.Success) return filePath;

            var group = match.Groups[1];
            if (!IsValidSpecialPath(group.Value)) return filePath;

            // If the lookup gives a blank folder, the path is returned with the token left in
            // place.
            SystemPath.TryGetSpecialFolder(group.Value, out string specialFolder);
            //group.Value:special配置的路径;替换special路径并返回 ≈ Environment.GetFolderPath(Environment.SpecialFolder.System)
            return string.IsNullOrWhiteSpace(specialFolder) ? filePath : filePath.Replace(group.Value, specialFolder);
        }
        /// <summary>
        /// 是否为有效的特殊目录
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool IsValidSpecialPath(string value)
        {
            if (value.Equals("%System64Folder%", StringComparison.OrdinalIgnoreCase)
                && !Environment.Is64BitOperatingSystem) 
                //当判断值为 System64目录 且 系统操作为32 则返回无效
                return false;

            return true;
        }
    }
}
