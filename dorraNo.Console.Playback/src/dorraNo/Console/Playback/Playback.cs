using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

namespace dorraNo.Console.Playback
{
	/// <summary>
	/// The base of every playback source. What each source must provide is abstract; the rest has
	/// a default: a feature the source lacks throws NotSupportedException, and a plain setting
	/// keeps what was set.
	/// </summary>
	public abstract class Playback : IDisposable
	{
		private IntPtr previewWindow = IntPtr.Zero;
		private bool motionOnly;
		private float enhancement = 1.0f;
		private int brightness;
		private uint loopCount;
		private bool audio;
		private Rectangle zoom;

		#region Events

		public event EventHandler<NewTimeEventArgs> NewTime;
		public event EventHandler<PlayingEventArgs> Playing;
		public event EventHandler<StoppedEventArgs> Stopped;
		public event EventHandler UpdateTimeline;
		public event EventHandler LoadingStarted;
		public event EventHandler LoadingFinished;
		/// <summary>
		/// A new image can be fetched with GetImage; raised when there is no preview window.
		/// </summary>
		public event EventHandler NewImage;
		public event EventHandler<PlayExceptionEventArgs> PlayException;

		protected void OnNewTime(DateTime time)
		{
			if (NewTime != null) NewTime(this, new NewTimeEventArgs(time));
		}

		protected void OnPlaying(PlaybackDirection direction)
		{
			if (Playing != null) Playing(this, new PlayingEventArgs(direction));
		}

		protected void OnStopped(bool reachedEnd)
		{
			if (Stopped != null) Stopped(this, new StoppedEventArgs(reachedEnd));
		}

		protected void OnUpdateTimeline()
		{
			if (UpdateTimeline != null) UpdateTimeline(this, EventArgs.Empty);
		}

		protected void OnLoadingStarted()
		{
			if (LoadingStarted != null) LoadingStarted(this, EventArgs.Empty);
		}

		protected void OnLoadingFinished()
		{
			if (LoadingFinished != null) LoadingFinished(this, EventArgs.Empty);
		}

		protected void OnNewImage()
		{
			if (NewImage != null) NewImage(this, EventArgs.Empty);
		}

		/// <summary>
		/// Playback stops after the handlers when one of them set StopPlaying.
		/// </summary>
		protected void OnPlayException(Exception exception)
		{
			PlayExceptionEventArgs args = new PlayExceptionEventArgs(exception);
			if (PlayException != null) PlayException(this, args);
			if (args.StopPlaying) Stop();
		}

		#endregion

		#region What every source provides

		public abstract PlaybackCapabilities Capabilities { get; }
		public abstract void Load(DateTime date);
		public abstract bool HasImages { get; }
		public abstract TimeSpan Time { get; set; }
		public abstract DateTime FullTime { get; }
		public abstract Size Size { get; }
		public abstract void Play(PlaybackDirection direction);
		public abstract void Stop();
		public abstract void Seek(PlaybackDirection direction, bool keyFrame, uint count);
		public abstract void SeekEnd(PlaybackDirection direction);
		public abstract int Speed { get; set; }
		public abstract int MinSpeed { get; }
		public abstract int MaxSpeed { get; }
		/// <summary>
		/// One activity count a minute of the loaded day, 1440 in all.
		/// </summary>
		public abstract int[] TimelineData { get; }
		public abstract Image GetImage();
		public abstract byte[] GetImageData(ImageFormat format);
		public abstract void Dispose();

		#endregion

		#region Defaults

		public virtual PlaybackControls Controls
		{
			get { return PlaybackControls.AllControls; }
		}

		/// <summary>
		/// Loads the day being shown again.
		/// </summary>
		public virtual void Reload()
		{
			Load(FullTime.Date);
		}

		public virtual IntPtr PreviewWindow
		{
			get { return previewWindow; }
			set { previewWindow = value; }
		}

		public virtual void UpdatePreviewWindow()
		{
		}

		/// <summary>
		/// Seeks to the start of the loaded day, then forward frameIndex frames.
		/// </summary>
		public virtual void Seek(int frameIndex)
		{
			SeekEnd(PlaybackDirection.Backward);
			Seek(PlaybackDirection.Forward, false, (uint)frameIndex);
		}

		public virtual bool IsAtEnd()
		{
			return false;
		}

