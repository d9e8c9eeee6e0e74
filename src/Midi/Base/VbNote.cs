/*
 * One timed track entry, where NoteNumber -1 marks a pause; times and lengths are in MIDI ticks.
 */
namespace MusicConverter.Midi.Base
{
	internal class VbNote
	{
		internal int Volume { get; }
		/// <summary>
		/// Writable so the converter can trim an entry after it has been added.
		/// </summary>
		public int NoteLength { get; internal set; }
		internal int NoteNumber { get; }
		internal long AbsoluteTime { get; }

		public VbNote(int volume, int noteLength, int noteNumber, long absoluteTime)
		{
			Volume = volume;
			NoteLength = noteLength;
			NoteNumber = noteNumber;
			AbsoluteTime = absoluteTime;
		}
	}
}
