/*
 * Reads a JSON file from disk and deserializes it into an InstallImageFile.
 */
using PelreLin.EvlaRia.Logger;
using Newtonsoft.Json;
using System;
using System.IO;

namespace PelreLin.EvlaRia.Hub
{
    public class InstallImageLoader
    {
        public InstallImageFile Load(string filePath)
        {
            try
            {
                return JsonConvert.DeserializeObject<InstallImageFile>(File.ReadAllText(filePath));
            }
            catch (Exception e)
            {
                // Any read or parse failure is logged with its message and reported to the caller
                // as null instead of an exception.
                LogService.Error("LoadImage", e.Message);
                return null;
            }
        }
    }
}
