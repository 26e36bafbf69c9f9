/*
 * Wraps an ONVIF media service client for one camera and exposes its profiles, video sources,
 * resolutions and stream addresses to COM callers. The constructor builds the SOAP client from the
 * camera's binding, media address and authentication behaviour. Profiles and sources are fetched
 * on first read and cached in dictionaries keyed by token. Profile edits go through
 * MediaProfileInfo objects: SelectBestVideoEncoder and UpdateVideoEncoder push changes to the
 * device and clear that object's options, which SetOptions reloads. buildVideoSources replaces the
 * shared client, so every later call goes through the new one.
 */
using OnvifMedia.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.Runtime.InteropServices;
using OnvifCamera;
using System.Drawing;

namespace OnvifMedia
{
    /// <summary>
    /// Registered for COM with a fixed Guid, so COM callers reach it through IClient; the explicit
    /// IClient members hand them non-generic sequences.
    /// </summary>
    [Guid("ed4f57a6-8891-4b75-b299-6734908e255b")]
    [ComVisible(true), ComDefaultInterface(typeof(IClient))]
    public class Client : IClient
    {
        /// <summary>
        /// Supplies the binding, media service address and authentication behaviour that every
        /// MediaClient here is built from.
        /// </summary>
        Camera camera;

        /// <summary>
        /// Shared by all device calls; created in buildMediaInfo and replaced in buildVideoSources,
        /// so it may stay null if building in buildMediaInfo threw.
        /// </summary>
        private MediaClient mediaClient;

        public List<Profile> mediaProfiles;
        /// <summary>
        /// Cache behind Profiles, keyed by profile token; null until first read, and not rebuilt
        /// after that.
        /// </summary>
        Dictionary<string, MediaProfileInfo> mediaProfilesInfo;
        public VideoEncoderConfiguration[] configss;
        /// <summary>
        /// Resolutions from the last getResolutions call, keyed res0, res1 and so on; rebuilt on
        /// each call.
        /// </summary>
        Dictionary<string, VideoSourceInfo> videoOptions;
        /// <summary>
        /// Cache behind Sources, keyed by video source token.
        /// </summary>
        Dictionary<string, VideoSourceInfo> videoSources;
        /// <summary>
        /// Its being non-null is what marks the video source data as built; see the guard in
        /// buildVideoSources.
        /// </summary>
        Dictionary<string, VideoSourceConfiguration> videoSourceConfigurations;

        public Loging.Writer loger { get; set; }

        /// <summary>
        /// Leaves camera and loger unset, so members that connect or log need the other
        /// constructor.
        /// </summary>
        public Client() { }

        /// <summary>
        /// Builds the media client right away; profiles and sources are only fetched later, when
        /// first read.
        /// </summary>
        public Client(Camera camera_)
        {
            loger = new Loging.Writer("OnvifMedia");
            camera = camera_;
            loger.toFile("Media Address: " + camera.mediaAddr, "103", "", 2);
            buildMediaInfo();
        }

        /// <summary>
        /// Failures are logged and swallowed, so the constructor still returns and later calls fail
        /// on mediaClient instead.
        /// </summary>
        public void buildMediaInfo()
        {
            try
            {
                loger.toFile("Building Media Info", "103", "", 3);

                // Process-wide setting: HTTP requests stop sending an Expect: 100-continue header
                // and waiting for the server's interim reply before the SOAP body.
                ServicePointManager.Expect100Continue = false;
                loger.toFile("Building Media Client", "103", "", 3);

                mediaClient = new MediaClient(camera.clientBinding, camera.mediaAddr);
                // Attaches the camera's authentication behaviour to this endpoint, so it applies
                // to every call made through this client.
                mediaClient.Endpoint.Behaviors.Add(camera.authBehaviour);
            }
            catch (Exception ex)
            {
                loger.toFile("Exception Building Media Info: " + ex.InnerException, "103", "", 2);
            }
        }

