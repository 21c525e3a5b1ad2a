using System;
using System.IO;
using PelneRix.ManagerOfUSB;

namespace PelneRix.Logging
{
    /// <summary>
    /// Writes log lines to appDataFolder\subFolder\fileName. When the file reaches maxBytes it is
    /// renamed to name.1.ext (the older ones move up to name.2.ext and so on) and a new file is
    /// started; at most maxFiles files are kept.
    /// </summary>
    public class Logger
    {
        private readonly object m_Lock = new object();
        private readonly USB_Manager m_Usb;
        private readonly string m_Folder;
        private readonly string m_FileName;
        private readonly int m_MaxBytes;
        private readonly int m_MaxFiles;

        public Logger(USB_Manager usb, bool embedded, string appDataFolder, string subFolder, string fileName, int maxBytes, int maxFiles)
        {
            m_Usb = usb;
            m_Folder = Path.Combine(appDataFolder, subFolder);
            m_FileName = fileName;
            m_MaxBytes = maxBytes;
            m_MaxFiles = maxFiles;
            Directory.CreateDirectory(m_Folder);
        }

        /// <summary>
        /// True when the log folder is on the USB drive.
        /// </summary>
        public bool LoggingSetToUSB
        {
            get
            {
                string drive = m_Usb?.ThumbDrivePath;
                return drive != null && m_Folder.StartsWith(drive, StringComparison.OrdinalIgnoreCase);
            }
        }

        private string FilePath(int n)
        {
            if (n == 0) return Path.Combine(m_Folder, m_FileName);
            return Path.Combine(m_Folder, $"{Path.GetFileNameWithoutExtension(m_FileName)}.{n}{Path.GetExtension(m_FileName)}");
        }

        public void Log(string msg)
        {
            lock (m_Lock)
            {
                try
                {
                    FileInfo file = new FileInfo(FilePath(0));
                    if (file.Exists && file.Length >= m_MaxBytes) RollOver();
                    File.AppendAllText(file.FullName, msg + Environment.NewLine);
                }
                catch (IOException)
                {
                    // A log line that cannot be written is dropped.
                }
            }
        }

        private void RollOver()
        {
            File.Delete(FilePath(m_MaxFiles - 1));
            for (int n = m_MaxFiles - 2; n >= 0; n--)
            {
                if (File.Exists(FilePath(n))) File.Move(FilePath(n), FilePath(n + 1));
            }
        }

        /// <summary>
        /// Copies the log files to a Logs folder on the USB drive the manager has found; without a
        /// manager the removable drives are looked at once.
        /// </summary>
        public void SaveLog(USB_Manager usb)
        {
            string drive = usb != null ? usb.ThumbDrivePath : USB_Manager.FindThumbDrive();
            if (drive == null)
            {
                Log("SaveLog: no USB drive");
                return;
            }
            lock (m_Lock)
            {
                try
                {
                    string target = Path.Combine(drive, Path.GetFileName(m_Folder));
                    Directory.CreateDirectory(target);
                    for (int n = 0; n < m_MaxFiles; n++)
                    {
                        if (File.Exists(FilePath(n))) File.Copy(FilePath(n), Path.Combine(target, Path.GetFileName(FilePath(n))), true);
                    }
                }
                catch (IOException)
                {
                    // The drive was removed while copying.
                }
            }
        }
    }
}
