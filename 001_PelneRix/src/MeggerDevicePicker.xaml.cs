using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PelneRix
{
    /// <summary>
    /// Lists the instruments an MsUdpScanner finds (hook UpdateDisplay to its DeviceDetected);
    /// OK returns the chosen one in RetVal with DialogResult true.
    /// </summary>
    public partial class MeggerDevicePicker : Window
    {
        public List<MeggerDeviceInfo> MeggerDevices = new List<MeggerDeviceInfo>();
        public object RetVal;

        /// <summary>
        /// The scanner probes every probeIntervalMs while the picker is up.
        /// </summary>
        public MeggerDevicePicker(MsUdpScanner scanner, int probeIntervalMs)
        {
            InitializeComponent();
            scanner.ProbeIntervalMs = probeIntervalMs;
        }

        public string Prompt
        {
            get { return PromptText.Text; }
            set { PromptText.Text = value; }
        }

        /// <summary>
        /// Called on the scanner's thread. A device already listed under the same address and
        /// serial number is replaced.
        /// </summary>
        public void UpdateDisplay(MeggerDeviceInfo device)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                int i = MeggerDevices.FindIndex(d => d.SN == device.SN && d.IpAddress.Equals(device.IpAddress));
                if (i >= 0)
                {
                    MeggerDevices[i] = device;
                    DeviceList.Items[i] = device;
                }
                else
                {
                    MeggerDevices.Add(device);
                    DeviceList.Items.Add(device);
                }
            }));
        }

        private void DeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OkButton.IsEnabled = DeviceList.SelectedItem != null;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (DeviceList.SelectedItem != null)
            {
                RetVal = DeviceList.SelectedItem;
                DialogResult = true;
            }
        }
    }
}
