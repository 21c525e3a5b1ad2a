using System;
using System.IO;
using System.IO.Compression;
using SevenZip;
using SevenZip.Compression.LZMA;
using System.Linq;


namespace Spi4000App
{
    /// <summary>
    /// OPdbCurveData class is the main structure that governs storage of curves.  
    /// It has a specific schema that governs it, which enables us to change the data
    /// structures that lie within it (which is what typically happens a lot.)
    /// </summary>
    public class OPdbCurveData
    {
        /// <summary>
        /// An enumeration that tells us what is the current and allowed schema for this class.
        /// When updating for a new feature/software release, update this to reflect whether
        /// we need to use a newer form.  
        /// </summary>
        public enum CurveSchema
        {
            /// <summary>
            /// Schema 0 stores the relay and breaker records straight after the tag. The current
            /// schema wraps them in an encrypted, LZMA-compressed block.
            /// </summary>
            CURVEDATA_SCHEMA_0 = 0x00234000,  // original takes the schema right after the object
            CURRENT_CURVEDATA_SCHEMA = 0x00234001, // current
                                                   // zip added at end
        }

        // START DATA TO STORE BELOW (in order please!)

        public int Schema;
        public OPdbRelayCurveData mRelayData;
        public OPdbBreakerCurveData mBreakerData;

        public OPdbCurveData()
        {
            Schema = (int)CurveSchema.CURRENT_CURVEDATA_SCHEMA;
            mRelayData = new OPdbRelayCurveData();
            mBreakerData = new OPdbBreakerCurveData();

        }

        /// <summary>
        /// This fuction writes the relay and breaker data to a database which can be loaded later.  If 
        /// any other data needs to be stored to the database, it should be added to this function.  
        /// </summary>
        /// <param name="w"></param>
        public void SerializeSaveCurve(BinaryWriter w)
        {
            // Relay first, then breaker. Both readers expect this order.
            mRelayData.SerializeSaveToDatabase(w);
            mBreakerData.SerializeSaveToDatabase(w);
        }

        /// <summary>
        /// This function reads data from a database and populates this class' data structure with it.
        /// If new data is added to database, it should also be added to this function.  Also, the 
        /// Schema may need to be changed to indicate that the newer data is present.
        /// </summary>
        /// <param name="r"></param>
        public OPdbCurveData(BinaryReader r)
        {
            // Recent data is encrypted and zipped:  
            int Sch = r.ReadInt32();
            if (Sch == (int)CurveSchema.CURRENT_CURVEDATA_SCHEMA)
            {
                // First read the size:
                int CompressedSize = r.ReadUInt16();
                if (CompressedSize == UInt16.MaxValue) // this would be 65535 in two bytes
                {
                    // Large unencrypted size
                    CompressedSize = r.ReadInt32();
                }
                // The decrypt call takes a Base64 string, so the raw bytes are encoded first.
                byte[] InflatedBytes = TripleDESImp.TripleDesDecrypt(Convert.ToBase64String(r.ReadBytes(CompressedSize)));
                // Decrypted layout as read here: bytes 0-4 are decoder properties, byte 5 must be
                // zero, bytes 6-9 hold the uncompressed size as an Int32, and compressed data
                // starts at offset 14.
                bool compressed = InflatedBytes.Skip(5).First() == 0;
                if (!compressed)
                {
                    throw new Exception("Zip schema failed");
                }
                int uncompressedsize = BitConverter.ToInt32(InflatedBytes.Skip(6).ToArray(),0);
                using (MemoryStream originalstream = new MemoryStream(InflatedBytes))
                {
                    using (MemoryStream newstream = new MemoryStream())
                    {
                        Decoder decoder = new Decoder();

                        byte[] properties = InflatedBytes.Take(5).ToArray();
                        originalstream.Seek(14, SeekOrigin.Begin);
                        decoder.SetDecoderProperties(properties);                                    
                        // Output is bounded by the stored uncompressed size. Input runs to the end
                        // of the buffer.
                        decoder.Code(originalstream, newstream, originalstream.Length, uncompressedsize, null);

                        // Rewind so the record readers start at the first decompressed byte.
                        newstream.Seek(0,SeekOrigin.Begin);
                        using (BinaryReader newr = new BinaryReader(newstream))
                        {
                            mRelayData = new OPdbRelayCurveData(newr);
                            mBreakerData = new OPdbBreakerCurveData(newr);
                        }
                    }
                }

            }
            else if (Sch == (int)CurveSchema.CURVEDATA_SCHEMA_0)
            {
                mRelayData = new OPdbRelayCurveData(r);
                mBreakerData = new OPdbBreakerCurveData(r);
            }
            else
            {
                // Any other outer tag is rejected. There is no fallback layout.
                throw new Exception("Wrong schema");
            }
        }
    }
}
