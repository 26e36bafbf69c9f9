using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

using dorraNo.Utils;

namespace dorraNo.Console.IOEngine.Wrappers.ICIO
{
	/// <summary>
	/// COM-visible so the console can reach this wrapper through COM. The GUID identifies the class
	/// to COM, so keep it fixed.
	/// </summary>
	[ComVisible(true), Guid("20A7E1C7-38C0-495F-A1D6-2076ACE1D0C3")]
	public class IODeviceWrapper : ConnectionBase
	{
		// This enum is used internally to stash away what extended functions an ICIO driver exposes.
		enum SpecialDriverType {
			Unknown = 0,
			RS232,
			CM11Controller,
			ActiveHomeController,
			Lightwave,
			WirelessThings,
		}

		/// <summary>
		/// Milliseconds until the next poll after a pass with no errors. It is unsigned because it
		/// is passed to the timer's Change method.
		/// </summary>
		private uint pollingInterval;
		private Thread updateThread = null;
		private ManualResetEvent closeThread = null;
		private WaitableTimer updateValuesTimer = null;
		private AutoResetEvent updateValuesOnce = null;
		private SpecialDriverType driverType = SpecialDriverType.Unknown;
		private string driverProgId = null;
		private string driverParameters = null;
		private global::ICIO.IODevice instance = null;

		private List<IEndpoint> ports = new List<IEndpoint>();
		private object portsLock = new object(); 	// Lock for "ports" collection
		/// <summary>
		/// Whenever both locks are taken, instanceLock is taken first and portsLock second. Keep
		/// that order everywhere to avoid deadlock with the update thread.
		/// </summary>
		private object instanceLock = new object(); // Lock for ALL operations on "instance" object

		private Queue<ValueQueueItem> valueQueue = new Queue<ValueQueueItem>();
		private struct ValueQueueItem
		{
			public int Port;
			public object Value;
		}
		/// <summary>
		/// Manual-reset, so it stays signalled until the update thread finds the queue empty or
		/// loses the driver. One queued write is handled per wake.
		/// </summary>
		private ManualResetEvent valueQueueWaiting = null;

