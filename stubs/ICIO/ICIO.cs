// Stand-in for the ICIO COM type library (the I/O device drivers' interfaces): a managed
// assembly declaring only the members the ICIO wrapper calls. No driver is implemented here.
using System;
using System.Collections;
using System.Collections.Generic;

namespace ICIO
{
    /// <summary>
    /// The interface every ICIO driver implements.
    /// </summary>
    public interface IODevice
    {
        void Connect(string parameters);

        void Disconnect();

        int Ports { get; }

        string get_PortName(int port);

        PortDirection get_PortDirection(int port);

        VBA.VbVarType get_PortType(int port);

        object get_PortValue(int port);

        void set_PortValue(int port, object value);
    }

    /// <summary>
    /// The serial driver's extension: one port a command.
    /// </summary>
    public interface RS232
    {
        string GetCommand(int index);

        int AddCommand(string command);
    }

    /// <summary>
    /// Marks the door-controller driver.
    /// </summary>
    public interface AxxessIDDoor
    {
    }

    [Flags]
    public enum PortDirection
    {
        Input = 1,
        Output = 2
    }

    /// <summary>
    /// Driver error codes, carried in the low 16 bits of the HRESULT.
    /// </summary>
    public enum IOErrors
    {
        PortValueUnknown = 0x0201,
        SensorInputNotAvailable = 0x0202
    }

    public interface IODeviceInfo
    {
        string ID { get; }

        string Name { get; }
    }

    /// <summary>
    /// Enumerates the LogIT devices. The stand-in lists those named in the environment variable
    /// ICIO_LOGIT_DEVICES, as "id=name" entries separated by ';' (an entry without '=' is both).
    /// </summary>
    public class LogITEnumClass : IEnumerable
    {
        public IEnumerator GetEnumerator()
        {
            List<IODeviceInfo> devices = new List<IODeviceInfo>();
            string list = Environment.GetEnvironmentVariable("ICIO_LOGIT_DEVICES") ?? string.Empty;
            foreach (string entry in list.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split(new char[] { '=' }, 2);
                devices.Add(new DeviceInfo(parts[0].Trim(), parts[parts.Length - 1].Trim()));
            }
            return devices.GetEnumerator();
        }

        private class DeviceInfo : IODeviceInfo
        {
            public DeviceInfo(string id, string name)
            {
                ID = id;
                Name = name;
            }

            public string ID { get; private set; }

            public string Name { get; private set; }
        }
    }
}

namespace VBA
{
    /// <summary>
    /// The variant types of the VBA type library, with its values.
    /// </summary>
    public enum VbVarType
    {
        vbInteger = 2,
        vbLong = 3,
        vbSingle = 4,
        vbDouble = 5,
        vbCurrency = 6,
        vbString = 8,
        vbBoolean = 11,
        vbVariant = 12,
        vbDecimal = 14,
        vbByte = 17
    }
}
