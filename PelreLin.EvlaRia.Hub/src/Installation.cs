/*
 * Holds a file that is checked to exist when the object is built.
 */
using PelreLin.EvlaRia.Hub;
using System.IO;

namespace PelreLin.EvlaRia.Hub
{
    public class Installation
    {
        protected FileInfo installFile;

        public Installation(FileInfo installFile)
        {
            // Null and missing files both raise FileNotFoundException; existence is checked only
            // here, not later.
            if (installFile == null || !installFile.Exists)
            {
                throw new FileNotFoundException();
            }
            this.installFile = installFile;
        }

        public void Install()
        {

        }

        public void Uninstall()
        {

        }
    }
}
