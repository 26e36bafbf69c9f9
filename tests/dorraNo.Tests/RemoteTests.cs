/*
 * Drives the Remote playback client and the Synchronised wrapper against an in-process playback
 * server that serves a folder of JPEG frames. The tests cover loading, playing, seeking, speed,
 * the timeline, export, refused credentials and ended sessions. Every call on a playback object
 * goes through Ui.Run, so it runs on one shared STA thread with a message loop, where the objects'
 * events and timers fire. The test thread then waits on event strings recorded from there, or on
 * requests the server reports. Each test instance has its own port, frame folder and server, and
 * removes them in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using dorraNo.Console.Playback;
using Xunit;

namespace dorraNo.Tests
{
    /// <summary>
    /// One UI thread with a message loop for every test: Remote's events and timers run on it.
    /// </summary>
    public static class Ui
    {
        /// <summary>
        /// Created on the UI thread by the first Run and kept for the whole process. Every later
        /// call is marshalled through its Invoke.
        /// </summary>
        private static Control control;

        public static T Run<T>(Func<T> call)
        {
            if (control == null)
            {
                // Run blocks until the UI thread has made the control's handle, since Invoke needs
                // that handle.
                ManualResetEvent ready = new ManualResetEvent(false);
                Thread thread = new Thread(() =>
                {
                    control = new Panel { Size = new Size(320, 240) };
                    // CreateControl makes the handle on this thread, so Invoke later targets this
                    // thread's message loop.
                    control.CreateControl();
                    ready.Set();
                    // A message loop with no form, which runs for the rest of the process. Setting
                    // the thread as a background thread keeps it from holding the process open.
                    Application.Run();
                });
                thread.IsBackground = true;
                // The apartment state has to be set before Start.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.WaitOne();
            }
            try
            {
                // Invoke blocks until the call has run on the UI thread and passes back its
                // result.
                return (T)control.Invoke(call);
            }
            catch (TargetInvocationException ex)
            {
                // When the call's exception arrives wrapped, the inner one is rethrown. Tests can
                // then assert on its type, as the credentials test does with PlaybackException.
                throw ex.InnerException;
            }
        }

        public static void Run(Action call)
        {
            Run<object>(() => { call(); return null; });
        }

        public static IntPtr Preview
        {
            // The handle is read on the UI thread. Remote draws into this panel once it is set as
            // PreviewWindow.
            get { return Run(() => control.Handle); }
        }
    }

    public class RemoteTests : IDisposable
    {
        // A port a test: a stopped listener's port is not taken again at once.
        private static int lastPort = 18100;
        /// <summary>
        /// Interlocked gives each instance a distinct port even when tests construct in parallel.
        /// Ports start at 18101 and climb, so they never reach the 18090 server started for the
        /// configured test.
        /// </summary>
        private readonly int port = Interlocked.Increment(ref lastPort);
        private static readonly DateTime Day = new DateTime(2026, 12, 1);
        /// <summary>
        /// A fresh folder for each instance keeps tests from seeing each other's frames.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "frames" + Guid.NewGuid().ToString("N"));
        private readonly PlaybackServer.Server server;
        /// <summary>
        /// Request texts reported by the server and searched by Requested. Both the server's
        /// callback and the test touch the list, so every access is locked.
        /// </summary>
        private readonly List<string> requests = new List<string>();
        /// <summary>
        /// Event lines such as "time 12:00:00". WaitFor removes each match, so one wait uses up one
        /// occurrence.
        /// </summary>
        private readonly List<string> events = new List<string>();
        /// <summary>
        /// Set by LoadingFinished. It resets automatically, so each Load waits for its own finish.
        /// </summary>
        private readonly AutoResetEvent loaded = new AutoResetEvent(false);
        /// <summary>
        /// Pulsed on every Record to wake WaitFor early.
        /// </summary>
        private readonly AutoResetEvent happened = new AutoResetEvent(false);

        public RemoteTests()
        {
            // Frames are laid out as folder, camera, day, then time.jpg.
            string day = Path.Combine(Path.Combine(folder, "cam"), "2026-12-01");
            Directory.CreateDirectory(day);
            // Four frames one second apart from noon, then a lone frame at 13:30 that seeking to
            // the end reaches.
            foreach (string time in new[] { "120000", "120001", "120002", "120003", "133000" })
            {
                using (Bitmap frame = new Bitmap(16, 12))
                    frame.Save(Path.Combine(day, time + ".jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            server = Start(port);
        }

        private PlaybackServer.Server Start(int port)
        {
            // The server checks the user and password that BaseUrl embeds.
            PlaybackServer.Server server = new PlaybackServer.Server(port, folder, "viewer", "PASSWORD_PLACEHOLDER");
            server.Request += r => { lock (requests) requests.Add(r); };
            server.Start();
            return server;
        }

        public void Dispose()
        {
            // The server is stopped before its folder is deleted.
            server.Stop();
            Directory.Delete(folder, true);
        }

        private string BaseUrl(string password = "PASSWORD_PLACEHOLDER")
        {
            // The credentials travel in the URL's user-info part.
            return "http://viewer:" + password + "@127.0.0.1:" + port + "/";
        }

        private Remote Open(RemotePlaybackStreamType type = RemotePlaybackStreamType.iPeg, string password = "PASSWORD_PLACEHOLDER", bool preview = true)
        {
            // The remote is built on the UI thread, so its timers and events belong to that loop.
            Remote remote = Ui.Run(() => new Remote(BaseUrl(password), "cam", type));
            // Remote events get no prefix, while the Synchronised wrapper is watched as "sync ".
            Watch(remote, "");
            // Subscribing before any Load means a finish is never missed.
            remote.LoadingFinished += (s, e) => loaded.Set();
            if (preview)
                Ui.Run(() => remote.PreviewWindow = Ui.Preview);
            return remote;
        }

        private void Watch(Playback playback, string name)
        {
            playback.NewTime += (s, e) => Record(name + "time " + e.Time.ToString("HH:mm:ss"));
            playback.Playing += (s, e) => Record(name + "playing " + e.Direction);
            playback.Stopped += (s, e) => Record(name + "stopped " + e.ReachedEnd);
            playback.PlayException += (s, e) => Record(name + "exception " + e.Exception.GetType().Name);
        }

        private void Record(string what)
        {
            lock (events) events.Add(what);
            happened.Set();
        }

        private void WaitFor(string what)
        {
            DateTime until = DateTime.Now.AddSeconds(10);
            while (true)
            {
                lock (events)
                {
                    // Matched entries are removed, and unmatched ones stay for later waits.
                    if (events.Remove(what)) return;
                }
                // Fails after ten seconds and lists every event seen so far.
                Assert.True(DateTime.Now < until, "Waited for " + what + ", saw " + string.Join(", ", events));
                // Wakes on each Record, or every 100 ms at most.
                happened.WaitOne(100);
            }
        }

        private bool Requested(string text)
        {
            // Matches a substring against every request so far, so an earlier request in the same
            // test still counts.
            lock (requests) return requests.Any(r => r.Contains(text));
        }

        private void Load(Playback playback, DateTime day)
        {
            // Load runs on the UI thread, and loading then has ten seconds to report that it
            // finished.
            Ui.Run(() => playback.Load(day));
            Assert.True(loaded.WaitOne(10000), "loading did not finish");
        }

        [Fact]
        public void LoadsPlaysSeeksAndGoesToATime()
        {
            Remote remote = Open();
            Load(remote, Day);
            // The first time reported after loading is that of the first frame.
            WaitFor("time 12:00:00");
            Assert.True(Ui.Run(() => remote.HasImages));

            Ui.Run(() => remote.Play(PlaybackDirection.Forward));
            WaitFor("playing Forward");
            WaitFor("time 12:00:01");
            Ui.Run(() => remote.Stop());
            WaitFor("stopped False");

            Ui.Run(() => remote.Seek(PlaybackDirection.Forward, false, 2));
            Assert.True(Requested("action=next&count=2"));
            // Forward goes to the last frame, 13:30:00.
            Ui.Run(() => remote.SeekEnd(PlaybackDirection.Forward));
            WaitFor("time 13:30:00");
            Ui.Run(() => remote.SeekEnd(PlaybackDirection.Backward));
            WaitFor("time 12:00:00");

            Ui.Run(() =>
            {
                // A culture with a decimal comma.
                System.Globalization.CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                // The de-DE culture formats decimals with a comma. The timecode checked below must
                // still use a point.
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                try
                {
                    remote.Time = new TimeSpan(12, 0, 2);
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                }
            });
            // 12:00:02 is 720 + 2/60 = 720.0333 minutes, sent to four decimals.
            Assert.True(Requested("action=specframe&timecode=720.0333"));
            Assert.Equal(Day.AddHours(12).AddSeconds(2), Ui.Run(() => remote.FullTime));

            // Playing on to the last frame ends playback at the end.
            Ui.Run(() => remote.Play(PlaybackDirection.Forward));
            // True means playback reached the end.
            WaitFor("stopped True");

            // The next day has no folder, so the load finds no images.
            Load(remote, Day.AddDays(1));
            Assert.False(Ui.Run(() => remote.HasImages));
            Ui.Run(() => remote.Dispose());
            // Disposing ends the server session.
            Assert.True(Requested("closesession"));
        }

        [Fact]
        public void SpeedUsesTheExtendedProtocolOnlyWhenTheServerOffersIt()
        {
            Remote remote = Open(RemotePlaybackStreamType.H264);
            Load(remote, Day);
            // The H264 stream is fetched from stream.dat.
            Assert.True(Requested("stream.dat"));
            Assert.Equal(8, Ui.Run(() => remote.MaxSpeed));
            Ui.Run(() => remote.Speed = 3);
            // The sleep gives the speed request time to reach the server before the check.
            Thread.Sleep(600);
            Assert.True(Requested("action=speed&speed2=3"));
            Ui.Run(() => remote.Dispose());

            // Now the server does not offer the extended protocol. The same call then sends the
            // basic form's own value, and MaxSpeed drops to 2.
            server.BasicSpeeds = true;
            remote = Open();
            Load(remote, Day);
            Ui.Run(() => remote.Speed = -2);
            Thread.Sleep(600);
            Assert.True(Requested("action=speed&speed=4"));
            Assert.Equal(2, Ui.Run(() => remote.MaxSpeed));
            Ui.Run(() => remote.Dispose());
        }

        [Fact]
        public void DrawsTheTimelineAndGivesTheCurrentImageOfEitherStream()
        {
            // Without a preview window, images are fetched with GetImage.
            Remote remote = Open(preview: false);
            Load(remote, Day);
            WaitFor("time 12:00:00");
            Bitmap timeline = (Bitmap)Ui.Run(() => remote.TimelineImage(new Size(1440, 20)));
            // The four noon frames all fall in minute 720 and fill column 720 at the bottom row.
            // Minute 721 has none.
            Assert.Equal(Color.Red.ToArgb(), timeline.GetPixel(720, 19).ToArgb());
            Assert.Equal(Color.White.ToArgb(), timeline.GetPixel(721, 19).ToArgb());
            // GetImage returns a 320 by 240 image, although the frames are 16 by 12.
            Assert.Equal(new Size(320, 240), Ui.Run(() => remote.GetImage()).Size);
            Load(remote, Day.AddDays(1));
            Assert.False(Ui.Run(() => remote.HasImages));
            Ui.Run(() => remote.Dispose());

            remote = Open(RemotePlaybackStreamType.H264);
            Load(remote, Day);
            WaitFor("time 12:00:00");
            // The H264 stream gives the same image size.
            Assert.Equal(new Size(320, 240), Ui.Run(() => remote.GetImage()).Size);
            Ui.Run(() => remote.Dispose());
        }

        [Fact]
        public void ExportsAVideoAndStopsAnExportWhenCancelled()
        {
            Remote remote = Open();
            Load(remote, Day);
            string file = Path.GetTempFileName();
            // Deleting the file lets the cancelled export below be checked by the file's absence.
            File.Delete(file);
            List<int> progress = new List<int>();
            // The span holds the frames at noon through three seconds past, four in all. The 50 ms
            // sleep slows the callback so progress is reported during the export, not only at its
            // end.
            remote.CreateVideo(new TimeSpan(12, 0, 0), new TimeSpan(12, 0, 3), file, 0, (p, s) => { progress.Add(p); Thread.Sleep(50); return false; });
            byte[] avi = File.ReadAllBytes(file);
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(avi, 0, 4));
            Assert.Equal(4, BitConverter.ToInt32(avi, 48));
            Assert.Contains(progress, p => p > 0 && p < 50);
            Assert.Contains(progress, p => p >= 50);
            File.Delete(file);

            remote.CreateVideo(new TimeSpan(12, 0, 0), new TimeSpan(12, 0, 3), file, 0, (p, s) => true);
            // Cancelling sends a cancel request to the server and leaves no file behind.
            Assert.True(Requested("&cancel"));
            Assert.False(File.Exists(file));
            Ui.Run(() => remote.Dispose());
        }

        [Fact]
        public void RefusedCredentialsGiveThePermissionError()
        {
            Remote remote = Open(password: "wrong");
            // The refusal comes out of Load itself, through Ui.Run, as a PlaybackException.
            PlaybackException ex = Assert.Throws<PlaybackException>(() => Ui.Run(() => remote.Load(Day)));
            Assert.Equal("You do not have permission to playback this feed.", ex.Message);
        }

        [Fact]
        public void AnEndedSessionIsReportedAsExpired()
        {
            // The server ends sessions after one second. Remote then reports
            // RemoteSessionExpiredException through PlayException, and later Play calls send no
            // play request.
            server.SessionTimeout = TimeSpan.FromSeconds(1);
            Remote remote = Open();
            Load(remote, Day);
            WaitFor("exception RemoteSessionExpiredException");
            Ui.Run(() => remote.Play(PlaybackDirection.Forward));
            Assert.False(Requested("action=play"));
        }

        [Fact]
        public void FallsBackOnTheHtmlSessionPage()
        {
            // The server serves sessions from the index.htm page instead.
            server.HtmlSessions = true;
            Remote remote = Open();
            Load(remote, Day);
            Assert.True(Requested("index.htm"));
            Assert.True(Ui.Run(() => remote.HasImages));
            Ui.Run(() => remote.Seek(PlaybackDirection.Forward, false, 1));
            WaitFor("time 12:00:01");

            // The server keeps an HTML session; disposing ends its stream.
            Ui.Run(() => remote.Dispose());
            // Disposing ends the stream, which shows up as an expired-session exception.
            WaitFor("exception RemoteSessionExpiredException");
        }

        [Fact]
        public void SynchronisedForwardsToItsMasterAndPromotesTheNextOnRemove()
        {
            Remote first = Open();
            Remote second = Open();
            Synchronised sync = Ui.Run(() => new Synchronised(new Playback[] { first, second }));
            Watch(sync, "sync ");
            Load(sync, Day);
            // Loading through the wrapper makes exactly one createsession request for both
            // remotes.
            Assert.Single(requests, r => r.Contains("createsession"));

            Ui.Run(() => sync.Time = new TimeSpan(12, 0, 3));
            WaitFor("sync time 12:00:03");
            Ui.Run(() => sync.Play(PlaybackDirection.Forward));
            WaitFor("sync playing Forward");
            Ui.Run(() => sync.Stop());
            WaitFor("sync stopped False");

            Ui.Run(() => sync.Remove(first));
            // After removing the first remote, the second is the one DebugInfo marks as master.
            Assert.Contains("(master)", Ui.Run(() => sync.DebugInfo()));
            Load(sync, Day);
            // Loading again opens a second session, now through the new master.
            Assert.Equal(2, requests.Count(r => r.Contains("createsession")));
            Ui.Run(() => sync.Remove(second));
            // With no remote left there is no master, so even reading Time throws.
            Assert.Throws<NoMasterPlaybackException>(() => Ui.Run(() => sync.Time));
        }

        /// <summary>
        /// Runs RemoteTesting in a domain of its own. Under Mono, System.Web's HttpUtility, which
        /// the I/O engine uses, swaps in the web configuration system for the whole domain, after
        /// which appSettings read empty; without its setting RemoteTesting would call its built-in
        /// address, so the runner stops there.
        /// </summary>
        public class RemoteTestingRunner : MarshalByRefObject
        {
            public void Run(string file)
            {
                Assert.Equal("http://127.0.0.1:18090/playback/", System.Configuration.ConfigurationManager.AppSettings["RemoteTestingBaseAddress"]);
                new RemoteTesting().createRemoteVideo("cam", "2026-12-01 12:00:00", "2026-12-01 12:00:03", file);
                // Waits up to five seconds, fifty times 100 ms, for the file to have content. A
                // further 200 ms lets writing finish before the domain is unloaded.
                for (int i = 0; i < 50 && (!File.Exists(file) || new FileInfo(file).Length == 0); i++)
                    Thread.Sleep(100);
                Thread.Sleep(200);
            }
        }

        [Fact]
        public void RemoteTestingExportsThroughTheConfiguredServer()
        {
            // The port the test's App.config names.
            PlaybackServer.Server configured = Start(18090);
            string file = Path.GetTempFileName();
            File.Delete(file);
            // The child domain gets the current setup information, so it reads the same
            // configuration file.
            AppDomain domain = AppDomain.CreateDomain("RemoteTesting", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                ((RemoteTestingRunner)domain.CreateInstanceAndUnwrap(typeof(RemoteTestingRunner).Assembly.FullName, typeof(RemoteTestingRunner).FullName)).Run(file);
            }
            finally
            {
                // The domain is unloaded before its server is stopped.
                AppDomain.Unload(domain);
                configured.Stop();
            }
            // The file written from the child domain is still there after the unload.
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(file), 0, 4));
            File.Delete(file);
        }
    }
}
