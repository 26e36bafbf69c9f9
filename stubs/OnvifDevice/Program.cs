// Starts the stand-in ONVIF camera; it serves until the process is ended.
using System;
using System.Threading;

namespace OnvifDevice
{
    public static class Program
    {
        /// <summary>
        /// OnvifDevice PORT USER PASSWORD
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: OnvifDevice PORT USER PASSWORD");
                return;
            }
            new Device(int.Parse(args[0]), args[1], args[2]).Start();
            Console.WriteLine("ONVIF device on http://127.0.0.1:{0}/onvif/device_service", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
