/*
 * Declares the COM-visible connection-state enum and the late-bound camera interface that script
 * or COM callers use to read device identity and status, supply credentials, and obtain media, PTZ
 * and events clients.
 */
using OnvifMedia;
using OnvifPTZ;
using System.Runtime.InteropServices;

namespace OnvifCamera
{
    /// <summary>
    /// The fixed Guid keeps the enum's identity in the exported type library stable across
    /// rebuilds.
    /// </summary>
    [Guid("1439d1ea-8249-41e8-b5d1-90fa626443c5")]
    [ComVisible(true)]
    public enum CameraStatus
    {
        AuthenticationRequired,
        Connected
    }

    /// <summary>
    /// This interface is IDispatch-only, so callers bind to members by DispId; changing or reusing
    /// a number here sends existing callers to a different member.
    /// </summary>
    [Guid("72239ed8-e66c-4fd7-8cb3-83b0868c372c")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface ICamera
    {
        [DispIdAttribute(1)]
        string status { get; }

        [DispIdAttribute(2)]
        string hardwareId { get; }

        [DispIdAttribute(3)]
        bool passwordProtected { get; }

        [DispIdAttribute(4)]
        string model { get; set; }

        [DispIdAttribute(5)]
        string gethostname();

        [DispIdAttribute(6)]
        bool setInformation();

        [DispIdAttribute(8)]
        string name { get; }

        [DispIdAttribute(9)]
        string hardware { get; }

        /// <summary>
        /// cameraStatus gives the connection state as the enum, while status at DispId 1 returns it
        /// as a string.
        /// </summary>
        [DispIdAttribute(10)]
        CameraStatus cameraStatus { get; }

        [DispIdAttribute(11)]
        bool SetAuthentication(string username, string password);

        [DispIdAttribute(12)]
        int Port { get; }

        [DispIdAttribute(13)]
        OnvifMedia.Client CreateMediaClient();

        [DispIdAttribute(14)]
        void setServices();

        [DispIdAttribute(15)]
        void setCapabilities();

        [DispIdAttribute(16)]
        string Username { get; }

        [DispIdAttribute(17)]
        string Address { get; }

        [DispIdAttribute(18)]
        OnvifPTZ.Client createPTZClient(MediaProfileInfo mediaProfile_);

        [DispIdAttribute(19)]
        string PTZXAddr { get; }

        [DispIdAttribute(20)]
        string manufacturer { get; }

        [DispIdAttribute(21)]
        void setLogSeverity(int severity_);

        [DispIdAttribute(22)]
        OnvifEvents.Client CreateEventsClient();
       
    }
}
