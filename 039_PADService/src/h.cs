using System;

namespace PADService
{
public static partial class h
{

	public const string ScanModuleExe = "scan.exe";
	public const string QCModuleName = "Quality Control";


	/// <summary>
	///	Checks if module name equals given exe name, i.e. end with "appname.exe", disregarding prefix like "C:\folder\folder\" and case
	/// </summary>
	/// <param name="moduleUniqueId">Module Name</param>
	/// <param name="moduleExe">Application exe name to test module name for. Have to be in lowercase</param>
	/// <returns></returns>
	public static bool moduleEqual(string moduleUniqueId, string moduleExe)
	{
		if (string.IsNullOrWhiteSpace(moduleUniqueId))
			return false;
		moduleUniqueId = moduleUniqueId.ToLower();
		// Matches the exact name, or a longer name that ends with the exe and has a non-letter,
		// non-digit character before it. So "c:\bin\scan.exe" matches "scan.exe" but "myscan.exe"
		// does not. Only moduleUniqueId is lowercased, so moduleExe must already be lowercase.
		return (moduleUniqueId == moduleExe) || ((moduleUniqueId.Length > moduleExe.Length) && moduleUniqueId.EndsWith(moduleExe) && (!Char.IsLetterOrDigit(moduleUniqueId[moduleUniqueId.Length - moduleExe.Length - 1])));
	}

	public static bool moduleIsReleaseExe(string moduleUniqueId)
	{
		return moduleEqual(moduleUniqueId, "release.exe");
	}

	public static bool moduleIsScanExe(string moduleUniqueId)
	{
		return moduleEqual(moduleUniqueId, ScanModuleExe);
	}

	public static bool moduleIsQCExe(string moduleUniqueId)
	{
		return moduleEqual(moduleUniqueId, "qc.exe");
	}
	/// <summary>
	/// Compares a display name, not an exe path, ignoring case; a null name gives false.
	/// </summary>
	public static bool moduleNameIsQC(string moduleName)
	{
		return QCModuleName.Equals(moduleName, StringComparison.InvariantCultureIgnoreCase) ;
	}

	public static bool moduleIsACIRSAexe(string moduleUniqueId)
	{
		return moduleEqual(moduleUniqueId, "acirsa.exe");
	}
}

}
