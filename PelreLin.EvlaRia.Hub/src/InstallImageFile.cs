/*
 * Data shape of an install image JSON file, which InstallImageLoader fills with the listed
 * component ids.
 */
using System.Collections.Generic;

namespace PelreLin.EvlaRia.Hub
{
    public class InstallImageFile
    {
        public List<string> ComponentIds { get; set; }
    }
}
