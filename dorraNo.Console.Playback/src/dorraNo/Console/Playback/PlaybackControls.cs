/*
 * Bit flags, one per playback control button, combinable with bitwise OR.
 */
using System;

namespace dorraNo.Console.Playback
{
	[Flags]
	public enum PlaybackControls
	{
		None = 0,
		SeekEndBackwards = 0x01,
		SeekBackwards = 0x02,
		PlayBackwards = 0x04,
		Stop = 0x08,
		PlayForwards = 0x10,
		SeekForwards = 0x20,
		SeekEndForwards = 0x40,
		/// <summary>
		/// Union of the seven control bits, equal to 0x7F.
		/// </summary>
		AllControls = SeekEndBackwards | SeekBackwards | PlayBackwards | Stop | PlayForwards | SeekForwards | SeekEndForwards,
	}
}
