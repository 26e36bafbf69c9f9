// Stand-in for an ONVIF camera: the device, media and PTZ services the project's clients call,
// with its profiles, configurations, presets and position kept in memory, so that a call changes
// what later calls return. It moves nothing and streams nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using OnvifCamera.OnvifDeviceManager;
using OnvifMedia.Media;
using OnvifPTZ.PTZ;

namespace OnvifDevice
{
    public class Device
    {
        private const string Tds = "http://www.onvif.org/ver10/device/wsdl";
        private const string Trt = "http://www.onvif.org/ver10/media/wsdl";
        private const string Tptz = "http://www.onvif.org/ver20/ptz/wsdl";
        private const string Tt = " xmlns=\"http://www.onvif.org/ver10/schema\"";
        private const string PositionSpace = "http://www.onvif.org/ver10/tptz/PanTiltSpaces/PositionGenericSpace";
        private const string TranslationSpace = "http://www.onvif.org/ver10/tptz/PanTiltSpaces/TranslationGenericSpace";

        private readonly Soap soap;
        private readonly string root;
        private readonly object state = new object();
        private readonly List<Profile> profiles = new List<Profile>();
        private readonly Dictionary<string, string> profilePTZ = new Dictionary<string, string>();
        private readonly List<VideoEncoderConfiguration> encoders = new List<VideoEncoderConfiguration>();
        private readonly VideoSourceConfiguration sourceConfiguration;
        private readonly List<PTZConfiguration> ptzConfigurations = new List<PTZConfiguration>();
        private readonly List<PTZPreset> presets = new List<PTZPreset>();
        private PTZVector position = Vector(0, 0, 0);
        private int lastToken;

        /// <summary>
        /// Without services the device answers GetServices with a fault, as older devices do.
        /// </summary>
        public bool ListsServices = true;
        /// <summary>
        /// Whether the PTZ service offers image flip and reverse.
        /// </summary>
        public bool FlipAndReverse = true;

        public Device(int port, string user, string password)
        {
            root = "http://127.0.0.1:" + port + "/onvif/";
            soap = new Soap(port, user, password, Handle);
            sourceConfiguration = new VideoSourceConfiguration
            {
                token = "VideoSourceConfig_1", Name = "Source", UseCount = 2, SourceToken = "VideoSource_1",
                Bounds = new IntRectangle { width = 1920, height = 1080 }
            };
            encoders.Add(Encoder("VideoEncoder_1", VideoEncoding.H264, 1920, 1080));
            encoders.Add(Encoder("VideoEncoder_2", VideoEncoding.H264, 1280, 720));
            encoders.Add(Encoder("VideoEncoder_3", VideoEncoding.JPEG, 640, 480));
            profiles.Add(new Profile { token = "Profile_1", Name = "Main", VideoSourceConfiguration = sourceConfiguration, VideoEncoderConfiguration = encoders[0] });
            profiles.Add(new Profile { token = "Profile_2", Name = "Sub", VideoSourceConfiguration = sourceConfiguration, VideoEncoderConfiguration = encoders[1] });
            ptzConfigurations.Add(new PTZConfiguration { token = "PTZConfig_1", Name = "PTZ", UseCount = 1, NodeToken = "PTZNode_1" });
            profilePTZ["Profile_1"] = "PTZConfig_1";
        }

        public void Start()
        {
            soap.Start();
        }

        public void Stop()
        {
            soap.Stop();
        }

        /// <summary>
        /// Where the camera's pan, tilt and zoom stand now.
        /// </summary>
        public PTZVector Position
        {
            get { lock (state) return Vector(position.PanTilt.x, position.PanTilt.y, position.Zoom.x); }
        }

        public List<PTZPreset> Presets
        {
            get { lock (state) return new List<PTZPreset>(presets); }
        }

        /// <summary>
        /// The speed that the last move asked for.
        /// </summary>
        public PTZSpeed Speed { get; private set; }

        public PTZConfiguration PTZConfiguration
        {
            get { lock (state) return ptzConfigurations[0]; }
        }

