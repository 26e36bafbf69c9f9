/*
 * Dual COM interface for one media profile: the name and both tokens are read-only, while format,
 * quality, frame rate and resolution can be set from COM.
 */
using System.Runtime.InteropServices;

namespace OnvifMedia
{
    /// <summary>
    /// COM interface of MediaProfileInfo.
    /// </summary>
    [Guid("67885895-1646-4583-8e74-dcd59e520f72")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IMediaProfileInfo
    {
        string name { get; }

        string token { get; }

        string VideoEncoderConfigurationToken { get; }

        VideoFormat VideoFormat { get; set; }

        float Quality { get; set; }

        int FrameRate { get; set; }

        void SetResolution(int width, int height);

        void SelectBestResolution(int width, int height);
    }
}
