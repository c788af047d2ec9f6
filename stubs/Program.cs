// Start of the stand-in sensor (it stands in for a VE sensor on the network): binds its loopback
// address and answers until the process is ended.
using System;
using System.IO;
using System.Threading;

namespace BelveTor.Stubs
{
    public static class Program
    {
        /// <summary>
        /// Arguments: [ADDRESS] [DICTIONARY.xml]; by default 127.0.0.2 and Data/stub-dictionary.xml
        /// beside the program.
        /// </summary>
        public static int Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : SensorStub.DEFAULT_ADDRESS;
            string dictionary = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "stub-dictionary.xml");

            SensorStub sensor = new SensorStub(address, dictionary);
            sensor.Start();
            Console.WriteLine("Stand-in sensor '{0}' ({1}) on {2}: discovery UDP 19995, command 38511, maintenance 38512, capture 38513-38518, screen 32300. Users: {3}. Ctrl+C ends it.",
                              sensor.Name, sensor.SeriesID, address, string.Join(", ", sensor.Users.Keys));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
