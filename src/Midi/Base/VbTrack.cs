/*
 * Ordered list of notes and pauses for one output channel, with helpers that read timing from the
 * last entry.
 */
using MusicConverter.Base;
using System.Collections.Generic;
using System.Linq;

namespace MusicConverter.Midi.Base
{
	internal class VbTrack
	{
		internal IList<VbNote> Notes { get; }
		internal int Channel { get; }
		public string Instrument { get; set; }

		public VbTrack(int channel, string instrument)
		{
			Channel = channel;
			Instrument = instrument;
			Notes = new List<VbNote>();
		}

		/// <summary>
		/// Returns -1 for an empty track, which callers treat as a time before tick 0.
		/// </summary>
		internal long GetLastStartTime()
		{
			long lastStartTime = -1;
			if (Notes.Any())
			{
				lastStartTime = Notes.Last().AbsoluteTime;
			}
			return lastStartTime;
		}

		/// <summary>
		/// End is the last entry's start plus its length, e.g. 960 + 480 = 1440; -1 when the track
		/// is empty.
		/// </summary>
		internal long GetLastEndTime()
		{
			long lastEndTime = -1;
			var lastStartTime = GetLastStartTime();
			if (lastStartTime > -1 && Notes.Any())
			{
				lastEndTime = lastStartTime + Notes.Last().NoteLength;
			}
			return lastEndTime;
		}
	}
}
