using System;
using System.IO;

namespace LogingExample
{
    /// <summary>
    /// Writes log lines of several severities through a writer that keeps severity 3 and lower,
    /// then prints the day's log file.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Loging.Writer writer = new Loging.Writer("Example");
            writer.severity = 3;
            writer.toFile("Camera connected", "101", "Cam1", 2);
            writer.toFile("Polling every second", "102", "Cam1", 5);
            writer.toFile(string.Empty, "", "", 1);
            writer.toFile("Camera lost", "E7", "Cam1", 1);

            string file = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\i-Catcher Console\Logs\"
                + @"i-Catcher Console_Example-" + DateTime.Today.ToString("yyMMdd") + ".log";
            Console.WriteLine(File.ReadAllText(file));
        }
    }
}
