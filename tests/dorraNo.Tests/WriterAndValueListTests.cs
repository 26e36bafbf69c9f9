/*
 * Checks the log writer's file naming, line format and severity filter. It also checks that the
 * I/O engine's value lists report a Count matching what they enumerate. The terminator list is
 * found by name and created through reflection.
 */
using System;
using System.IO;
using System.Linq;
using dorraNo.Console.IOEngine;
using dorraNo.Console.IOEngine.Wrappers.ICIO;
using Xunit;

namespace dorraNo.Tests
{
    public class WriterTests
    {
        [Fact]
        public void WritesDatedLinesFilteredBySeverityAndABlankLineForEmptyText()
        {
            // A unique reference gives this test its own log file.
            string reference = "test" + Guid.NewGuid().ToString("N");
            Loging.Writer writer = new Loging.Writer(reference);
            // Messages with a level of 3 or below are written, so level 4 is dropped.
            writer.severity = 3;

            writer.toFile("kept", "E1", "Cam", 3);
            writer.toFile("dropped", "E2", "Cam", 4);
            // Empty text writes a bare blank line with no date or source.
            writer.toFile(string.Empty, "E3", "Cam", 1);

            // The log sits in the common application data folder, named with the reference and
            // today's date as yyMMdd.
            string file = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\i-Catcher Console\Logs\"
                + @"i-Catcher Console_" + reference + "-" + DateTime.Today.ToString("yyMMdd") + ".log";
            string[] lines = File.ReadAllLines(file);
            File.Delete(file);

            Assert.Equal(2, lines.Length);
            // The line format is date and time, a tab, the source, a tab, then the code in
            // brackets and the text.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\tCam\t\(E1\) kept$", lines[0]);
            Assert.Equal(string.Empty, lines[1]);
        }
    }

    public class ValueListTests
    {
        [Fact]
        public void LogITProviderListsTheEnumeratedDevices()
        {
            // The provider reads this variable when it is constructed. An entry without '=' uses
            // its id as its name.
            Environment.SetEnvironmentVariable("ICIO_LOGIT_DEVICES", "A7=Freezer;B9");
            LogITDeviceProvider provider = new LogITDeviceProvider();
            Assert.Equal(2, provider.Count);
            Assert.Equal(new[] { "A7:Freezer", "B9:B9" }, provider.Select(d => d.Id + ":" + d.Name));
        }

        [Fact]
        public void TerminatorAndDoorListsCountWhatTheyYield()
        {
            // The type is looked up by name in the wrapper's assembly and created through
            // Activator.
            IValueList terminators = (IValueList)Activator.CreateInstance(
                typeof(IODeviceWrapper).Assembly.GetType("dorraNo.Console.IOEngine.Wrappers.ICIO.TerminatorListProvider"));
            Assert.Equal(new[] { "none", "cr", "lf", "crlf" }, terminators.Select(v => v.Id));
            // Enumerating with LINQ must give as many items as the Count property reports.
            Assert.Equal(terminators.Count, terminators.Count());

            AxxessIDDoorValueList doors = new AxxessIDDoorValueList();
            Assert.Equal(doors.Count, doors.Count());
            // The default door value is one of the values listed.
            Assert.Contains(AxxessIDDoorValueList.DefaultValue, doors);
        }
    }
}
