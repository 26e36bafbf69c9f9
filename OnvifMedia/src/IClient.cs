/*
 * Dual COM interface of the media client: COM callers can bind late by name or early through the
 * vtable, and Profiles and Sources are untyped enumerables that COM can iterate.
 */
using System.Runtime.InteropServices;

namespace OnvifMedia
{
    /// <summary>
    /// COM interface of OnvifMedia.Client.
    /// </summary>
    [Guid("2ba63d0d-204c-4983-951d-42f725df2576")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IClient
    {
        /// <summary>
        /// For a dual interface the member order fixes the vtable layout, so reordering breaks
        /// compiled callers.
        /// </summary>
        System.Collections.IEnumerable Profiles { get; }

        System.Collections.IEnumerable Sources { get; }

        System.Collections.IEnumerable getResolutions(MediaProfileInfo mediaProfile_);

        string GetProfileVideoUrl(MediaProfileInfo profile, StreamingProtocol protocol);

        MediaProfileInfo CreateMediaProfile(string name_, string token_);

        void SelectBestVideoEncoder(MediaProfileInfo mediaProfileInfo_, VideoFormat format, int width, int height, string usedToken_);

        void SetOptions(MediaProfileInfo mediaProfile_);

        void UpdateVideoEncoder(MediaProfileInfo mediaProfile_);

        void setPTZConfig(MediaProfileInfo mediaProfile_, OnvifPTZ.NodeInfo node_);

        void setLogSeverity(int severity_);
    }
}
