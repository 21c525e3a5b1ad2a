/*
 * Holds a list of curve records and answers lookups against it, packs curve payloads into a framed
 * binary form, and loads one chosen curve. The Get methods form a cascade: each one filters
 * m_CurveData by the fields of the BreakerInfoClass already chosen and returns the distinct values
 * of the next field, from manufacturer through family, model and trip unit to curve name.
 * ReadFromDatabase uses the same fields plus the curve name to pick one record and deserialize it
 * into m_Curve. m_CurveData is a public field that callers must fill before any query. When it is
 * null, most methods set g.m_bDatabaseOk to false and return an empty result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SevenZip.Compression.LZMA;

namespace Spi4000App
{
    public partial class CurveLibrary
    {
        #region Properties
        /// <summary>
        /// Set only by a successful ReadFromDatabase, which replaces it with the first matching
        /// record's deserialized form; a failed read leaves the previous value in place.
        /// </summary>
        public OPdbCurveData m_Curve = null;
        /// <summary>
        /// The records every query filters. The constructor leaves it null, so it must be assigned
        /// before any lookup.
        /// </summary>
        public List<Curve> m_CurveData = null;
        #endregion

        public CurveLibrary()
        {
        }
        #region Member Functions
        /// <summary>
        /// First level of the cascade: matches on curve type alone and is the only getter that
        /// sorts its result. It also differs from the other getters in showing the reconnect
        /// message when no data is loaded. A null m_CurveData gives an empty list rather than null,
        /// so callers can bind the result directly.
        /// </summary>
        public List<string> GetManufactures(BreakerInfoClass Bif)
        {
            if (m_CurveData != null)
            {
                IEnumerable<Curve> filtered = m_CurveData?.Where(x => x.CurveType == Bif.BreakerTypeFilter);
                if (filtered != null)
                {
                    List<string> result = filtered.Select(o => o.Manufacturer).Distinct().OrderBy(y => y)?.ToList();
                    if (result != null)
                    {
                        return result;
                    }
                    Logger.Log($"GetManufactures() returned null when checking for CurveName");
                    return new List<string>();
                }
                Logger.Log($"GetManufactures() returned null when checking for {Bif.BreakerTypeFilter}");
                return new List<string>();
            }
            else
            {
                Logger.Log($"GetManufactures() CurveData is null");
                g.m_bDatabaseOk = false;
                g.Message(Properties.Resources.CurvesDataEmptyReconnect, false);
                return new List<string>();
            }
        }
        /// <summary>
        /// Second level: keeps records with the chosen manufacturer and curve type and returns
        /// their distinct families; changing the manufacturer means calling this again.
        /// </summary>
        public List<string> GetFamalies(BreakerInfoClass Bif)
        {
            if (m_CurveData != null)
            {
                IEnumerable<Curve> filtered = m_CurveData?.Where(x => x.Manufacturer == Bif.Manufacturer && x.CurveType == Bif.BreakerTypeFilter);
                if (filtered != null)
                {
                    List<string> result = filtered.Select(o => o.Family).Distinct()?.ToList();
                    if (result != null)
                    {
                        return result;
                    }
                    Logger.Log($"GetFamalies() returned null when checking for Family");
                    return new List<string>();
                }
                Logger.Log($"GetFamalies() returned null when checking for {Bif.BreakerTypeFilter}, {Bif.Manufacturer}");
                return new List<string>();
            }
            else
            {
                Logger.Log($"GetFamalies() CurveData is null");
                g.m_bDatabaseOk = false;
                return new List<string>();
            }
        }

        /// <summary>
        /// Third level: adds the family to the filter, so Bif.Family must already be set or nothing
        /// matches.
        /// </summary>
        public List<string> GetModels(BreakerInfoClass Bif)
        {
            if (m_CurveData != null)
            {
                IEnumerable<Curve> filtered = m_CurveData?.Where(x => x.Manufacturer == Bif.Manufacturer && x.CurveType == Bif.BreakerTypeFilter && x.Family == Bif.Family);
                if (filtered != null)
                {
                    List<string> result = filtered.Select(o => o.Model).Distinct()?.ToList();
                    if (result != null)
                    {
                        return result;
                    }
                    Logger.Log($"GetModels() returned null when checking for Model");
                    return new List<string>();
                }
                Logger.Log($"GetModels() returned null when checking for {Bif.BreakerTypeFilter}, {Bif.Manufacturer}, {Bif.Family}");
                return new List<string>();
            }
            else
            {
                Logger.Log($"GetModels() CurveData is null");
                g.m_bDatabaseOk = false;
                return new List<string>();
            }
        }
        /// <summary>
        /// Fourth level: adds the model, returning the trip units offered for that manufacturer,
        /// type, family and model.
        /// </summary>
        public List<string> GetTripUnits(BreakerInfoClass Bif)
        {
            if (m_CurveData != null)
            {
                IEnumerable<Curve> filtered = m_CurveData?.Where(x => x.Manufacturer == Bif.Manufacturer && x.CurveType == Bif.BreakerTypeFilter && x.Family == Bif.Family && x.Model == Bif.Model);
                if (filtered != null)
                {
                    List<string> result = filtered.Select(o => o.TripUnit).Distinct()?.ToList();
                    if (result != null)
                    {
                        return result;
                    }
                    Logger.Log($"GetTripUnits() returned null when checking for TripUnit");
                    return new List<string>();
                }
                Logger.Log($"GetTripUnits() returned null when checking for {Bif.BreakerTypeFilter}, {Bif.Manufacturer}, {Bif.Family}");
                return new List<string>();
            }
            else
            {
                Logger.Log($"GetTripUnits() CurveData is null");
                g.m_bDatabaseOk = false;
                return new List<string>();
            }
        }
        /// <summary>
        /// Unlike the getters this has no null check; a null m_CurveData makes the foreach throw,
        /// so call it only after the list is loaded.
        /// </summary>
        public void ReplaceNulls()
        {
            foreach (Curve curve in m_CurveData)
            {
                curve.ReplaceNulls();
            }
        }
        /// <summary>
        /// Last level: all five earlier fields must match exactly. The result is the set of names
        /// that CheckDatabaseForCurveExistense and ReadFromDatabase then look up.
        /// </summary>
        public List<string> GetCurveNames(BreakerInfoClass Bif)
        {
            if (m_CurveData != null)
            {
                IEnumerable<Curve> filtered = m_CurveData?.Where(x => x.Manufacturer == Bif.Manufacturer && x.CurveType == Bif.BreakerTypeFilter &&
                                           x.Family == Bif.Family && x.Model == Bif.Model && x.TripUnit == Bif.TripUnit);
                if (filtered != null)
                {
                    List<string> result = filtered.Select(o => o.CurveName).Distinct()?.ToList();
                    if (result != null)
                    {
                        return result;
                    }
                    Logger.Log($"GetCurveNames() returned null when checking for CurveName");
                    return new List<string>();
                }
                Logger.Log($"GetCurveNames() returned null when checking for {Bif.BreakerTypeFilter}, {Bif.Manufacturer}, {Bif.Family}, {Bif.Model}, {Bif.TripUnit}");
                return new List<string>();
            }
            else
            {
                Logger.Log($"GetCurveNames() CurveData is null");
                g.m_bDatabaseOk = false;
                return new List<string>();
            }
        }
        /// <summary>
        /// True only when at least one record matches all six fields exactly. Any exception, such
        /// as a null m_CurveData, is logged and reported as false, so false means either no match
        /// or failure.
        /// </summary>
        public bool CheckDatabaseForCurveExistense(BreakerInfoClass BreakerInfo)
        {
            bool bResult = false;
            // Null Family and TripUnit become empty strings on the caller's own object, so the
            // match compares against "" and the change stays visible afterwards.
            BreakerInfo.Family = BreakerInfo.Family == null ? "" : BreakerInfo.Family;
            BreakerInfo.TripUnit = BreakerInfo.TripUnit == null ? "" : BreakerInfo.TripUnit;

            try
            {
                List<Curve> queryResults = m_CurveData.Where(x => x.Manufacturer == BreakerInfo.Manufacturer &&
                                                                          x.CurveType == BreakerInfo.BreakerTypeFilter &&
                                                                          x.Family == BreakerInfo.Family &&
                                                                          x.Model == BreakerInfo.Model &&
                                                                          x.TripUnit == BreakerInfo.TripUnit &&
                                                                          x.CurveName == BreakerInfo.CurveName).ToList();
                queryResults.Count();
                if (queryResults.Count() > 0)
                {
                    bResult = true;
                }
            }
            catch (Exception excp)
            {
                Logger.Log($"CheckDatabaseForCurveExistense Fail - " + excp.Message);
            }

            return bResult;
        }
        /// <summary>
        /// Gives only the stream's starting capacity, since MemoryStream grows as needed. For 1000
        /// bytes: 1000 / 20 = 50, 50 * 21 = 1050, plus 65536 gives 66586.
        /// </summary>
        private uint CalcDestSize(uint SrcSize)
        {
            return (SrcSize / 20) * 21 + 65536;
        }
        /// <summary>
        /// LZMA-packs Src in the layout OPdbCurveData reads back: the 5 coder property bytes, a 0 byte that marks the
        /// data as packed, the unpacked length as an Int64, then the LZMA stream.
        /// </summary>
        private void ZipBufferToByteArray(byte[] Src, ref byte[] Dst)
        {
            using (MemoryStream InStream = new MemoryStream(Src))
            using (MemoryStream OutStream = new MemoryStream((int)CalcDestSize((uint)Src.Length)))
            {
                Encoder encoder = new Encoder();
                encoder.WriteCoderProperties(OutStream);
                OutStream.WriteByte(0);
                OutStream.Write(BitConverter.GetBytes((long)Src.Length), 0, 8);
                // An output size of -1 leaves the output length unbounded, and null means no
                // progress reporting.
                encoder.Code(InStream, OutStream, Src.Length, -1, null);
                Dst = OutStream.ToArray();
            }
        }
        /// <summary>
        /// Produces the framed curve blob: LZMA-pack, encrypt, then prepend schema id and length.
        /// The data goes through Base64 and back because the encryptor takes and returns Base64
        /// strings.
        /// </summary>
        public void ConvertToCurveBinBytes(byte[] BasePayload, int CurveSchema, out byte[] ModifiedPayload)
        {
            byte[] ZippedPayload = null;
            ZipBufferToByteArray(BasePayload, ref ZippedPayload);
            byte[] EncryptedPayload = Convert.FromBase64String(TripleDESImp.TripleDesEncryptBase64String(Convert.ToBase64String(ZippedPayload, 0, ZippedPayload.Length)));
            // The encryptor puts its eight IV bytes in front of the encrypted data; they are
            // counted in the length field.
            byte[] Rtn = EncryptedPayload;

            byte[] SchemaIDBytes = BitConverter.GetBytes(CurveSchema);
            byte[] tmpArrayForLength = new byte[1];

            // The short form is two bytes. The Int16 cast keeps the low 16 bits, so 40000 gives
            // the same two bytes as unsigned 40000.
            if (Rtn.Length < 65535)
            {
                tmpArrayForLength = BitConverter.GetBytes((Int16)Rtn.Length);
            }
            else
            {
                // The long form is the marker 0xFF 0xFF followed by the 4-byte length, 6 bytes in
                // all. Because 65535 itself takes this branch, a short field never equals the
                // marker. For 70000 bytes of Rtn the result is 4 + 6 + 70000 = 70010 bytes.
                byte[] LengthAsInt = BitConverter.GetBytes(Rtn.Length);


                tmpArrayForLength = new byte[LengthAsInt.Length + 2];
                tmpArrayForLength[0] = 255;
                tmpArrayForLength[1] = 255;
                Array.Copy(LengthAsInt, 0, tmpArrayForLength, 2, LengthAsInt.Length);
            }

            // Layout is the 4-byte schema id, then the length field, then the IV and the encrypted
            // data. For example, 1000 bytes of Rtn give 4 + 2 + 1000 = 1006 bytes. BitConverter
            // uses machine byte order.
            ModifiedPayload = new byte[Rtn.Length + SchemaIDBytes.Length + tmpArrayForLength.Length];

            Array.Copy(SchemaIDBytes, ModifiedPayload, SchemaIDBytes.Length);
            Array.Copy(tmpArrayForLength, 0, ModifiedPayload, SchemaIDBytes.Length, tmpArrayForLength.Length);
            Array.Copy(Rtn, 0, ModifiedPayload, SchemaIDBytes.Length + tmpArrayForLength.Length, Rtn.Length);
        }

        private bool AssembleDatabaseInsertCommand(BreakerInfoClass BreakerInfo)
        {
            return false;
        }
        public bool UpdateScriptCurveInDatabase(BreakerInfoClass BI, string CurveScript)
        {
            return false;
        }
        public bool SaveToDatabase(BreakerInfoClass BreakerInfo)
        {
            return false;
        }
        /// <summary>
        /// Looks up the record matching all six fields and deserializes the first match into
        /// m_Curve; with duplicates, the others are ignored. Returns true only when deserialization
        /// succeeds.
        /// </summary>
        public bool ReadFromDatabase(BreakerInfoClass Bif)
        {
            bool bResult = false;

            if (m_CurveData != null)
            {
                // As in CheckDatabaseForCurveExistense, null Family and TripUnit are replaced with
                // "" on the passed object before matching.
                Bif.Family = Bif.Family == null ? "" : Bif.Family;
                Bif.TripUnit = Bif.TripUnit == null ? "" : Bif.TripUnit;

                List<Curve> queryResults = m_CurveData?.Where(x => x.Manufacturer == Bif.Manufacturer &&
                                                                   x.CurveType == Bif.BreakerTypeFilter &&
                                                                   x.Family == Bif.Family &&
                                                                   x.Model == Bif.Model &&
                                                                   x.TripUnit == Bif.TripUnit &&
                                                                   x.CurveName == Bif.CurveName)?.ToList();
                var t = queryResults?.Count() ?? -1;
                // No match shows the "does not exist" message and returns false without touching
                // m_Curve.
                if (t == 0)
                {
                    g.Message(Properties.Resources.CurveDoesNotExist, false);
                }
                else if (t == -1)
                {
                    Logger.Log($"ReadFromDatabase - Curves were null");
                    g.m_bDatabaseOk = false;
                    g.Message(Properties.Resources.CurveDoesNotExist, false);
                }
                else
                {
                    try
                    {
                        // If Deserialize throws, the assignment never happens, so m_Curve keeps
                        // its old value and the user gets the deserialize-failure message.
                        m_Curve = queryResults.First().Deserialize();
                        bResult = true;
                    }
                    catch (Exception excp)
                    {
                        g.Message(Properties.Resources.FailedToDeserialize, false);
                        Logger.Log($"ReadFromDatabase - ", excp);
                    }
                }
            }
            else
            {
                // Same handling as the getters' null case, plus the reconnect prompt shown to the
                // user.
                Logger.Log($"ReadFromDatabase - CurveData is null");
                g.m_bDatabaseOk = false;
                g.Message(Properties.Resources.CurvesDataEmptyReconnect, false);
            }
            return bResult;
        }
        public void RemoveNonSchemaCurves()
        {
        }
        #endregion
    }
}
