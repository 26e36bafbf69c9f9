using System.Runtime.InteropServices;

namespace OnvifMedia
{
    /// <summary>
    /// How a stream URL is to be reached: RTSP tunnelled over HTTP, or plain RTSP.
    /// </summary>
    [Guid("34231443-7bf9-4f17-b568-6304fe5c6643")]
    [ComVisible(true)]
    public enum StreamingProtocol
    {
        HttpTunnelledRtsp,
        Rtsp
    }
}