        private static VideoEncoderConfiguration Encoder(string token, VideoEncoding encoding, int width, int height)
        {
            return new VideoEncoderConfiguration
            {
                token = token, Name = token, UseCount = 1, Encoding = encoding, Quality = 5,
                Resolution = new VideoResolution { Width = width, Height = height },
                RateControl = new VideoRateControl { FrameRateLimit = 25, EncodingInterval = 1, BitrateLimit = 4096 },
                Multicast = new MulticastConfiguration { Address = new IPAddress { Type = IPType.IPv4, IPv4Address = "0.0.0.0" } },
                SessionTimeout = "PT60S"
            };
        }

        /// <summary>
        /// An encoder configuration as a device writes it, with the H264 element that the proxy
        /// type leaves out.
        /// </summary>
        private static string EncoderElements(string xml)
        {
            return xml.Replace("<Multicast", "<H264" + Tt + "><GovLength>25</GovLength><H264Profile>Main</H264Profile></H264><Multicast");
        }

        private static PTZVector Vector(float x, float y, float zoom)
        {
            return new PTZVector
            {
                PanTilt = new Vector2D { x = x, y = y, space = PositionSpace },
                Zoom = new Vector1D { x = zoom, space = PositionSpace }
            };
        }

        private static VideoResolution[] Resolutions(params int[] sizes)
        {
            VideoResolution[] resolutions = new VideoResolution[sizes.Length / 2];
            for (int i = 0; i < resolutions.Length; i++)
                resolutions[i] = new VideoResolution { Width = sizes[2 * i], Height = sizes[2 * i + 1] };
            return resolutions;
        }

        private Profile FindProfile(string token)
        {
            Profile profile = profiles.FirstOrDefault(p => p.token == token);
            if (profile == null)
                throw new SoapFault("ter:NoProfile", "No profile " + token);
            return profile;
        }

        private T Find<T>(IEnumerable<T> items, Func<T, bool> match, string what)
        {
            T item = items.FirstOrDefault(match);
            if (item == null)
                throw new SoapFault("ter:NoConfig", "No " + what);
            return item;
        }

        /// <summary>
        /// PTZ operations need a profile holding a PTZ configuration.
        /// </summary>
        private void CheckPTZProfile(Request request)
        {
            if (!profilePTZ.ContainsKey(FindProfile(request.Text("ProfileToken")).token))
                throw new SoapFault("ter:NoPTZProfile", "The profile has no PTZ configuration.");
        }

        /// <summary>
        /// A move's vectors are in the space the move takes, or in none, which means that space.
        /// </summary>
        private static void CheckSpace(PTZVector vector, string space)
        {
            foreach (string given in new[] { vector.PanTilt.space, vector.Zoom == null ? null : vector.Zoom.space })
            {
                if (given != null && given != space)
                    throw new SoapFault("ter:SpaceNotSupported", given + " is not supported here.");
            }
        }

