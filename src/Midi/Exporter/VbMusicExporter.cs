/*
 * Renders a VbMusic as C-style source text and passes it to CodeFileUtil.WriteCodeFile under the
 * song's name. GetCodeFileData builds the text in order: an include line, the timer value as a
 * comment, then for each track an instrument comment and a const u16 array. Each array packs three
 * rows built from the same note list (names, lengths and volumes), so position i means the same
 * entry in every row. GetNoteName turns stored note numbers into the symbolic names used in the
 * array.
 */
using MusicConverter.Midi.Base;
using System.Linq;
using VbCommon;

namespace MusicConverter.Midi.Exporter
{
	internal class VbMusicExporter
	{
		/// <summary>
		/// Produces one output per song, the code file.
		/// </summary>
		internal void Export(VbMusic music, string outputDirectory)
		{
			GenerateCodeFile(music, outputDirectory);
		}

		/// <summary>
		/// Constructs the target file for the vb code.
		/// </summary>
		private void GenerateCodeFile(VbMusic music, string outputDirectory)
		{
			var fileData = GetCodeFileData(music);
			CodeFileUtil.WriteCodeFile(fileData, music.Name, outputDirectory);
		}

		private string GetCodeFileData(VbMusic music)
		{
			string fileData = "";
			fileData += "// Generated with a modified version of Quillfeather's MIDI converter and exporter\n\n";

			fileData += AddHeaderInclude();
			// BarLength, in microseconds per MIDI tick rounded up to a multiple of 20, is emitted
			// only as a comment.
			fileData += AddTargetTimerResolution(music);

			// Array names number the tracks from 1 in list order, e.g. NameTrack1, NameTrack2.
			var trackNumber = 1;
			foreach (var track in music.Tracks)
			{
				fileData += AddInstrument(music, track) + "\n";
				fileData += "const u16 " + music.Name + "Track" + trackNumber + "[] =\n"
					 + "{\n";

				// Row order matters: names first, then lengths, then volumes, each row covering
				// the same notes in the same order.
				fileData += AddNotes(music, track);
				fileData += AddNoteLengths(music, track);
				fileData += AddVolumes(music, track);

				fileData += "};\n\n";
				trackNumber++;
			}
			return fileData;
		}

		private static string AddTargetTimerResolution(VbMusic music)
		{
			return "// Target timer resolution in us = " + music.BarLength + "\n\n";
		}

		private string AddHeaderInclude()
		{
			return "#include <MIDI.h>\n\n";
		}

		private static string AddInstrument(VbMusic music, VbTrack track)
		{
			// The instrument is written only as a comment; its text comes from GetInstrument, so
			// it may be a keyword or a full patch description.
			return "// Instrument: " + track.Instrument + ";";
		}

		private static string AddVolumes(VbMusic music, VbTrack track)
		{
			var volumes = string.Join(", ", track.Notes.Select(x => x.Volume));
			// The volume row has no trailing comma because it closes the array initializer.
			return "  " + volumes + "\n";
		}

		private static string AddNoteLengths(VbMusic music, VbTrack track)
		{
			var notesLengths = string.Join(", ", track.Notes.Select(x => x.NoteLength));
			// The trailing comma joins this row to the volume row within one initializer.
			return "  " + notesLengths + ",\n";
		}

		private static string AddNotes(VbMusic music, VbTrack track)
		{
			var notes = string.Join(", ", track.Notes.Select(x => GetNoteName(x.NoteNumber)));
			// With n entries the array holds 3n + 1 values: the n names, ENDSOUND, the n lengths
			// and the n volumes.
			return "  " + notes + ", ENDSOUND,\n";
		}

