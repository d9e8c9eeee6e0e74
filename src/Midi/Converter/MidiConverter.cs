/*
 * Turns one MIDI file into a VbMusic. The first tempo event gives a timer value, and up to six
 * tracks holding playable notes are rebuilt as sequences of notes and pauses. ProcessTrack walks
 * each track's events once and carries the latest main-volume level into ProcessNote, which fills
 * gaps with pauses, trims overlaps and skips notes that share the previous start tick. Once all
 * tracks exist, AddEndPause pads them to a common end and CutStartPause trims the silence they
 * share at the start.
 */
using MusicConverter.Midi.Base;
using NAudio.Midi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VbCommon;

namespace MusicConverter.Midi.Converter
{
	internal class MidiConverter
	{
		public VbMusic ConvertMidiFile(string inputFilePath)
		{
			var midiFile = new MidiFile(inputFilePath);
			var music = CreateVbMusic(inputFilePath, midiFile);
			ConvertTracks(midiFile, music);
			return music;
		}

		private VbMusic CreateVbMusic(string inputFilePath, MidiFile midiFile)
		{
			var barLength = GetBarLength(midiFile);
			var fileName = Path.GetFileNameWithoutExtension(inputFilePath);
			var exportName = FileUtil.GetExportName(fileName);
			var music = new VbMusic(barLength, exportName);
			return music;
		}

		private void ConvertTracks(MidiFile midiFile, VbMusic music)
		{
			IList<IList<MidiEvent>> midiTracks = GetMidiTracks(midiFile);

			// Only the first six tracks that passed the note filter are converted; each becomes
			// channel trackNumber + 1, so channels 1 to 6.
			for (int trackNumber = 0; trackNumber < midiTracks.Count() && trackNumber < 6; trackNumber++)
			{
				var track = ProcessTrack(trackNumber, midiTracks[trackNumber]);
				music.Tracks.Add(track);
			}
			AddEndPause(music);
			CutStartPause(music);
		}

		private void CutStartPause(VbMusic music)
		{
			if (music.Tracks.Any() && music.Tracks.All(x => x.Notes.First().NoteNumber == -1))
			{
				var firstTrackWithActualNote = music.Tracks.OrderBy(item => item.Notes.First().NoteLength).First();
				// Every track starts with a pause (see HandlePauseBetweenNotes). Cutting the
				// shortest pause minus 1 leaves that pause at 1 tick and keeps the offsets between
				// tracks: pauses of 481 and 961 both lose 480, becoming 1 and 481.
				var pauseToCut = firstTrackWithActualNote.Notes.First().NoteLength - 1;
				foreach (var track in music.Tracks)
				{
					track.Notes.First().NoteLength -= pauseToCut;
				}
			}
		}

		private void AddEndPause(VbMusic music)
		{
			if (music.Tracks.Any())
			{
				// A track that ends before the longest one gets a trailing pause: with ends at
				// 1920 and 1440, the shorter track gets a 480-tick pause starting at 1440 at its
				// last volume.
				var longestTrack = music.Tracks.OrderByDescending(item => item.GetLastEndTime()).First();
				foreach (var track in music.Tracks)
				{
					var pause = longestTrack.GetLastEndTime() - track.GetLastEndTime();
					if (pause > 0)
					{
						var endPauseNote = new VbNote(track.Notes.Last().Volume, (int)pause, -1, track.GetLastEndTime());
						track.Notes.Add(endPauseNote);
					}
				}
			}
		}

		private IList<IList<MidiEvent>> GetMidiTracks(MidiFile midiFile)
		{
			IList<IList<MidiEvent>> midiTracks = new List<IList<MidiEvent>>();

			for (int track = 0; track < midiFile.Tracks; track++)
			{
				var events = midiFile.Events.GetTrackEvents(track);
				// A track is kept if any event is a note-on with a length, but its full event list
				// is kept, including volume and patch events.
				var validEvents = events.Where(x => IsValidNote(x as NoteOnEvent));
				if (validEvents.Any())
				{
					midiTracks.Add(events);
				}
			}

			return midiTracks;
		}

		public int GetBarLength(MidiFile midiFile)
		{
			var tempo = GetTempoFromTracks(midiFile);
			return GetBarLengthFromTempo(midiFile, tempo);
		}

		private int GetBarLengthFromTempo(MidiFile midiFile, double tempo)
		{
			if (tempo != 0)
			{
				var quarterNoteLength = GetQuarterNoteLength(midiFile);
				// Tempo is microseconds per quarter note, so dividing by ticks per quarter gives
				// microseconds per tick. The result is truncated and then rounded up to a multiple
				// of 20: 500000 / 480 = 1041 becomes 1060. With no tempo event the result is 0.
				return RoundUp((int)(tempo / quarterNoteLength), 20);
			}
			return 0;
		}

		private static double GetTempoFromTracks(MidiFile midiFile)
		{
			double tempo = 0;
			for (int track = 0; track < midiFile.Tracks; track++)
			{
				tempo = GetTempoFromTrack(midiFile, track);
				if (tempo != 0)
				{
					break;
				}
			}

			return tempo;
		}