		/// <summary>
		/// Builds the driver ProgID and its parameter string from configuration. A short alias and
		/// the full ProgID both map to the same full ProgID. A non-empty "Parameters" entry wins
		/// over the per-driver keys, except for the drivers that always get an empty string.
		/// </summary>
		public IODeviceWrapper(IDictionary<string, string> parameters)
		{
			if (parameters == null)
				throw new ArgumentNullException("parameters");

			string progId = String.Empty;
			
			// TryGetValue sets progId to null when the key is absent, so the null-or-empty check
			// covers a missing entry too.
			parameters.TryGetValue("ProgID", out progId);
			if (string.IsNullOrEmpty(progId))
				throw new ArgumentNullException("ProgID");

			string devParams = String.Empty;
			parameters.TryGetValue("Parameters", out devParams);

			switch (progId)
			{
				case "rs232":
				case "ICIO.RS232":
					progId = "ICIO.RS232";
					if (String.IsNullOrEmpty(devParams))
						devParams = GetComPortParameterString(parameters);
					break;
				case "axis":
				case "ICIO.Axis":
					progId = "ICIO.Axis";
					if (String.IsNullOrEmpty(devParams))
						devParams = GetUrlParameterString(parameters);
					break;
				case "axxessiddoor":
				case "ICIO.AxxessIDDoor":
					progId = "ICIO.AxxessIDDoor";
					devParams = String.Empty;
					break;
				case "axxessidsensor":
				case "ICIO.AxxessIDSensor":
					progId = "ICIO.AxxessIDSensor";
					devParams = String.Empty;
					break;
				case "adam":
				case "ICIO.ADAM":
					progId = "ICIO.ADAM";
					if (String.IsNullOrEmpty(devParams))
						devParams = GetAddressParameterString(parameters);
					break;
				case "logit":
				case "ICIO.LogIT":
					progId = "ICIO.LogIT";
					if (String.IsNullOrEmpty(devParams))
					{
						// The chosen device ID is passed as the parameter string unchanged. It is
						// the ID listed by LogITDeviceProvider.
						string device;
						if (!parameters.TryGetValue("Device", out device))
							throw new ArgumentNullException("Device");
						devParams = device;
					}
					break;
				case "cm11":
				case "ICX10.CM11Controller":
					progId = "ICX10.CM11Controller";
					if (String.IsNullOrEmpty(devParams))
						devParams = GetComPortParameterString(parameters);
					break;
				case "genie":
				case "ICIO.Genie":
					progId = "ICIO.Genie";
					if (String.IsNullOrEmpty(devParams))
						devParams = GetUrlParameterString(parameters);
					break;
				case "acti":
				case "ICIO.ACTi":
					progId = "ICIO.ACTi";
					if (String.IsNullOrEmpty(devParams))
						devParams = GetUrlParameterString(parameters);
					break;
				case "aviosys":
				case "aviosyspdu":
				case "dorraNo.IO.Aviosys.COMInterface":
					progId = "dorraNo.IO.Aviosys.COMInterface";
					if (String.IsNullOrEmpty(devParams))
						devParams = GetUrlParameterString(parameters);
					break;
				case "activehome":
				case "ICX10.ActiveHomeController":
					progId = "ICX10.ActiveHomeController";
					devParams = String.Empty;
					break;
				case "vellemanrelay":
				case "dorraNo.IO.Velleman.COMInterface":
					progId = "dorraNo.IO.Velleman.COMInterface";
					if (String.IsNullOrEmpty(devParams))
					{
						string comPortStr, boardStr;
						if (!parameters.TryGetValue("COMPort", out comPortStr))
							throw new ArgumentNullException("COMPort");

						int comPort;
						if (!Int32.TryParse(comPortStr, out comPort))
							throw new ArgumentOutOfRangeException("COMPort");

						if (!parameters.TryGetValue("Board", out boardStr))
							throw new ArgumentNullException("Board");

						int board;
						if (!Int32.TryParse(boardStr, out board))
							throw new ArgumentOutOfRangeException("Board");

						// For example, COMPort "3" and Board "1" give "COM3,1".
						devParams = String.Format("COM{0},{1}", comPort, board);
					}
					break;
				case "stardot":
				case "ICIO.StarDot":
					progId = "ICIO.StarDot";
					if (String.IsNullOrEmpty(devParams))
						devParams = GetUrlParameterString(parameters);
					break;
				case "morningstar":
				case "dorraNo.IO.Morningstar.COMInterface":
					progId = "dorraNo.IO.Morningstar.COMInterface";
					if (String.IsNullOrEmpty(devParams))
						devParams = GetAddressParameterString(parameters);
					break;
				case "vivotek":
				case "ICIO.Vivotek":
					progId = "ICIO.Vivotek";
					if (String.IsNullOrEmpty(devParams))
						devParams = GetUrlParameterString(parameters);
					break;
				case "nmea":
				case "dorraNo.IO.NMEA.NmeaIoDevice":
					progId = "dorraNo.IO.NMEA.NmeaIoDevice";
					if (String.IsNullOrEmpty(devParams))
						devParams = GetComPortParameterString(parameters);
					break;
				case "lightwave":
				case "dorraNo.IO.Lightwave.COMInterface":
					progId = "dorraNo.IO.Lightwave.COMInterface";
					if (String.IsNullOrEmpty(devParams))
						devParams = GetAddressParameterString(parameters);
					break;
				case "wirelessthings":
				case "dorraNo.IO.WirelessThings.COMInterface":
					progId = "dorraNo.IO.WirelessThings.COMInterface";
					if (String.IsNullOrEmpty(devParams))
						devParams = GetComPortParameterString(parameters);
					break;
				default:
					//Keep the old behaviour if it isn't one of the drivers we know about.
					if (!progId.Contains(".")) progId = "ICIO." + progId;
					break;
			}
			IODeviceWrapperInternal(progId, devParams);
		}

		/// <summary>
		/// Missing COMPort throws ArgumentNullException, and a non-integer throws
		/// ArgumentOutOfRangeException. For example, "05" becomes "5".
		/// </summary>
		private static string GetComPortParameterString(IDictionary<string, string> parameters)
		{
			string comPortStr;
			if (!parameters.TryGetValue("COMPort", out comPortStr))
				throw new ArgumentNullException("COMPort");

			int comPort;
			if (!Int32.TryParse(comPortStr, out comPort))
				throw new ArgumentOutOfRangeException("COMPort");

			// COM port number simply goes as the parameter string
			return String.Format("{0}", comPort);
		}

