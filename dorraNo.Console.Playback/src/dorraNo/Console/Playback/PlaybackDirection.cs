/*
 * Direction used for playing, seeking and end checks.
 */
namespace dorraNo.Console.Playback
{
	public enum PlaybackDirection
	{
		Forward = 0,
		Backward = 1,
	}
}
