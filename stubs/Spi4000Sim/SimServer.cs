// A stand-in for the SPI4000 instrument (a device), not a model of its firmware: the network side.
// It answers discovery probes on UDP and serves the ';'-terminated command protocol on TCP, one
// thread per connection, all against one Instrument.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Spi4000Sim
{
    public class SimServer : IDisposable
    {
        public readonly Instrument Instrument = new Instrument();

        private readonly TcpListener m_Tcp;
        private readonly UdpClient m_Udp;
        private readonly List<Socket> m_Clients = new List<Socket>();
        private volatile bool m_Stop;

        /// <summary>
        /// Port 0 takes any free port; TcpPort and UdpPort tell which.
        /// </summary>
        public SimServer(IPAddress address, int tcpPort = 8000, int udpPort = 8001)
        {
            m_Tcp = new TcpListener(address, tcpPort);
            m_Tcp.Start();
            m_Udp = new UdpClient(new IPEndPoint(address, udpPort));
            new Thread(AcceptLoop) { IsBackground = true, Name = "Sim TCP" }.Start();
            new Thread(DiscoveryLoop) { IsBackground = true, Name = "Sim discovery" }.Start();
        }

        public int TcpPort { get { return ((IPEndPoint)m_Tcp.LocalEndpoint).Port; } }

        public int UdpPort { get { return ((IPEndPoint)m_Udp.Client.LocalEndPoint).Port; } }

        public void Dispose()
        {
            m_Stop = true;
            m_Tcp.Stop();
            m_Udp.Close();
            lock (m_Clients)
            {
                foreach (Socket s in m_Clients)
                {
                    s.Close();
                }
            }
        }

        /// <summary>
        /// A probe is "DISCOVER;"; the answer goes back to its sender.
        /// </summary>
        private void DiscoveryLoop()
        {
            while (!m_Stop)
            {
                try
                {
                    IPEndPoint from = null;
                    byte[] probe = m_Udp.Receive(ref from);
                    if (Encoding.ASCII.GetString(probe).Trim().TrimEnd(';') == "DISCOVER" && !Instrument.Rebooting)
                    {
                        byte[] reply = Encoding.ASCII.GetBytes(Instrument.Announce() + ";");
                        m_Udp.Send(reply, reply.Length, from);
                    }
                }
                catch
                {
                }
            }
        }

        private void AcceptLoop()
        {
            while (!m_Stop)
            {
                try
                {
                    Socket s = m_Tcp.AcceptSocket();
                    lock (m_Clients)
                    {
                        m_Clients.Add(s);
                    }
                    new Thread(() => Serve(s)) { IsBackground = true, Name = "Sim client" }.Start();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Splits the stream on ';'. "FWUP,n;" is followed by the n bytes of a firmware file; the
        /// instrument answers "ok;" and drops the link to restart.
        /// </summary>
        private void Serve(Socket s)
        {
            try
            {
                using BufferedStream input = new BufferedStream(new NetworkStream(s, false));
                StringBuilder cmd = new StringBuilder();
                int b;
                while ((b = input.ReadByte()) >= 0)
                {
                    if (b != ';')
                    {
                        cmd.Append((char)b);
                        continue;
                    }
                    string c = cmd.ToString().Trim();
                    cmd.Clear();
                    string reply = null;
                    try
                    {
                        if (c.StartsWith("FWUP,"))
                        {
                            byte[] file = new byte[int.Parse(c.Substring(5))];
                            input.ReadExactly(file);
                            reply = Instrument.LoadFirmware(file);
                        }
                        else
                        {
                            reply = Instrument.Handle(c);
                        }
                    }
                    catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
                    {
                        Console.WriteLine("Bad command: " + c);
                    }
                    if (reply != null)
                    {
                        s.Send(Encoding.ASCII.GetBytes(reply + ";"));
                    }
                    if (reply == "ok" && c.StartsWith("FWUP,"))
                    {
                        break;
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
            }
            lock (m_Clients)
            {
                m_Clients.Remove(s);
            }
            s.Close();
        }
    }
}
