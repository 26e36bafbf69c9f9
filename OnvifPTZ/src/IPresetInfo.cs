/*
 * Exposes a preset's read-only name, token and stored pan, tilt and zoom values to COM clients,
 * plus a call that moves the camera to it.
 */
using System.Runtime.InteropServices;

namespace OnvifPTZ
{
    /// <summary>
    /// COM interface of PresetInfo.
    /// </summary>
    [Guid("5e4c29a3-1676-469b-8c48-be42b7938a6d")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IPresetInfo
    {
        string Name { get; }

        string Token { get; }

        float PanTilt_x { get; }

        float PanTilt_y { get; }

        float Zoom_x { get; }

        void moveToPreset();
    }
}
