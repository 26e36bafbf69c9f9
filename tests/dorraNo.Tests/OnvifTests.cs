/*
 * Tests the ONVIF camera, media and PTZ clients against an in-process OnvifDevice.Device that
 * listens on a local port with the credentials admin and secret. Each test instance takes its own
 * port, starts the device in its constructor and stops it in Dispose; Connect and Ptz open a
 * Camera and a PTZ client on Profile_1. Network tests act through the clients and then inspect the
 * device's own state (Position, Speed, Presets, PTZConfiguration). Changes reported through events
 * are polled with Eventually. Other tests build MediaProfileInfo objects directly to check
 * resolution choice, quality scaling and encoder ordering without a device.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using OnvifCamera;
using OnvifMedia;
using OnvifMedia.Media;
using OnvifPTZ;
using OnvifPTZ.PTZ;
using Xunit;

namespace dorraNo.Tests
{
    public class OnvifTests : IDisposable
    {
        // A port a test: a stopped listener's port is not taken again at once.
        private static int lastPort = 18200;
        /// <summary>
        /// The counter is incremented before use, so the first instance gets 18201 and each later
        /// one gets the next number. Interlocked keeps ports distinct even if instances are built
        /// concurrently.
        /// </summary>
        private readonly int Port = Interlocked.Increment(ref lastPort);
        private readonly OnvifDevice.Device device;

        public OnvifTests()
        {
            device = new OnvifDevice.Device(Port, "admin", "secret");
            device.Start();
        }

        public void Dispose()
        {
            device.Stop();
        }

        private Camera Connect()
        {
            return new OnvifCamera.Client().CustomConnect("127.0.0.1:" + Port, "admin", "secret");
        }

        private static void Eventually(Func<bool> condition)
        {
            // Checks up to 50 times, 100 ms apart (about five seconds), then asserts one final
            // check. A condition that becomes true during the last sleep therefore still passes.
            for (int i = 0; i < 50 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        [Fact]
        public void ConnectsWithCredentialsAndReadsTheDevice()
        {
            // A wrong password leaves the camera in AuthenticationRequired, and so does
            // constructing one with null credentials.
            Camera camera = new OnvifCamera.Client { address = "127.0.0.1:" + Port, username = "admin", password = "wrong" }.Connect();
            Assert.Equal(CameraStatus.AuthenticationRequired, camera.cameraStatus);
            Assert.Equal(CameraStatus.AuthenticationRequired, new Camera("127.0.0.1:" + Port, null, null).cameraStatus);

            // SetAuthentication retries on the same Camera object. It returns true and moves the
            // status to Connected, after which the device's identity and service addresses are
            // read.
            Assert.True(camera.SetAuthentication("admin", "secret"));
            Assert.Equal(CameraStatus.Connected, camera.cameraStatus);
            Assert.Equal("dorraNo", camera.manufacturer);
            Assert.Equal("SC1", camera.hardwareId);
            Assert.Equal("standin-camera", camera.gethostname());
            Assert.Equal("http://127.0.0.1:" + Port + "/onvif/media", camera.mediaAddr.Uri.ToString());
            Assert.Equal("http://127.0.0.1:" + Port + "/onvif/ptz", camera.PTZXAddr);

            // A device that lists no services is read through its capabilities.
            device.ListsServices = false;
            // A fresh connection after the switch must reach the same PTZ and media addresses by
            // the capabilities route.
            Camera older = Connect();
            Assert.Equal("http://127.0.0.1:" + Port + "/onvif/ptz", older.PTZXAddr);
            Assert.Equal("http://127.0.0.1:" + Port + "/onvif/media", older.mediaAddr.Uri.ToString());
        }

        [Fact]
        public void ListsProfilesSourcesResolutionsAndStreamUrls()
        {
            OnvifMedia.Client media = Connect().CreateMediaClient();
            // Tokens are sorted before comparing, so the test does not depend on the order the
            // device returns profiles in.
            Assert.Equal(new[] { "Profile_1", "Profile_2" }, media.Profiles.Select(p => p.token).OrderBy(t => t));
            Assert.Equal("VideoSource_1", media.Sources.Single().token);

            MediaProfileInfo main = media.Profiles.First(p => p.token == "Profile_1");
            // The two 1280 entries show that the resolution list is passed through as the device
            // reports it, without removing duplicates.
            Assert.Equal(new[] { 1920, 1280, 1280, 640 }, media.getResolutions(main).Cast<VideoSourceInfo>().Select(r => r.width));
            Assert.Equal("rtsp://127.0.0.1:" + Port + "/Profile_1", media.GetVideoUrl(main, StreamingProtocol.Rtsp).ToString());
            Assert.StartsWith("http://", media.GetVideoUrl(main, StreamingProtocol.HttpTunnelledRtsp).ToString());

            Assert.Throws<ArgumentNullException>(() => media.GetVideoUrl(null, StreamingProtocol.Rtsp));
            // A StreamingProtocol value outside the ones GetVideoUrl handles throws
            // ArgumentOutOfRangeException, just as a null profile throws ArgumentNullException.
            Assert.Throws<ArgumentOutOfRangeException>(() => media.GetVideoUrl(main, (StreamingProtocol)7));
        }

        [Fact]
        public void CreatesAProfileAndSetsUpItsEncoderOnTheDevice()
        {
            Camera camera = Connect();
            OnvifMedia.Client media = camera.CreateMediaClient();
            // The new profile's token is "Example"; the later lookup on a fresh media client finds
            // it by that token.
            MediaProfileInfo created = media.CreateMediaProfile("Example", "Example");
            media.SelectBestVideoEncoder(created, VideoFormat.H264, 1920, 1080, "VideoEncoder_1");
            // Although "VideoEncoder_1" is passed, the profile ends up with VideoEncoder_2.
            Assert.Equal("VideoEncoder_2", created.VideoEncoderConfigurationToken);
            // The caller hears when the device refuses, and the profile keeps no encoder.
            MediaProfileInfo gone = new MediaProfileInfo(new Profile { token = "Gone" });
            // The device's fault reaches the caller as a FaultException from System.ServiceModel
            // instead of being swallowed.
            Assert.ThrowsAny<System.ServiceModel.FaultException>(() => media.SelectBestVideoEncoder(gone, VideoFormat.H264, 1920, 1080, null));
            Assert.Null(gone.mediaProfile.VideoEncoderConfiguration);

            // Loads the encoder options. SelectBestResolution and the Quality setter both work
            // from them, as the offline tests below show.
            media.SetOptions(created);
            created.SelectBestResolution(1280, 720);
            created.Quality = 80;
            created.FrameRate = 12;
            media.UpdateVideoEncoder(created);

            MediaProfileInfo reported = camera.CreateMediaClient().Profiles.Single(p => p.token == "Example");
            Assert.Equal(new Size(1280, 720), reported.Resolution);
            // Quality 80 reads back as 8 in the raw configuration. This is because Quality is a
            // percentage scaled into the device's own quality range.
            Assert.Equal(8, reported.mediaProfile.VideoEncoderConfiguration.Quality);
            Assert.Equal(12, reported.FrameRate);
            // After the update, the device still reports multicast settings on the encoder
            // configuration.
            Assert.NotNull(reported.mediaProfile.VideoEncoderConfiguration.Multicast);

            // The new profile takes PTZ commands once it has a PTZ configuration.
            OnvifPTZ.Client ptz = camera.createPTZClient(created);
            Assert.False(ptz.PresetCapability("Example"));
            media.setPTZConfig(created, ptz.PtzNodes.Single());
            Assert.True(ptz.PresetCapability("Example"));
        }

        private static VideoEncoderConfiguration Encoder(string token, VideoEncoding encoding, int width, int height, float quality)
        {
            return new VideoEncoderConfiguration
            {
                token = token, Encoding = encoding, Quality = quality,
                Resolution = new VideoResolution { Width = width, Height = height }
            };
        }

        [Fact]
        public void EncoderComparerOrdersByEncodingThenSizeThenQuality()
        {
            List<VideoEncoderConfiguration> configurations = new List<VideoEncoderConfiguration>
            {
                Encoder("jpeg", VideoEncoding.JPEG, 1280, 720, 75),
                Encoder("far", VideoEncoding.H264, 640, 480, 75),
                Encoder("nearPoor", VideoEncoding.H264, 1280, 720, 10),
                Encoder("near", VideoEncoding.H264, 1280, 720, 70),
            };
            // The target is H264 at 1280x720 with quality 75, which ranks encoding above size and
            // size above quality. "jpeg" matches the size exactly but comes last because its
            // encoding is wrong. "far" has the right encoding but the wrong size. Between "near"
            // (70) and "nearPoor" (10), the quality closer to 75 wins.
            configurations.Sort(new VideoEncoderConfigurationComparer(VideoEncoding.H264, new Size(1280, 720), 75));
            Assert.Equal(new[] { "near", "nearPoor", "far", "jpeg" }, configurations.Select(c => c.token));
        }

        /// <summary>
        /// Takes width and height pairs. Integer division drops any unpaired trailing value. The
        /// encoder is H264, so its H264 options' resolutions are the candidates, and the quality
        /// range is 20 to 60.
        /// </summary>
        private static MediaProfileInfo ProfileWith(params int[] sizes)
        {
            VideoResolution[] resolutions = new VideoResolution[sizes.Length / 2];
            for (int i = 0; i < resolutions.Length; i++)
                resolutions[i] = new VideoResolution { Width = sizes[2 * i], Height = sizes[2 * i + 1] };
            return new MediaProfileInfo(new Profile { VideoEncoderConfiguration = new VideoEncoderConfiguration { Encoding = VideoEncoding.H264 } })
            {
                options = new VideoEncoderConfigurationOptions
                {
                    QualityRange = new IntRange { Min = 20, Max = 60 },
                    H264 = new H264Options { ResolutionsAvailable = resolutions }
                }
            };
        }

        [Fact]
        public void BestResolutionPrefersTheRatioUnderTheWidthElseTheSmallest()
        {
            // Tracing the requests through the candidates: 1920x1080 matches exactly. For
            // 1600x900, 1920x1080 is too wide, so the other 16:9 candidate, 1280x720, is chosen.
            // 1280x1024 matches exactly. 320x240 has no 4:3 candidate within that width, so the
            // smallest candidate, 800x600, is chosen.
            MediaProfileInfo profile = ProfileWith(1280, 1024, 1280, 720, 1920, 1080, 800, 600);
            profile.SelectBestResolution(1920, 1080);
            Assert.Equal(new Size(1920, 1080), profile.Resolution);
            profile.SelectBestResolution(1600, 900);
            Assert.Equal(new Size(1280, 720), profile.Resolution);
            profile.SelectBestResolution(1280, 1024);
            Assert.Equal(new Size(1280, 1024), profile.Resolution);
            profile.SelectBestResolution(320, 240);
            Assert.Equal(new Size(800, 600), profile.Resolution);
        }

        [Fact]
        public void QualityIsScaledToTheDevicesRangeAndBack()
        {
            MediaProfileInfo profile = ProfileWith(640, 480);
            // 50 percent of the range 20 to 60 gives 20 + 0.5 × 40 = 40 on the raw configuration,
            // and reading Quality back scales 40 back to 50.
            profile.Quality = 50;
            Assert.Equal(40, profile.mediaProfile.VideoEncoderConfiguration.Quality);
            Assert.Equal(50, profile.Quality);
            Assert.Throws<ArgumentOutOfRangeException>(() => profile.Quality = 101);

            profile.options = null;
            // With no options, there is no range to scale by, so Quality returns the raw value 40.
            Assert.Equal(40, profile.Quality);

            // A setter gives a profile without an encoder one that has no resolution yet.
            MediaProfileInfo bare = new MediaProfileInfo(new Profile());
            bare.FrameRate = 12;
            Assert.Equal(Size.Empty, bare.Resolution);
        }

        private OnvifPTZ.Client Ptz(out Camera camera)
        {
            camera = Connect();
            // Profile_1 is the device profile that has a PTZ configuration; PresetCapability is
            // true for it and false for Profile_2.
            MediaProfileInfo main = camera.CreateMediaClient().Profiles.First(p => p.token == "Profile_1");
            return camera.createPTZClient(main);
        }

        [Fact]
        public void BuildsThePTZInformation()
        {
            OnvifPTZ.Client ptz = Ptz(out Camera camera);
            Assert.True(ptz.isPTZ);
            Assert.Equal("Dome", ptz.PtzNodes.Single().Name);
            Assert.Equal("PTZConfig_1", ptz.ptzConfig.token);
            Assert.True(ptz.hasEFlip && ptz.hasReverse);
            Assert.True(ptz.PresetCapability("Profile_1"));
            Assert.False(ptz.PresetCapability("Profile_2"));

            ptz.setLogSeverity(1);
            // setLogSeverity is passed down to each node's logger.
            Assert.Equal(1, ptz.PtzNodes.Single().loger.severity);
        }

        [Fact]
        public void ManagesPresetsAndTheHomePosition()
        {
            OnvifPTZ.Client ptz = Ptz(out Camera camera);
            Controller controller = ptz.getPTZController(ptz.PtzNodes.Single());
            // Moving first gives the preset a known position to record, which is then checked as
            // 0.5.
            controller.PanTiltZoom(0.5f, 0.5f, 0.5f, 0, Move.Absolute);

            PresetInfo created = null;
            // PresetCreated is raised later than CreatePreset returns, which is why the test waits
            // with Eventually.
            ptz.PresetCreated += p => created = p;
            ptz.CreatePreset("Door");
            Eventually(() => created != null);
            Assert.Equal("Door", created.Name);
            Assert.Equal(0.5f, created.PanTilt_x);

            ptz.LoadPresets("Profile_1");
            ptz.LoadPresets("Profile_1");
            // Loading twice still lists one preset, so LoadPresets replaces the list instead of
            // appending to it.
            Assert.Equal(new[] { "Door" }, ptz.PtzPresets.Select(p => p.Name));

            ptz.GoToHomePosition();
            // The device's home position has pan at 0, so moving home and then back to the preset
            // shows both calls reach it.
            Eventually(() => device.Position.PanTilt.x == 0);
            ptz.MoveToPreset("Door");
            Eventually(() => device.Position.PanTilt.x == 0.5f);

            controller.PanTiltZoom(-0.5f, 0, 0.5f, 0, Move.Absolute);
            // ChangePreset stores the current position, pan -0.5, into the existing preset rather
            // than creating a new one.
            ptz.ChangePreset("Door");
            Eventually(() => device.Presets.Single().PTZPosition.PanTilt.x == -0.5f);

            // The device gives a new preset the lowest free slot and lists presets by slot.
            created = null;
            ptz.CreatePreset("Yard");
            Eventually(() => created != null);
            ptz.RemovePreset("Door");
            Eventually(() => device.Presets.Count == 1);
            created = null;
            // Removing Door frees the lowest slot, so Window lands there ahead of Yard, and
            // PresetCreated must still report Window.
            ptz.CreatePreset("Window");
            Eventually(() => created != null);
            Assert.Equal("Window", created.Name);
        }

        [Fact]
        public void ControllerMovesWithinItsInsetRanges()
        {
            OnvifPTZ.Client ptz = Ptz(out Camera camera);
            Controller controller = ptz.getPTZController(ptz.PtzNodes.Single());
            // The ranges are inset by 0.05 from -1 to 1 for pan and tilt and from 0 to 1 for zoom.
            // The comparer allows for float rounding.
            Assert.Equal(new[] { -0.95f, 0.95f, -0.95f, 0.95f, 0.05f, 0.95f },
                new[] { controller.minX, controller.maxX, controller.minY, controller.maxY, controller.minZoom, controller.maxZoom },
                new FloatComparer());

            controller.PanTiltZoom(0.5f, -0.5f, 0.75f, 0.5f, Move.Absolute);
            Assert.Equal(0.75f, device.Position.Zoom.x);
            Assert.Equal(0.5f, device.Speed.PanTilt.x);
            // The single speed value is applied to both the pan-tilt and the zoom parts of the
            // move.
            Assert.Equal(0.5f, device.Speed.Zoom.x);
            // A zero zoom leaves zoom out of the move.
            controller.PanTiltZoom(0.25f, 0.25f, 0, 0, Move.Absolute);
            Assert.Equal(0.75f, device.Position.Zoom.x);
            Assert.Equal(0.25f, device.Position.PanTilt.x);
            controller.PanTiltZoom(0.25f, -0.5f, 0, 0, Move.Relative);
            // A relative move of (0.25, -0.5) from (0.25, 0.25) ends at (0.5, -0.25).
            Assert.Equal(0.5f, device.Position.PanTilt.x);
            Assert.Equal(-0.25f, device.Position.PanTilt.y);
            // A node the client did not read from the device gives no controller.
            Assert.Null(ptz.getPTZController(new NodeInfo(new PTZNode { token = "other" }, null)));
        }

        private class FloatComparer : IEqualityComparer<float>
        {
            /// <summary>
            /// Returning 0 as every hash is enough here, because the element-wise Assert.Equal only
            /// calls Equals.
            /// </summary>
            public bool Equals(float x, float y) { return Math.Abs(x - y) < 1e-5; }
            public int GetHashCode(float obj) { return 0; }
        }

        [Fact]
        public void ReverseAndEFlipToggleOnlyWhereTheDeviceHasThem()
        {
            OnvifPTZ.Client ptz = Ptz(out Camera camera);
            ptz.Reverse();
            Assert.True(ptz.ReverseState);
            // Each Reverse call toggles the mode on the device's configuration: ON here, OFF after
            // the second call.
            Assert.Equal(ReverseMode.ON, device.PTZConfiguration.Extension.PTControlDirection.Reverse.Mode);
            ptz.Reverse();
            Assert.Equal(ReverseMode.OFF, device.PTZConfiguration.Extension.PTControlDirection.Reverse.Mode);
            ptz.EFlip();
            Assert.Equal(EFlipMode.ON, device.PTZConfiguration.Extension.PTControlDirection.EFlip.Mode);

            device.FlipAndReverse = false;
            // The device now lacks these controls. Reverse and EFlip must then do nothing and
            // leave every flag false.
            OnvifPTZ.Client plain = Ptz(out camera);
            plain.Reverse();
            plain.EFlip();
            Assert.False(plain.hasReverse || plain.ReverseState || plain.EFlipState);
        }

        [Fact]
        public void NodeNamesFallBackOnTheToken()
        {
            // A whitespace name gives "PTZ node " followed by the token, while a missing name
            // gives the token itself.
            Assert.Equal("PTZ node 3", new NodeInfo(new PTZNode { token = "3", Name = " " }, null).Name);
            Assert.Equal("dome-a", new NodeInfo(new PTZNode { token = "dome-a" }, null).Name);
        }
    }
}
