/*
 * Builds MIDI files from event arrays in a fresh temporary folder, runs the folder converter on
 * them and checks the text of the C files it writes. Each test calls Convert or WriteMidiFile,
 * which exports one MIDI track per event array. The converter then reads that input folder and
 * writes into the output folder under the same temporary root, which Dispose deletes afterwards.
 */
using NAudio.Midi;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace MusicConverter.Tests
{
	/// <summary>
	/// Writes small MIDI files into a temporary folder, converts the folder and reads the generated C files.
	/// </summary>
	public class VbMusicConverterTests : IDisposable
	{
		private readonly string _input;
		private readonly string _output;

		public VbMusicConverterTests()
		{
			// A new GUID folder keeps each test instance's input and output apart from every other
			// test.
			var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			_input = Directory.CreateDirectory(Path.Combine(folder, "input")).FullName;
			// The output folder is not created here; the converter creates it when it writes the C
			// file.
			_output = Path.Combine(folder, "output");
		}

		public void Dispose()
		{
			// The parent of the input folder is the GUID folder, so this also removes the output
			// folder.
			Directory.Delete(Path.GetDirectoryName(_input), true);
		}

		[Fact]
		public void ConvertWritesNotesLengthsAndVolumesOfEachNoteTrack()
		{
			// The first track has only a tempo event and no notes, so the two note tracks become
			// Track1 and Track2.
			var text = Convert("song.mid",
				new MidiEvent[] { new TempoEvent(500000, 0) },
				new MidiEvent[]
				{
					new PatchChangeEvent(0, 1, 80), new ControlChangeEvent(0, 1, MidiController.MainVolume, 100),
					Note(480, 1, 60, 480), Note(480, 1, 64, 480), Note(1440, 1, 62, 240)
				},
				new MidiEvent[]
				{
					new PatchChangeEvent(0, 2, 40), new ControlChangeEvent(0, 2, MidiController.MainVolume, 127),
					Note(960, 2, 67, 960)
				});

			Assert.StartsWith("// Generated with a modified version of ", text);
			Assert.Equal("#include <MIDI.h>\n\n"
				+ "// Target timer resolution in us = 1060\n\n"
				+ "// Instrument: square;\n"
				+ "const u16 songTrack1[] =\n{\n"
				+ "  PAU, E_4, PAU, FS4, PAU, ENDSOUND,\n"
				+ "  1, 480, 480, 240, 240,\n"
				+ "  11, 11, 11, 11, 11\n"
				+ "};\n\n"
				+ "// Instrument: violin;\n"
				+ "const u16 songTrack2[] =\n{\n"
				+ "  PAU, B_4, ENDSOUND,\n"
				+ "  481, 960,\n"
				+ "  15, 15\n"
				+ "};\n\n", text.Substring(text.IndexOf("#include")));
		}

		[Fact]
		public void AnOverlappedNoteEndsWhereTheNextNoteStarts()
		{
			// The first note lasts until 480 but the second starts at 240, so the expected lengths
			// are the leading 1, then 240, 480, 480.
			var text = Convert("song.mid", new MidiEvent[] { Note(0, 1, 60, 480), Note(240, 1, 62, 480), Note(720, 1, 64, 480) });

			Assert.Contains("  1, 240, 480, 480,\n", text);
		}

		[Fact]
		public void ConvertTakesOnlyMidAndMidiFiles()
		{
			WriteMidiFile("a.mid", new MidiEvent[] { Note(0, 1, 60, 480) });
			WriteMidiFile("b.midi", new MidiEvent[] { Note(0, 1, 60, 480) });
			// An upper-case extension is expected to be skipped, so only a.c and b.c appear.
			WriteMidiFile("c.MID", new MidiEvent[] { Note(0, 1, 60, 480) });
			File.WriteAllText(Path.Combine(_input, "d.txt"), "not a MIDI file");

			new VbMusicConverter().Convert(_input, _output);

			Assert.Equal(new[] { "a.c", "b.c" }, Directory.GetFiles(_output).Select(Path.GetFileName).OrderBy(x => x));
		}

		[Fact]
		public void TimerValueIsZeroWithoutTempo()
		{
			var text = Convert("song.mid", new MidiEvent[] { Note(0, 1, 60, 480) });

			Assert.Contains("// Target timer resolution in us = 0\n", text);
		}

		[Fact]
		public void OnlyTheFirstSixNoteTracksAreKept()
		{
			// Seven tracks on channels 1 to 7, each with one note, so the seventh is the first one
			// over the limit.
			var tracks = Enumerable.Range(1, 7).Select(channel => new MidiEvent[] { Note(0, channel, 60, 480) }).ToArray();

			var text = Convert("song.mid", tracks);

			Assert.Contains("const u16 songTrack6[]", text);
			Assert.DoesNotContain("songTrack7", text);
		}

		[Fact]
		public void NotesBeforeAnyVolumeChangeGetZero()
		{
			var text = Convert("song.mid", new MidiEvent[]
			{
				Note(0, 1, 60, 480), new ControlChangeEvent(480, 1, MidiController.MainVolume, 100), Note(480, 1, 62, 480)
			});

			// There are three entries: the leading one, the note before the volume change and the
			// note after it; only the last gets 11.
			Assert.Contains("  0, 0, 11\n};", text);
		}

		[Fact]
		public void NoteNumbersAreShiftedDownByEightAndThoseOutsideTheTableArePauses()
		{
			// Note 8 is expected as C_0 and note 127 as B_9, while note 5 falls below the table
			// and becomes a pause.
			var text = Convert("song.mid", new MidiEvent[] { Note(0, 1, 8, 480), Note(480, 1, 127, 480), Note(960, 1, 5, 480) });

			Assert.Contains("  PAU, C_0, B_9, PAU, ENDSOUND,\n", text);
		}

		[Fact]
		public void ExportNameIsAValidCIdentifier()
		{
			// Spaces and the hyphen become underscores, and the leading digit gets an extra
			// underscore prefix.
			WriteMidiFile("01 my song-1.mid", new MidiEvent[] { Note(0, 1, 60, 480) });

			new VbMusicConverter().Convert(_input, _output);

			Assert.Contains("const u16 _01_my_song_1Track1[]", File.ReadAllText(Path.Combine(_output, "_01_my_song_1.c")));
		}

		private static NoteOnEvent Note(long time, int channel, int noteNumber, int length)
		{
			// The note length makes NAudio link a matching off event, which WriteMidiFile adds to
			// the track.
			return new NoteOnEvent(time, channel, noteNumber, 100, length);
		}

		private string Convert(string fileName, params MidiEvent[][] tracks)
		{
			WriteMidiFile(fileName, tracks);
			new VbMusicConverter().Convert(_input, _output);
			// The C file is named after the MIDI file's name without its extension.
			return File.ReadAllText(Path.Combine(_output, Path.GetFileNameWithoutExtension(fileName) + ".c"));
		}

		private void WriteMidiFile(string fileName, params MidiEvent[][] tracks)
		{
			// Format 1 with 480 ticks per quarter note, so a length of 480 is one beat.
			var events = new MidiEventCollection(1, 480);
			foreach (var track in tracks)
			{
				var trackEvents = events.AddTrack();
				foreach (var midiEvent in track)
				{
					trackEvents.Add(midiEvent);
					if (midiEvent is NoteOnEvent note)
					{
						// The off event is a separate event, so it must be added for the note to
						// end in the exported file.
						trackEvents.Add(note.OffEvent);
					}
				}
				// The end-of-track marker is placed at the track's latest time so it does not come
				// before any other event.
				trackEvents.Add(new MetaEvent(MetaEventType.EndTrack, 0, trackEvents.Max(x => x.AbsoluteTime)));
			}
			events.PrepareForExport();
			MidiFile.Export(Path.Combine(_input, fileName), events);
		}
	}
}
