using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PelneRix
{
    /// <summary>
    /// Finds instruments. From its creation until ShutDown it sends "DISCOVER;" to the UDP port,
    /// at this machine and at ProbeAddress, every ProbeIntervalMs, and raises DeviceDetected (on
    /// its own thread) once for each new answer whose device kind is in the filter list (an empty
    /// or null list takes every kind). An answer that changes, such as a new firmware version
    /// after an update, counts as new.
    /// </summary>
    public class MsUdpScanner
    {
        /// <summary>
        /// Where probes go besides this machine: the LAN broadcast unless a setting points it
        /// elsewhere. Loopback keeps every probe on this machine.
        /// </summary>
        public static IPAddress ProbeAddress = IPAddress.Broadcast;

        public event Action<MeggerDeviceInfo> DeviceDetected;

        public int ProbeIntervalMs = 1000;

        private readonly List<string> m_DeviceFilterList;
        private readonly int m_UdpPort;
        private readonly UdpClient m_Udp;
        private readonly HashSet<string> m_Seen = new HashSet<string>();
        private readonly Thread m_Thread;
        private volatile bool m_Stop;

        public MsUdpScanner(List<string> deviceFilterList, int udpPort)
        {
            m_DeviceFilterList = deviceFilterList;
            m_UdpPort = udpPort;
            m_Udp = new UdpClient(new IPEndPoint(IPAddress.IsLoopback(ProbeAddress) ? IPAddress.Loopback : IPAddress.Any, 0));
            m_Udp.EnableBroadcast = true;
            m_Udp.Client.ReceiveTimeout = 100;
            m_Thread = new Thread(Scan) { IsBackground = true, Name = "UDP discovery" };
            m_Thread.Start();
        }

        public void ShutDown()
        {
            m_Stop = true;
            m_Thread.Join(1000);
            m_Udp.Close();
        }

        private void Scan()
        {
            byte[] probe = Encoding.ASCII.GetBytes("DISCOVER;");
            DateTime nextProbe = DateTime.MinValue;
            while (!m_Stop)
            {
                try
                {
                    if (DateTime.Now >= nextProbe)
                    {
                        nextProbe = DateTime.Now.AddMilliseconds(ProbeIntervalMs);
                        m_Udp.Send(probe, probe.Length, new IPEndPoint(IPAddress.Loopback, m_UdpPort));
                        if (!IPAddress.IsLoopback(ProbeAddress))
                        {
                            m_Udp.Send(probe, probe.Length, new IPEndPoint(ProbeAddress, m_UdpPort));
                        }
                    }

                    IPEndPoint from = null;
                    string answer = Encoding.ASCII.GetString(m_Udp.Receive(ref from)).Trim().TrimEnd(';');
                    MeggerDeviceInfo device = MeggerDeviceInfo.Parse(answer, from.Address);
                    // An answer that comes before anyone listens is not marked seen, so the next
                    // probe's answer reaches the listener.
                    Action<MeggerDeviceInfo> deviceDetected = DeviceDetected;
                    if (device != null && deviceDetected != null &&
                        (m_DeviceFilterList == null || m_DeviceFilterList.Count == 0 || m_DeviceFilterList.Contains(device.DeviceType)) &&
                        m_Seen.Add(from.Address + "," + answer))
                    {
                        deviceDetected(device);
                    }
                }
                catch (SocketException)
                {
                    // The receive timeout, or an unreachable port or network: probe again.
                }
            }
        }
    }
}
