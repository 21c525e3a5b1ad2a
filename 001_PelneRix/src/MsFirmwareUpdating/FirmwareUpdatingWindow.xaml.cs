/*
 * Sends a firmware file to the instrument and waits for it to come back. Once the window has
 * loaded, Update runs on a worker thread and its returned text becomes the status, and only then
 * is Close enabled. Update sends a length header and the file bytes over TCP and reads the reply
 * up to ';'. It then listens on UDP discovery for up to 60 s for the same serial number. When that
 * answer arrives, the new address and firmware version are copied into the caller's device object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using s = PelneRix.Properties.Resources;

namespace PelneRix.MsFirmwareUpdating
{
    /// <summary>
    /// Sends a .LDR firmware file to the instrument over its command link and waits for it to
    /// answer discovery again after its restart. The device info is updated with the address
    /// and firmware version it comes back with.
    /// </summary>
    public partial class FirmwareUpdatingWindow : Window
    {
        /// <summary>
        /// The firmware goes over TCP to this port; the restart is detected through UDP discovery
        /// on the next.
        /// </summary>
        private const int CommandPort = 8000;
        private const int DiscoveryPort = 8001;

        private readonly string m_LdrFilePath;
        private readonly MeggerDeviceInfo m_Device;
        private readonly List<string> m_DeviceFilterList;

        public FirmwareUpdatingWindow(string ldrFilePath, MeggerDeviceInfo device, List<string> deviceFilterList, bool embedded)
        {
            InitializeComponent();
            m_LdrFilePath = ldrFilePath;
            m_Device = device;
            m_DeviceFilterList = deviceFilterList;
            if (embedded)
            {
                WindowState = WindowState.Maximized;
            }
            StatusText.Text = s.FirmwareUpdate_Sending;
            // The await resumes on the UI thread, so the status text and buttons are set safely
            // there after Update finishes.
            Loaded += async (sender, e) =>
            {
                StatusText.Text = await Task.Run(Update);
                Progress.IsIndeterminate = false;
                CloseButton.IsEnabled = true;
            };
        }

        /// <summary>
        /// "FWUP,&lt;length&gt;;" and the file's bytes go out on the command port; the instrument
        /// answers "ok;" and restarts. Returns the text to show.
        /// </summary>
        private string Update()
        {
            try
            {
                byte[] file = File.ReadAllBytes(m_LdrFilePath);
                string reply = "";
                using (Socket sock = new Socket(m_Device.IpAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
                {
                    // A reply byte that takes longer than 30 s raises a SocketException, which the
                    // catch turns into the failure text.
                    sock.ReceiveTimeout = 30000;
                    sock.Connect(new IPEndPoint(m_Device.IpAddress, CommandPort));
                    // For a 1024-byte file the header is "FWUP,1024;".
                    sock.Send(Encoding.ASCII.GetBytes("FWUP," + file.Length + ";"));
                    sock.Send(file);
                    byte[] b = new byte[1];
                    // Reads one byte at a time until ';' or until the peer closes. The ';' is not
                    // kept, so "ok;" gives "ok".
                    while (sock.Receive(b) > 0 && b[0] != ';')
                    {
                        reply += (char)b[0];
                    }
                }
                if (reply != "ok")
                {
                    return s.FirmwareUpdate_Failed + " " + reply;
                }

                // Update runs off the UI thread, so the label is set through the Dispatcher.
                Dispatcher.Invoke(() => StatusText.Text = s.FirmwareUpdate_Restarting);
                MeggerDeviceInfo back = null;
                using (ManualResetEventSlim found = new ManualResetEventSlim())
                {
                    MsUdpScanner scanner = new MsUdpScanner(m_DeviceFilterList, DiscoveryPort);
                    // This runs on the scanner's thread and matches by serial number only, because
                    // the address may change after the restart.
                    scanner.DeviceDetected += device =>
                    {
                        if (device.SN == m_Device.SN)
                        {
                            back = device;
                            found.Set();
                        }
                    };
                    // Returns after 60 s even without a match; back then stays null.
                    found.Wait(60000);
                    scanner.ShutDown();
                }
                if (back == null)
                {
                    return s.FirmwareUpdate_NotBack;
                }
                // The device object passed in is changed in place, so its holder sees the new
                // address and version.
                m_Device.IpAddress = back.IpAddress;
                m_Device.FirmwareVersion = back.FirmwareVersion;
                return s.FirmwareUpdate_Done + " " + back.FirmwareVersion;
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is UnauthorizedAccessException)
            {
                // Only file, socket and access errors become failure text; the filter lets any
                // other exception leave Update.
                return s.FirmwareUpdate_Failed + " " + ex.Message;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
