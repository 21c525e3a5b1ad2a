/*
 * Tests the firmware comparison in FirmwareUpdatingEntryPoint.IsFirmwareTheSame. Each test points
 * g's program data at a fresh temporary root, writes an Intel-HEX .LDR file into the firmware
 * folder and passes in a reported version. The result pairs a flag with a message, and a null
 * message, an empty message and a message naming both versions mark three different outcomes. The
 * class shares the TagMap collection, so xUnit runs it one test at a time with the other classes
 * that touch g's static state.
 */
using System;
using System.IO;
using System.Text;
using PelneRix;
using Spi4000App;
using Spi4000App.FirmwareUpdating;

namespace Spi4000.Tests
{
    /// <summary>
    /// The firmware check at connection: the version carried by the newest .LDR file in the
    /// firmware folder against the one the instrument reports.
    /// </summary>
    [Collection("TagMap")]
    public class ServicesTests : IDisposable
    {
        private readonly string m_Root = Path.Combine(Path.GetTempPath(), "ServicesTests" + Guid.NewGuid().ToString("N"));

        public ServicesTests()
        {
            // g is static, so the program-data path is replaced before anything under it is used.
            // The firmware folder is then created so that WriteLdr has somewhere to write.
            g.ProgramData = m_Root;
            Directory.CreateDirectory(g.FirmwareFolder);
        }

        public void Dispose()
        {
            Directory.Delete(m_Root, true);
        }

        /// <summary>
        /// Writes the text as Intel-HEX data records of 16 bytes, then the end record.
        /// </summary>
        private void WriteLdr(string name, string text)
        {
            StringBuilder sb = new StringBuilder();
            byte[] data = Encoding.ASCII.GetBytes(text);
            for (int a = 0; a < data.Length; a += 16)
            {
                int n = Math.Min(16, data.Length - a);
                // Each record holds a byte count, two address bytes, a record type left at zero
                // (data), then the data. For example, the second record of a 20-character text has
                // n = 4 and address bytes 0x00 0x10.
                byte[] rec = new byte[n + 4];
                rec[0] = (byte)n;
                rec[1] = (byte)(a >> 8);
                rec[2] = (byte)a;
                Array.Copy(data, a, rec, 4, n);
                int sum = 0;
                foreach (byte b in rec)
                {
                    sum += b;
                }
                // The checksum is the two's complement of the byte sum, so all bytes of the record
                // plus the checksum add to zero modulo 256.
                sb.Append(':').Append(Convert.ToHexString(rec)).Append(((-sum) & 0xFF).ToString("X2")).Append("\r\n");
            }
            sb.Append(":00000001FF\r\n");
            File.WriteAllText(Path.Combine(g.FirmwareFolder, name), sb.ToString());
        }

        private static MeggerDeviceInfo Device(bool simulator = false)
        {
            return new MeggerDeviceInfo { SN = "SN4711", IsSimulator = simulator };
        }

        [Fact]
        public void FirmwareCheck_ReadsTheVersionOutOfTheLdrFile_AndComparesItWithTheInstruments()
        {
            WriteLdr("SPI4000.LDR", "boot code 948655CC6FC6-2.10.1-948655CC6FC6 more code");
            FirmwareUpdatingEntryPoint check = new FirmwareUpdatingEntryPoint();

            // A leading V on the reported version still counts as a match with 2.10.1.
            Assert.Equal(new Tuple<bool, string>(true, null), check.IsFirmwareTheSame("V2.10.1", Device(), false));

            Tuple<bool, string> other = check.IsFirmwareTheSame("2.9.1", Device(), false);
            Assert.False(other.Item1);
            Assert.Contains("2.9.1", other.Item2);
            Assert.Contains("2.10.1", other.Item2);

            // A simulator is never asked to update, and an unset unit is not compared.
            Assert.Equal(new Tuple<bool, string>(true, null), check.IsFirmwareTheSame("2.9.1", Device(true), false));
            // Unlike the simulator, an unset serial returns an empty message rather than null.
            Assert.Equal(new Tuple<bool, string>(true, ""), check.IsFirmwareTheSame("2.9.1", new MeggerDeviceInfo { SN = g.UnsetSn }, false));
        }

        [Fact]
        public void FirmwareCheck_WithoutVersionMarkersInTheFile_DoesNotAskForAnUpdate()
        {
            WriteLdr("SPI4000.LDR", "boot code 948655CC6FC6-2.10.1 and no end marker");

            // With only the first marker present, no version is found, and the answer is the same
            // as for an unset unit: no update and an empty message.
            Assert.Equal(new Tuple<bool, string>(true, ""), new FirmwareUpdatingEntryPoint().IsFirmwareTheSame("2.9.1", Device(), false));
        }
    }
}