		public virtual bool IsAtEnd(PlaybackDirection direction)
		{
			return false;
		}

		public virtual bool MotionOnly
		{
			get { return motionOnly; }
			set { motionOnly = value; }
		}

		public virtual float RealTimeFrameRate
		{
			get { throw new NotSupportedException("This source doesn't report its frame rate."); }
		}

		public virtual float Enhancement
		{
			get { return enhancement; }
			set { enhancement = value; }
		}

		public virtual int Brightness
		{
			get { return brightness; }
			set { brightness = value; }
		}

		public virtual uint LoopCount
		{
			get { return loopCount; }
			set { loopCount = value; }
		}

		/// <summary>
		/// The times of the loaded day's tripwire crossings; none by default.
		/// </summary>
		public virtual DateTime[] TimelineTripwireData
		{
			get { return new DateTime[0]; }
		}

		public virtual int FrameIndex
		{
			get { throw new NotSupportedException("This source has no frame index."); }
		}

		public virtual bool Audio
		{
			get { return audio; }
			set { audio = value; }
		}

		public virtual Rectangle Zoom
		{
			get { return zoom; }
			set { zoom = value; }
		}

		public virtual IEnumerable<DateTime> AvailableDates
		{
			get { return new DateTime[0]; }
		}

		/// <summary>
		/// Opens a sequence of the frames between two times of the loaded day and returns how many
		/// there are; GetVideoFrame, GetVideoData and GetVideoTime read the current one and
		/// NextVideoFrame steps on.
		/// </summary>
		public virtual int StartVideoSequence(TimeSpan start, TimeSpan end)
		{
			throw new NotSupportedException("This source does not support video sequencing.");
		}

		public virtual Bitmap GetVideoFrame()
		{
			throw new NotSupportedException("This source does not support video sequencing.");
		}

		/// <summary>
		/// The current frame of the sequence as JPEG data.
		/// </summary>
		public virtual byte[] GetVideoData()
		{
			throw new NotSupportedException("This source does not support video sequencing.");
		}

		public virtual DateTime GetVideoTime()
		{
			throw new NotSupportedException("This source does not support video sequencing.");
		}

		public virtual bool NextVideoFrame()
		{
			throw new NotSupportedException("This source does not support video sequencing.");
		}

		public virtual void EndVideoSequence()
		{
			throw new NotSupportedException("This source does not support video sequencing.");
		}

		/// <summary>
		/// Writes the frames of a video sequence into an MJPEG AVI file, reporting progress in
		/// percent; the export stops, keeping what was written, when the callback returns true.
		/// </summary>
		public virtual void CreateVideo(TimeSpan start, TimeSpan end, string filename, ProgressCallback progressCallback)
		{
			int count = StartVideoSequence(start, end);
			try
			{
				List<byte[]> frames = new List<byte[]>();
				if (count > 0)
				{
					do
					{
						frames.Add(GetVideoData());
						if (progressCallback != null && progressCallback(frames.Count * 100 / count, "Exporting frames"))
							break;
					} while (frames.Count < count && NextVideoFrame());
				}
				if (frames.Count == 0)
					throw new VideoGenerationException("There are no frames between the start and the end.");

				Size size;
				using (Bitmap first = new Bitmap(new MemoryStream(frames[0])))
					size = first.Size;
				long microSecondsPerFrame = Math.Max(1L, (long)((end - start).TotalMilliseconds * 1000 / frames.Count));
				using (FileStream file = new FileStream(filename, FileMode.Create, FileAccess.Write))
					WriteMjpegAvi(new BinaryWriter(file), frames, size, (int)Math.Min(microSecondsPerFrame, int.MaxValue));
			}
			finally
			{
				EndVideoSequence();
			}
		}

		public virtual void CreateVideo(TimeSpan start, TimeSpan end, string filename, int sizeLimit, ProgressCallback progressCallback)
		{
			CreateVideo(start, end, filename, progressCallback);
		}

