// Stand-in for the Meltazo USB dongle and readhead (a device this machine lacks), not part of the libraries.
// Serves the dongle on the port named first on the command line (default /dev/ttyUSB9) until stopped.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace DongleStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string portName = args.Length > 0 ? args[0] : "/dev/ttyUSB9";
            Dongle dongle = new Dongle(portName);

            using PosixSignalRegistration stop = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => dongle.Dispose());
            Console.WriteLine("dongle stand-in on " + portName);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
