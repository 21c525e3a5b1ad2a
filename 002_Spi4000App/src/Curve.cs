/*
 * Holds one curve record: descriptive text fields, flags, dates and a binary payload in
 * CurveDataBin that carries the schema-tagged curve data. Deserialize and bHasLatestSchema both
 * copy that payload into a memory stream and read it from the start. Deserialize hands the reader
 * to the OPdbCurveData reading constructor, while bHasLatestSchema reads only the leading tag.
 * ConvertHexStringToByteArray turns a hex string into bytes, and ReplaceNulls turns selected null
 * text fields into empty strings.
 */
using System;
using System.Globalization;
using System.IO;

namespace Spi4000App
{
    /// <summary>
    /// Class to hold a curve from us and from users;
    /// </summary>
    public class Curve
    {
        // Properties
        public string CurveGuid { get; set; }
        public DateTime DateModified { get; set; }
        public DateTime DateSynch { get; set; }
        public string CurveType { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string CurveName { get; set; }
        public int ScaleType { get; set; }
        public string ResetEquation { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Payload read by Deserialize and bHasLatestSchema; both methods need it to be non-null.
        /// </summary>
        public byte[] CurveDataBin { get; set; }
        public int bIsDel { get; set; }
        public string DeleteInfo { get; set; }
        public DateTime SynchWriteDate { get; set; }
        public int StatFlg { get; set; }
        public int bLocked { get; set; }
        public string LockInfo { get; set; }
        public string Family { get; set; }
        public string TripUnit { get; set; }
        public string XmlData { get; set; }

        /// <summary>
        /// Convert a hex string into a byte array
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        public static byte[] ConvertHexStringToByteArray(string hexString)
        {
            // An odd length would leave half a byte, so the string is rejected before any parsing.
            // An empty string passes and gives an empty array.
            if (hexString.Length % 2 != 0)
            {
                throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "The binary key cannot have an odd number of digits: {0}", hexString));
            }

            byte[] HexAsBytes = new byte[hexString.Length / 2];
            for (int index = 0; index < HexAsBytes.Length; index++)
            {
                // Each byte comes from two characters; for "0AFF", index 1 takes "FF" at offset 2,
                // which parses to 255.
                string byteValue = hexString.Substring(index * 2, 2);
                HexAsBytes[index] = byte.Parse(byteValue, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            return HexAsBytes;
        }

        /// <summary>
        /// Some functions aren't tolerant to nulls
        /// </summary>
        public void ReplaceNulls()
        {
            // Only Manufacturer, Model, Family, TripUnit and CurveName are replaced; the other
            // string fields can stay null.
            if (Manufacturer is null)
            {
                Manufacturer = "";
            }

            if (Model is null)
            {
                Model = "";
            }

            if (Family is null)
            {
                Family = "";
            }

            if (TripUnit is null)
            {
                TripUnit = "";
            }

            if (CurveName is null)
            {
                CurveName = "";
            }
        }

        /// <summary>
        /// We get a hex string as a MySQL blob;  Turn it into an OPdbCurveData
        /// </summary>
        /// <returns>OPdbCurveData</returns>
        public OPdbCurveData Deserialize()
        {
            OPdbCurveData Data = null;
            using (MemoryStream memStream = new MemoryStream())
            {
                // The whole payload is copied, and the stream is rewound so the reader starts at
                // the schema tag in the first four bytes.
                memStream.Write(CurveDataBin, 0, CurveDataBin.Length);
                memStream.Seek(0, SeekOrigin.Begin);
                using (BinaryReader Reader = new BinaryReader(memStream))
                {
                    // The reader is disposed when this block ends, so OPdbCurveData must read
                    // everything it needs inside its constructor.
                    Data = new OPdbCurveData(Reader);
                }
            }

            return Data;
        }

        /// <summary>
        /// Check if data has the latest schema
        /// </summary>
        /// <returns></returns>
        public bool bHasLatestSchema()
        {
            bool bhasSchema = false;
            using (MemoryStream memStream = new MemoryStream())
            {
                memStream.Write(CurveDataBin, 0, CurveDataBin.Length);
                memStream.Seek(0, SeekOrigin.Begin);
                using (BinaryReader Reader = new BinaryReader(memStream))
                {
                    // Only the first four bytes are read, as an int. A payload tagged with the
                    // older curve-data schema gives false, and a payload shorter than four bytes
                    // makes ReadInt32 throw.
                    bhasSchema = Reader.ReadInt32() == (int)OPdbCurveData.CurveSchema.CURRENT_CURVEDATA_SCHEMA;
                }
            }

            return bhasSchema;
        }

        /// <summary>
        /// The Constructor
        /// </summary>
        public Curve()
        {
        }
    }
}
