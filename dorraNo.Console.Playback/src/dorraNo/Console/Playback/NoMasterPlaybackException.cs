/*
 * Exception thrown when a synchronised playback needs a master and none is set.
 */
using System;

namespace dorraNo.Console.Playback
{
	public class NoMasterPlaybackException : PlaybackException
	{
		public NoMasterPlaybackException()
			: base("No master object has been set.")
		{
		}
	}
}
