/*
 * Lists the video encodings exposed to COM; Unknown is first, so it is the zero default value.
 */
using System.Runtime.InteropServices;

namespace OnvifMedia
{
    [Guid("1f29b054-acca-43ef-9b12-381b942fbf57")]
    [ComVisible(true)]
    public enum VideoFormat
    {
        Unknown,
        JPEG,
        MPEG4,
        H264
    }
}
