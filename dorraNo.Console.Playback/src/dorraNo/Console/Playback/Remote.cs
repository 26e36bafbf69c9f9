/*
 * Runs a server-side playback session for one feed over HTTP and shows its frames in a host window
 * or as images. Load creates a session, trying the XML createsession call and falling back to an
 * HTML page on 404, and that opens a multipart video stream. Play, stop, seek and speed go through
 * SendRequest as action.cgi calls carrying the session ID and key. Stream parts are passed through
 * mainContext.Send to the context captured at construction, then decoded by the H.264 viewer or
 * the image decoder. A release key shared by SendRequest and NewFramePart stops frames sent before
 * a blocking command from being rendered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using dorraNo.StreamReceiver;

namespace dorraNo.Console.Playback
{
    public class Remote : Playback
    {
        /// <summary>
        /// Shared by every session request except the video download in CreateVideo, which runs on
        /// a copy; its base address is the server URL plus "playback/".
        /// </summary>
        private WebClientEx client;
        /// <summary>
        /// Zero means no live session: SendRequest does nothing, TimelineImage returns a blank
        /// timeline and Load creates a new session. Non-zero is set only by CreateSession.
        /// </summary>
        private int sessionID = 0;
        /// <summary>
        /// True only for sessions created through the XML call; Dispose sends closesession only
        /// then.
        /// </summary>
        private bool canCloseSession;
        /// <summary>
        /// Holds "&amp;forceuser=" plus the escaped user name when the base URL has user info,
        /// otherwise empty; it is appended to the requests that name the feed.
        /// </summary>
        private string clientUserString = string.Empty;
        private string feedID = string.Empty;
        private string sessionKey = string.Empty;
        private string sessionParameters = string.Empty;
        /// <summary>
        /// Empty until the first blocking request or PauseRendering. While it is empty every frame
        /// is rendered; otherwise only frames whose X-FrameControl header equals it are rendered.
        /// </summary>
        private string releaseKey = string.Empty;
        /// <summary>
        /// X-FrameIndex of the last rendered frame, sent back with each blocking request.
        /// </summary>
        private string frameIndex = string.Empty;
        /// <summary>
        /// Both limits start at 2 and are widened to -4 and 8 once the server reports a speeds
        /// capability; MinSpeed and MaxSpeed use them only for extended speeds on an H.264 stream.
        /// </summary>
        private int speedMinimum = 2;
        private int speedMaximum = 2;
        private RemotePlaybackStreamType streamType;
        private PlaybackStreamReceiver videoStream;
        private bool extendedSpeeds;
        /// <summary>
        /// Set by Load and cleared by the first image part or an AtEnd part, whichever arrives
        /// first.
        /// </summary>
        private bool loading;
        private bool hasImages;
        private H264ViewerLib.H264ViewClass h264Viewer;
        /// <summary>
        /// When set, the next H.264 frame is sent to the viewer twice; Load and the Time setter set
        /// it.
        /// </summary>
        private bool doubleRender;
        /// <summary>
        /// Follows the content type of the last decoded frame and decides which decoder Size,
        /// GetImage, MinSpeed and MaxSpeed use.
        /// </summary>
        private bool h264Stream;
        private DateTime imageTime;
        /// <summary>
        /// Frames and stream closure are delivered to this context by Send, which blocks the stream
        /// thread until the handler finishes; the object must be built on a thread that has a
        /// context, such as the UI thread.
        /// </summary>
        private SynchronizationContext mainContext;
        private System.Windows.Forms.Timer keepaliveTimer;
        private DateTime loadedDate;
        private bool playing;
        private PlaybackDirection playDirection;
        private IPEG_RECEIVERLib.CIPEGReceiver imageDecoder = new IPEG_RECEIVERLib.CIPEGReceiverClass();
        private IntPtr previewWindow = IntPtr.Zero;
        private PreviewSubclass previewSubclass = new PreviewSubclass();
        private int speed;
        private System.Windows.Forms.Timer speedUpdateTimer;
        private int downloadProgress;
        private bool downloadComplete;
        private Exception downloadException;

        public Remote(string baseURL, string feedID) : this(baseURL, feedID, RemotePlaybackStreamType.iPeg) {}

        public Remote(string baseURL, string feedID, RemotePlaybackStreamType streamType)
        {
            // Rejects values outside the enum, for example a stream type cast from an unknown
            // integer.
            if (!Enum.IsDefined(typeof(RemotePlaybackStreamType), streamType)) throw new ArgumentOutOfRangeException("streamType");
            this.streamType = streamType;

            mainContext = SynchronizationContext.Current;

            previewSubclass.Paint += previewSubclass_Paint;

            this.feedID = feedID;

            // This is a process-wide setting, so it also applies to any other HTTP traffic in the
            // process.
            ServicePointManager.DefaultConnectionLimit = 10;
            client = new WebClientEx();
            client.UserAgent = "iCatcher remote playback library/" + Assembly.GetExecutingAssembly().GetName().Version;
            // Relative request names such as "action.cgi" resolve under this address, so baseURL
            // needs its trailing slash.
            client.BaseAddress = baseURL + "playback/";
            Uri u = new Uri(baseURL);
            // User info such as "user%20a:pw@" becomes credentials with unescaped parts, here
            // "user a" and "pw". Split(':') needs a colon, because userInfo[1] is read.
            if (u.UserInfo != string.Empty)
            {
                var userInfo = u.UserInfo.Split(':');
                client.Credentials = new NetworkCredential(Uri.UnescapeDataString(userInfo[0]), Uri.UnescapeDataString(userInfo[1]));
                client.PreAuthenticate = true;
                clientUserString = "&forceuser=" + Uri.EscapeDataString(userInfo[0]);
            }
            // Speed changes are sent 250 ms after the last change rather than at once.
            speedUpdateTimer = new System.Windows.Forms.Timer();
            speedUpdateTimer.Enabled = false;
            speedUpdateTimer.Interval = 250;
            speedUpdateTimer.Tick += speedUpdateTimer_Tick;
            keepaliveTimer = new System.Windows.Forms.Timer();
            speedUpdateTimer.Enabled = false;
            // Once CreateSession enables it, a keepalive is sent every minute.
            keepaliveTimer.Interval = 60000;
            keepaliveTimer.Tick += keepaliveTimer_Tick;
            // Goes through the Speed setter, so the debounce timer is started once here.
            Speed = 0;
        }

        /// <summary>
        /// The first try asks for an XML session and on 404 only falls back to the HTML page. The
        /// outer catch turns a 401 from either request into a PlaybackException and rethrows every
        /// other WebException unchanged.
        /// </summary>
        private void CreateSession(DateTime date)
        {
            String sessionData;
            SessionDataType sessionType;
            try
            {
                try
                {
                    sessionData = client.DownloadString("createsession?feed=" + Uri.EscapeDataString(feedID) + "&date=" + date.ToString("yyyy-MM-dd") + clientUserString);
                    sessionType = SessionDataType.XML;
                }
                catch (WebException ex)
                {
                    if (ex.Status == WebExceptionStatus.ProtocolError && ex.Response is HttpWebResponse && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.NotFound)
                    {
                        sessionData = client.DownloadString("index.htm?feed=" + Uri.EscapeDataString(feedID) + "&date=" + date.ToString("yyyy-MM-dd") + clientUserString);
                        sessionType = SessionDataType.HTML;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.ProtocolError && ex.Response is HttpWebResponse && ((HttpWebResponse) ex.Response).StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new PlaybackException("You do not have permission to playback this feed.", ex);
                }
                throw;
            }
            if (sessionType == SessionDataType.XML)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(sessionData);
                sessionID = int.Parse(doc.SelectSingleNode("playback/session/@id").Value);
                sessionKey = doc.SelectSingleNode("playback/session/@key").Value;
                // A missing streamformat node makes InnerText throw on null; the empty catch then
                // keeps the requested type. An H.264 request is downgraded to iPeg when the server
                // lists no "mixed" format.
                try
                {
                    var formats = doc.SelectSingleNode("playback/capabilities[@type='streamformat']").InnerText;
                    var mixed = formats.Contains("mixed");
                    if (streamType == RemotePlaybackStreamType.H264 && !mixed)
                    {
                        streamType = RemotePlaybackStreamType.iPeg;
                    }
                }
                catch { }
                // If the speeds node is missing, the exception skips both limit assignments, so
                // the range stays at 2.
                try
                {
                    var speed = doc.SelectSingleNode("playback/capabilities[@type='speeds']").InnerText;
                    extendedSpeeds = speed.Equals("extended", StringComparison.InvariantCultureIgnoreCase);
                    speedMinimum = -4;
                    speedMaximum = 8;
                }
                catch { }
            }
            else if (sessionType == SessionDataType.HTML)
            {
                // In the HTML page the ID value starts at index 24 and its last character is
                // dropped, so a 30-character line gives the 5 characters at 24 to 28. The key
                // starts at 25 and drops its last two characters.
                foreach (string line in sessionData.Split(new string[] {"\r\n"}, StringSplitOptions.None))
                {
                    if (line.Length >= 20 && line.Substring(7, 12) == "ConnectionID")
                    {
                        sessionID = int.Parse(line.Substring(24, line.Length - 25));
                    }
                    else if (line.Length >= 21 && line.Substring(7, 13) == "ConnectionKey")
                    {
                        sessionKey = line.Substring(25, line.Length - 27);
                    }
                }
            }
            // Covers an XML reply that parsed to 0 and an HTML page with no ConnectionID line.
            if (sessionID == 0)
            {
                throw new Exception("Unable to create a remote playback session.");
            }

            sessionParameters = "ID=" + sessionID + "&Key=" + Uri.EscapeDataString(sessionKey);

            // Sessions from the HTML fallback are never closed explicitly; they end with the
            // stream or the server.
            canCloseSession = sessionType == SessionDataType.XML;

            var streamName = String.Empty;
            if (streamType == RemotePlaybackStreamType.H264)
            {
                streamName = "stream.dat";
            }
            else if (streamType == RemotePlaybackStreamType.iPeg)
            {
                streamName = "stream.ipeg";
            }
            else if (streamType == RemotePlaybackStreamType.Jpeg)
            {
                streamName = "stream.mjpg";
            }
            // For example stream.ipeg?ID=42&Key=abc under the playback address. The receiver
            // connects in its own constructor, and a closed stream later resets sessionID through
            // ClosedStream.
            var streamUri = new Uri(new Uri(client.BaseAddress), streamName + "?" + sessionParameters);
            videoStream = new PlaybackStreamReceiver(streamUri);
            videoStream.NewPartEvent += videoStream_NewPart;
            videoStream.StreamClosedEvent += videoStream_StreamClosed;
            keepaliveTimer.Enabled = true;
        }

        public string UserAgent
        {
            get { return client.UserAgent; }
            set
            {
                client.UserAgent = value;
            }
        }

        private class WebClientEx : WebClient, ICloneable
        {
            private string userAgent;
            private bool preAuthenticate;
            public string UserAgent
            {
                get { return userAgent; }
                set { userAgent = value; }
            }

            public bool PreAuthenticate
            {
                get { return preAuthenticate; }
                set { preAuthenticate = value; }
            }

            /// <summary>
            /// Applied to every request this client makes, including the download copy. The cast
            /// assumes an http or https address.
            /// </summary>
            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest w = base.GetWebRequest(address);
                ((HttpWebRequest) w).UserAgent = userAgent;
                w.PreAuthenticate = preAuthenticate;
                ((HttpWebRequest) w).KeepAlive = false;
                return w;
            }

            /// <summary>
            /// Copies the base address, credentials, encoding, proxy, cache policy, agent and
            /// pre-authentication. CreateVideo uses it so the download and its progress handlers
            /// run on their own client.
            /// </summary>
            internal WebClientEx Clone()
            {
                var wc = new WebClientEx();
                wc.BaseAddress = BaseAddress;
                wc.CachePolicy = CachePolicy;
                wc.Credentials = Credentials;
                wc.Encoding = Encoding;
                wc.PreAuthenticate = PreAuthenticate;
                wc.Proxy = Proxy;
                wc.UserAgent = UserAgent;
                return wc;
            }

            object ICloneable.Clone()
            {
                return Clone();
            }
        }

        /// <summary>
        /// The same fixed set is returned whatever the stream type or session state.
        /// </summary>
        public override PlaybackCapabilities Capabilities
        {
            get
            {
                PlaybackCapabilities caps = PlaybackCapabilities.None;
                caps |= PlaybackCapabilities.DirectRender | PlaybackCapabilities.TimelineImageOnly;
                caps |= PlaybackCapabilities.VideoGeneration;
                return caps;
            }
        }

        void keepaliveTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Non-blocking, so the release key and frame index are left unchanged; a failure
                // is reported through OnPlayException rather than thrown.
                SendRequest("action.cgi", false);
            }
            catch (Exception ex)
            {
                OnPlayException(ex);
            }
        }

        /// <summary>
        /// The first call creates the session and stream; later calls reuse them with a load
        /// action. The loading state ends when the stream sends an image or AtEnd part.
        /// </summary>
        public override void Load(DateTime date)
        {
            if (sessionID != 0 && playing)
            {
                Stop();
            }
            OnLoadingStarted();
            loadedDate = date.Date;
            loading = true;
            if (sessionID == 0)
            {
                CreateSession(date);
            }
            else
            {
                SendRequest("action.cgi?action=load&year=" + date.Year + "&month=" + date.Month + "&day=" + date.Day, true);
            }
            doubleRender = true; // render when done loading
        }

        public override bool HasImages
        {
            get { return hasImages; }
        }

        public override TimeSpan Time
        {
            get
            {
                return imageTime.TimeOfDay;
            }
            set
            {
                // The timecode is sent as fractional minutes since midnight, with a decimal point
                // whatever the culture, for example 01:30:30 gives 90.5.
                SendRequest("action.cgi?action=specframe&timecode=" + value.TotalMinutes.ToString(System.Globalization.CultureInfo.InvariantCulture), true);
                doubleRender = true; // render when done loading
                // The time is updated and announced before any frame for it arrives; the next
                // rendered frame then overwrites it with the frame's own time.
                imageTime = loadedDate.Date + value;
                OnNewTime(imageTime);
            }
        }

        public override DateTime FullTime
        {
            get
            {
                return imageTime;
            }
        }

        public override System.IntPtr PreviewWindow
        {
            get
            {
                return previewWindow;
            }
            // The old window is unhooked before the new one is hooked. The viewer is created only
            // the first time a non-zero window is set, and UpdatePreviewWindow runs even when the
            // handle is unchanged.
            set
            {
                if (previewWindow != value)
                {
                    if (previewWindow != IntPtr.Zero) previewSubclass.ReleaseHandle();
                    previewWindow = value;
                    if (previewWindow != IntPtr.Zero)
                    {
                        previewSubclass.AssignHandle(previewWindow);
                        if (h264Viewer == null)
                        {
                            h264Viewer = new H264ViewerLib.H264ViewClass();
                            h264Viewer.ForceNoDXVA = 1;
                            h264Viewer.Initialise();
                        }
                    }
                }
                UpdatePreviewWindow();
            }
        }

        /// <summary>
        /// Points the viewer at the window and redraws the last decoded image. Before any window
        /// has been set the viewer is null; that exception, and any other, is swallowed.
        /// </summary>
        public override void UpdatePreviewWindow()
        {
            try
            {
                h264Viewer.TargetWindow = previewWindow.ToInt32();
                imageDecoder.Render(previewWindow.ToInt32());
            }
            catch (Exception) {}
        }

        private void previewSubclass_Paint()
        {
            UpdatePreviewWindow();
        }

        private class PreviewSubclass : NativeWindow
        {
            public delegate void PaintDelegate();
            public event PaintDelegate Paint;
            
            [DllImport("user32.dll")]
            private static extern bool ValidateRect(IntPtr hWnd, IntPtr lpRect);

            protected override void WndProc(ref Message m)
            {
                switch (m.Msg)
                {
                    // ValidateRect with a null rectangle marks the whole client area as painted,
                    // so Windows stops sending WM_PAINT for it.
                    case 0x000F: // WM_PAINT
                        if (Paint != null) Paint();
                        ValidateRect(m.HWnd, IntPtr.Zero);
                        break;
                    case 0x0014: // WM_ERASEBKGND
                        // We don't erase the background, we just render over the top of everything,
                        // so it doesn't matter what it looks like in the space around a video.
                        m.Result = new IntPtr(1);
                        break;
                    default:
                        base.WndProc(ref m);
                        break;
                }
            }
        }

        /// <summary>
        /// Until a frame has been decoded these sizes come from the decoders' initial state.
        /// </summary>
        public override System.Drawing.Size Size
        {
            get
            {
                if (h264Stream)
                {
                    return new System.Drawing.Size(h264Viewer.XRes, h264Viewer.YRes);
                }
                else
                {
                    return new System.Drawing.Size(imageDecoder.Width, imageDecoder.Height);
                }
            }
        }

        /// <summary>
        /// The local playing flag is set before the request, so an AtEnd part later raises
        /// OnStopped(true).
        /// </summary>
        public override void Play(PlaybackDirection direction)
        {
            playDirection = direction;
            playing = true;
            if (direction == PlaybackDirection.Forward)
            {
                SendRequest("action.cgi?action=play", true);
            }
            else
            {
                SendRequest("action.cgi?action=bplay", true);
            }
            OnPlaying(direction);
        }

        public override void Stop()
        {
            playing = false;
            SendRequest("action.cgi?action=stop", true);
            OnStopped(false);
        }

        public override void Seek(PlaybackDirection direction, bool keyFrame, uint count)
        {
            // Forward with count 5 sends "action=next&count=5"; a count of 0 leaves the count out.
            SendRequest("action.cgi?action=" + ((direction == PlaybackDirection.Forward) ? "next" : "previous") + ((count == 0) ? "" : "&count=" + Math.Abs((long)count)), true);
        }

        public override void SeekEnd(PlaybackDirection direction)
        {
            SendRequest("action.cgi?action=" + ((direction == PlaybackDirection.Forward) ? "last" : "first"), true);
        }

        /// <summary>
        /// The new key is not sent to the server, so no incoming frame matches it and rendering
        /// stops until the next blocking request sends a fresh key.
        /// </summary>
        public override void PauseRendering()
        {
            releaseKey = new Random().Next(10000, 99999).ToString();
        }
                
        /// <summary>
        /// The blocking flag decides whether a new release key and the current frame index go with
        /// the request. For example "action.cgi?action=stop" becomes
        /// "action.cgi?action=stop&amp;ID=42&amp;Key=abc&amp;releasekey=12345&amp;FrameIndex=7&amp;uniq="
        /// plus the current millisecond.
        /// </summary>
        private void SendRequest(string action, bool blockRendering)
        {
            if (sessionID == 0)
            {
                // connection has been terminated.
                return;
            }

            if (blockRendering)
            {
                // Next(10000, 99999) gives a five-digit key from 10000 to 99998.
                releaseKey = new Random().Next(10000, 99999).ToString();
            }
            var url = action + (action.Contains("?") ? "&" : "?") + sessionParameters + (blockRendering ? "&releasekey=" + releaseKey + "&FrameIndex=" + frameIndex : "") + "&uniq=" + DateTime.Now.Millisecond;
            client.DownloadData(url);
        }

        /// <summary>
        /// Runs on the main context for an AtEnd part: a load with no frames ends with hasImages
        /// false, and running playback reports a stop at the end.
        /// </summary>
        void NewEndFrame(object parameters)
        {
            if (loading)
            {
                loading = false;
                hasImages = false;
                // There is no viewer until a preview window is set.
                if (h264Viewer != null) h264Viewer.ShowWindow(0);
                OnUpdateTimeline();
                OnLoadingFinished();
            }
            if (playing)
            {
                playing = false;
                OnStopped(true);
            }
        }

        public override int Speed
        {
            get { return speed; }
            // Restarting the timer means a burst of changes sends only the last value once the 250
            // ms timer expires.
            set
            {
                speed = value;
                speedUpdateTimer.Enabled = false;
                speedUpdateTimer.Enabled = true;
            }
        }

        /// <summary>
        /// In the basic scheme speed s is sent as 2 - s, so 0 gives 2, 2 gives 0 and -2 gives 4; in
        /// the extended scheme the value is sent unchanged as speed2.
        /// </summary>
        void speedUpdateTimer_Tick(object sender, EventArgs e)
        {
            speedUpdateTimer.Enabled = false;
            if (extendedSpeeds)
            {
                SendRequest("action.cgi?action=speed&speed2=" + speed, false);
            }
            else
            {
                SendRequest("action.cgi?action=speed&speed=" + (-speed + 2), false);
            }
        }

        public override int MaxSpeed
        {
            get { return (extendedSpeeds && h264Stream) ? speedMaximum : 2; }
        }

        public override int MinSpeed
        {
            get { return (extendedSpeeds && h264Stream) ? speedMinimum : -2; }
        }

        [Obsolete("This source does not support timeline data.")]
        public override int[] TimelineData
        {
            get
            {
                throw new Exception("Timeline data is not supported.");
            }
        }

        /// <summary>
        /// Falls back to Timeline.TimelineImage with a zero-filled array when there is no session
        /// or the request fails. The MemoryStream is left open because GDI+ keeps reading the
        /// stream for the bitmap's lifetime.
        /// </summary>
        public override Image TimelineImage(Size size)
        {
            if (sessionID == 0)
            {
                //connection has been terminated, don't attempt to load timeline
                return Timeline.TimelineImage(new int[1440], size);
            }

            try
            {
                byte[] imageData = client.DownloadData("timeline.bmp?width=" + size.Width + "&height=" + size.Height + "&" + sessionParameters + "&uniq=" + DateTime.Now.Millisecond);
                MemoryStream imageVideoStream = new MemoryStream(imageData);
                Bitmap image = new Bitmap(imageVideoStream);
                return image;
            }
            catch (WebException)
            {
                return Timeline.TimelineImage(new int[1440], size);
            }
        }

        /// <summary>
        /// Both branches flip the rows vertically. The H.264 branch returns a copy, which owns its
        /// pixels; the other branch builds its bitmap over the decoder's memory.
        /// </summary>
        public override Image GetImage()
        {
            if (h264Stream)
            {
                byte[] data = (byte[]) h264Viewer.RenderedFrame;
                GCHandle pinnedData = GCHandle.Alloc(data, GCHandleType.Pinned);
                var h = new BitmapData();
                using (BinaryReader r = new BinaryReader(new MemoryStream(data)))
                {
                    // The first four bytes are skipped, width and height follow, and the pixels
                    // start at byte 40 at 4 bytes each.
                    r.ReadInt32();
                    h.Width = r.ReadInt32();
                    h.Height = r.ReadInt32();
                    h.PixelFormat = PixelFormat.Format32bppRgb;
                    h.Stride = h.Width*4;
                    h.Scan0 = Marshal.UnsafeAddrOfPinnedArrayElement(data, 40);
                }
                Bitmap image = new Bitmap(h.Width, h.Height, h.Stride, h.PixelFormat, h.Scan0);
                image.RotateFlip(RotateFlipType.Rotate180FlipX);
                // The copy owns its pixels, so the array can be unpinned.
                Bitmap copy = new Bitmap(image);
                image.Dispose();
                pinnedData.Free();
                return copy;
            }
            else
            {
                IntPtr imageData = new IntPtr(imageDecoder.MemPointer);
                if (imageData == IntPtr.Zero)
                {
                    throw new Exception("No image is currently available");
                }
                Bitmap image = new Bitmap(imageDecoder.Width, imageDecoder.Height, 4 * imageDecoder.Width,
                                          PixelFormat.Format32bppRgb, imageData);
                image.RotateFlip(RotateFlipType.Rotate180FlipX);
                return image;
            }
        }

        public override byte[] GetImageData(ImageFormat format)
        {
            throw new Exception("The " + format + " image format is not supported.");
        }

        /// <summary>
        /// Runs in two phases that share one progress scale. Export progress is halved and download
        /// progress maps to 50 to 100, so an export at 80 reports 40 and a download at 60 reports
        /// 80.
        /// </summary>
        public override void CreateVideo(TimeSpan start, TimeSpan end, string filename, int sizeLimit, ProgressCallback progressCallback)
        {
            var requestUrl = @"/export/exportvideo?feed=" +
                             Uri.EscapeDataString(feedID) + @"&start=" +
                             Uri.EscapeDataString(loadedDate.Add(start).ToString("yyyy-MM-dd HH:mm:ss")) + @"&end=" +
                             Uri.EscapeDataString(loadedDate.Add(end).ToString("yyyy-MM-dd HH:mm:ss"));
            var uri = new Uri(requestUrl, UriKind.Relative);
            string response = client.DownloadString(uri + clientUserString);
            XmlDocument responseDoc = new XmlDocument();
            responseDoc.LoadXml(response);
            if (responseDoc.SelectSingleNode("export/error") != null)
            {
                throw new PlaybackException(responseDoc.SelectSingleNode("export/error").InnerText);
            }
            var exportId = responseDoc.SelectSingleNode("export/id").InnerText;

            // Both export URLs begin with a slash, so they resolve from the server root rather
            // than under playback/.
            Uri u = new Uri("/export/exportvideo?id=" + Uri.EscapeDataString(exportId), UriKind.Relative);

            var exportProgress = 0;
            var exportStatus = String.Empty;
            var cancelled = false;
            var completed = false;
            var lastUpdateTimeTicks = DateTime.MinValue.Ticks;
            do
            {
                // The server is polled at most once a second. Starting from MinValue makes the
                // first poll happen at once.
                if (DateTime.Now.Ticks - lastUpdateTimeTicks > TimeSpan.TicksPerSecond)
                {
                    lastUpdateTimeTicks = DateTime.Now.Ticks;
                    response = client.DownloadString(u);
                    responseDoc = new XmlDocument();
                    responseDoc.LoadXml(response);
                    exportProgress = (int)float.Parse(responseDoc.SelectSingleNode("export/progress").InnerText, System.Globalization.CultureInfo.InvariantCulture);
                    exportStatus = responseDoc.SelectSingleNode("export/message") == null
                        ? "Exporting frames"
                        : responseDoc.SelectSingleNode("export/message").InnerText;
                    switch (responseDoc.SelectSingleNode("export/status").InnerText)
                    {
                        case "failed":
                            throw new PlaybackException(responseDoc.SelectSingleNode("export/error").InnerText);
                        case "completed":
                            completed = true;
                            break;
                    }
                }

                if (progressCallback != null)
                {
                    cancelled = progressCallback(exportProgress / 2, exportStatus);
                }

                Thread.Sleep(0);

                // Cancelling during export asks the server to cancel and returns without
                // downloading.
                if (cancelled)
                {
                    client.DownloadString(u + "&cancel");
                    break;
                }
            } while (!completed);
            if (cancelled)
            {
                return;
            }

            downloadProgress = 0;
            downloadComplete = false;
            downloadException = null;
            var wc = client.Clone();
            wc.DownloadProgressChanged += client_DownloadProgressChanged;
            wc.DownloadFileCompleted += client_DownloadFileCompleted;
            var downloadUrl = new Uri("/export/video.avi?id=" + Uri.EscapeDataString(exportId), UriKind.Relative);
            wc.DownloadFileAsync(downloadUrl, filename);
            // After CancelAsync the loop still waits for the completion handler. A cancelled
            // download leaves downloadException null, so the method returns without throwing.
            do
            {
                if (progressCallback != null)
                {
                    cancelled = progressCallback(50 + downloadProgress/2, "Downloading video");
                }
                Thread.Sleep(0);
                if (cancelled)
                {
                    wc.CancelAsync();
                }
            } while (!downloadComplete);
            if (downloadException != null)
            {
                throw new PlaybackException(downloadException.Message, downloadException);
            }
        }

        void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            downloadProgress = e.ProgressPercentage;
        }

        /// <summary>
        /// Sets the completion flag that ends the wait loop in CreateVideo; an error is kept only
        /// when the download was not cancelled.
        /// </summary>
        void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            downloadComplete = true;
            if (!e.Cancelled) downloadException = e.Error;
        }

        /// <summary>
        /// Only clears the ID, so later requests and Dispose do not contact the server. The stream
        /// and timers are left running.
        /// </summary>
        public void TerminateSession()
        {
            sessionID = 0;
        }

        /// <summary>
        /// Only XML sessions that are still alive are closed on the server. Then the timers stop,
        /// the video stream is closed and the preview window is unhooked.
        /// </summary>
        public override void Dispose()
        {
            if (canCloseSession && sessionID != 0)
            {
                SendRequest("closesession", false);
            }
            keepaliveTimer.Dispose();
            speedUpdateTimer.Dispose();
            if (videoStream != null)
            {
                videoStream.Close();
            }
            if (previewWindow != IntPtr.Zero)
            {
                previewSubclass.ReleaseHandle();
            }
        }

        /// <summary>
        /// Header names are matched case-sensitively, and a missing header throws
        /// KeyNotFoundException on the stream thread. Loading and Empty parts are ignored.
        /// </summary>
        void videoStream_NewPart(Dictionary<string, string> headers, byte[] content)
        {
            string frameType = headers["X-FrameType"];
            switch (frameType)
            {
                case "Loading":
                    break;
                case "Empty":
                    break;
                case "Image":
                    mainContext.Send(NewFramePart, new object[]
                    {
                        content, headers["Content-Type"], headers["X-FrameTime"], headers["X-FrameControl"], headers["X-FrameIndex"]
                    });
                    break;
                case "AtEnd":
                    mainContext.Send(NewEndFrame, null);
                    break;
                default:
                    OnPlayException(new PlaybackException("Unknown frame type: " + frameType));
                    break;
            }
        }

        /// <summary>
        /// The parameters arrive in the order built in videoStream_NewPart. The frame is always
        /// decoded so decoder state stays current, but it is drawn, timed and indexed only when it
        /// passes the release-key check.
        /// </summary>
        void NewFramePart(object parameters)
        {
            var parameterArray = (object[]) parameters;
            var content = (byte[]) parameterArray[0];
            var contentType = (string) parameterArray[1];
            var time = (string) parameterArray[2];
            var controlFlags = (string) parameterArray[3];
            var index = (string) parameterArray[4];
            bool renderFrame = (releaseKey == "" || releaseKey == controlFlags);
            if (renderFrame)
            {
                frameIndex = index;
            }

            if (contentType.Equals("image/h264",StringComparison.InvariantCultureIgnoreCase))
            {
                DecodeH264Frame(content, renderFrame);
                h264Stream = true;
            }
            else
            {
                DecodeiPegFrame(content, contentType.Equals("image/ipeg", StringComparison.InvariantCultureIgnoreCase), renderFrame);
                h264Stream = false;
            }

            if (renderFrame)
            {
                // The null provider means the current culture; "093015" becomes 09:30:15 on the
                // loaded date.
                var goalTime = DateTime.ParseExact(time, "HHmmss", null);
                imageTime = loadedDate.Date + goalTime.TimeOfDay;
                OnNewTime(imageTime);
            }

            if (loading)
            {
                loading = false;
                hasImages = true;
                if (h264Viewer != null) h264Viewer.ShowWindow(1);
                OnUpdateTimeline();
                OnLoadingFinished();
            }
        }        

        private void DecodeH264Frame(byte[] content, bool renderFrame)
        {
            // The buffer is 4 bytes longer than the frame; only the frame bytes are copied in. The
            // viewer has taken the frame when PutFrame returns.
            var pointer = Marshal.AllocCoTaskMem(content.Length + 4);
            Marshal.Copy(content, 0, pointer, content.Length);
            h264Viewer.PutFrame(pointer.ToInt32(), content.Length, renderFrame ? 1 : 0, 0);
            Marshal.FreeCoTaskMem(pointer);
            if (doubleRender)
            {
                doubleRender = false;
                // The flag is cleared before the repeat, so the frame is sent at most twice.
                DecodeH264Frame(content, renderFrame);
            }
        }

        private void DecodeiPegFrame(byte[] content, bool ipeg, bool renderFrame)
        {
            int c = 0;
            if (ipeg)
            {
                // Each record has a nonzero first byte and a 16-bit little-endian length: bytes 5,
                // 2, 0 give length 2 and move c from 0 to 5. A truncated record or one running
                // past the end drops the whole frame.
                while (c < content.Length && content[c] != 0)
                {
                    if (c + 2 >= content.Length) return;
                    int length = content[c + 1] + (content[c + 2] << 8);
                    c += length + 3;
                }
                if (c >= content.Length) return;
            }
            var handle = GCHandle.Alloc(content, GCHandleType.Pinned);
            IntPtr ptr = handle.AddrOfPinnedObject();
            // The array stays pinned only for this call; the decoder gets the start, the offset of
            // the data after the records and its length.
            imageDecoder.ReceiveUpdate(ipeg ? 1 : 0, ptr.ToInt32(), ptr.ToInt32() + c, 1, content.Length - c);
            handle.Free();

            if (!renderFrame) return;
            // Without a preview window the host is told through OnNewImage and can fetch the
            // picture with GetImage.
            if (previewWindow == IntPtr.Zero)
            {
                OnNewImage();
            }
            else
            {
                imageDecoder.Render(previewWindow.ToInt32());
            }
        }

        void videoStream_StreamClosed(bool streamError)
        {
            mainContext.Send(ClosedStream, null);
        }

        /// <summary>
        /// Any stream end, clean or after an error, ends the session and is reported as an expired
        /// session.
        /// </summary>
        void ClosedStream(object parameters)
        {
            sessionID = 0;
            OnPlayException(new RemoteSessionExpiredException());
        }

        private enum SessionDataType
        {
            XML, HTML
        }

        class PlaybackStreamReceiver : MultipartMimeReceiver
        {
            public delegate void NewPartDelegate(Dictionary<string, string> headers, byte[] content);

            public PlaybackStreamReceiver(Uri streamUri)
            {
                ConnectStream(streamUri);
            }

            public event NewPartDelegate NewPartEvent;

            /// <summary>
            /// Headers are split on CRLF or LF; a line without ": " becomes a key with an empty
            /// value. A repeated header name makes Dictionary.Add throw.
            /// </summary>
            protected override void ProcessPart(string headers, byte[] content)
            {
                string[] headersList = headers.Split(new string[] {"\r\n", "\n"}, StringSplitOptions.RemoveEmptyEntries);
                Dictionary<string, string> headerList = new Dictionary<string, string>();
                foreach (string s in headersList)
                {
                    int si = s.IndexOf(": ");
                    if (si == -1)
                    {
                        headerList.Add(s, string.Empty);
                    }
                    else
                    {
                        headerList.Add(s.Substring(0, si), s.Substring(si + 2));
                    }
                }
                if (NewPartEvent != null)
                {
                    NewPartEvent(headerList, content);
                }
            }

            public delegate void StreamClosedDelegate(bool streamError);
            public event StreamClosedDelegate StreamClosedEvent;

            /// <summary>
            /// Both a clean close and an error raise the closed event; Remote ignores the flag it
            /// passes.
            /// </summary>
            protected override void StreamClosed()
            {
                base.StreamClosed();
                if (StreamClosedEvent != null)
                {
                    StreamClosedEvent(false);
                }
            }

            protected override void StreamError(Exception ex)
            {
                base.StreamError(ex);
                if (StreamClosedEvent != null)
                {
                    StreamClosedEvent(true);
                }
            }
        }
    }
}
