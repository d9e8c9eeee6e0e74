using MusicConverter;
using System;

namespace ConvertMidiFolder
{
	/// <summary>
	/// Converts each MIDI file of one folder into a C file in another.
	/// </summary>
	internal class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.WriteLine("Usage: ConvertMidiFolder <midi folder> <output folder>");
				return 1;
			}
			new VbMusicConverter().Convert(args[0], args[1]);
			return 0;
		}
	}
}
