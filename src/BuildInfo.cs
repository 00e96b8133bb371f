/*
 * Sets the assembly's product, version, description and company attributes from compile-time
 * string constants, which are built by concatenation. The assembly and file versions use the
 * four-part number, while the informational version combines the major.minor pair with a separate
 * build and revision stamp.
 */
using System.Reflection;
using System.Runtime.CompilerServices;

// --------------------------------------------------------
// Global Assembly Information
// --------------------------------------------------------
[assembly: AssemblyProduct(GlobalAssemblyInfo.Product)]
[assembly: AssemblyVersionAttribute(GlobalAssemblyInfo.FullVersion)]
[assembly: AssemblyFileVersionAttribute(GlobalAssemblyInfo.FullVersion)]
[assembly: AssemblyInformationalVersionAttribute(QuanenoAssemblyInfo.QuanenoProductVersion)]
[assembly: AssemblyDescriptionAttribute(GlobalAssemblyInfo.Description)]
[assembly: AssemblyCompanyAttribute(GlobalAssemblyInfo.Company)]

internal class GlobalAssemblyInfo
{
	public const string Major = "1";
	public const string Minor = "80";
	public const string Build = "0";
	public const string MainVersion = Major + "." + Minor;
	public const string FullVersion = Major + "." + Minor + "." + Build + "." + "61";
	public const string Product = "Q-Touch";
	public const string Description = "Quaneno Touch Pad Calibration Tool.";
	public const string Company = "Quaneno Technology Co., Ltd.";
}

// ----------------------------------------------------------
// Quaneno Assembly Information.
// ----------------------------------------------------------
internal class QuanenoAssemblyInfo
{
	public const string QuanenoBuild = "250221";
	public const string QuanenoRevision = "00";
	public const string SVN_Revision = "180";

	/// <summary>
	/// Concatenates to "1.80 [Build: 250221.00]", which becomes the informational version.
	/// </summary>
	public const string QuanenoProductVersion = GlobalAssemblyInfo.MainVersion + " " + "[Build: " + QuanenoBuild + "." + QuanenoRevision + "]";
	public const string QuanenoProductShortName = GlobalAssemblyInfo.Product + " " + GlobalAssemblyInfo.MainVersion;
	public const string QuanenoProductName = GlobalAssemblyInfo.Product + " " + GlobalAssemblyInfo.MainVersion;
}
