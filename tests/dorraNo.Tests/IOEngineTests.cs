/*
 * Tests the IOEngine connection factory and the container and status behaviour of ConnectionBase,
 * using TestConnection and TestPort as a minimal connection and endpoint. ConnectionFactoryTests
 * writes library paths under an HKLM registry key before each test and deletes them afterwards, so
 * the factory can find the test assembly, the ICIO wrapper assembly and a library that cannot be
 * loaded. The factory is exercised in two ways: by listing profiles read from attributes, and by
 * building connections from query strings or dictionaries. ContainerTests cover the indexer, the
 * fixed HResults, ConnectionInfo validation, and status events, which are posted through a
 * SynchronizationContext swapped in by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using dorraNo.Console.IOEngine;
using dorraNo.Console.IOEngine.Wrappers.ICIO;
using Microsoft.Win32;
using Xunit;

// Tests share the engine's registry key, environment variables and servers on fixed ports.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace dorraNo.Tests
{
    /// <summary>
    /// The factory reads these attributes into a ConnectionInfo.
    /// ListsProfilesOfRegisteredLibrariesSkippingOneThatFailsToLoad expects Id "test" and exactly
    /// one parameter carrying WriteOnce, so adding or changing a ParameterInfo here changes that
    /// test.
    /// </summary>
    [ConnectionInfo("test", "Test connection", "Tests")]
    [ParameterInfo("Name", dorraNo.Console.IOEngine.ValueType.Text, "x", Flags = ParameterInfoFlags.WriteOnce)]
    public class TestConnection : ConnectionBase
    {
        public readonly Dictionary<string, string> Parameters;
        public readonly Dictionary<string, IContainer> Containers = new Dictionary<string, IContainer>();
        public readonly Dictionary<string, IEndpoint> Endpoints = new Dictionary<string, IEndpoint>();

        public TestConnection(Dictionary<string, string> parameters)
        {
            // A "fail" key makes construction throw, which lets a test check that the factory
            // rethrows this InvalidOperationException and its message rather than a reflection
            // wrapper.
            if (parameters.ContainsKey("fail")) throw new InvalidOperationException(parameters["fail"]);
            // Keeps the caller's dictionary as given, so tests can read back exactly what the
            // factory parsed from a query string.
            Parameters = parameters;
        }

        public override string Name
        {
            get { return "test"; }
        }

        public override IContainer GetContainer(string id)
        {
            // An id that is in neither dictionary must throw ContainedItemNotFoundException. The
            // indexer test relies on this for "3".
            if (!Containers.ContainsKey(id)) throw new ContainedItemNotFoundException();
            return Containers[id];
        }

        public override IEndpoint GetEndpoint(string id)
        {
            if (!Endpoints.ContainsKey(id)) throw new ContainedItemNotFoundException();
            return Endpoints[id];
        }

        public override IEndpoint CreateEndpoint(Dictionary<string, string> parameters)
        {
            // Requires an "id" key, so a parameter set without one throws from the dictionary
            // indexer. Dictionary.Add throws ArgumentException on a duplicate id.
            TestPort port = new TestPort(parameters["id"]);
            Endpoints.Add(port.ID, port);
            return port;
        }

        /// <summary>
        /// Exposes the protected SetStatus so a test can trigger a status change directly.
        /// </summary>
        public void Report(ConnectionStatus status, string message)
        {
            SetStatus(status, message);
        }
    }

    public class TestPort : EndpointBase
    {
        private readonly string id;

        public TestPort(string id)
        {
            this.id = id;
        }

        public override string ID { get { return id; } }
        public override string Name { get { return "port " + id; } }
        public override bool ReadOnly { get { return false; } }
        public override dorraNo.Console.IOEngine.ValueType ValueType { get { return dorraNo.Console.IOEngine.ValueType.Text; } }
    }

    public class ConnectionFactoryTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test opens this key, sets the values
        /// and removes them again in Dispose.
        /// </summary>
        private readonly RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\dorraNo\IOEngineLibs");

        public ConnectionFactoryTests()
        {
            // Each value maps a library name to an assembly path. "Broken" points at a file that
            // does not exist, so the listing test can check that a library which fails to load is
            // skipped rather than failing the whole list.
            key.SetValue("Tests", typeof(TestConnection).Assembly.Location);
            key.SetValue("ICIO", typeof(IODeviceWrapper).Assembly.Location);
            key.SetValue("Broken", "/nonexistent/broken.dll");
        }

        public void Dispose()
        {
            // Passing false to DeleteValue means a value that is already gone does not throw.
            foreach (string name in new[] { "Tests", "ICIO", "Broken" })
                key.DeleteValue(name, false);
            key.Dispose();
        }

        [Fact]
        public void ListsProfilesOfRegisteredLibrariesSkippingOneThatFailsToLoad()
        {
            // The logit Device value list is built from this variable. The list is split on ';'
            // into Id=Name pairs, so "L1=Logger one" becomes Id "L1" with name "Logger one". The
            // variable is process-wide and is not reset afterwards.
            Environment.SetEnvironmentVariable("ICIO_LOGIT_DEVICES", "L1=Logger one;L2=Logger two");
            List<ConnectionInfo> infos = ConnectionFactory.GetConnectionInfos();

            ConnectionInfo test = infos.Single(i => i.Id == "test");
            Assert.Equal(typeof(TestConnection).FullName, test.TypeName);
            Assert.Equal(ParameterInfoFlags.WriteOnce, test.Parameters.Single().Flags);

            ConnectionInfo logit = infos.Single(i => i.Id == "logit");
            Assert.Equal(typeof(IODeviceWrapper).FullName, logit.TypeName);
            Assert.Equal(new[] { "ProgID", "Device" }, logit.Parameters.Select(p => p.Name));
            Assert.Equal("logit", logit.Parameters[0].DefaultValue);
            Assert.Equal(new[] { "L1:Logger one", "L2:Logger two" },
                logit.Parameters[1].ValueList.Select(v => v.Id + ":" + v.Name));
            Assert.Equal(new[] { "ProgID", "COMPort", "Board" },
                infos.Single(i => i.Id == "vellemanrelay").Parameters.Select(p => p.Name));
        }

        [Fact]
        public void CreatesConnectionByRegisteredNameFromQueryString()
        {
            // The type name is given in lower case and still resolves. In the query string, a
            // repeated key is joined with commas (a=1&a=2 gives "1,2"), and %20 is decoded to a
            // space.
            IConnection connection = new ConnectionFactory().CreateConnection("Tests", "dorraNo.Tests.testconnection", "a=1&a=2&b=x%20y");
            Dictionary<string, string> parameters = ((TestConnection)connection).Parameters;
            Assert.Equal("1,2", parameters["a"]);
            Assert.Equal("x y", parameters["b"]);

            // A query part with no '=' ("loose") makes CreateConnection throw
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new ConnectionFactory().CreateConnection("Tests", "dorraNo.Tests.TestConnection", "a=1&loose"));
        }

        [Fact]
        public void CreateConnectionUnwrapsTheConstructorsException()
        {
            InvalidOperationException ex = Assert.Throws<InvalidOperationException>(() =>
                ConnectionFactory.CreateConnection("Tests", "dorraNo.Tests.TestConnection", new Dictionary<string, string> { { "fail", "boom" } }));
            Assert.Equal("boom", ex.Message);

            string wrapper = "dorraNo.Console.IOEngine.Wrappers.ICIO.IODeviceWrapper";
            // The ICIO wrapper checks its parameters in a fixed way. A missing ProgID throws
            // ArgumentNullException. A non-numeric COMPort for rs232 throws
            // ArgumentOutOfRangeException. A logit ProgID without a Device throws
            // ArgumentNullException. Each exception names the offending parameter.
            Assert.Equal("ProgID", Assert.Throws<ArgumentNullException>(() =>
                ConnectionFactory.CreateConnection("ICIO", wrapper, new Dictionary<string, string>())).ParamName);
            Assert.Equal("COMPort", Assert.Throws<ArgumentOutOfRangeException>(() =>
                ConnectionFactory.CreateConnection("ICIO", wrapper, new Dictionary<string, string> { { "ProgID", "rs232" }, { "COMPort", "one" } })).ParamName);
            Assert.Equal("Device", Assert.Throws<ArgumentNullException>(() =>
                ConnectionFactory.CreateConnection("ICIO", wrapper, new Dictionary<string, string> { { "ProgID", "logit" } })).ParamName);
        }
    }

    public class ContainerTests
    {
        [Fact]
        public void IndexerPrefersContainersAndThrowsWhenNeitherHasTheId()
        {
            TestConnection connection = new TestConnection(new Dictionary<string, string>());
            TestConnection child = new TestConnection(new Dictionary<string, string>());
            // Id "1" is given to both a child container and an endpoint, so the assertion below
            // shows that the indexer checks containers first.
            connection.Containers.Add("1", child);
            // Called through IContainer with a query string; the "id=1" reaches the CreateEndpoint
            // override as a dictionary.
            IEndpoint created = ((IContainer)connection).CreateEndpoint("id=1");
            ((IContainer)connection).CreateEndpoint("id=2");

            Assert.Same(child, connection["1"]);
            Assert.Same(connection.Endpoints["2"], connection["2"]);
            created.Value = "on";
            // A value set through the returned endpoint is visible through GetEndpoint, so the
            // indexer and GetEndpoint return the same stored object.
            Assert.Equal("on", connection.GetEndpoint("1").Value);

            ContainedItemNotFoundException ex = Assert.Throws<ContainedItemNotFoundException>(() => connection["3"]);
            Assert.Equal(unchecked((int)0x8004ABE3), ex.HResult);
            // TestConnection does not override CreateContainer, so the base class throws
            // CantCreateContainedItemException with its own fixed HResult.
            Assert.Equal(unchecked((int)0x8004ABE4), Assert.Throws<CantCreateContainedItemException>(() => ((IContainer)connection).CreateContainer("x=1")).HResult);
        }

        [Fact]
        public void ConnectionInfoRejectsTypesThatAreNotListedConnections()
        {
            Assert.Throws<ArgumentException>(() => new ConnectionInfo(typeof(TestPort)));
            // The factory reports IODeviceWrapper as the TypeName of the logit profile, yet this
            // constructor still rejects it, just as it rejects the plain endpoint type.
            Assert.Throws<ArgumentException>(() => new ConnectionInfo(typeof(IODeviceWrapper)));
        }

        /// <summary>
        /// Post records the state and then runs the callback on the calling thread. This means the
        /// handler has already run when Report returns, so the test can assert without waiting.
        /// </summary>
        private class RecordingContext : SynchronizationContext
        {
            public readonly List<object> Posted = new List<object>();

            public override void Post(SendOrPostCallback d, object state)
            {
                Posted.Add(state);
                d(state);
            }
        }

        [Fact]
        public void StatusChangesArePostedAndAThrowingHandlerDoesNotFailTheCaller()
        {
            // Reads the private static EventContext field by name. If the field is renamed,
            // GetField returns null and the test fails. Because the field is static and shared by
            // every connection, the finally block restores it.
            System.Reflection.FieldInfo field = typeof(ConnectionBase).GetField("EventContext",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            object saved = field.GetValue(null);
            RecordingContext context = new RecordingContext();
            field.SetValue(null, context);
            try
            {
                TestConnection connection = new TestConnection(new Dictionary<string, string>());
                List<string> seen = new List<string>();
                // The handler records the change and then throws. The test expects Report to
                // return normally and the status to be set anyway.
                connection.StatusChanged += (s, e) => { seen.Add(e.OldStatus + ">" + e.NewStatus + ":" + e.Message); throw new Exception("handler"); };

                connection.Report(ConnectionStatus.Connected, "up");

                // A new connection starts in Starting, so the single recorded change is Starting
                // to Connected with the message.
                Assert.Equal(new[] { "Starting>Connected:up" }, seen);
                Assert.Single(context.Posted);
                Assert.Equal(ConnectionStatus.Connected, connection.Status);
            }
            finally
            {
                field.SetValue(null, saved);
            }
        }
    }
}
