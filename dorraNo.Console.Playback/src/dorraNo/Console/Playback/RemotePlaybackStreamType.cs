/*
 * Encodings available for a remote playback stream.
 */
namespace dorraNo.Console.Playback
{
	public enum RemotePlaybackStreamType
	{
		iPeg = 0,
		Jpeg,
		H264,
	}
}
