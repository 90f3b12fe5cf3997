namespace PelreLin.DranoVel.Web.Wrapper
{
    /// <summary>
    /// These strings are the names handed to GetAppId, so changing one changes which app id an
    /// event is filed under.
    /// </summary>
    public static class ApplicationNames
    {
        public static readonly string DIASelector = "DIASelector";

        public static readonly string DIADesginer = "DIADesigner";

        public static readonly string DIAScreen = "DIAScreen";

        public static readonly string DIADesginer_AX = "DIADesigner-AX";

        public static readonly string COMMGR = "COMMGR";

        public static readonly string EvlaRia = "EvlaRia";

        /// <summary>
        /// Used as the reported app name, not for the registry search; that uses the display-name
        /// constants in DranoVelProductCollector.
        /// </summary>
        public static readonly string ISPSoft = "ISPSoft";

        public static readonly string DOPSoft = "DOPSoft";
    }
}
