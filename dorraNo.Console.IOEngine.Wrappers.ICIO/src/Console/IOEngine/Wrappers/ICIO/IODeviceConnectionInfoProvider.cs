/*
 * Builds one ConnectionInfo per row of a static driver table each time it is enumerated, all
 * tagged "ICIO" and bound to IODeviceWrapper. Each gets an advanced ProgID text parameter, then
 * one parameter per remaining column, with its type chosen by the column's name.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace dorraNo.Console.IOEngine.Wrappers.ICIO
{
	/// <summary>
	/// Lists one connection profile for IODeviceWrapper per driver alias its dictionary
	/// constructor knows, each with the parameters that constructor reads for that driver.
	/// </summary>
	[ComVisible(true), Guid("D7471833-5299-4C8F-9157-0FFCD4F44DA1")]
	public class IODeviceConnectionInfoProvider : IConnectionInfoProvider
	{
		// Alias, name, then the parameters the constructor reads for the driver.
		private static readonly string[][] drivers = new string[][]
		{
			new string[] { "rs232", "RS232 serial device", "COMPort" },
			new string[] { "axis", "Axis network device", "URL" },
			new string[] { "axxessiddoor", "AxxessID door" },
			new string[] { "axxessidsensor", "AxxessID sensor" },
			new string[] { "adam", "ADAM module", "Address" },
			new string[] { "logit", "LogIT device", "Device" },
			new string[] { "cm11", "X10 CM11 controller", "COMPort" },
			new string[] { "genie", "Genie network device", "URL" },
			new string[] { "acti", "ACTi network device", "URL" },
			new string[] { "aviosys", "Aviosys power switch", "URL" },
			new string[] { "aviosyspdu", "Aviosys PDU", "URL" },
			new string[] { "activehome", "X10 ActiveHome controller" },
			new string[] { "vellemanrelay", "Velleman relay board", "COMPort", "Board" },
			new string[] { "stardot", "StarDot network device", "URL" },
			new string[] { "morningstar", "Morningstar controller", "Address" },
			new string[] { "vivotek", "Vivotek network device", "URL" },
			new string[] { "nmea", "NMEA device", "COMPort" },
			new string[] { "lightwave", "LightwaveRF controller", "Address" },
			new string[] { "wirelessthings", "WirelessThings controller", "COMPort" },
		};

		public IEnumerator<ConnectionInfo> GetEnumerator()
		{
			foreach (string[] driver in drivers)
			{
				// Column 0 is the alias and column 1 the display name, so every row needs at least
				// two entries.
				ConnectionInfo info = new ConnectionInfo(driver[0], driver[1], "ICIO", typeof(IODeviceWrapper));
				// ProgID defaults to the alias itself, for example "rs232", and is flagged
				// Advanced.
				info.Parameters.Add(new ParameterInfo("ProgID", ValueType.Text, driver[0], ParameterInfoFlags.Advanced));
				// The loop starts at 2, so two-entry rows such as "axxessiddoor" get only ProgID.
				for (int i = 2; i < driver.Length; i++)
				{
					switch (driver[i])
					{
						case "COMPort":
						case "Board":
							// Numeric parameters default to 1; for example "vellemanrelay" gets
							// COMPort 1 and Board 1.
							info.Parameters.Add(new ParameterInfo(driver[i], ValueType.Numeric, 1));
							break;
						case "Device":
							// Device carries LogITDeviceProvider as its value-list type, so each
							// read of ParameterInfo.ValueList creates a new instance of it.
							info.Parameters.Add(new ParameterInfo(driver[i], ValueType.Text, string.Empty, ParameterInfoFlags.None, typeof(LogITDeviceProvider)));
							break;
						default:
							info.Parameters.Add(new ParameterInfo(driver[i], ValueType.Text, string.Empty));
							break;
					}
				}
				// yield return re-walks the table on every enumeration, producing new
				// ConnectionInfo objects each time.
				yield return info;
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