		/// <summary>
		/// Maps 0–127 to twelve names per octave, with octave = number / 12, sharps marked by S and
		/// naturals by _. For example, 52 gives 52 / 12 = 4 and 52 % 12 = 4, so E_4.
		/// </summary>
		private static string GetNoteName(int noteNumber)
		{
			switch (noteNumber)
			{
				// -1 is the pause marker set by the converter.
				case -1:
					return "PAU";
				case 00:
					return "C_0";
				case 01:
					return "CS0";
				case 02:
					return "D_0";
				case 03:
					return "DS0";
				case 04:
					return "E_0";
				case 05:
					return "F_0";
				case 06:
					return "FS0";
				case 07:
					return "G_0";
				case 08:
					return "GS0";
				case 09:
					return "A_0";
				case 10:
					return "AS0";
				case 11:
					return "B_0";
				case 12:
					return "C_1";
				case 13:
					return "CS1";
				case 14:
					return "D_1";
				case 15:
					return "DS1";
				case 16:
					return "E_1";
				case 17:
					return "F_1";
				case 18:
					return "FS1";
				case 19:
					return "G_1";
				case 20:
					return "GS1";
				case 21:
					return "A_1";
				case 22:
					return "AS1";
				case 23:
					return "B_1";
				case 24:
					return "C_2";
				case 25:
					return "CS2";
				case 26:
					return "D_2";
				case 27:
					return "DS2";
				case 28:
					return "E_2";
				case 29:
					return "F_2";
				case 30:
					return "FS2";
				case 31:
					return "G_2";
				case 32:
					return "GS2";
				case 33:
					return "A_2";
				case 34:
					return "AS2";
				case 35:
					return "B_2";
				case 36:
					return "C_3";
				case 37:
					return "CS3";
				case 38:
					return "D_3";
				case 39:
					return "DS3";
				case 40:
					return "E_3";
				case 41:
					return "F_3";
				case 42:
					return "FS3";
				case 43:
					return "G_3";
				case 44:
					return "GS3";
				case 45:
					return "A_3";
				case 46:
					return "AS3";
				case 47:
					return "B_3";
				case 48:
					return "C_4";
				case 49:
					return "CS4";
				case 50:
					return "D_4";
				case 51:
					return "DS4";
				case 52:
					return "E_4";
				case 53:
					return "F_4";
				case 54:
					return "FS4";
				case 55:
					return "G_4";
				case 56:
					return "GS4";
				case 57:
					return "A_4";
				case 58:
					return "AS4";
				case 59:
					return "B_4";
				case 60:
					return "C_5";
				case 61:
					return "CS5";
				case 62:
					return "D_5";
				case 63:
					return "DS5";
				case 64:
					return "E_5";
				case 65:
					return "F_5";
				case 66:
					return "FS5";
				case 67:
					return "G_5";
				case 68:
					return "GS5";
				case 69:
					return "A_5";
				case 70:
					return "AS5";
				case 71:
					return "B_5";
				case 72:
					return "C_6";
				case 73:
					return "CS6";
				case 74:
					return "D_6";
				case 75:
					return "DS6";
				case 76:
					return "E_6";
				case 77:
					return "F_6";
				case 78:
					return "FS6";
				case 79:
					return "G_6";
				case 80:
					return "GS6";
				case 81:
					return "A_6";
				case 82:
					return "AS6";
				case 83:
					return "B_6";
				case 84:
					return "C_7";
				case 85:
					return "CS7";
				case 86:
					return "D_7";
				case 87:
					return "DS7";
				case 88:
					return "E_7";
				case 89:
					return "F_7";
				case 90:
					return "FS7";
				case 91:
					return "G_7";
				case 92:
					return "GS7";
				case 93:
					return "A_7";
				case 94:
					return "AS7";
				case 95:
					return "B_7";
				case 96:
					return "C_8";
				case 97:
					return "CS8";
				case 98:
					return "D_8";
				case 99:
					return "DS8";
				case 100:
					return "E_8";
				case 101:
					return "F_8";
				case 102:
					return "FS8";
				case 103:
					return "G_8";
				case 104:
					return "GS8";
				case 105:
					return "A_8";
				case 106:
					return "AS8";
				case 107:
					return "B_8";
				case 108:
					return "C_9";
				case 109:
					return "CS9";
				case 110:
					return "D_9";
				case 111:
					return "DS9";
				case 112:
					return "E_9";
				case 113:
					return "F_9";
				case 114:
					return "FS9";
				case 115:
					return "G_9";
				case 116:
					return "GS9";
				case 117:
					return "A_9";
				case 118:
					return "AS9";
				case 119:
					return "B_9";
				// From 120 on the octave has two digits, so these names are one character longer.
				case 120:
					return "C_10";
				case 121:
					return "CS10";
				case 122:
					return "D_10";
				case 123:
					return "DS10";
				case 124:
					return "E_10";
				case 125:
					return "F_10";
				case 126:
					return "FS10";
				case 127:
					return "G_10";
				// Any other value, such as a note shifted below 0, is also written as a pause.
				default:
					return "PAU";
			}
		}
	}
}
