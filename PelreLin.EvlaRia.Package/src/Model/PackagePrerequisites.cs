using PelreLin.EvlaRia.Package.Interface;

namespace PelreLin.EvlaRia.Package.Model
{
	/// <summary>
	/// Contains information about the package prerequisites.
	/// </summary>
	public class PackagePrerequisites : PackageRefCollection, IPackagePrerequisites
	{
	}
}
