// Starts the stand-in playback server; it serves until the process is ended.
using System;
using System.Threading;

namespace PlaybackServer
{
    public static class Program
    {
        /// <summary>
        /// PlaybackServer PORT FOLDER USER PASSWORD [--html] [--basic-speeds]
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("usage: PlaybackServer PORT FOLDER USER PASSWORD [--html] [--basic-speeds]");
                return;
            }
            Server server = new Server(int.Parse(args[0]), args[1], args[2], args[3]);
            server.HtmlSessions = Array.IndexOf(args, "--html") > 3;
            server.BasicSpeeds = Array.IndexOf(args, "--basic-speeds") > 3;
            server.Request += Console.WriteLine;
            server.Start();
            Console.WriteLine("Playback server on 127.0.0.1:{0}, frames from {1}", args[0], args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
