using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Shell.Interface;

namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// The components an offline image holds, kept as JSON {"ComponentIds":[...]} in
    /// InstallImage.dimg beside Setup.exe; the Hub reads the same file from its download folder.
    /// </summary>
    public class InstallImage : IInstallImage
    {
        public List<string> ComponentIds { get; set; } = new List<string>();

        [JsonIgnore]
        public bool IsLoaded { get; private set; }

        private static string FilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ShellConsts.InstallImageName);

        public void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(this));
        }

        /// <summary>
        /// False when there is no image file or it cannot be read.
        /// </summary>
        public bool Load()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    ComponentIds = JsonConvert.DeserializeObject<InstallImage>(File.ReadAllText(FilePath))?.ComponentIds ?? new List<string>();
                    IsLoaded = true;
                }
            }
            catch (Exception ex)
            {
                LogService.Error("InstallImage.Load", ex.Message);
            }

            return IsLoaded;
        }
    }
}
