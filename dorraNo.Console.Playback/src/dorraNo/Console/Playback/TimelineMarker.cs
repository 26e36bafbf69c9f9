/*
 * A point in the day with a colour, used to draw vertical lines on a timeline image.
 */
using System;
using System.Drawing;

namespace dorraNo.Console.Playback
{
	public class TimelineMarker
	{
		private readonly TimeSpan time;
		private Color colour;

		public TimelineMarker(int hours, int minutes, int seconds, Color colour)
			: this(new TimeSpan(hours, minutes, seconds), colour)
		{
		}

		/// <summary>
		/// Only the time of day is kept; the date part is dropped.
		/// </summary>
		public TimelineMarker(DateTime time, Color colour)
			: this(time.TimeOfDay, colour)
		{
		}

		public TimelineMarker(TimeSpan time, Color colour)
		{
			this.time = time;
			this.colour = colour;
		}

		public TimeSpan Time
		{
			get { return this.time; }
		}

		/// <summary>
		/// Unlike the time, which is fixed at construction, the colour can be changed afterwards.
		/// </summary>
		public Color Colour
		{
			get { return this.colour; }
			set { this.colour = value; }
		}
	}
}
