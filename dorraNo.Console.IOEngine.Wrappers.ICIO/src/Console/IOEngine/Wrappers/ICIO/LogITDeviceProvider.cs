/*
 * Builds a value list of the LogIT devices present when the object is constructed, turning each
 * enumerated device's ID and name into a ValueListItem. Count and all three enumerators read that
 * same list, so a device attached later appears only in a new instance.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace dorraNo.Console.IOEngine.Wrappers.ICIO
{
	[ComVisible(true), Guid("FDA54067-701A-450E-9DAF-1177AB117525")]
	public class LogITDeviceProvider : IValueList
	{
		List<ValueListItem> devices;

		public LogITDeviceProvider()
		{
			this.devices = new List<ValueListItem>();

			global::ICIO.LogITEnumClass e = new global::ICIO.LogITEnumClass();
			foreach (global::ICIO.IODeviceInfo dev in e)
			{
				this.devices.Add(new ValueListItem(dev.ID, dev.Name));
			}
		}

		public int Count
		{
			get { return this.devices.Count; }
		}

		public IEnumerator<ValueListItem> GetEnumerator()
		{
			return this.devices.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.devices.GetEnumerator();
		}

		System.Collections.IEnumerator IValueList.GetEnumerator2()
		{
			return this.devices.GetEnumerator();
		}
	}
}
