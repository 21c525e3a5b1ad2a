/*
 * Turns one discovery answer into a device record: Parse takes the kind from the first comma field
 * and reads the remaining fields as key:value pairs, and ToString gives the one-line text a device
 * list shows.
 */
using System.Net;

namespace PelneRix
{
    /// <summary>
    /// One instrument found by MsUdpScanner, from its discovery answer "KIND,SN:…,FW:…,Sim:0|1".
    /// </summary>
    public class MeggerDeviceInfo
    {
        public IPAddress IpAddress { get; set; }
        public bool IsSimulator { get; set; }
        public string SN { get; set; }
        public string DeviceType { get; set; }
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Returns null when the answer has no serial number.
        /// </summary>
        public static MeggerDeviceInfo Parse(string answer, IPAddress from)
        {
            string[] fields = answer.Split(',');
            MeggerDeviceInfo device = new MeggerDeviceInfo { IpAddress = from, DeviceType = fields[0].Trim() };
            for (int i = 1; i < fields.Length; i++)
            {
                // A field with no colon, or with more than one (such as "FW:1:2"), is skipped, so
                // that value stays null. Unknown keys are ignored.
                string[] half = fields[i].Split(':');
                if (half.Length != 2)
                {
                    continue;
                }
                switch (half[0].Trim())
                {
                    case "SN": device.SN = half[1].Trim(); break;
                    case "FW": device.FirmwareVersion = half[1].Trim(); break;
                    // Only "1" marks a simulator; "Sim:0" or any other value gives false.
                    case "Sim": device.IsSimulator = half[1].Trim() == "1"; break;
                }
            }
            // For "MTO,SN:123,FW:1.2,Sim:1" this returns kind "MTO", SN "123", FW "1.2" and
            // simulator true. Without an SN field it returns null.
            return device.SN == null ? null : device;
        }

        public override string ToString()
        {
            return DeviceType + "   SN " + SN + "   " + IpAddress + "   FW " + FirmwareVersion + (IsSimulator ? "   (simulator)" : "");
        }
    }
}
