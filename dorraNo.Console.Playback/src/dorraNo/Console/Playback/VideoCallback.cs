/*
 * Callback signature that receives a frame bitmap, its time and a progress value, and returns a
 * bool.
 */
using System;
using System.Drawing;

namespace dorraNo.Console.Playback
{
	public delegate bool VideoCallback(Bitmap image, DateTime time, int progress);
}
