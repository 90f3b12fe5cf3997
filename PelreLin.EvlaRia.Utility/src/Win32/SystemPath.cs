using System;
using System.Collections.Generic;

namespace PelreLin.EvlaRia.Utility.Win32
{
    public static class SystemPath
    {
        /// <summary>
        /// Windows Installer folder properties and the folders they stand for.
        /// </summary>
        private static readonly Dictionary<string, Environment.SpecialFolder> Folders =
            new Dictionary<string, Environment.SpecialFolder>(StringComparer.OrdinalIgnoreCase)
            {
                { "WindowsFolder", Environment.SpecialFolder.Windows },
                { "SystemFolder", Environment.SpecialFolder.SystemX86 },
                { "System64Folder", Environment.SpecialFolder.System },
                { "ProgramFilesFolder", Environment.SpecialFolder.ProgramFilesX86 },
                { "ProgramFiles64Folder", Environment.SpecialFolder.ProgramFiles },
                { "CommonFilesFolder", Environment.SpecialFolder.CommonProgramFilesX86 },
                { "CommonFiles64Folder", Environment.SpecialFolder.CommonProgramFiles },
                { "AppDataFolder", Environment.SpecialFolder.ApplicationData },
                { "LocalAppDataFolder", Environment.SpecialFolder.LocalApplicationData },
                { "CommonAppDataFolder", Environment.SpecialFolder.CommonApplicationData },
                { "PersonalFolder", Environment.SpecialFolder.Personal },
                { "DesktopFolder", Environment.SpecialFolder.DesktopDirectory },
            };

        /// <summary>
        /// Expands a folder token such as "%ProgramFilesFolder%" to its path; false, with a null
        /// path, for an unknown token or a folder this system lacks.
        /// </summary>
        public static bool TryGetSpecialFolder(string token, out string path)
        {
            path = null;
            if (string.IsNullOrWhiteSpace(token) || !Folders.TryGetValue(token.Trim('%'), out var folder))
            {
                return false;
            }

            path = Environment.GetFolderPath(folder);
            return !string.IsNullOrEmpty(path);
        }
    }
}
