/*
 * Starts the simulated instrument on loopback and scans for it over UDP. The first test expects
 * exactly one device, reporting the simulator's serial number and firmware. The second test
 * expects the filter list to drop any device kind it does not name.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading;
using PelneRix;
using Spi4000Sim;

namespace Spi4000.Tests
{
    public class DiscoveryTests
    {
        // Starts the stand-in instrument on loopback, scans for it until the first find or the
        // wait runs out, and stops both.
        private static List<MeggerDeviceInfo> Scan(List<string> deviceFilterList, int waitMs, out SimServer sim)
        {
            List<MeggerDeviceInfo> found = new List<MeggerDeviceInfo>();
            // ProbeAddress is static, so the scanner probes loopback instead of the network.
            MsUdpScanner.ProbeAddress = IPAddress.Loopback;
            using (sim = new SimServer(IPAddress.Loopback, 0, 0))
            using (ManualResetEventSlim any = new ManualResetEventSlim())
            {
                // The scanner is given the UDP port that the simulator reports.
                MsUdpScanner scanner = new MsUdpScanner(deviceFilterList, sim.UdpPort);
                scanner.DeviceDetected += device =>
                {
                    // Locking keeps the Add apart from the read of found after shutdown, in case
                    // the event is raised on another thread.
                    lock (found)
                    {
                        found.Add(device);
                    }
                    any.Set();
                };
                // The return value is ignored; a timeout simply leaves found empty.
                any.Wait(waitMs);
                scanner.ShutDown();
            }
            return found;
        }

        [Fact]
        public void ScannerFindsTheInstrumentOnThisMachine()
        {
            MeggerDeviceInfo device = Assert.Single(Scan(new List<string> { "SPI4000" }, 5000, out SimServer sim));
            Assert.Equal(IPAddress.Loopback, device.IpAddress);
            Assert.Equal(sim.Instrument.SerialNumber, device.SN);
            Assert.Equal(sim.Instrument.FirmwareVersion, device.FirmwareVersion);
            Assert.False(device.IsSimulator);
        }

        [Fact]
        public void ScannerSkipsDeviceKindsOutsideTheFilterList()
        {
            // With nothing detected, this test always waits the full 1500 ms.
            Assert.Empty(Scan(new List<string> { "OTHER" }, 1500, out _));
        }
    }
}