		private static string GetUrlParameterString(IDictionary<string, string> parameters)
		{
			string urlStr;
			if (!parameters.TryGetValue("URL", out urlStr))
				throw new ArgumentNullException("URL");

			Uri url;
			if (!Uri.TryCreate(urlStr, UriKind.Absolute, out url))
				throw new ArgumentOutOfRangeException("URL");

			// Make sure we get confirmation that the string is valid, but send along only the
			// authority (without the scheme, but with userinfo) back to dorraNo.IO.
			return url.GetComponents(UriComponents.StrongAuthority, UriFormat.Unescaped);
		}

		private static string GetAddressParameterString(IDictionary<string, string> parameters)
		{
			string addressStr;
			if (!parameters.TryGetValue("Address", out addressStr))
				throw new ArgumentNullException("Address");

			return addressStr;
		}

		public IODeviceWrapper(string progId, string parameterString)
		{
			if (String.IsNullOrEmpty(progId))
				throw new ArgumentNullException("progID");

			// Same bare-name rule as the dictionary constructor, but without alias mapping.
			if (!progId.Contains(".")) progId = "ICIO." + progId;

			IODeviceWrapperInternal(progId, parameterString);
		}

		/// <summary>
		/// Driver type is matched case-insensitively, so it controls which dynamic-endpoint
		/// features are offered. The driver itself is not created here; the update thread connects
		/// it.
		/// </summary>
		protected void IODeviceWrapperInternal(string progId, string parameterString)
		{
			// Detect special drivers
			if (progId.Equals("ICIO.RS232", StringComparison.InvariantCultureIgnoreCase))
			{
				driverType = SpecialDriverType.RS232;
			}
			else if (progId.Equals("ICX10.CM11Controller", StringComparison.InvariantCultureIgnoreCase))
			{
				driverType = SpecialDriverType.CM11Controller;
			}
			else if (progId.Equals("ICX10.ActiveHomeController", StringComparison.InvariantCultureIgnoreCase))
			{
				driverType = SpecialDriverType.ActiveHomeController;
			}
			else if (progId.Equals("dorraNo.IO.Lightwave.COMInterface", StringComparison.InvariantCultureIgnoreCase))
			{
				driverType = SpecialDriverType.Lightwave;
			}
			else if (progId.Equals("dorraNo.IO.WirelessThings.COMInterface", StringComparison.InvariantCultureIgnoreCase))
			{
				driverType = SpecialDriverType.WirelessThings;
			}

			// Save these in case we need to re-connect
			this.driverProgId = progId;
			this.driverParameters = parameterString;

			// Start the update thread which takes care of connecting the driver and polling
			StartUpdateThread();
		}

		/// <summary>
		/// Blocks until the update thread has exited and the driver is disconnected, so no poll can
		/// touch the port list while it is cleared.
		/// </summary>
		public override void Close()
		{
			// Enusre we're not connected or trying to connect.
			StopUpdateThread();

			// Release the driver's collection of port wrappers.
			lock (portsLock)
			{
				if (ports != null)
				{
					ports.Clear();
					ports = null;
				}
			}

			SetStatus(ConnectionStatus.Closed);
		}

		public override string Name
		{
			get
			{
				return String.Format("{0}, {1}", driverProgId, driverParameters);
			}
		}

		public override IOCapabilities Capabilities
		{
			get
			{
				IOCapabilities caps = 0;

				caps |= IOCapabilities.Sense;

				return caps;
			}
		}

		public override int PollingInterval
		{
			get { return (int)pollingInterval; }
			// A negative value wraps to a very large unsigned interval.
			set { pollingInterval = (uint)value; }
		}

