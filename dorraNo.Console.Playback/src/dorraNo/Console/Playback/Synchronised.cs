/*
 * Keeps several playback objects in step by sending every time, play, stop, seek and speed request
 * to one master playback and passing the master's events on as its own. The first playback
 * registered becomes the master; when the master is removed, the first remaining playback takes
 * over. Timeline data and available dates are merged from all playbacks, while image access always
 * throws, since the member playbacks hold the images. Calls that need a master throw
 * NoMasterPlaybackException when the collection is empty.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ICSyncPlaybackLib;

namespace dorraNo.Console.Playback
{
	/// <summary>
	/// This class allows for synchronisation of multiple playback
	/// objects, proxying to a "master" playback object.
	/// </summary>
	public class Synchronised : Playback
	{
		/// <summary>
		/// Created in the constructor, exposed internally and cleared on Dispose.
		/// </summary>
		private PlaybackTracker tracker;
		private Playback master;
		private List<Playback> playbacks;
		private DateTime loadedDate = DateTime.MinValue;

		/// <summary>
		/// Initialises a new instance of the <see cref="Synchronised"/>
		/// class providing synchronised playback using a collection of playback
		/// objects.
		/// </summary>
		/// <param name="playbacks">The collection of playback objects.</param>
		public Synchronised(IEnumerable<Playback> playbacks)
		{
			this.playbacks = new List<Playback>(playbacks);
			tracker = new PlaybackTrackerClass();

			foreach (Playback pb in this.playbacks)
			{
				this.Register(pb);
			}
		}

		/// <summary>
		/// Gets the synchronised playback tracker object.
		/// </summary>
		/// <value>The tracker.</value>
		internal PlaybackTracker Tracker
		{
			get { return tracker; }
		}

		/// <summary>
		/// Adds the specified playback to the synchronised playback collection.
		/// </summary>
		/// <param name="playback">The playback object to add.</param>
		public void Add(Playback playback)
		{
			this.playbacks.Add(playback);
			this.Register(playback);
		}

		/// <summary>
		/// The master is the only playback whose NewTime, Playing and Stopped events are relayed,
		/// while every playback's timeline update is relayed so the merged timeline can be
		/// refreshed.
		/// </summary>
		private void Register(Playback playback)
		{
			if (this.master == null)
			{
				this.master = playback;
				playback.RegisterSynchronised(this, true);
				this.master.NewTime += new EventHandler<NewTimeEventArgs>(master_NewTime);
				this.master.Playing += new EventHandler<PlayingEventArgs>(master_Playing);
				this.master.Stopped += new EventHandler<StoppedEventArgs>(master_Stopped);
			}
			else
			{
				playback.RegisterSynchronised(this, false);
			}
			playback.UpdateTimeline += playback_UpdateTimeline;
		}

		/// <summary>
		/// Removes the specified playback from the synchronised playback collection.
		/// </summary>
		/// <param name="playback">The playback object to remove.</param>
		public void Remove(Playback playback)
		{
			// The master's handlers are removed and it is registered as non-master before being
			// cleared, so it raises nothing more through this object.
			if (this.master == playback)
			{
				this.master.NewTime -= master_NewTime;
				this.master.Playing -= master_Playing;
				this.master.Stopped -= master_Stopped;
				this.master.RegisterSynchronised(this, false);
				this.master = null;
			}

			playback.UpdateTimeline -= playback_UpdateTimeline;
			this.playbacks.Remove(playback);
			// Removing a playback also disposes it, so a removed playback must not be reused.
			playback.Dispose();

			// Promotes the first remaining playback to master, if any remain, so synchronised
			// calls keep working after the master is removed.
			if ((this.master == null) && (this.playbacks.Count > 0))
			{
				this.master = this.playbacks[0];
				this.master.RegisterSynchronised(this, true);
				this.master.NewTime += master_NewTime;
				this.master.Playing += master_Playing;
				this.master.Stopped += master_Stopped;
			}

			// Raised after any removal, because the merged timeline has lost one source.
			this.OnUpdateTimeline();
		}

		private void CheckMaster()
		{
			if (this.master == null)
			{
				throw new NoMasterPlaybackException();
			}
		}

		public override PlaybackCapabilities Capabilities
		{
			// Reports no capabilities at all, whatever the member playbacks support.
			get { return PlaybackCapabilities.None; }
		}
		public override void Load(DateTime date)
		{
			// With no master only the date is stored; with a master, playback is stopped first and
			// the load is wrapped in loading-started and loading-finished events.
			this.loadedDate = date;
			if (this.master != null)
			{
				this.Stop();
				this.OnLoadingStarted();
				this.master.Load(date);
				this.OnUpdateTimeline();
				this.OnLoadingFinished();
			}
		}
		public override bool HasImages
		{
			get { throw (new System.Exception("Synchronised playback does not access the images directly.")); }
		}
		void master_NewTime(object sender, NewTimeEventArgs e)
		{
			this.OnNewTime(e.Time);
		}
		public override TimeSpan Time
		{
			get
			{
				this.CheckMaster();
				return this.master.Time;
			}
			set
			{
				this.CheckMaster();
				this.master.Time = value;
			}
		}
		public override DateTime FullTime
		{
			get
			{
				this.CheckMaster();
				return this.master.FullTime;
			}
		}
		public override Size Size
		{
			get { throw (new System.Exception("Synchronised playback does not access the images directly.")); }
		}
		public override void Play(PlaybackDirection direction)
		{
			this.CheckMaster();
			this.master.Play(direction);
		}
		void master_Playing(object sender, PlayingEventArgs e)
		{
			this.OnPlaying(e.Direction);
		}
		/// <summary>
		/// Unlike the other control calls, Stop does nothing when there is no master, so Load and
		/// Dispose paths can call it safely.
		/// </summary>
		public override void Stop()
		{
			if (this.master != null)
			{
				this.master.Stop();
			}
		}
		void master_Stopped(object sender, StoppedEventArgs e)
		{
			this.OnStopped(e.ReachedEnd);
		}
		public override void Seek(PlaybackDirection direction, bool keyFrame, uint count)
		{
			this.CheckMaster();
			// Always passes false for the key-frame argument to the master.
			this.master.Seek(direction, false, count);
		}
		/// <summary>
		/// Seeking to an end sets Time through the master: zero for backward, 23:59:59.999 for
		/// forward, so the end of the day stands for the end.
		/// </summary>
		public override void SeekEnd(PlaybackDirection direction)
		{
			switch (direction)
			{
				case PlaybackDirection.Backward:
					this.Time = TimeSpan.Zero;
					break;
				case PlaybackDirection.Forward:
					this.Time = new TimeSpan(0, 23, 59, 59, 999);
					break;
			}
		}
		public override bool IsAtEnd()
		{
			// Never reports an end, because the ends are fixed times of day.
			return false;
		}
		public override bool IsAtEnd(PlaybackDirection direction)
		{
			return false;
		}
		public override int MaxSpeed
		{
			// Fixed speed limits that do not come from the master.
			get { return 8; }
		}
		public override int MinSpeed
		{
			get { return -4; }
		}
		public override int Speed
		{
			get
			{
				this.CheckMaster();
				return this.master.Speed;
			}
			set
			{
				this.CheckMaster();
				this.master.Speed = value;
			}
		}
		void playback_UpdateTimeline(object sender, EventArgs e)
		{
			this.OnUpdateTimeline();
		}
		/// <summary>
		/// Merges per-minute timelines by keeping, for each of the 1440 minutes in a day, the
		/// largest value any playback reports; with no playbacks every entry is zero. Each
		/// playback's array must hold at least 1440 entries.
		/// </summary>
		public override int[] TimelineData
		{
			get
			{
				int[] timeline = new int[1440];

				foreach (Playback pb in this.playbacks)
				{
					int[] pbTimeline = pb.TimelineData;
					for (int i = 0; i < 1440; i++)
					{
						if (pbTimeline[i] > timeline[i])
						{
							timeline[i] = pbTimeline[i];
						}
					}
				}

				return timeline;
			}
		}
		public override Image GetImage()
		{
			throw (new System.Exception("Synchronised playback does not access the images directly."));
		}
		public override byte[] GetImageData(ImageFormat format)
		{
			throw (new System.Exception("Synchronised playback does not access the images directly."));
		}
		public override IEnumerable<DateTime> AvailableDates
		{
			get
			{
				// Dates from all playbacks are collected, sorted, and then cleared of duplicates
				// by walking backwards and dropping any entry equal to the one after it; for
				// example [d1, d2, d2, d3] becomes [d1, d2, d3].
				List<DateTime> dates = new List<DateTime>();

				foreach (Playback pb in this.playbacks)
				{
					dates.AddRange(pb.AvailableDates);
				}

				dates.Sort();

				DateTime prevDate = DateTime.MinValue;

				for (int i = dates.Count - 1; i >= 0; i--)
				{
					if (dates[i] == prevDate)
					{
						dates.RemoveAt(i);
					}
					prevDate = dates[i];
				}

				return dates;
			}
		}

		/// <summary>
		/// Releases all resource used by this <see cref="Playback"/> object.
		/// <para/>
		/// Once this method is called this <see cref="Playback"/> object should
		/// not be, and cannot be, used again.
		/// </summary>
		/// <filterpriority>2</filterpriority>
		public override void Dispose()
		{
			// Every member playback is disposed and the list is cleared, so this object cannot be
			// used afterwards.
			this.master = null;
			foreach (Playback pb in this.playbacks)
			{
				pb.Dispose();
			}
			this.playbacks = null;
			this.tracker = null;
		}

		/// <summary>
		/// Builds one line per playback with its ToString and hash code, marking the master.
		/// </summary>
		public string DebugInfo()
		{
			string val = string.Empty;

			foreach (Playback pb in this.playbacks)
			{
				val += "Playback: " + pb.ToString() + ", " + pb.GetHashCode() + (pb == this.master ? " (master)" : string.Empty) + "\r\n";
			}

			return val;
		}
	}
}
