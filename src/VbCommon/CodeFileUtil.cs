using System.IO;

namespace VbCommon
{
	/// <summary>
	/// Writes generated code into a C source file.
	/// </summary>
	internal static class CodeFileUtil
	{
		public static void WriteCodeFile(string fileData, string name, string outputDirectory)
		{
			Directory.CreateDirectory(outputDirectory);
			File.WriteAllText(Path.Combine(outputDirectory, name + ".c"), fileData);
		}
	}
}
