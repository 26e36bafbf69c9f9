/*
 * Tests the playback base class's shared behaviour and its static timeline renderer. The renderer
 * tests cover bars summed per column and scaled against a height floor, plus end-of-day markers.
 * The base class tests cover the default video export, which writes an AVI from the sequence
 * methods, seeking by frame index, tripwire markers shown only when capabilities allow, and the
 * play-exception event deciding whether Stop runs. FramesPlayback stands in for a real source. Its
 * sequence methods walk a list of JPEG frames with a cursor, so the base class code runs without
 * any server.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using dorraNo.Console.Playback;
using Xunit;

namespace dorraNo.Tests
{
    public class TimelineTests
    {
        [Fact]
        public void BarsSumMinutesIntoColumnsOverAHeightFloorWithMarkers()
        {
            // One entry per minute of the day. At width 360, every 1440 / 360 = 4 minutes share a
            // column, so minutes 0 to 3 add up in column 0.
            int[] minutes = new int[1440];
            minutes[0] = 3;
            minutes[3] = 3;     // same column as minute 0 at width 360
            // 720 / 4 puts this count in column 180, and its 30 is the highest count in the array.
            minutes[720] = 30;  // column 180, the highest, fills the height
            // A marker at 23:59:59 falls in the last column, 359, which is checked for blue at the
            // top row.
            Bitmap image = (Bitmap)Timeline.TimelineImage(minutes, new Size(360, 30),
                new[] { new TimelineMarker(23, 59, 59, Color.Blue) });

            // Column 0 holds 6 counts; the floor makes the scale 30 / 30, so 6 rows are red.
            Assert.Equal(Color.Red.ToArgb(), image.GetPixel(0, 29).ToArgb());
            // Rows count up from the bottom of the 30-row image, so rows 24 to 29 are the six red
            // rows.
            Assert.Equal(Color.Red.ToArgb(), image.GetPixel(0, 24).ToArgb());
            Assert.Equal(Color.White.ToArgb(), image.GetPixel(0, 23).ToArgb());
            // A count equal to the height draws the bar all the way to row 0.
            Assert.Equal(Color.Red.ToArgb(), image.GetPixel(180, 0).ToArgb());
            // Column 1 covers minutes 4 to 7, which are all zero.
            Assert.Equal(Color.White.ToArgb(), image.GetPixel(1, 29).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(359, 0).ToArgb());

            // Small counts stay small: a lone count of 1 on 20 rows is scaled against the floor of
            // 16, 1 / 0.8 rounded up to 2 rows, not the whole bar.
            int[] ones = new int[1440];
            ones[100] = 1;
            // At width 1440 each column is one minute. No markers are given here.
            Bitmap small = (Bitmap)Timeline.TimelineImage(ones, new Size(1440, 20));
            // Rows 18 and 19 are the two red rows. Row 17 above them stays white.
            Assert.Equal(Color.Red.ToArgb(), small.GetPixel(100, 18).ToArgb());
            Assert.Equal(Color.White.ToArgb(), small.GetPixel(100, 17).ToArgb());
        }
    }

    /// <summary>
    /// A source of the frames it is given, to follow the base class's defaults.
    /// </summary>
    public class FramesPlayback : Playback
    {
        /// <summary>
        /// GetVideoData hands these frames out in order during a sequence. Each is expected to hold
        /// JPEG bytes.
        /// </summary>
        public List<byte[]> Frames = new List<byte[]>();
        /// <summary>
        /// Cursor into Frames, -1 until a sequence starts. Seek and SeekEnd also move it, so tests
        /// can read where the base class's seeks land.
        /// </summary>
        public int Current = -1;
        /// <summary>
        /// Set by Stop, so a test can tell whether the base class called it.
        /// </summary>
        public bool StopCalled;
        /// <summary>
        /// Set by EndVideoSequence, showing that an export closed its sequence.
        /// </summary>
        public bool Ended;
        /// <summary>
        /// Returned as Capabilities. A test switches it on to turn on tripwire marking.
        /// </summary>
        public PlaybackCapabilities Caps = PlaybackCapabilities.None;

        public override PlaybackCapabilities Capabilities { get { return Caps; } }
        public override void Load(DateTime date) { }
        public override bool HasImages { get { return Frames.Count > 0; } }
        public override TimeSpan Time { get; set; }
        public override DateTime FullTime { get { return DateTime.Today; } }
        public override Size Size { get { return new Size(8, 8); } }
        public override void Play(PlaybackDirection direction) { }
        public override void Stop() { StopCalled = true; }
        /// <summary>
        /// Moves the cursor relative to where it stands, with no limits. So Seek(2) then Seek(1)
        /// only ends at 1 if the base class's Seek(int) first returns to the start.
        /// </summary>
        public override void Seek(PlaybackDirection direction, bool keyFrame, uint count) { Current += direction == PlaybackDirection.Forward ? (int)count : -(int)count; }
        /// <summary>
        /// Backward goes to frame 0. Forward goes to the last index, Frames.Count - 1.
        /// </summary>
        public override void SeekEnd(PlaybackDirection direction) { Current = direction == PlaybackDirection.Backward ? 0 : Frames.Count - 1; }
        public override int Speed { get; set; }
        public override int MinSpeed { get { return -2; } }
        public override int MaxSpeed { get { return 2; } }
        public override int[] TimelineData { get { return new int[1440]; } }
        public override Image GetImage() { return null; }
        public override byte[] GetImageData(ImageFormat format) { return null; }
        public override void Dispose() { }
        /// <summary>
        /// One tripwire at noon, which lands in column 720 on a 1440-wide timeline.
        /// </summary>
        public override DateTime[] TimelineTripwireData { get { return new[] { DateTime.Today.AddHours(12) }; } }

        /// <summary>
        /// Ignores start and end: the cursor resets to the first frame and the whole list is
        /// reported, so an export always covers every frame.
        /// </summary>
        public override int StartVideoSequence(TimeSpan start, TimeSpan end) { Current = 0; return Frames.Count; }
        public override byte[] GetVideoData() { return Frames[Current]; }
        /// <summary>
        /// Pre-increments the cursor, so with three frames the third call returns false and ends
        /// the sequence.
        /// </summary>
        public override bool NextVideoFrame() { return ++Current < Frames.Count; }
        public override void EndVideoSequence() { Ended = true; }

        /// <summary>
        /// Exposes the protected OnPlayException so a test can raise the event the way a source
        /// would.
        /// </summary>
        public void Fail(Exception ex) { OnPlayException(ex); }
    }

    public class PlaybackBaseTests
    {
        /// <summary>
        /// Each frame is 16 by 8, while the stub reports a Size of 8 by 8. The AVI width of 16
        /// checked at offset 64 therefore comes from the frame data.
        /// </summary>
        private static byte[] Jpeg(Color colour)
        {
            using (Bitmap bitmap = new Bitmap(16, 8))
            using (MemoryStream data = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bitmap)) g.Clear(colour);
                bitmap.Save(data, System.Drawing.Imaging.ImageFormat.Jpeg);
                return data.ToArray();
            }
        }

        [Fact]
        public void DefaultCreateVideoWritesTheSequenceAsAnMjpegAviAndStopsWhenAsked()
        {
            FramesPlayback playback = new FramesPlayback();
            playback.Frames.AddRange(new[] { Jpeg(Color.Red), Jpeg(Color.Green), Jpeg(Color.Blue) });
            // GetTempFileName creates an empty file, which the export then overwrites.
            string file = Path.GetTempFileName();
            List<int> progress = new List<int>();

            // The callback records each progress value and never asks to cancel.
            playback.CreateVideo(TimeSpan.Zero, TimeSpan.FromSeconds(3), file, 0, (p, s) => { progress.Add(p); return false; });

            byte[] avi = File.ReadAllBytes(file);
            Assert.Equal("RIFF", Encoding.ASCII.GetString(avi, 0, 4));
            // The RIFF size field counts everything after its own first 8 bytes.
            Assert.Equal(avi.Length - 8, BitConverter.ToInt32(avi, 4));
            Assert.Equal("AVI ", Encoding.ASCII.GetString(avi, 8, 4));
            Assert.Equal(3, BitConverter.ToInt32(avi, 48));          // avih total frames
            Assert.Equal(16, BitConverter.ToInt32(avi, 64));         // avih width
            // Three frames over a three-second span gives 1,000,000 microseconds a frame.
            Assert.Equal(1000000, BitConverter.ToInt32(avi, 32));    // a frame a second
            // Progress is a whole percent after each frame: 1/3 gives 33, 2/3 gives 66, 3/3 gives
            // 100.
            Assert.Equal(new[] { 33, 66, 100 }, progress);
            // The sequence is closed even after a full export.
            Assert.True(playback.Ended);

            // This overload has no 0 argument. The callback cancels at its first call, so the
            // header counts only the first frame.
            playback.CreateVideo(TimeSpan.Zero, TimeSpan.FromSeconds(3), file, (p, s) => true);
            Assert.Equal(1, BitConverter.ToInt32(File.ReadAllBytes(file), 48));
            File.Delete(file);

            // Seeking to a frame index goes from the start of the day, wherever playback stands.
            playback.Seek(2);
            // Seek(2) leaves the cursor at 2. Seeking to frame 1 then gives 1, not 3.
            playback.Seek(1);
            Assert.Equal(1, playback.Current);
        }

        [Fact]
        public void TimelineImageMarksTripwiresOnlyWhenTheSourceReportsThem()
        {
            FramesPlayback playback = new FramesPlayback();
            // Caps is None, so TimelineTripwireData is not drawn. The minute counts are all zero,
            // so only a marker could colour column 720.
            Bitmap plain = (Bitmap)playback.TimelineImage(new Size(1440, 10));
            Assert.Equal(Color.White.ToArgb(), plain.GetPixel(720, 0).ToArgb());

            playback.Caps = PlaybackCapabilities.TimelineTripwireCrosses;
            Bitmap marked = (Bitmap)playback.TimelineImage(new Size(1440, 10));
            Assert.NotEqual(Color.White.ToArgb(), marked.GetPixel(720, 0).ToArgb());
        }

        [Fact]
        public void PlayExceptionStopsPlaybackOnlyWhenAHandlerAsks()
        {
            FramesPlayback playback = new FramesPlayback();
            // With no handler attached, the exception leaves playback running.
            playback.Fail(new Exception("ignored"));
            Assert.False(playback.StopCalled);

            // The handler asks to stop only for the message "stop".
            playback.PlayException += (s, e) => e.StopPlaying = e.Exception.Message == "stop";
            playback.Fail(new Exception("stop"));
            Assert.True(playback.StopCalled);
        }
    }
}
