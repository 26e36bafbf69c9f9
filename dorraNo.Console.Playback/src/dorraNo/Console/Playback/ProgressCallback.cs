/*
 * Callback signature that reports a progress value with status text and returns a bool.
 */
namespace dorraNo.Console.Playback
{
	public delegate bool ProgressCallback(int progress, string status);
}
