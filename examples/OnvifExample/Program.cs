using System;
using System.Linq;
using System.Threading;
using OnvifCamera;
using OnvifMedia;
using OnvifPTZ;
using OnvifPTZ.PTZ;

namespace OnvifExample
{
    /// <summary>
    /// Calls a camera as the console does: OnvifExample ADDRESS USER PASSWORD.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "127.0.0.1:8091";
            string user = args.Length > 1 ? args[1] : "admin";
            string password = args.Length > 2 ? args[2] : "admin123";

            OnvifCamera.Client client = new OnvifCamera.Client { address = address, username = user, password = password + "-wrong" };
            Camera camera = client.Connect();
            Console.WriteLine("With a wrong password: {0}", camera.status);
            camera.SetAuthentication(user, password);
            Console.WriteLine("Then: {0}", camera.status);
            Console.WriteLine("{0} {1}, host {2}, firmware {3}, hardware id {4}", camera.manufacturer, camera.model, camera.name, camera.hardware, camera.hardwareId);
            Console.WriteLine("Device {0} (port {1}), media {2}, PTZ {3}", camera.Address, camera.Port, camera.mediaAddr.Uri, camera.PTZXAddr);

            OnvifMedia.Client media = camera.CreateMediaClient();
            foreach (MediaProfileInfo profile in media.Profiles)
                Console.WriteLine("Profile {0} ({1}): {2} {3} at {4} fps, quality {5}", profile.token, profile.name, profile.VideoFormat, profile.Resolution, profile.FrameRate, profile.Quality);
            foreach (VideoSourceInfo source in media.Sources)
                Console.WriteLine("Source {0}: {1}x{2}", source.token, source.width, source.height);
            MediaProfileInfo main = media.Profiles.First();
            foreach (VideoSourceInfo resolution in media.getResolutions(main))
                Console.WriteLine("Resolution {0}: {1}", resolution.token, resolution.name);
            Console.WriteLine("RTSP: {0}", media.GetVideoUrl(main, StreamingProtocol.Rtsp));
            Console.WriteLine("RTSP over HTTP: {0}", media.GetVideoUrl(main, StreamingProtocol.HttpTunnelledRtsp));

            MediaProfileInfo created = media.CreateMediaProfile("Example", "ExampleProfile");
            Console.WriteLine("Created profile {0}", created.token);
            media.SelectBestVideoEncoder(created, VideoFormat.H264, 1280, 720, main.VideoEncoderConfigurationToken);
            Console.WriteLine("Best encoder: {0}, {1}", created.VideoEncoderConfigurationToken, created.Resolution);
            media.SetOptions(created);
            created.SelectBestResolution(1920, 1080);
            created.Quality = 80;
            created.FrameRate = 15;
            media.UpdateVideoEncoder(created);
            MediaProfileInfo reported = camera.CreateMediaClient().Profiles.First(p => p.token == created.token);
            Console.WriteLine("The device reports {0}: {1} {2} at {3} fps, quality {4} of 10", reported.token, reported.VideoEncoderConfigurationToken, reported.Resolution, reported.FrameRate, reported.Quality);

            OnvifPTZ.Client ptz = camera.createPTZClient(created);
            NodeInfo node = ptz.PtzNodes.First();
            Console.WriteLine("PTZ: {0}, node {1} ({2}), EFlip {3}, Reverse {4}", ptz.isPTZ, node.Name, node.Token, ptz.hasEFlip, ptz.hasReverse);
            Console.WriteLine("Presets before a PTZ configuration: {0}", ptz.PresetCapability(created.token));
            media.setPTZConfig(created, node);
            Console.WriteLine("Presets after adding one: {0}", ptz.PresetCapability(created.token));

            Controller controller = ptz.getPTZController(node);
            Console.WriteLine("Ranges: pan {0}..{1}, tilt {2}..{3}, zoom {4}..{5}", controller.minX, controller.maxX, controller.minY, controller.maxY, controller.minZoom, controller.maxZoom);
            controller.PanTiltZoom(0.5f, 0.25f, 0.5f, 0, Move.Absolute);
            Print("After an absolute move", controller.getCurrentPosition());
            controller.PanTiltZoom(-0.25f, 0.25f, 0, 0, Move.Relative);
            Print("After a relative move", controller.getCurrentPosition());
            controller.logCurrentPosition();

            ManualResetEvent presetCreated = new ManualResetEvent(false);
            ptz.PresetCreated += preset => { Console.WriteLine("Preset created: {0} ({1}) at {2}, {3}", preset.Name, preset.Token, preset.PanTilt_x, preset.PanTilt_y); presetCreated.Set(); };
            ptz.CreatePreset("Door");
            presetCreated.WaitOne(5000);
            ptz.LoadPresets(created.token);
            foreach (PresetInfo preset in ptz.PtzPresets)
                Console.WriteLine("Preset {0} ({1})", preset.Name, preset.Token);

            ptz.GoToHomePosition();
            Thread.Sleep(500);
            Print("After going home", controller.getCurrentPosition());
            ptz.MoveToPreset("Door");
            Thread.Sleep(500);
            Print("After going to Door", controller.getCurrentPosition());
            controller.PanTiltZoom(-0.5f, -0.5f, 0, 0, Move.Absolute);
            ptz.ChangePreset("Door");
            Thread.Sleep(500);
            ptz.MoveToPreset("Door");
            Thread.Sleep(500);
            Print("After changing Door and going to it", controller.getCurrentPosition());
            ptz.RemovePreset("Door");
            Thread.Sleep(500);
            Console.WriteLine("Presets the device holds after removing Door: {0}", PresetCount(camera, created));

            ptz.Reverse();
            ptz.EFlip();
            Console.WriteLine("Reverse {0}, EFlip {1}", ptz.ReverseState, ptz.EFlipState);
            ptz.setLogSeverity(2);
            media.setLogSeverity(2);
            camera.setLogSeverity(2);
            Console.WriteLine("Events client: {0}", camera.CreateEventsClient() != null);
        }

        private static int PresetCount(Camera camera, MediaProfileInfo profile)
        {
            OnvifPTZ.Client fresh = camera.createPTZClient(profile);
            fresh.LoadPresets(profile.token);
            return fresh.PtzPresets.Count();
        }

        private static void Print(string what, PTZVector position)
        {
            Console.WriteLine("{0}: pan {1}, tilt {2}, zoom {3}", what, position.PanTilt.x, position.PanTilt.y, position.Zoom.x);
        }
    }
}