        /// <summary>
        /// Replaces the profile cache from the device. The list is reset before the call, so a
        /// failed GetProfiles leaves an empty cache, which Profiles then keeps.
        /// </summary>
        public void buildMediaProfiles()
        {
            mediaProfiles = new List<Profile>();
            try
            {
                Profile[] profiles = mediaClient.GetProfiles();
                mediaProfiles = profiles.ToList();
                loger.toFile("Number of media profiles: " + mediaProfiles.Count, "103", "", 3);
            }
            catch (Exception ex)
            {
                loger.toFile("Error GetProfiles: " + ex.InnerException, "103", "", 2);
            }
            mediaProfilesInfo = new Dictionary<string, MediaProfileInfo>();
            // Runs outside the try, so a repeated profile token makes Add throw to the caller.
            foreach (Profile profile in mediaProfiles)
            {
                mediaProfilesInfo.Add(profile.token, new MediaProfileInfo(profile));
            }
        }

        public void buildVideoSources()
        {
            // Returns at once when the configurations are cached, which lets CreateMediaProfile
            // call this every time without another round trip.
            if (videoSourceConfigurations != null)
            {
                return;
            }

            ServicePointManager.Expect100Continue = false;
            // Builds a new media client each time, replacing the one created by buildMediaInfo,
            // which is let go first. Abort, unlike Close, doesn't throw on a faulted channel.
            if (mediaClient != null)
                mediaClient.Abort();
            mediaClient = new MediaClient(camera.clientBinding, camera.mediaAddr);
            mediaClient.Endpoint.Behaviors.Add(camera.authBehaviour);

            // This method has no try, so device errors reach callers of Sources and
            // CreateMediaProfile.
            VideoSource[] sources = mediaClient.GetVideoSources();
            videoSources = new Dictionary<string, VideoSourceInfo>();

            foreach (VideoSource source in sources)
            {
                // The source token is passed as both of the first two arguments, and the frame
                // rate as 0.
                VideoSourceInfo videoSourceI =new VideoSourceInfo(source.token, source.token, source.Resolution.Width, source.Resolution.Height, 0);
                videoSources.Add(videoSourceI.token, videoSourceI);
                loger.toFile("\tBuilt and added to list: " + videoSourceI.token, "103", "", 3);
            }


            VideoSourceConfiguration[] configuration = mediaClient.GetVideoSourceConfigurations();
            videoSourceConfigurations = new Dictionary<string, VideoSourceConfiguration>();
            foreach (VideoSourceConfiguration configi in configuration)
            {
                videoSourceConfigurations.Add(configi.token, configi);
            }

        }

        /// <summary>
        /// Rebuilds videoOptions from the profile's H.264 options only. A profile without H.264
        /// options throws inside the try and leaves the dictionary empty.
        /// </summary>
        public void buildResolutions(MediaProfileInfo profile_)
        {
            videoOptions = new Dictionary<string, VideoSourceInfo>();

            try
            {
                VideoEncoderConfigurationOptions options = mediaClient.GetVideoEncoderConfigurationOptions(null, profile_.token);
                int i = 0;

                // Keys follow device order: res0 is the first resolution the device lists.
                foreach (VideoResolution resi in options.H264.ResolutionsAvailable)
                {
                    VideoSourceInfo info = new VideoSourceInfo(resi.Width + "x" + resi.Height, "res" + i, resi.Width, resi.Height, profile_.FrameRate);
                    videoOptions.Add("res" + i.ToString(), info);
                    i++;
                }
                // Re-adds the entries widest first into a new dictionary, so Values enumerate in
                // that order while the keys keep their device index. Device order 640x480,
                // 1920x1080, 1280x720 gives res1, res2, res0.
                var videoOptions_ = videoOptions.OrderByDescending(pair => pair.Value.width);
                videoOptions = new Dictionary<string, VideoSourceInfo>();
                foreach (KeyValuePair<string, VideoSourceInfo> vidi in videoOptions_)
                {
                    videoOptions.Add(vidi.Key, vidi.Value);
                }
            }
            catch (Exception ex)
            {
                loger.toFile("Exception building resolutions: " + ex.InnerException, "103", "", 2);
            }
        }

