// A stand-in for the SPI4000 instrument (a device), not a model of its firmware. It answers the
// program's discovery on UDP 8001 and its commands on TCP 8000, on 127.0.0.1 unless started with
// "--address A.B.C.D" (for example 0.0.0.0 to be found from other machines). It is also what the
// Settings "Simulator" button starts as Spi4000Sim.exe. Ctrl+C ends it.
using System.Net;

namespace Spi4000Sim
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            IPAddress address = IPAddress.Loopback;
            int i = Array.IndexOf(args, "--address");
            if (i >= 0 && i + 1 < args.Length)
            {
                address = IPAddress.Parse(args[i + 1]);
            }
            using SimServer server = new SimServer(address);
            Console.WriteLine("SPI4000 stand-in, SN " + server.Instrument.SerialNumber + ", on " + address +
                ": commands on TCP " + server.TcpPort + ", discovery on UDP " + server.UdpPort + ". Ctrl+C ends it.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
