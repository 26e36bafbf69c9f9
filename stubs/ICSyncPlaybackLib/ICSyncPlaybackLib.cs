// Stand-in for the ICSyncPlaybackLib COM type library: the tracker that keeps synchronised image
// sources in step. The sources themselves do the tracking, so the tracker holds nothing here.
namespace ICSyncPlaybackLib
{
    public interface PlaybackTracker
    {
    }

    public class PlaybackTrackerClass : PlaybackTracker
    {
    }

    /// <summary>
    /// Implemented by an image source that can follow a tracker.
    /// </summary>
    public interface ISyncPlaybackClient
    {
        void SetSyncMaster(PlaybackTracker tracker);

        void SetSyncSlave(PlaybackTracker tracker);
    }
}
