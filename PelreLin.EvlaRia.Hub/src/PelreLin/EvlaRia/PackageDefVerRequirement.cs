/*
 * Holds the highest supported package definition version, "1.0.3".
 */
namespace PelreLin.EvlaRia
{
    public static class PackageDefVerRequirement
    {
        public static readonly string MaxSupportPackageDefVer = "1.0.3";
    }
}
