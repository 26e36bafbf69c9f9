/*
 * Exception meaning the remote playback session is no longer valid.
 */
using System;

namespace dorraNo.Console.Playback
{
	public class RemoteSessionExpiredException : PlaybackException
	{
		public RemoteSessionExpiredException()
			: base("The remote playback session has expired.")
		{
		}
	}
}