		private static double GetTempoFromTrack(MidiFile midiFile, int track)
		{
			var events = midiFile.Events.GetTrackEvents(track);

			foreach (var e in events)
			{
				if (e is TempoEvent tempoEvent)
				{
					return tempoEvent.MicrosecondsPerQuarterNote;
				}
			}
			return 0;
		}

		public int GetQuarterNoteLength(MidiFile midiFile)
		{
			return midiFile.DeltaTicksPerQuarterNote;
		}

		private int RoundUp(int number, int multiple)
		{
			if (multiple != 0)
			{
				var sign = multiple / Math.Abs(multiple);
				// For a positive multiple this is (n + m - 1) / m * m, so 1040 stays 1040.
				return ((number + multiple - sign) / multiple) * multiple;
			}
			return 0;
		}

		private VbTrack ProcessTrack(int trackNumber, IList<MidiEvent> midiEventList)
		{
			var instrument = GetInstrument(midiEventList);
			var track = new VbTrack(trackNumber + 1, instrument);
			// Volume starts at 0 and changes only on main-volume controller events, so each note
			// takes the latest level seen before it.
			var currentVolume = 0;

			foreach (var item in midiEventList)
			{
				currentVolume = GetCurrentVolume(item as ControlChangeEvent, currentVolume);
				ProcessNote(track, currentVolume, item as NoteOnEvent);
			}

			return track;
		}

		public string GetInstrument(IList<MidiEvent> midiEventList)
		{
			string instrument = "";
			// Only the first patch change counts. Its lowercased text is searched for the keywords
			// in the listed order and the first match wins; otherwise the whole text is used.
			var eventObject = midiEventList.FirstOrDefault(x => x is PatchChangeEvent) as PatchChangeEvent;
			if (eventObject != null)
			{
				var eventDescription = eventObject.ToString().ToLower();
				if (eventDescription.Contains("triangle"))
					instrument = "triangle";
				else if (eventDescription.Contains("square"))
					instrument = "square";
				else if (eventDescription.Contains("violin"))
					instrument = "violin";
				else if (eventDescription.Contains("sine"))
					instrument = "sine";
				else
					instrument = eventDescription;
			}
			return instrument;
		}

		private void ProcessNote(VbTrack track, int currentVolume, NoteOnEvent note)
		{
			if (IsValidNote(note))
			{
				// A note starting at the same tick as the last added note is dropped, so of a
				// chord only the first note in event order is kept.
				if (NoteAppearsLaterThanCurrentOne(track, note))
				{
					HandlePauseBetweenNotes(track, currentVolume, note);
					AddNoteToTrack(track, currentVolume, note);
				}
			}
		}

		private static void AddNoteToTrack(VbTrack track, int currentVolume, NoteOnEvent note)
		{
			// Note numbers are shifted down by 8, so MIDI note 60 is stored as 52, which the
			// exporter names E_4.
			var trackNote = new VbNote(currentVolume, note.NoteLength, note.NoteNumber - 8, note.AbsoluteTime);
			track.Notes.Add(trackNote);
		}

		private static void HandlePauseBetweenNotes(VbTrack track, int currentVolume, NoteOnEvent note)
		{
			var lastEndTime = track.GetLastEndTime();
			// A note that overlaps the previous one adds no pause and cuts the previous one at its
			// start; the gap is only filled when the note starts later.
			if (note.AbsoluteTime > lastEndTime)
			{
				// The first note on a track sees an end time of -1, so a note at tick 0 gets a
				// 1-tick pause starting at -1. Otherwise, with an end at 960 and the next note at
				// 1200, the pause is 240.
				var pauseLength = (int)(note.AbsoluteTime - lastEndTime);
				var pauseNote = new VbNote(currentVolume, pauseLength, -1, lastEndTime);
				track.Notes.Add(pauseNote);
			}
			else if (note.AbsoluteTime < lastEndTime)
			{
				// Example: a note at 0 with length 960 followed by a note at 480 is cut to length
				// 480.
				track.Notes.Last().NoteLength = (int)(note.AbsoluteTime - track.GetLastStartTime());
			}
		}

		private static bool NoteAppearsLaterThanCurrentOne(VbTrack track, NoteOnEvent note)
		{
			var lastStartTime = track.GetLastStartTime();
			return note.AbsoluteTime != lastStartTime;
		}

		private bool IsValidNote(NoteOnEvent note)
		{
			return note != null && note.CommandCode == MidiCommandCode.NoteOn && IsNoteWithLength(note);
		}

		private bool IsNoteWithLength(NoteOnEvent note)
		{
			try
			{
				// Reading the length may throw for a note-on with no matching end; any exception
				// makes the note count as invalid.
				_ = note.NoteLength;
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		private int GetCurrentVolume(ControlChangeEvent midiEvent, int currentVolume)
		{
			if (midiEvent != null && midiEvent.Controller == MidiController.MainVolume)
			{
				currentVolume = ConvertVolume(midiEvent.ControllerValue);
			}
			return currentVolume;
		}

		private int ConvertVolume(int volume)
		{
			volume = volume > 127 ? 127 : volume;
			// Scales 0–127 to 0–15 with truncation: 100 gives 1500 / 127 = 11.8, stored as 11, and
			// 127 gives 15.
			var vbVolume = (int)((volume * 15.0) / 127);
			vbVolume = vbVolume > 15 ? 15 : vbVolume;
			return vbVolume;
		}
	}
}
