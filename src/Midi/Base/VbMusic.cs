/*
 * Holds one converted song: its tracks, its export name and the timer value derived from the
 * tempo.
 */
using System.Collections.Generic;

namespace MusicConverter.Midi.Base
{
	internal class VbMusic
	{
		internal IList<VbTrack> Tracks { get; }
		internal int BarLength { get; }
		internal string Name { get; }

		public VbMusic(int barLength, string name)
		{
			BarLength = barLength;
			Name = name;
			Tracks = new List<VbTrack>();
		}
	}
}
