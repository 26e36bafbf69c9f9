/*
 * Formats a caller can ask for when requesting image data as bytes.
 */
namespace dorraNo.Console.Playback
{
	public enum ImageFormat
	{
		PackedDIB = 0,
		Bitmap = 1,
		JPEG = 2,
		H264 = 3,
		Raw = 4,
	}
}
