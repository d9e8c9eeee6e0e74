/*
 * Converts every MIDI file in one directory. Each file is parsed into a VbMusic by MidiConverter
 * and then written out by VbMusicExporter, one file at a time.
 */
using MusicConverter.Midi.Converter;
using MusicConverter.Midi.Exporter;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace MusicConverter
{
	public class VbMusicConverter
	{
		private MidiConverter _midiConverter;
		private VbMusicExporter _vbMusicExporter;

		public VbMusicConverter()
		{
			_midiConverter = new MidiConverter();
			_vbMusicExporter = new VbMusicExporter();
		}

		public void Convert(string inputDirectory, string outputDirectory)
		{
			ConvertMidiFiles(inputDirectory, outputDirectory);
		}

		private void ConvertMidiFiles(string inputDirectory, string outputDirectory)
		{
			var midiFiles = GetValidMidiFilesFromDirectory(inputDirectory);
			if (midiFiles.Any())
			{
				foreach (var midiFile in midiFiles)
				{
					ConvertMidiFile(outputDirectory, midiFile);
				}
			}
		}

		private void ConvertMidiFile(string outputDirectory, string midiPath)
		{
			if (File.Exists(midiPath))
			{
				var vbMusic = _midiConverter.ConvertMidiFile(midiPath);
				_vbMusicExporter.Export(vbMusic, outputDirectory);
			}
		}

		private static List<string> GetValidMidiFilesFromDirectory(string directory)
		{
			// Lists only the top level of the directory and matches extensions case-sensitively,
			// so a file ending in .MID is not picked up.
			return Directory.GetFiles(directory).Where(x => x.EndsWith(".mid") || x.EndsWith(".midi")).ToList();
		}
	}
}