		#region Driveworks Thread Code
		private void StartUpdateThread()
		{
			updateThread = new Thread(new ThreadStart(this.UpdateThreadProc));
			// STA, so the COM driver is created and called from a single-threaded apartment on
			// this thread.
			updateThread.SetApartmentState(ApartmentState.STA);

			closeThread = new ManualResetEvent(false);
			updateValuesTimer = new WaitableTimer(EventResetMode.AutoReset);
			updateValuesOnce = new AutoResetEvent(false);
			valueQueueWaiting = new ManualResetEvent(false);

			// Fires at once, so the first pass connects the driver and polls without waiting a
			// full interval.
			updateValuesTimer.Change(0, -1);
			updateThread.Start();
		}

		private void StopUpdateThread()
		{
			// Does nothing when the thread was never started.
			if ( (closeThread != null) && (updateThread != null) )
			{
				closeThread.Set();
				updateThread.Join();

				closeThread.Close();
				updateValuesTimer.Close();
				updateValuesOnce.Close();
				valueQueueWaiting.Close();
				closeThread = null;
			}
		}

		void UpdateThreadProc()
		{
			try
			{
				// Sets the work thread to wait for any of these events 
				WaitHandle[] waitHandles = new WaitHandle[] {
					closeThread,
					updateValuesTimer,
					updateValuesOnce,
					valueQueueWaiting
				};

				while (true)
				{
					// Wait for any of thewait handles to be signaled... 
					int waitResult = WaitHandle.WaitAny(waitHandles);

					// See what woke us up. 0 (closeThread) indicates that the thread should wind down
					if (waitResult == 0) 
						break;

					try
					{
						// Connect the driver if we're not already... 
						bool connectInstance;
						lock (instanceLock)
							connectInstance = instance == null;

						// Any wake, including a queued write, reconnects a dropped driver first.
						if (connectInstance)
						{
							ConnectDriver();

							// Writes queued while the driver was down are set now that it is connected.
							lock (valueQueue)
								if (valueQueue.Count > 0)
									valueQueueWaiting.Set();
						}

						if ((waitResult == 1) || (waitResult == 2))
						{
							// On a timeout or forced update
							bool communicationError = UpdateValues();
							if (communicationError)
							{
								// If there was a per-port communication error, wait only 1 sec. and try updating again
								updateValuesTimer.Change(1000, -1);
							}
							else
							{
								// The device is fine, wait until the next PollingInterval to do it again
								updateValuesTimer.Change(pollingInterval, -1);
							}
						}

						if (waitResult == 3)
						{
							// Others have sent us values for the device to set...
							ValueQueueItem? valueToSet = null;

							lock(valueQueue)
							{
								try
								{
									// Dequeue throws when the queue is empty. The reset happens
									// under the same lock SetValue uses, so a write enqueued
									// concurrently can't lose its signal.
									valueToSet = valueQueue.Dequeue();									
								}
								catch (InvalidOperationException)
								{
									// No more values to set
									valueQueueWaiting.Reset();
								}
							}

							if (valueToSet != null)
							{
								lock (instanceLock)
								{
									// Some drivers don't allow directional values (e.g. inputs) to be set for security reasons,
									// so we can always set their values internally and let the device prevent external changes.
									instance.set_PortValue(valueToSet.Value.Port, valueToSet.Value.Value);
								}
							}
						}
					}
					catch(Exception ex)
					{
						// If we get an exception, disconnect and wait 30 secs before retrying...
						Trace.WriteLine("Exception inside update loop:\r\n" + ex.ToString());

						// Set instance to null, so the next loop will reconnect
						lock(instanceLock)
							instance = null;

						// Both polling and queued writes wait on this retry: the writes already queued
						// stay queued until the driver reconnects. A new write still wakes the loop and
						// triggers a reconnect attempt before then.
						lock (valueQueue)
							valueQueueWaiting.Reset();
						updateValuesTimer.Change(30000, -1);

						SetStatus(ConnectionStatus.Reconnecting, ex.Message);
					}
				}

				// Disconnect the driver we're shutting down...
				DisconnectDriver();
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Exception inside update thread:\r\n" + ex.ToString());

				// We're trying to catch obscure thread shutdown exceptions...
				SetStatus(ConnectionStatus.Reconnecting, "Fatal Error: " + ex.Message);
			}
		}

		protected override IEnumerator<IEndpoint> GetEndpointEnumerator()
		{
			List<IEndpoint> portsCopy;

			lock (portsLock)
				portsCopy = new List<IEndpoint>(ports);

			return portsCopy.GetEnumerator();
		}

