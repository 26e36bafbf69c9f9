/*
 * Writes two library entries to the registry, prints every profile the factory reports with its
 * parameters and value lists, then works one MemoryConnection end to end. The query string given
 * to CreateConnection reaches MemoryConnection's constructor as a name-to-value dictionary. The
 * first enumeration of the connection moves it from Starting through Connecting to Connected. A
 * created endpoint is a MemoryPort whose value EndpointBase keeps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using dorraNo.Console.IOEngine;
using Microsoft.Win32;

namespace IOEngineExample
{
    /// <summary>
    /// Registers the ICIO wrapper and this program as I/O engine libraries, lists every
    /// connection profile, then creates, browses and closes a connection of this program's own.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // The installer's part: the libraries the engine lists.
            string folder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // CreateSubKey opens the key when it already exists, so a second run only overwrites
            // the two values; writing under LocalMachine needs an elevated process, else it
            // throws.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\dorraNo\IOEngineLibs"))
            {
                key.SetValue("ICIO", Path.Combine(folder, "dorraNo.Console.IOEngine.Wrappers.ICIO.dll"));
                key.SetValue("Example", System.Reflection.Assembly.GetExecutingAssembly().Location);
            }

            foreach (ConnectionInfo info in ConnectionFactory.GetConnectionInfos())
            {
                Console.WriteLine("Profile {0} ({1}, {2}): {3}", info.Id, info.Name, info.Category, info.TypeName);
                foreach (ParameterInfo parameter in info.Parameters)
                {
                    Console.WriteLine("    {0} {1} default '{2}' {3}", parameter.Name, parameter.ValueType, parameter.DefaultValue, parameter.Flags);
                    // A null ValueList means any value of the parameter's type will do, so there
                    // is nothing to list.
                    if (parameter.ValueList != null)
                    {
                        foreach (ValueListItem item in parameter.ValueList)
                            Console.WriteLine("        {0} = {1}", item.Id, item.Name);
                    }
                }
            }

            // The first argument is the value name written at 1244, and %20 is URL encoding for a
            // space; Ports=2 gives ports "0" and "1".
            IConnection connection = new ConnectionFactory().CreateConnection("Example", "IOEngineExample.MemoryConnection", "Name=Demo%20board&Ports=2");
            // Subscribed before the connection is browsed, because MemoryConnection changes its
            // status during its first enumeration.
            connection.StatusChanged += (s, e) => Console.WriteLine("Status: {0} -> {1} {2}", e.OldStatus, e.NewStatus, e.Message);
            connection.StatusMessage += (s, e) => Console.WriteLine("Message: {0}", e.Message);
            // Read before any browsing, so this shows the status the connection starts in.
            Console.WriteLine("Connection {0}, status {1}", connection.Name, connection.Status);

            foreach (IContainedItem item in connection)
                Console.WriteLine("Endpoint {0}: {1}", item.ID, item.Name);

            IEndpoint lamp = connection.CreateEndpoint("Name=Lamp");
            // MemoryPort leaves SetValue to EndpointBase, so the write is only stored, not sent
            // anywhere.
            lamp.Value = "on";
            // The cast throws InvalidCastException if the item found by that ID is not an
            // endpoint.
            Console.WriteLine("Created endpoint {0}: {1} = {2}", lamp.ID, lamp.Name, ((IEndpoint)connection[lamp.ID]).Value);

            connection.Close();
        }
    }

    /// <summary>
    /// A connection holding its endpoints in memory, since the project's own plug-in can't start
    /// here. It connects when first browsed.
    /// </summary>
    [ConnectionInfo("memory", "Memory board", "Example")]
    [ParameterInfo("Name", dorraNo.Console.IOEngine.ValueType.Text, "Board")]
    [ParameterInfo("Ports", dorraNo.Console.IOEngine.ValueType.Numeric, 1)]
    public class MemoryConnection : ConnectionBase
    {
        private readonly string name;
        private readonly List<IEndpoint> ports = new List<IEndpoint>();

        public MemoryConnection(Dictionary<string, string> parameters)
        {
            name = parameters["Name"];
            // The list starts empty, so ports.Count equals i and the IDs match the names: Ports=2
            // gives ("0", "Port 0") and ("1", "Port 1"). A missing key throws
            // KeyNotFoundException; a non-numeric Ports throws FormatException.
            for (int i = 0; i < int.Parse(parameters["Ports"]); i++)
                ports.Add(new MemoryPort(ports.Count.ToString(), "Port " + i));
        }

        public override string Name
        {
            get { return name; }
        }

        protected override IEnumerator<IEndpoint> GetEndpointEnumerator()
        {
            // Only the first enumeration, while the status is still Starting, goes through
            // Connecting to Connected; later calls just enumerate.
            if (Status == ConnectionStatus.Starting)
            {
                SetStatus(ConnectionStatus.Connecting);
                SetStatusMessage("Reading " + ports.Count + " ports");
                SetStatus(ConnectionStatus.Connected);
            }
            // The enumerator walks the live list, so creating an endpoint while it is in use makes
            // the next MoveNext throw InvalidOperationException.
            return ports.GetEnumerator();
        }

        public override IEndpoint GetEndpoint(string id)
        {
            IEndpoint port = ports.Find(p => p.ID == id);
            // An unknown ID throws rather than returning null.
            if (port == null) throw new ContainedItemNotFoundException();
            return port;
        }

        public override bool DynamicContainedEndpoints
        {
            get { return true; }
        }

        public override IEndpoint CreateEndpoint(Dictionary<string, string> parameters)
        {
            // The ID is the count before adding, so IDs stay unique while nothing is removed;
            // after two ports, Lamp gets "2".
            IEndpoint port = new MemoryPort(ports.Count.ToString(), parameters["Name"]);
            ports.Add(port);
            return port;
        }

        public override void Close()
        {
            // The check makes a second Close do nothing.
            if (Status != ConnectionStatus.Closed)
                SetStatus(ConnectionStatus.Closed, "Closed by the caller");
        }
    }

    /// <summary>
    /// A writable text endpoint with no value list; a written value reads back as written.
    /// </summary>
    public class MemoryPort : EndpointBase
    {
        private readonly string id;
        private readonly string name;

        public MemoryPort(string id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public override string ID
        {
            get { return id; }
        }

        public override string Name
        {
            get { return name; }
        }

        public override bool ReadOnly
        {
            get { return false; }
        }

        public override dorraNo.Console.IOEngine.ValueType ValueType
        {
            get { return dorraNo.Console.IOEngine.ValueType.Text; }
        }
    }
}
