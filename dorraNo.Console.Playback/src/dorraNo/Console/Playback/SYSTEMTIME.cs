using System;
using System.Runtime.InteropServices;

namespace dorraNo.Console.Playback
{
	/// <summary>
	/// The Win32 SYSTEMTIME: eight 16-bit fields, 16 bytes, as image sources write them into
	/// their data buffers.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SYSTEMTIME
	{
		public ushort wYear;
		public ushort wMonth;
		public ushort wDayOfWeek;
		public ushort wDay;
		public ushort wHour;
		public ushort wMinute;
		public ushort wSecond;
		public ushort wMilliseconds;

		/// <summary>
		/// Reads the 16 bytes at offset.
		/// </summary>
		public static SYSTEMTIME FromBuffer(byte[] buffer, int offset)
		{
			SYSTEMTIME time = new SYSTEMTIME();
			time.wYear = BitConverter.ToUInt16(buffer, offset);
			time.wMonth = BitConverter.ToUInt16(buffer, offset + 2);
			time.wDayOfWeek = BitConverter.ToUInt16(buffer, offset + 4);
			time.wDay = BitConverter.ToUInt16(buffer, offset + 6);
			time.wHour = BitConverter.ToUInt16(buffer, offset + 8);
			time.wMinute = BitConverter.ToUInt16(buffer, offset + 10);
			time.wSecond = BitConverter.ToUInt16(buffer, offset + 12);
			time.wMilliseconds = BitConverter.ToUInt16(buffer, offset + 14);
			return time;
		}

		/// <summary>
		/// Throws ArgumentException (ArgumentOutOfRangeException) for a time that is not a date.
		/// </summary>
		public DateTime ToDateTime()
		{
			return new DateTime(wYear, wMonth, wDay, wHour, wMinute, wSecond, wMilliseconds);
		}
	}
}
