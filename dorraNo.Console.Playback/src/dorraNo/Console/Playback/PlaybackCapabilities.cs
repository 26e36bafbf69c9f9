/*
 * Bit flags describing what a playback object supports; each value is a distinct bit, so flags can
 * be combined with bitwise OR.
 */
using System;

namespace dorraNo.Console.Playback
{
	[Flags]
	public enum PlaybackCapabilities
	{
		None = 0,
		DirectRender = 1,
		Enhancement = 2,
		Looping = 4,
		Audio = 8,
		Zooming = 16,
		VideoSequencing = 32,
		VideoGeneration = 64,
		TimelineImageOnly = 128,
		HighFrameRate = 256,
		Synchronised = 512,
		MotionOnly = 1024,
		LimitedControls = 2048,
		RealTimeH264Stream = 4096,
		TimelineTripwireCrosses = 8192,
	}
}