        private static float Clamp(float value, float min, float max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        private string Handle(Request request, StringBuilder reply)
        {
            lock (state)
            {
                switch (request.Body.NamespaceURI)
                {
                    case Tds:
                        HandleDevice(request, reply);
                        return Tds;
                    case Trt:
                        HandleMedia(request, reply);
                        return Trt;
                    case Tptz:
                        HandlePTZ(request, reply);
                        return Tptz;
                }
                throw new SoapFault("ter:ActionNotSupported", "Unknown service " + request.Body.NamespaceURI);
            }
        }

        private void HandleDevice(Request request, StringBuilder reply)
        {
            switch (request.Operation)
            {
                case "GetDeviceInformation":
                    reply.Append("<Manufacturer>dorraNo</Manufacturer><Model>Stand-in camera</Model><FirmwareVersion>1.0</FirmwareVersion>"
                        + "<SerialNumber>SC-0001</SerialNumber><HardwareId>SC1</HardwareId>");
                    break;
                case "GetHostname":
                    reply.Append(Soap.Element("HostnameInformation", Tds, new HostnameInformation { Name = "standin-camera" }));
                    break;
                case "GetServices":
                    if (!ListsServices)
                        throw new SoapFault("ter:ActionNotSupported", "GetServices is not supported.");
                    reply.Append(Soap.Element("Service", Tds, new Service { Namespace = Tds, XAddr = root + "device_service" }));
                    reply.Append(Soap.Element("Service", Tds, new Service { Namespace = Trt, XAddr = root + "media" }));
                    reply.Append(Soap.Element("Service", Tds, new Service { Namespace = Tptz, XAddr = root + "ptz" }));
                    break;
                case "GetCapabilities":
                    // With the capabilities of services that the proxy type leaves out, and that
                    // this stand-in does not serve, where the schema puts them.
                    reply.Append(Soap.Element("Capabilities", Tds, new OnvifCamera.OnvifDeviceManager.Capabilities
                    {
                        Device = new ServiceCapabilities { XAddr = root + "device_service" },
                        Media = new ServiceCapabilities { XAddr = root + "media" },
                        PTZ = new ServiceCapabilities { XAddr = root + "ptz" }
                    }).Replace("<Device", "<Analytics" + Tt + "><XAddr>" + root + "analytics</XAddr><RuleSupport>false</RuleSupport>"
                        + "<AnalyticsModuleSupport>false</AnalyticsModuleSupport></Analytics><Device")
                    .Replace("<Media", "<Events" + Tt + "><XAddr>" + root + "events</XAddr><WSSubscriptionPolicySupport>false</WSSubscriptionPolicySupport>"
                        + "<WSPullPointSupport>true</WSPullPointSupport><WSPausableSubscriptionManagerInterfaceSupport>false"
                        + "</WSPausableSubscriptionManagerInterfaceSupport></Events><Imaging" + Tt + "><XAddr>" + root + "imaging</XAddr></Imaging><Media"));
                    break;
                default:
                    throw new SoapFault("ter:ActionNotSupported", request.Operation + " is not supported.");
            }
        }

        private void HandleMedia(Request request, StringBuilder reply)
        {
            switch (request.Operation)
            {
                case "GetProfiles":
                    // Each profile carries an audio source configuration, which the proxy type leaves out.
                    foreach (Profile profile in profiles)
                        reply.Append(EncoderElements(Soap.Element("Profiles", Trt, profile).Replace("<VideoEncoderConfiguration",
                            "<AudioSourceConfiguration token=\"AudioSourceConfig_1\"" + Tt + "><Name>Audio</Name><UseCount>1</UseCount>"
                            + "<SourceToken>AudioSource_1</SourceToken></AudioSourceConfiguration><VideoEncoderConfiguration")));
                    break;
                case "GetVideoSources":
                    reply.Append(Soap.Element("VideoSources", Trt, new VideoSource
                    {
                        token = "VideoSource_1", Framerate = 25, Resolution = new VideoResolution { Width = 1920, Height = 1080 }
                    }));
                    break;
                case "GetVideoSourceConfigurations":
                    reply.Append(Soap.Element("Configurations", Trt, sourceConfiguration));
                    break;
                case "GetVideoEncoderConfigurationOptions":
                    reply.Append(Soap.Element("Options", Trt, new VideoEncoderConfigurationOptions
                    {
                        QualityRange = new IntRange { Min = 0, Max = 10 },
                        JPEG = new JpegOptions { ResolutionsAvailable = Resolutions(1280, 720, 640, 480) },
                        H264 = new H264Options { ResolutionsAvailable = Resolutions(640, 480, 1920, 1080, 1280, 1024, 1280, 720) }
                    }));
                    break;
                case "GetStreamUri":
                    Profile streamed = FindProfile(request.Text("ProfileToken"));
                    StreamSetup setup = request.Read<StreamSetup>("StreamSetup");
                    string uri = setup.Transport.Protocol == TransportProtocol.HTTP
                        ? root.Replace("/onvif/", "/rtsp-over-http/") + streamed.token
                        : "rtsp" + root.Substring(4).Replace("/onvif/", "/") + streamed.token;
                    reply.Append(Soap.Element("MediaUri", Trt, new MediaUri { Uri = uri }));
                    break;
                case "GetCompatibleVideoEncoderConfigurations":
                    FindProfile(request.Text("ProfileToken"));
                    foreach (VideoEncoderConfiguration encoder in encoders)
                        reply.Append(EncoderElements(Soap.Element("Configurations", Trt, encoder)));
                    break;
                case "AddVideoEncoderConfiguration":
                    FindProfile(request.Text("ProfileToken")).VideoEncoderConfiguration =
                        Find(encoders, e => e.token == request.Text("ConfigurationToken"), "encoder configuration");
                    break;
                case "AddVideoSourceConfiguration":
                    if (request.Text("ConfigurationToken") != sourceConfiguration.token)
                        throw new SoapFault("ter:NoConfig", "No source configuration");
                    FindProfile(request.Text("ProfileToken")).VideoSourceConfiguration = sourceConfiguration;
                    break;
                case "SetVideoEncoderConfiguration":
                    VideoEncoderConfiguration changed = request.Read<VideoEncoderConfiguration>("Configuration");
                    int index = encoders.IndexOf(Find(encoders, e => e.token == changed.token, "encoder configuration"));
                    encoders[index] = changed;
                    foreach (Profile profile in profiles.Where(p => p.VideoEncoderConfiguration != null && p.VideoEncoderConfiguration.token == changed.token))
                        profile.VideoEncoderConfiguration = changed;
                    break;
                case "CreateProfile":
                    string token = request.Text("Token") ?? "Profile_" + (++lastToken + 100);
                    if (profiles.Any(p => p.token == token))
                        throw new SoapFault("ter:ProfileExists", "The profile " + token + " exists.");
                    Profile created = new Profile { token = token, Name = request.Text("Name") };
                    profiles.Add(created);
                    reply.Append(Soap.Element("Profile", Trt, created));
                    break;
                case "DeleteProfile":
                    profiles.Remove(FindProfile(request.Text("ProfileToken")));
                    profilePTZ.Remove(request.Text("ProfileToken"));
                    break;
                case "GetAudioSources":
                    reply.Append(Soap.Element("AudioSources", Trt, new AudioSource { token = "AudioSource_1" }));
                    break;
                case "GetCompatibleAudioEncoderConfigurations":
                    FindProfile(request.Text("ProfileToken"));
                    reply.Append(Soap.Element("Configurations", Trt, new AudioEncoderConfiguration { token = "AudioEncoder_1" }));
                    break;
                case "GetCompatibleAudioSourceConfigurations":
                    FindProfile(request.Text("ProfileToken"));
                    reply.Append(Soap.Element("Configurations", Trt, new AudioSourceConfiguration { token = "AudioSourceConfig_1" }));
                    break;
                case "AddAudioEncoderConfiguration":
                case "AddAudioSourceConfiguration":
                    FindProfile(request.Text("ProfileToken"));
                    break;
                case "AddPTZConfiguration":
                    string profileToken = FindProfile(request.Text("ProfileToken")).token;
                    profilePTZ[profileToken] = Find(ptzConfigurations, c => c.token == request.Text("ConfigurationToken"), "PTZ configuration").token;
                    break;
                default:
                    throw new SoapFault("ter:ActionNotSupported", request.Operation + " is not supported.");
            }
        }

        private void HandlePTZ(Request request, StringBuilder reply)
        {
            switch (request.Operation)
            {
                case "GetServiceCapabilities":
                    reply.Append(Soap.Element("Capabilities", Tptz, new OnvifPTZ.PTZ.Capabilities { EFlip = FlipAndReverse, Reverse = FlipAndReverse }));
                    break;
                case "GetConfigurations":
                    foreach (PTZConfiguration configuration in ptzConfigurations)
                        reply.Append(Soap.Element("PTZConfiguration", Tptz, configuration));
                    break;
                case "SetConfiguration":
                    PTZConfiguration changed = request.Read<PTZConfiguration>("PTZConfiguration");
                    int index = ptzConfigurations.IndexOf(Find(ptzConfigurations, c => c.token == changed.token, "PTZ configuration"));
                    if (!FlipAndReverse && changed.Extension != null)
                        throw new SoapFault("ter:ConfigModify", "Flip and reverse are not supported.");
                    ptzConfigurations[index] = changed;
                    break;
                case "GetConfigurationOptions":
                    Find(ptzConfigurations, c => c.token == request.Text("ConfigurationToken"), "PTZ configuration");
                    FloatRange whole = new FloatRange { Min = -1, Max = 1 };
                    reply.Append(Soap.Element("PTZConfigurationOptions", Tptz, new PTZConfigurationOptions
                    {
                        Spaces = new PTZSpaces
                        {
                            AbsolutePanTiltPositionSpace = new[] { new Space2DDescription { URI = PositionSpace, XRange = whole, YRange = whole } },
                            AbsoluteZoomPositionSpace = new[] { new Space1DDescription { URI = PositionSpace, XRange = new FloatRange { Min = 0, Max = 1 } } },
                            RelativePanTiltTranslationSpace = new[] { new Space2DDescription { URI = TranslationSpace, XRange = whole, YRange = whole } },
                            RelativeZoomTranslationSpace = new[] { new Space1DDescription { URI = TranslationSpace, XRange = whole } }
                        }
                    }));
                    break;
                case "GetNodes":
                    reply.Append(Soap.Element("PTZNode", Tptz, new PTZNode { token = "PTZNode_1", Name = "Dome" }));
                    break;
                case "GetPresets":
                    CheckPTZProfile(request);
                    foreach (PTZPreset preset in presets)
                        reply.Append(Soap.Element("Preset", Tptz, preset));
                    break;
                case "SetPreset":
                    CheckPTZProfile(request);
                    string token = request.Text("PresetToken");
                    PTZPreset set = token == null ? null : Find(presets, p => p.token == token, "preset");
                    if (set == null)
                    {
                        // A new preset takes the lowest free slot, and presets are listed by slot.
                        int slot = 1;
                        while (presets.Any(p => p.token == "Preset_" + slot))
                            slot++;
                        set = new PTZPreset { token = "Preset_" + slot };
                        presets.Insert(slot - 1, set);
                    }
                    set.Name = request.Text("PresetName");
                    set.PTZPosition = Position;
                    reply.Append("<PresetToken>" + set.token + "</PresetToken>");
                    break;
                case "RemovePreset":
                    CheckPTZProfile(request);
                    presets.Remove(Find(presets, p => p.token == request.Text("PresetToken"), "preset"));
                    break;
                case "GotoPreset":
                    CheckPTZProfile(request);
                    PTZVector target = Find(presets, p => p.token == request.Text("PresetToken"), "preset").PTZPosition;
                    position = Vector(target.PanTilt.x, target.PanTilt.y, target.Zoom.x);
                    break;
                case "GotoHomePosition":
                    CheckPTZProfile(request);
                    position = Vector(0, 0, 0);
                    break;
                case "GetStatus":
                    CheckPTZProfile(request);
                    reply.Append(Soap.Element("PTZStatus", Tptz, new PTZStatus { Position = Position, UtcTime = DateTime.UtcNow }));
                    break;
                case "AbsoluteMove":
                    CheckPTZProfile(request);
                    PTZVector to = request.Read<PTZVector>("Position");
                    CheckSpace(to, PositionSpace);
                    Speed = request.Read<PTZSpeed>("Speed");
                    position = Vector(Clamp(to.PanTilt.x, -1, 1), Clamp(to.PanTilt.y, -1, 1), to.Zoom == null ? position.Zoom.x : Clamp(to.Zoom.x, 0, 1));
                    break;
                case "RelativeMove":
                    CheckPTZProfile(request);
                    PTZVector by = request.Read<PTZVector>("Translation");
                    CheckSpace(by, TranslationSpace);
                    Speed = request.Read<PTZSpeed>("Speed");
                    position = Vector(Clamp(position.PanTilt.x + by.PanTilt.x, -1, 1), Clamp(position.PanTilt.y + by.PanTilt.y, -1, 1),
                        Clamp(position.Zoom.x + (by.Zoom == null ? 0 : by.Zoom.x), 0, 1));
                    break;
                default:
                    throw new SoapFault("ter:ActionNotSupported", request.Operation + " is not supported.");
            }
        }
    }
}