		public override IEndpoint GetEndpoint(string id)
		{
			lock (portsLock)
			{
				try
				{
					// The ID is the port's position in the list. An index past the end becomes
					// ContainedItemNotFoundException.
					return ports[ Int32.Parse(id) ];
				}
				catch (ArgumentOutOfRangeException)
				{
					throw new ContainedItemNotFoundException();
				}
			}
		}

		/// <summary>
		/// Only the drivers that can add ports at runtime report true. These match the branches in
		/// CreateEndpoint.
		/// </summary>
		public override bool DynamicContainedEndpoints
		{
			get
			{
				switch (driverType)
				{
					case SpecialDriverType.RS232:
					case SpecialDriverType.CM11Controller:
					case SpecialDriverType.ActiveHomeController:
					case SpecialDriverType.Lightwave:
					case SpecialDriverType.WirelessThings:
						return true;
					default:
						return false;
				}
			}
		}

		public override System.Collections.Generic.List<ParameterInfo> EndpointParameters
		{
			get
			{
				System.Collections.Generic.List<ParameterInfo> createParams = new System.Collections.Generic.List<ParameterInfo>();

				if (driverType == SpecialDriverType.RS232)
				{
					createParams.Add(new ParameterInfo("Command", ValueType.Text, String.Empty, ParameterInfoFlags.WriteOnce));
					createParams.Add(new ParameterInfo("Terminator", ValueType.Text, String.Empty, ParameterInfoFlags.Advanced, typeof(TerminatorListProvider)));
				}
				else if (driverType == SpecialDriverType.CM11Controller)
				{
					createParams.Add(new ParameterInfo("DeviceCode", ValueType.Text, String.Empty));
				}
				else if (driverType == SpecialDriverType.ActiveHomeController)
				{
					createParams.Add(new ParameterInfo("DeviceCode", ValueType.Text, String.Empty));
					createParams.Add(new ParameterInfo("Dimmer", ValueType.Bool, false, ParameterInfoFlags.WriteOnce));
				}
				else if (driverType == SpecialDriverType.Lightwave)
				{
					createParams.Add(new ParameterInfo("DeviceCode", ValueType.Text, String.Empty));
					createParams.Add(new ParameterInfo("Dimmer", ValueType.Bool, false, ParameterInfoFlags.WriteOnce));
				}
				else if (driverType == SpecialDriverType.WirelessThings)
				{
					createParams.Add(new ParameterInfo("DeviceCode", ValueType.Text, String.Empty));
				}

				return createParams;
			}
		}

