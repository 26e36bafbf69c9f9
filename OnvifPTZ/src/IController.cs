/*
 * Declares the dual COM interface of Controller: refresh its configuration, send a pan/tilt/zoom
 * move of a given Move kind at a speed, and log the current position.
 */
using System.Runtime.InteropServices;

namespace OnvifPTZ
{
    /// <summary>
    /// COM interface of Controller.
    /// </summary>
    [Guid("aa44b0b7-1b10-4437-98e7-9cacff19a85c")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IController
    {
        void updateConfig();

        void PanTiltZoom(float x, float y, float zoom_, float speed_, Move type);

        void logCurrentPosition();
    }
}
