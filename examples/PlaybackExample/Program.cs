using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using dorraNo.Console.Playback;

namespace PlaybackExample
{
    /// <summary>
    /// Plays a recorded day from a remote playback server: PlaybackExample BASEURL FEED DATE. The
    /// preview control stays hidden: on Mono a painted one would call user32's ValidateRect, which
    /// Mono lacks, so what it shows is saved as PNG files instead.
    /// </summary>
    public static class Program
    {
        private static Control ui;
        private static readonly AutoResetEvent loaded = new AutoResetEvent(false);
        private static readonly AutoResetEvent newTime = new AutoResetEvent(false);

        [STAThread]
        public static void Main(string[] args)
        {
            string baseUrl = args.Length > 0 ? args[0] : "http://viewer:PASSWORD_PLACEHOLDER@127.0.0.1:8090/";
            string feed = args.Length > 1 ? args[1] : "cam1";
            DateTime date = args.Length > 2 ? DateTime.Parse(args[2]) : new DateTime(2026, 12, 1);

            // The UI thread: the preview control, and the message loop the playback's events and
            // timers run on.
            Panel preview = new Panel { Size = new Size(320, 240) };
            ui = preview;
            preview.CreateControl();
            new Thread(() =>
            {
                try
                {
                    Run(baseUrl, feed, date, preview);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Failed: " + ex);
                }
                ui.BeginInvoke((Action)Application.ExitThread);
            }).Start();
            Application.Run();
        }

        private static T Ui<T>(Func<T> call)
        {
            return (T)ui.Invoke(call);
        }

        private static void Ui(Action call)
        {
            ui.Invoke(call);
        }

        private static Remote Open(string baseUrl, string feed, Panel preview, string name)
        {
            Remote remote = Ui(() => new Remote(baseUrl, feed, RemotePlaybackStreamType.iPeg));
            remote.NewTime += (s, e) => { Console.WriteLine("{0} NewTime {1:HH:mm:ss}", name, e.Time); newTime.Set(); };
            remote.Playing += (s, e) => Console.WriteLine("{0} Playing {1}", name, e.Direction);
            remote.Stopped += (s, e) => Console.WriteLine("{0} Stopped, at the end: {1}", name, e.ReachedEnd);
            remote.PlayException += (s, e) => Console.WriteLine("{0} PlayException {1}", name, e.Exception.Message);
            remote.LoadingFinished += (s, e) => loaded.Set();
            Ui(() => remote.PreviewWindow = preview.Handle);
            return remote;
        }

        private static void Step(string what, Action call)
        {
            Console.WriteLine(what);
            newTime.Reset();
            Ui(call);
            newTime.WaitOne(2000);
        }

        private static void Run(string baseUrl, string feed, DateTime date, Panel preview)
        {
            Remote remote = Open(baseUrl, feed, preview, "remote");
            Ui(() => remote.Load(date));
            loaded.WaitOne(5000);
            Console.WriteLine("Loaded {0:yyyy-MM-dd}, has images: {1}", date, remote.HasImages);

            Ui(() => remote.Play(PlaybackDirection.Forward));
            Thread.Sleep(700);
            Ui(() => remote.Stop());
            Ui(() => remote.Play(PlaybackDirection.Backward));
            Thread.Sleep(500);
            Ui(() => remote.Stop());
            Step("Seek 2 frames forward", () => remote.Seek(PlaybackDirection.Forward, false, 2));
            Step("Seek 1 frame back", () => remote.Seek(PlaybackDirection.Backward, false, 1));
            Step("Seek to the end", () => remote.SeekEnd(PlaybackDirection.Forward));
            Step("Seek to the start", () => remote.SeekEnd(PlaybackDirection.Backward));
            Step("Go to 13:30", () => remote.Time = new TimeSpan(13, 30, 0));
            Thread.Sleep(300);
            Console.WriteLine("Time {0}, full time {1:yyyy-MM-dd HH:mm:ss}", Ui(() => remote.Time), Ui(() => remote.FullTime));

            Ui(() => remote.Speed = 2);
            Thread.Sleep(500);
            Console.WriteLine("Speed {0} ({1} to {2})", Ui(() => remote.Speed), Ui(() => remote.MinSpeed), Ui(() => remote.MaxSpeed));

            Ui(() => remote.TimelineImage(new Size(720, 40))).Save("timeline.png", System.Drawing.Imaging.ImageFormat.Png);
            Ui(() => remote.GetImage()).Save("image.png", System.Drawing.Imaging.ImageFormat.Png);
            Console.WriteLine("Saved timeline.png and image.png");

            // An export blocks its caller until it ends, so it runs off the UI thread.
            remote.CreateVideo(new TimeSpan(12, 0, 0), new TimeSpan(12, 0, 5), "export.avi", 0, (progress, status) =>
            {
                Console.WriteLine("Export {0}% {1}", progress, status);
                Thread.Sleep(200);
                return false;
            });
            Console.WriteLine("Exported export.avi, {0} bytes", new System.IO.FileInfo("export.avi").Length);
            Ui(() => remote.Dispose());

            Remote first = Open(baseUrl, feed, preview, "first");
            Remote second = Open(baseUrl, feed, preview, "second");
            Synchronised sync = Ui(() => new Synchronised(new Playback[] { first, second }));
            sync.NewTime += (s, e) => Console.WriteLine("sync NewTime {0:HH:mm:ss}", e.Time);
            sync.Playing += (s, e) => Console.WriteLine("sync Playing {0}", e.Direction);
            sync.Stopped += (s, e) => Console.WriteLine("sync Stopped");
            Ui(() => sync.Load(date));
            loaded.WaitOne(5000);
            Step("sync: go to 12:00:03", () => sync.Time = new TimeSpan(12, 0, 3));
            Ui(() => sync.Play(PlaybackDirection.Forward));
            Thread.Sleep(500);
            Ui(() => sync.Stop());
            Ui(() => sync.Remove(first));
            Console.Write(Ui(() => sync.DebugInfo()));
            Ui(() => sync.Dispose());

            new RemoteTesting().createRemoteVideo(feed, date.ToString("yyyy-MM-dd") + " 12:00:00", date.ToString("yyyy-MM-dd") + " 12:00:05", "remotetesting.avi");
            Thread.Sleep(2000);
            Console.WriteLine("RemoteTesting wrote remotetesting.avi, {0} bytes", new System.IO.FileInfo("remotetesting.avi").Length);
        }
    }
}
