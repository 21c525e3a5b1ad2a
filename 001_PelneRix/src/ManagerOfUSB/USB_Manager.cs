using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace PelneRix.ManagerOfUSB
{
    /// <summary>
    /// Watches for a USB thumb drive by looking at the removable drives once a second.
    /// DeviceChanged is raised on a worker thread with the root of the drive now present, or
    /// null when it was removed.
    /// </summary>
    public class USB_Manager
    {
        public event Action<string> DeviceChanged;

        public string ThumbDrivePath { get; private set; }

        private readonly Timer m_Timer;

        public USB_Manager()
        {
            ThumbDrivePath = FindThumbDrive();
            m_Timer = new Timer(OnPoll, null, 1000, 1000);
        }

        /// <summary>
        /// The root of the first removable drive that is ready, or null.
        /// </summary>
        internal static string FindThumbDrive()
        {
            try
            {
                return DriveInfo.GetDrives()
                    .FirstOrDefault(d => d.DriveType == DriveType.Removable && d.IsReady)?.RootDirectory.FullName;
            }
            catch (IOException)
            {
                return null;
            }
        }

        private void OnPoll(object state)
        {
            string path = FindThumbDrive();
            if (path != ThumbDrivePath)
            {
                ThumbDrivePath = path;
                DeviceChanged?.Invoke(path);
            }
        }
    }
}
