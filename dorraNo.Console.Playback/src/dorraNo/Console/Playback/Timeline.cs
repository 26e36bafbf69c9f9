/*
 * Draws a bar chart of per-minute activity for a day, resizing the 1440-minute data to the image
 * width and placing coloured vertical markers on top.
 */
using System;
using System.Drawing;

namespace dorraNo.Console.Playback
{
	public static class Timeline
	{
		public static Image TimelineImage(int[] timelineInfo, Size size)
		{
			return TimelineImage(timelineInfo, size, new TimelineMarker[] { });
		}
		public static Image TimelineImage(int[] timelineInfo, Size size, TimelineMarker[] markers)
		{
			// The input must hold at least 1440 entries, one per minute of the day.
			Bitmap image = new Bitmap(size.Width, size.Height);

			int x = size.Width;
			int[] nTimelineInfo = new int[x];
			int maxValue = 0;
			int i, j;
			for (i = 0; i < 1440; i++)
			{
				// Minutes are summed into columns: with a width of 360 each column covers 1440/360
				// = 4 minutes, so minute 10 lands in column 2.
				j = (int)(i / (1440f / x));
				nTimelineInfo[j] += timelineInfo[i];
				if (nTimelineInfo[j] > maxValue)
				{
					maxValue = nTimelineInfo[j];
				}
			}

			// The scale never drops below height minus 4, so small counts give short bars instead
			// of filling the image.
			if (maxValue < size.Height - 4)
			{
				maxValue = size.Height - 4;
			}

			float scale = maxValue == 0 ? 0 : (float)maxValue / size.Height;

			int scaledValue;
			Color color;
			for (i = 0; i < size.Width; i++)
			{
				if (maxValue == 0)
				{
					scaledValue = 0;
				}
				else
				{
					// Bars grow from the bottom: with height 20 the scale floor is 16, giving a
					// scale of 0.8, and a column sum of 4 becomes ceil(4 / 0.8) = 5 red rows, rows
					// 15 to 19.
					scaledValue = (int)Math.Ceiling(nTimelineInfo[i] / scale);
				}
				for (j = 0; j < size.Height; j++)
				{
					color = Color.White;
					if (scaledValue > ((size.Height - 1) - j))
					{
						color = Color.Red;
					}
					image.SetPixel(i, j, color);
				}
			}

			int markerX;
			// Markers are drawn after the bars, so they sit on top as full-height lines; 12:00 is
			// 720 minutes, which is column 180 at width 360.
			foreach (TimelineMarker marker in markers)
			{
				markerX = (int)(marker.Time.TotalMinutes / (1440f / x));
				for (j = 0; j < size.Height; j++)
				{
					image.SetPixel(markerX, j, marker.Colour);
				}
			}

			return image;
		}
	}
}