        public List<MediaProfileInfo> buildMediaProfile(string token_)
        {
            return null;
        }
        
        #region IClient Variables        
        /// <summary>
        /// Builds the cache on first read only, so profiles added on the device afterwards are not
        /// seen here.
        /// </summary>
        public IEnumerable<MediaProfileInfo> Profiles 
        { 
            get 
            {
                if (mediaProfilesInfo == null)
                {
                    buildMediaProfiles();
                }

                return mediaProfilesInfo.Values;
            }
        }

        /// <summary>
        /// Same cache as Profiles, returned as a non-generic sequence for COM.
        /// </summary>
        System.Collections.IEnumerable IClient.Profiles
        {
            get 
            {
                if( mediaProfilesInfo == null )
                {
                    buildMediaProfiles();
                }

                return mediaProfilesInfo.Values;
            }
        }

        /// <summary>
        /// Asks the device again on every call; if that fails, the result is empty.
        /// </summary>
        public System.Collections.IEnumerable getResolutions(MediaProfileInfo mediaProfile_)
        {
            buildResolutions(mediaProfile_);
            return videoOptions.Values;
        }

        /// <summary>
        /// Built once, on first read; errors from buildVideoSources propagate out of this getter.
        /// </summary>
        public IEnumerable<VideoSourceInfo> Sources 
        {
            get
            {
                if (videoSources == null)
                {
                    buildVideoSources();
                }

                return videoSources.Values;
            }
        }

        /// <summary>
        /// Same cache as Sources, returned as a non-generic sequence for COM.
        /// </summary>
        System.Collections.IEnumerable IClient.Sources
        {
            get
            {
                if (videoSources == null)
                {
                    buildVideoSources();
                }

                return videoSources.Values;
            }
        }
        #endregion

        /// <summary>
        /// Asks the device for a unicast RTP stream URI for the given profile, carried over RTSP or
        /// over RTSP tunnelled in HTTP.
        /// </summary>
        public Uri GetVideoUrl(MediaProfileInfo profile, StreamingProtocol protocol)
        {
            if (profile == null)
            {
                throw new ArgumentNullException("profile");
            }

            if (!Enum.IsDefined(typeof(StreamingProtocol), protocol))
            {
                throw new ArgumentOutOfRangeException("protocol");
            }

            // Both supported protocols use unicast RTP; only the transport differs.
            StreamSetup setup = new StreamSetup();
            MediaUri uri;

            switch (protocol)
            {
                case StreamingProtocol.HttpTunnelledRtsp:
                    setup.Stream = StreamType.RTPUnicast;
                    setup.Transport = new Transport();
                    setup.Transport.Protocol = TransportProtocol.HTTP;
                    break;

                case StreamingProtocol.Rtsp:
                    setup.Stream = StreamType.RTPUnicast;
                    setup.Transport = new Transport();
                    setup.Transport.Protocol = TransportProtocol.RTSP;
                    break;

                default:
                    throw new ArgumentException(string.Format("{0} is not a valid streaming protocol.", protocol), "protocol");
            }

            uri = mediaClient.GetStreamUri(setup, profile.token);

            // The device returns a string, so a malformed address throws UriFormatException here.
            return new Uri(uri.Uri);
        }