		/// <summary>
		/// The RIFF layout of an AVI with one MJPG video stream: the headers, the frames as "00dc"
		/// chunks and the index.
		/// </summary>
		private static void WriteMjpegAvi(BinaryWriter w, List<byte[]> frames, Size size, int microSecondsPerFrame)
		{
			int maxFrame = 0;
			int moviSize = 4;
			foreach (byte[] frame in frames)
			{
				maxFrame = Math.Max(maxFrame, frame.Length);
				moviSize += 8 + frame.Length + (frame.Length & 1);
			}
			const int hdrlSize = 4 + (8 + 56) + (8 + 4 + (8 + 56) + (8 + 40));
			int idxSize = 16 * frames.Count;

			w.Write(Encoding.ASCII.GetBytes("RIFF"));
			w.Write(4 + (8 + hdrlSize) + (8 + moviSize) + (8 + idxSize));
			w.Write(Encoding.ASCII.GetBytes("AVI LIST"));
			w.Write(hdrlSize);
			w.Write(Encoding.ASCII.GetBytes("hdrlavih"));
			w.Write(56);
			w.Write(microSecondsPerFrame);
			w.Write(0);                  // max bytes per second
			w.Write(0);                  // padding granularity
			w.Write(0x10);               // AVIF_HASINDEX
			w.Write(frames.Count);
			w.Write(0);                  // initial frames
			w.Write(1);                  // streams
			w.Write(maxFrame);
			w.Write(size.Width);
			w.Write(size.Height);
			w.Write(new byte[16]);
			w.Write(Encoding.ASCII.GetBytes("LIST"));
			w.Write(4 + (8 + 56) + (8 + 40));
			w.Write(Encoding.ASCII.GetBytes("strlstrh"));
			w.Write(56);
			w.Write(Encoding.ASCII.GetBytes("vidsMJPG"));
			w.Write(0);                  // flags
			w.Write(0);                  // priority and language
			w.Write(0);                  // initial frames
			w.Write(microSecondsPerFrame); // scale
			w.Write(1000000);            // rate: rate / scale is the frame rate
			w.Write(0);                  // start
			w.Write(frames.Count);
			w.Write(maxFrame);
			w.Write(-1);                 // quality
			w.Write(0);                  // sample size
			w.Write((short)0);
			w.Write((short)0);
			w.Write((short)size.Width);
			w.Write((short)size.Height);
			w.Write(Encoding.ASCII.GetBytes("strf"));
			w.Write(40);
			w.Write(40);
			w.Write(size.Width);
			w.Write(size.Height);
			w.Write((short)1);
			w.Write((short)24);
			w.Write(Encoding.ASCII.GetBytes("MJPG"));
			w.Write(size.Width * size.Height * 3);
			w.Write(new byte[16]);

			w.Write(Encoding.ASCII.GetBytes("LIST"));
			w.Write(moviSize);
			w.Write(Encoding.ASCII.GetBytes("movi"));
			foreach (byte[] frame in frames)
			{
				w.Write(Encoding.ASCII.GetBytes("00dc"));
				w.Write(frame.Length);
				w.Write(frame);
				if ((frame.Length & 1) != 0) w.Write((byte)0);
			}

			w.Write(Encoding.ASCII.GetBytes("idx1"));
			w.Write(idxSize);
			int offset = 4;
			foreach (byte[] frame in frames)
			{
				w.Write(Encoding.ASCII.GetBytes("00dc"));
				w.Write(0x10);           // AVIIF_KEYFRAME
				w.Write(offset);
				w.Write(frame.Length);
				offset += 8 + frame.Length + (frame.Length & 1);
			}
			w.Flush();
		}

		/// <summary>
		/// Draws TimelineData, with a blue marker at each tripwire crossing when the source reports
		/// them.
		/// </summary>
		public virtual Image TimelineImage(Size size)
		{
			List<TimelineMarker> markers = new List<TimelineMarker>();
			if ((Capabilities & PlaybackCapabilities.TimelineTripwireCrosses) != 0)
			{
				foreach (DateTime time in TimelineTripwireData)
					markers.Add(new TimelineMarker(time, Color.Blue));
			}
			return Timeline.TimelineImage(TimelineData, size, markers.ToArray());
		}

		/// <summary>
		/// Stops frames already on their way from being shown, until the next command.
		/// </summary>
		public virtual void PauseRendering()
		{
		}

		/// <summary>
		/// A source without the Synchronised capability is not kept in step.
		/// </summary>
		public virtual void RegisterSynchronised(Synchronised syncPlayback, bool master)
		{
		}

		#endregion
	}
}
