using System.Text.RegularExpressions;

namespace VbCommon
{
	/// <summary>
	/// Turns a file name into a name that is a valid C identifier.
	/// </summary>
	internal static class FileUtil
	{
		public static string GetExportName(string fileName)
		{
			var exportName = Regex.Replace(fileName, "[^A-Za-z0-9_]", "_");
			return Regex.IsMatch(exportName, "^[0-9]") ? "_" + exportName : exportName;
		}
	}
}