        /// <summary>
        /// Attaches to the profile on the device the compatible encoder configuration that the
        /// comparer ranks first, skipping usedToken_. It mirrors that choice in mediaProfileInfo_
        /// and then adds audio. width and height are used only for the ranking.
        /// </summary>
        public void SelectBestVideoEncoder(MediaProfileInfo mediaProfileInfo_, VideoFormat format, int width, int height, string usedToken_)
        {
            loger.toFile("Selecting best video encoder_ except: " + usedToken_, "103", "", 2);

            Size streamSize = new Size(width, height);

            // Unknown is rejected because it has no VideoEncoding counterpart.
            if (!Enum.IsDefined(typeof(VideoFormat), format) || format == VideoFormat.Unknown)
            {
                throw new ArgumentOutOfRangeException("format");
            }

            VideoEncoding encoding;

            switch (format)
            {
                case VideoFormat.JPEG:
                    encoding = VideoEncoding.JPEG;
                    break;

                case VideoFormat.MPEG4:
                    encoding = VideoEncoding.MPEG4;
                    break;

                case VideoFormat.H264:
                    encoding = VideoEncoding.H264;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("format");
            }

            try
            {
                List<VideoEncoderConfiguration> options = new List<VideoEncoderConfiguration>();
                options.AddRange(mediaClient.GetCompatibleVideoEncoderConfigurations(mediaProfileInfo_.token));
                // The comparer's ordering decides the pick, because the loop below takes the first
                // entry whose token differs from usedToken_.
                options.Sort(new VideoEncoderConfigurationComparer(encoding, streamSize, 75));

                loger.toFile("Number of compatible encoders: " + mediaClient.GetCompatibleVideoEncoderConfigurations(mediaProfileInfo_.token).Length, "103", "", 2);
                loger.toFile("Token to avoid: " + usedToken_, "103", "", 2);

                VideoEncoderConfiguration videoEncoderConfiguration_ = null;

                foreach (VideoEncoderConfiguration optioni in options)
                {
                    loger.toFile("   Available encoder config:  " + optioni.token, "103", "", 2);
                    // A configuration whose token is usedToken_ is passed over even if it ranks
                    // first.
                    if (optioni.token != usedToken_)
                    {
                        loger.toFile("Chosen video encoder config:  " + optioni.token, "103", "", 2);
                        videoEncoderConfiguration_ = optioni;
                        break;
                    }  
                }
                // When every candidate is skipped, videoEncoderConfiguration_ stays null. The
                // dereference then throws, and the profile keeps its encoder, as it does when the
                // device refuses the add.
                mediaClient.AddVideoEncoderConfiguration(mediaProfileInfo_.token, videoEncoderConfiguration_.token);
                // Keeps the local profile in step with what the device was just told.
                mediaProfileInfo_.mediaProfile.VideoEncoderConfiguration = videoEncoderConfiguration_;
                // The options belonged to the previous encoder. Clearing them keeps Quality and
                // SelectBestResolution from using them until SetOptions loads the new ones.
                mediaProfileInfo_.options = null;

                // Audio failures are caught inside setAudioSource and don't undo the encoder
                // change.
                setAudioSource(mediaProfileInfo_.token);
            }
            catch (Exception ex)
            {
                loger.toFile("Exception prefered encoder " + ex.Message, "103", "", 2);
                // Rethrows after logging, so the caller still sees the failure.
                throw;
            }
        }

        /// <summary>
        /// Creates a profile on the device with the given name and token, first deleting any
        /// profile that already holds that token, and links the first video source configuration to
        /// it.
        /// </summary>
        public MediaProfileInfo CreateMediaProfile(string name_, string token_)
        {
            loger.toFile("Creating media profile: " + token_, "103", "", 2);
            buildVideoSources();
            // Takes the first cached configuration; on a device with none, ElementAt throws.
            VideoSourceConfiguration configuration = videoSourceConfigurations.ElementAt(0).Value;
            Profile[] profiles = mediaClient.GetProfiles();
            foreach (Profile profile in profiles)
            {
                if (profile.token == token_)
                {
                    // Deleting first lets CreateProfile reuse the token.
                    mediaClient.DeleteProfile(token_);
                }
            }
            Profile profile_ = mediaClient.CreateProfile(name_, token_);
            mediaClient.AddVideoSourceConfiguration(profile_.token, configuration.token);
            loger.toFile("Created new profile: " + profile_.token, "103", "", 2);
            // The new profile isn't added to the Profiles cache; callers get it only through this
            // return value.
            MediaProfileInfo mediaProfile = new MediaProfileInfo(profile_);
            return mediaProfile;
        }

