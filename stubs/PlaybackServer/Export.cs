// Part of the stand-in playback server: a video export, written by the playback library's own
// MJPEG AVI writer from the recorded frames.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using dorraNo.Console.Playback;

namespace PlaybackServer
{
    internal class Export
    {
        public int Id;
        public string File;
        public volatile string Status = "running";
        public volatile int Progress;
        public string Message = "Exporting frames";
        public string Error;
        public volatile bool Cancelled;

        public void Run(List<Frame> frames, DateTime start, DateTime end)
        {
            try
            {
                new FramesPlayback(frames).CreateVideo(start.TimeOfDay, end.TimeOfDay, File, (progress, status) =>
                {
                    Progress = progress;
                    Thread.Sleep(400);
                    return Cancelled;
                });
                Status = Cancelled ? "cancelled" : "completed";
                Progress = 100;
                if (Cancelled)
                    System.IO.File.Delete(File);
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                Status = "failed";
            }
        }

        /// <summary>
        /// A video sequence over the export's frames.
        /// </summary>
        private class FramesPlayback : Playback
        {
            private readonly List<Frame> frames;
            private int current;

            public FramesPlayback(List<Frame> frames)
            {
                this.frames = frames;
            }

            public override int StartVideoSequence(TimeSpan start, TimeSpan end)
            {
                current = 0;
                return frames.Count;
            }

            public override byte[] GetVideoData()
            {
                return System.IO.File.ReadAllBytes(frames[current].Path);
            }

            public override bool NextVideoFrame()
            {
                return ++current < frames.Count;
            }

            public override void EndVideoSequence()
            {
            }

            public override PlaybackCapabilities Capabilities { get { return PlaybackCapabilities.VideoSequencing; } }
            public override void Load(DateTime date) { throw new NotSupportedException(); }
            public override bool HasImages { get { return frames.Count > 0; } }
            public override TimeSpan Time { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override DateTime FullTime { get { throw new NotSupportedException(); } }
            public override Size Size { get { throw new NotSupportedException(); } }
            public override void Play(PlaybackDirection direction) { throw new NotSupportedException(); }
            public override void Stop() { }
            public override void Seek(PlaybackDirection direction, bool keyFrame, uint count) { throw new NotSupportedException(); }
            public override void SeekEnd(PlaybackDirection direction) { throw new NotSupportedException(); }
            public override int Speed { get { return 0; } set { } }
            public override int MinSpeed { get { return 0; } }
            public override int MaxSpeed { get { return 0; } }
            public override int[] TimelineData { get { throw new NotSupportedException(); } }
            public override Image GetImage() { throw new NotSupportedException(); }
            public override byte[] GetImageData(ImageFormat format) { throw new NotSupportedException(); }
            public override void Dispose() { }
        }
    }
}
