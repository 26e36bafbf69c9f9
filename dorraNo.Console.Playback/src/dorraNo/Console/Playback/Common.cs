using System;

namespace dorraNo.Console.Playback
{
	/// <summary>
	/// Represents the base exception class for all exceptions thrown by the
	/// playback library.
	/// </summary>
	public class PlaybackException : Exception
	{
		/// <summary>
		/// Constructs a default exception.
		/// </summary>
		public PlaybackException() : base() {}
		/// <summary>
		/// Constructs an exception with a specific human-readable message.
		/// </summary>
		public PlaybackException(string message) : base(message) {}
		/// <summary>
		/// Constructs an exception with a specific human-readable message
		/// and a reference to another exception (an "inner" exception).
		/// </summary>
		public PlaybackException(string message, Exception innerException) : base(message, innerException) {}
	}

	/// <summary>
	/// Represents a general exception while generating a video.
	/// </summary>
	public class VideoGenerationException : PlaybackException
	{
		/// <summary>
		/// Constructs a default exception.
		/// </summary>
		public VideoGenerationException() : base() {}
		/// <summary>
		/// Constructs an exception with a specific human-readable message.
		/// </summary>
		public VideoGenerationException(string message) : base(message) {}
		/// <summary>
		/// Constructs an exception with a specific human-readable message
		/// and a reference to another exception (an "inner" exception).
		/// </summary>
		public VideoGenerationException(string message, Exception innerException) : base(message, innerException) {}
	}

	/// <summary>
	/// Represents an exception indicating that generation of a video has
	/// reached the specified size limit.
	/// </summary>
	public class VideoSizeLimitReachedException : VideoGenerationException
	{
		/// <summary>
		/// These are assigned only in the constructor, so they keep describing the point where the
		/// limit was hit for the life of the exception.
		/// </summary>
		private long sizeLimit;
		private long sizeReached;
		private TimeSpan timeReached;

		/// <summary>
		/// Constructs an exception indicating that generation of a video has
		/// reached the specified size limit.
		/// </summary>
		/// <param name="sizeLimit">The size limit that was reached.</param>
		/// <param name="sizeReached">The size of the video.</param>
		/// <param name="timeReached">The time (video position) reached while
		/// generating the video.</param>
		public VideoSizeLimitReachedException(long sizeLimit, long sizeReached, TimeSpan timeReached)
			: base(string.Format("The video will exceed the specified size limit of {0} bytes at {1}.", sizeLimit, timeReached))
		{
			// The base message is built from the parameters before these fields are assigned. It
			// names the limit and the time but not the size reached, so callers needing that
			// figure read SizeReached.
			this.sizeLimit = sizeLimit;
			this.sizeReached = sizeReached;
			this.timeReached = timeReached;
		}

		/// <summary>
		/// The size limit that was reached.
		/// </summary>
		public long SizeLimit
		{
			get { return this.sizeLimit; }
		}

		/// <summary>
		/// The size of the video.
		/// </summary>
		public long SizeReached
		{
			get { return this.sizeReached; }
		}

		/// <summary>
		/// The time (video position) reached while generating the video.
		/// </summary>
		public TimeSpan TimeReached
		{
			get { return this.timeReached; }
		}
	}

	/// <summary>
	/// EventArgs class sent with the PlaybackController.Stopped event.
	/// </summary>
	public class StoppedEventArgs : EventArgs
	{
		/// <summary>
		/// True if playback reached the end of available data.
		/// </summary>
		public readonly bool ReachedEnd;

		/// <summary>
		/// The constructors of these event argument classes are internal, so only this assembly can
		/// create them.
		/// </summary>
		internal StoppedEventArgs(bool reachedEnd)
		{
			this.ReachedEnd = reachedEnd;
		}

		/// <summary>
		/// A stop raised without arguments is reported as not having reached the end of the
		/// available data.
		/// </summary>
		internal StoppedEventArgs() : this(false) {}
	}

	/// <summary>
	/// EventArgs class sent with the PlaybackController.Playing event.
	/// </summary>
	public class PlayingEventArgs : EventArgs
	{
		/// <summary>
		/// The direction of playback.
		/// </summary>
		public readonly PlaybackDirection Direction;

		internal PlayingEventArgs(PlaybackDirection direction)
		{
			this.Direction = direction;
		}
	}

	/// <summary>
	/// EventArgs class sent with the PlaybackController.NewTime event.
	/// </summary>
	public class NewTimeEventArgs : EventArgs
	{
		/// <summary>
		/// The new time.
		/// </summary>
		public readonly DateTime Time;

		internal NewTimeEventArgs(DateTime time)
		{
			this.Time = time;
		}
	}

	/// <summary>
	/// EventArgs class sent with the PlaybackController.PlayException event.
	/// </summary>
	public class PlayExceptionEventArgs : EventArgs
	{
		/// <summary>
		/// The exception triggered.
		/// </summary>
		public readonly Exception Exception;
		/// <summary>
		/// Modify this value to specify whether playback should continue or not.
		/// </summary>
		public bool StopPlaying;

		/// <summary>
		/// StopPlaying is left at its default of false, so playback continues unless a handler sets
		/// it to true.
		/// </summary>
		internal PlayExceptionEventArgs(Exception exception)
		{
			this.Exception = exception;
		}
	}
}
