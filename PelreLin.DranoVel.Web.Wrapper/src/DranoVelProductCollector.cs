/*
 * Looks up two legacy products in the installed-program list and returns an AppInfo for each one
 * found. CollectLegacyPrograms reads the registry list once and passes it to one matcher per
 * product, so the result holds zero, one or two entries, with ISPSoft first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelreLin.DranoVel.Web.Wrapper
{
    public static class DranoVelProductCollector
    {
        public static readonly string ISPSoftDisplayName = "ISPSoft";

        public static readonly string DOPSoftDisplayName = "DOPSoft";

        public static List<AppInfo> CollectLegacyPrograms()
        {
            List<AppInfo> apps = new List<AppInfo>();

            var programs = InstalledProgramCollector.GetInstalledPrograms();

            // collect ISPSoft
            var isp = GetIspProgram(programs);
            if (isp != null)
                apps.Add(isp);

            // collect DOPSoft
            var dop = GetDopProgram(programs);
            if (dop != null)
                apps.Add(dop);

            return apps;
        }

        static AppInfo GetIspProgram(List<IAppRegInfo> programs)
        {
            if (programs == null)
                return null;

            // Of the entries that have a key name and a display name containing the search text,
            // the last one is taken, so an entry from the 64-bit view wins over one from the
            // 32-bit view.
            var app = programs.
                LastOrDefault(p => !String.IsNullOrEmpty(p.RegisterProductName) && p.DisplayName.Contains(ISPSoftDisplayName));

            if (app == null)
                return null;

            return new AppInfo
            {
                AppName = ApplicationNames.ISPSoft,
                Version = app.DisplayVersion
            };
        }

        static AppInfo GetDopProgram(List<IAppRegInfo> programs)
        {
            if (programs == null)
                return null;

            var app = programs.
                LastOrDefault(p => !String.IsNullOrEmpty(p.RegisterProductName) && p.DisplayName.Contains(DOPSoftDisplayName));

            if (app == null)
                return null;

            // The version is cut from the display name rather than read from DisplayVersion:
            // "DOPSoft 2.00.07" becomes "2.00.07".
            return new AppInfo
            {
                AppName = ApplicationNames.DOPSoft,
                Version = app.DisplayName.Replace("DOPSoft ", "")
            };
        }
    }

    public class AppInfo
    {
        public string AppName { get; set; }

        public string Version { get; set; }
    }
}