        /// <summary>
        /// When the device lists an audio source, adds the first compatible audio encoder and audio
        /// source configurations to the profile. Every exception is logged and swallowed, so a
        /// device without audio leaves the profile video-only.
        /// </summary>
        public void setAudioSource(string profileToken)
        {
            try
            {
                AudioSource[] sources = mediaClient.GetAudioSources();
                if (sources.Length > 0)
                {
                    AudioEncoderConfiguration[] encoders = mediaClient.GetCompatibleAudioEncoderConfigurations(profileToken);
                    AudioSourceConfiguration[] configs = mediaClient.GetCompatibleAudioSourceConfigurations(profileToken);
                    // Adds nothing unless both lists are non-empty.
                    if (encoders.Length > 0 && configs.Length > 0)
                    {
                        mediaClient.AddAudioEncoderConfiguration(profileToken, encoders[0].token);
                        mediaClient.AddAudioSourceConfiguration(profileToken, configs[0].token);
                    }

                    loger.toFile("Added audio source and encoder from first profile", "103", "", 2);
                }
            }
            catch (Exception)
            {
                loger.toFile("This device does not support audio", "103", "", 2);
            }
        }

        /// <summary>
        /// Loads the options for the profile's current encoder, which Quality and
        /// SelectBestResolution read. The profile must already have an encoder configuration.
        /// </summary>
        public void SetOptions(MediaProfileInfo mediaProfile_)
        {
            mediaProfile_.options = mediaClient.GetVideoEncoderConfigurationOptions(
                    mediaProfile_.mediaProfile.VideoEncoderConfiguration.token,
                    mediaProfile_.token);
        }

        /// <summary>
        /// Sends the profile's local encoder configuration, as changed through the MediaProfileInfo
        /// setters, to the device; a profile without one is skipped.
        /// </summary>
        public void UpdateVideoEncoder(MediaProfileInfo mediaProfile_)
        {
            if (mediaProfile_.mediaProfile.VideoEncoderConfiguration == null)
            {
                return;
            }

            // The true is ONVIF's ForcePersistence flag, asking the device to keep the change
            // across reboots.
            mediaClient.SetVideoEncoderConfiguration(mediaProfile_.mediaProfile.VideoEncoderConfiguration, true);
            // Cleared as in SelectBestVideoEncoder, so SetOptions must run before the ranges are
            // used again.
            mediaProfile_.options = null;
        }

        string IClient.GetProfileVideoUrl(MediaProfileInfo profile, StreamingProtocol protocol)
        {
            return GetVideoUrl(profile, protocol).ToString();
        }

        /// <summary>
        /// Links the PTZ configuration of the given node to the profile on the device.
        /// </summary>
        public void setPTZConfig(MediaProfileInfo mediaProfile_, OnvifPTZ.NodeInfo node_)
        {
                mediaClient.AddPTZConfiguration(mediaProfile_.token, node_.config.token);
        }

        /// <summary>
        /// Applies one severity to this client's logger and to each cached profile and video entry.
        /// Caches not yet built are skipped, and entries built later keep their own default.
        /// </summary>
        public void setLogSeverity(int severity_)
        {
            loger.severity = severity_;
            if (mediaProfilesInfo != null)
            {
                foreach (KeyValuePair<string, MediaProfileInfo> kv in mediaProfilesInfo)
                {
                    kv.Value.loger.severity = severity_;
                }
            }
            if (videoOptions != null)
            {
                foreach (KeyValuePair<string, VideoSourceInfo> kv in videoOptions)
                {
                    kv.Value.loger.severity = severity_;
                }
            }
            if (videoSources != null)
            {
                foreach (KeyValuePair<string, VideoSourceInfo> kv in videoSources)
                {
                    kv.Value.loger.severity = severity_;
                }
            }

        }
    }
}