		/// <summary>
		/// Adds a port to a driver that supports dynamically created ports.
		/// </summary>
		/// <param name="parameters">The endpoint parameters, as described by EndpointParameters.</param>
		/// <returns>The new port, or the existing port for a command that is already present.</returns>
		public override IEndpoint CreateEndpoint(Dictionary<string, string> parameters)
		{
			if (parameters == null)
				throw new ArgumentNullException("parameters");

			string command = String.Empty;

			// DeviceCode overrides Command when both are given.
			if (parameters.ContainsKey("Command"))
				command = parameters["Command"];
			if (parameters.ContainsKey("DeviceCode"))
				command = parameters["DeviceCode"];

			if (parameters.ContainsKey("Terminator"))
			{
				// Unrecognised terminator names add nothing. For example, "Status" with "CRLF"
				// becomes "Status\r\n".
				switch (parameters["Terminator"].ToLower())
				{
					case "cr":	command += "\r"; break;
					case "lf":	command += "\n"; break;
					case "crlf": command += "\r\n"; break;
				}
			}

			bool dimmer = false;
			if (parameters.ContainsKey("Dimmer"))
			{
				string paramDimmer = parameters["Dimmer"];
				// "True", "Yes", "1" and "-1" count as on. Anything else, including empty, is off.
				dimmer = paramDimmer.Equals("True", StringComparison.InvariantCultureIgnoreCase) ||
						 paramDimmer.Equals("Yes", StringComparison.InvariantCultureIgnoreCase) ||
						 paramDimmer.Trim().Equals("1") ||
						 paramDimmer.Trim().Equals("-1");
			}

			int? newPortIndex = null;

			lock (instanceLock)
			{
				// The driver is down until the update thread reconnects it.
				if (instance == null)
					throw new CantCreateContainedItemException();

				if (driverType == SpecialDriverType.RS232)
				{
					// Matching is on the full command including its terminator, so the same text
					// with another terminator makes a new port.
					global::ICIO.RS232 rs232 = instance as global::ICIO.RS232;

					// Try to find the command among the existing commands
					for (int cmdIndex = 0; cmdIndex < instance.Ports; cmdIndex++)
					{
						if (rs232.GetCommand(cmdIndex) == command)
						{
							// Assumes the command index equals the position in ports, as set up by
							// ConnectDriver.
							return ports[cmdIndex]; // Existing command was found
						}
					}

					newPortIndex = rs232.AddCommand(command);
				}
				else if (driverType == SpecialDriverType.CM11Controller)
				{
					// Late-bound through reflection because these methods aren't on the IODevice
					// interface. A result that isn't an int leaves newPortIndex null and ends in
					// CantCreateContainedItemException.
					newPortIndex = instance.GetType().InvokeMember(
						"AddCommand",
						System.Reflection.BindingFlags.InvokeMethod,
						null,
						instance,
						new object[] { command }
					) as int?;
				}
				else if (driverType == SpecialDriverType.ActiveHomeController)
				{
					newPortIndex = instance.GetType().InvokeMember(
						"AddDeviceCode",
						System.Reflection.BindingFlags.InvokeMethod,
						null,
						instance,
						new object[] { command, dimmer }
					) as int?;
				}
				else if (driverType == SpecialDriverType.Lightwave)
				{
					newPortIndex = instance.GetType().InvokeMember(
						"AddDevice",
						System.Reflection.BindingFlags.InvokeMethod,
						null,
						instance,
						new object[] { command, dimmer }
					) as int?;
				}
				else if (driverType == SpecialDriverType.WirelessThings)
				{
					newPortIndex = instance.GetType().InvokeMember(
						"AddDevice",
						System.Reflection.BindingFlags.InvokeMethod,
						null,
						instance,
						new object[] { command }
					) as int?;
				}
			}

			if (newPortIndex != null)
			{
				string portName = String.Empty;
				bool readOnly = true;
				ValueType portType = ValueType.Unknown;

				lock (instanceLock)
				{
					portName = instance.get_PortName(newPortIndex.Value);
					// A port is writable only if its direction includes Output.
					readOnly = ((instance.get_PortDirection(newPortIndex.Value) & global::ICIO.PortDirection.Output) == 0);

					switch (instance.get_PortType(newPortIndex.Value))
					{
						case VBA.VbVarType.vbBoolean:
							portType = ValueType.Bool;
							break;
						case VBA.VbVarType.vbString:
						case VBA.VbVarType.vbVariant:
							portType = ValueType.Text;
							break;
						case VBA.VbVarType.vbInteger:
						case VBA.VbVarType.vbLong:
						case VBA.VbVarType.vbCurrency:
						case VBA.VbVarType.vbByte:
							portType = ValueType.Numeric;
							break;
						case VBA.VbVarType.vbSingle:
						case VBA.VbVarType.vbDouble:
						case VBA.VbVarType.vbDecimal:
							portType = ValueType.Decimal;
							break;
						default:
							// Everything else remains Unknown or we're in trouble.
							break;
					}
				}

				lock (portsLock)
				{
					// Appended to the end, so its ID matches its list position only when the
					// driver returned the next index in sequence.
					IODevicePortWrapper port = new IODevicePortWrapper(this, newPortIndex.Value, portName, readOnly, portType, null);
					ports.Add(port);
					return port;
				}
			}

			// If we're here, we couldn't add the device.
			throw new CantCreateContainedItemException();
		}

