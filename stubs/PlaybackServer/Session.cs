// Part of the stand-in playback server: one client's session, its stream and its playback.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace PlaybackServer
{
    internal class Session
    {
        public readonly int Id;
        public readonly string Key;
        public DateTime LastRequest = DateTime.Now;
        private readonly Server server;
        private readonly string feed;
        private readonly object streamLock = new object();
        private readonly ManualResetEvent closed = new ManualResetEvent(false);
        private List<Frame> frames = new List<Frame>();
        private int index;
        private string releaseKey = "";
        private HttpListenerResponse stream;
        private string format;
        private int speed2;
        private int direction;
        private Thread player;

        public Session(int id, string key, Server server, string feed)
        {
            Id = id;
            Key = key;
            this.server = server;
            this.feed = feed;
        }

        public void LoadDay(DateTime date)
        {
            frames = server.Frames(feed, date);
            index = 0;
        }

        /// <summary>
        /// Serves the multipart stream until the session ends: loading, then the current frame.
        /// </summary>
        public void Stream(HttpListenerResponse response, string format)
        {
            response.ContentType = "multipart/x-mixed-replace; boundary=frame";
            response.SendChunked = true;
            lock (streamLock)
            {
                stream = response;
                this.format = format;
            }
            SendLoaded();
            closed.WaitOne();
            try
            {
                response.Close();
            }
            catch (Exception)
            {
            }
        }

        public void Close()
        {
            StopPlaying();
            closed.Set();
        }

        public int[] Timeline()
        {
            int[] minutes = new int[1440];
            foreach (Frame frame in frames)
                minutes[(int)frame.Time.TimeOfDay.TotalMinutes]++;
            return minutes;
        }

        public void Action(NameValueCollection query)
        {
            if (query["releasekey"] != null)
                releaseKey = query["releasekey"];
            switch (query["action"])
            {
                case "play":
                case "bplay":
                    StopPlaying();
                    direction = query["action"] == "play" ? 1 : -1;
                    player = new Thread(Play) { IsBackground = true };
                    player.Start();
                    break;
                case "stop":
                    StopPlaying();
                    break;
                case "next":
                case "previous":
                    StopPlaying();
                    int count = int.Parse(query["count"] ?? "1") * (query["action"] == "next" ? 1 : -1);
                    MoveTo(Math.Max(0, Math.Min(frames.Count - 1, index + count)));
                    break;
                case "first":
                    StopPlaying();
                    MoveTo(0);
                    break;
                case "last":
                    StopPlaying();
                    MoveTo(frames.Count - 1);
                    break;
                case "specframe":
                    StopPlaying();
                    double minutes = double.Parse(query["timecode"], CultureInfo.InvariantCulture);
                    int found = frames.FindIndex(f => f.Time.TimeOfDay.TotalMinutes >= minutes);
                    MoveTo(found == -1 ? frames.Count - 1 : found);
                    break;
                case "load":
                    StopPlaying();
                    LoadDay(new DateTime(int.Parse(query["year"]), int.Parse(query["month"]), int.Parse(query["day"])));
                    SendLoaded();
                    break;
                case "speed":
                    // The basic protocol counts the other way, offset by 2.
                    speed2 = query["speed2"] != null ? int.Parse(query["speed2"]) : 2 - int.Parse(query["speed"]);
                    break;
            }
        }

        private void StopPlaying()
        {
            Thread playing = player;
            player = null;
            if (playing != null && playing != Thread.CurrentThread)
                playing.Join();
        }

        private void Play()
        {
            while (player == Thread.CurrentThread)
            {
                Thread.Sleep((int)(200 * Math.Pow(2, -speed2 / 2.0)));
                if (player != Thread.CurrentThread)
                    return;
                int next = index + direction;
                if (next < 0 || next >= frames.Count)
                {
                    player = null;
                    SendPart("AtEnd", null);
                    return;
                }
                MoveTo(next);
            }
        }

        private void MoveTo(int frame)
        {
            if (frame < 0)
            {
                SendPart("AtEnd", null);
                return;
            }
            index = frame;
            SendPart("Image", frames[frame]);
        }

        /// <summary>
        /// Loading a day takes the server a moment before its first frame.
        /// </summary>
        private void SendLoaded()
        {
            SendPart("Loading", null);
            Thread.Sleep(300);
            MoveTo(frames.Count == 0 ? -1 : 0);
        }

        private void SendPart(string type, Frame frame)
        {
            lock (streamLock)
            {
                if (stream == null)
                    return;
                byte[] content = new byte[0];
                StringBuilder headers = new StringBuilder("--frame\r\n");
                if (frame != null)
                {
                    content = File.ReadAllBytes(frame.Path);
                    string type2 = "image/jpeg";
                    if (format == "ipeg")
                    {
                        // An iPeg frame: its header records end with a zero byte, none here.
                        byte[] ipeg = new byte[content.Length + 1];
                        content.CopyTo(ipeg, 1);
                        content = ipeg;
                        type2 = "image/ipeg";
                    }
                    else if (format == "dat")
                    {
                        type2 = "image/h264";
                    }
                    headers.Append("Content-Type: " + type2 + "\r\n");
                    headers.Append("X-FrameTime: " + frame.Time.ToString("HHmmss") + "\r\n");
                    headers.Append("X-FrameControl: " + releaseKey + "\r\n");
                    headers.Append("X-FrameIndex: " + index + "\r\n");
                }
                headers.Append("X-FrameType: " + type + "\r\n");
                headers.Append("Content-Length: " + content.Length + "\r\n\r\n");
                try
                {
                    byte[] head = Encoding.ASCII.GetBytes(headers.ToString());
                    stream.OutputStream.Write(head, 0, head.Length);
                    stream.OutputStream.Write(content, 0, content.Length);
                    stream.OutputStream.Write(new byte[] { 13, 10 }, 0, 2);
                    stream.OutputStream.Flush();
                }
                catch (Exception)
                {
                    stream = null;
                    closed.Set();
                }
            }
        }
    }
}