		/// <summary>
		/// Connect the COM objects and read in the device's port information.
		/// </summary>
		void ConnectDriver()
		{
			SetStatus(ConnectionStatus.Connecting, null);

			// First, create the devices.
			lock (instanceLock)
			{
				// Throws if the ProgID isn't registered. The update loop catches that and retries
				// after 30 seconds.
				Type t = Type.GetTypeFromProgID(driverProgId, true);
				instance = (global::ICIO.IODevice)Activator.CreateInstance(t);
				instance.Connect(driverParameters);

				Type portValueListType = null;
				if (instance is global::ICIO.AxxessIDDoor)
					portValueListType = typeof(AxxessIDDoorValueList);

				// Query the device for its ports, and wrap them up, using them
				//    to initialize the ports collection
				lock (portsLock)
				{
					// Rebuilt from scratch on every reconnect, so endpoints taken before a
					// reconnect are old objects.
					ports.Clear();

					for (int i = 0; i < instance.Ports; i++)
					{
						string portName = instance.get_PortName(i);
						// Ports without the Output direction are exposed read-only.
						bool readOnly = (instance.get_PortDirection(i) & global::ICIO.PortDirection.Output) == 0;
						ValueType portType = ValueType.Unknown;
						switch (instance.get_PortType(i))
						{
							case VBA.VbVarType.vbBoolean:
								portType = ValueType.Bool;
								break;
							case VBA.VbVarType.vbString:
							case VBA.VbVarType.vbVariant:
								portType = ValueType.Text;
								break;
							case VBA.VbVarType.vbInteger:
							case VBA.VbVarType.vbLong:
							case VBA.VbVarType.vbCurrency:
							case VBA.VbVarType.vbByte:
								portType = ValueType.Numeric;
								break;
							case VBA.VbVarType.vbSingle:
							case VBA.VbVarType.vbDouble:
							case VBA.VbVarType.vbDecimal:
								portType = ValueType.Decimal;
								break;
							default:
								// Everything else remains Unknown or we're in trouble.
								break;
						}

						IODevicePortWrapper port = new IODevicePortWrapper(this, i, portName, readOnly, portType, portValueListType);
						ports.Add(port);
					}
				}
			}

			SetStatus(ConnectionStatus.Connected, null);
		}

		/// <summary>
		/// Disconnects the COM objects.
		/// </summary>
		void DisconnectDriver()
		{
			// Reported as Reconnecting even on shutdown. Close sets Closed afterwards.
			SetStatus(ConnectionStatus.Reconnecting);

			lock (instanceLock)
			{
				if (instance != null)
				{
					instance.Disconnect();
					instance = null;
				}
			}
		}

		/// <summary>
		/// Polls whatever data is available on this device and updates the IEndpoints (ports) that
		/// belong to it.
		/// </summary>
		/// <returns>true if there was a communication error, false if everything as fine.</returns>
		bool UpdateValues()
		{
			bool communicationError = false;

			lock (instanceLock)
			{
				lock (portsLock)
				{
					// Port positions in ports must line up with driver indexes, so an index past
					// the end of ports throws and triggers a reconnect.
					for (int i = 0; i < instance.Ports; i++)
					{
						object newValue = null;

						try
						{
							newValue = instance.get_PortValue(i);
						}
						catch (System.Runtime.InteropServices.ExternalException ex)
						{
							// The low 16 bits of the HRESULT carry the driver's error code.
							switch ((global::ICIO.IOErrors)(ex.ErrorCode & 0xFFFF))
							{
								case global::ICIO.IOErrors.PortValueUnknown:
									// This port has no value. It'll report a value when one becomes available.
									continue;

								case global::ICIO.IOErrors.SensorInputNotAvailable:
									// This port has a value that couldn't be queried at this time, but should be
									// available later.
									communicationError = true;
									continue;

								default:
									// Unknown error. Rethrow and leave marks
									throw;
							}
						}

						IODevicePortWrapper port = (IODevicePortWrapper)ports[i];
						port.UpdateValue(newValue);
					}
				}
			}

			return communicationError;
		}

		/// <summary>
		/// Takes the value, enqueues it for setting and signals the update code to dequeue and set
		/// the values.
		/// </summary>
		internal void SetValue(int port, object value)
		{
			// Called from endpoint setters on any thread. The driver is only touched later, by the
			// update thread.
			lock (valueQueue)
			{
				valueQueue.Enqueue(new ValueQueueItem { Port = port, Value = value });
				valueQueueWaiting.Set();
			}
		}
		#endregion

		#region Assistance code
		[Conditional("DEBUG")]
		private void DebugLog(string message, params object[] args)
		{
		}
		#endregion
	}
}
