/*
 * Checks that curve data written by SerializeSaveCurve and packed by ConvertToCurveBinBytes comes
 * back unchanged through Curve.Deserialize. WriteAndRead runs that round trip for the first two
 * tests, and NoRecord gives the trace constructors a stream to read before their fields are set.
 * The other tests cover an old pickup record followed by a current one in the same stream,
 * TripleDES text, and a blob built without packing next to one that cannot be read.
 */
using System;
using System.IO;
using Spi4000App;

namespace Spi4000.Tests
{
    // Points traces hold System.Windows.Point, which cannot load here, so no points trace is written in these tests.
    public class CurveBlobTests
    {
        // The traces' only constructors read a record; a wrong schema leaves them empty to be filled.
        private static BinaryReader NoRecord()
        {
            // The stream holds four bytes, the size of one Int32, and nothing after them.
            return new BinaryReader(new MemoryStream(new byte[4]));
        }

        /// <summary>
        /// Hands back the packed blob through the out parameter so a test can check its header
        /// bytes, as the large-curve test does.
        /// </summary>
        private static OPdbCurveData WriteAndRead(OPdbCurveData data, out byte[] blob)
        {
            MemoryStream payload = new MemoryStream();
            data.SerializeSaveCurve(new BinaryWriter(payload));
            new CurveLibrary().ConvertToCurveBinBytes(payload.ToArray(), (int)OPdbCurveData.CurveSchema.CURRENT_CURVEDATA_SCHEMA, out blob);
            Curve curve = new Curve { CurveDataBin = blob };
            // Shows the blob carries the current schema number before it is read; the old-blob
            // test expects false here instead.
            Assert.True(curve.bHasLatestSchema());
            return curve.Deserialize();
        }

        [Fact]
        public void WrittenCurveReadsBackWithItsPickupsAndTraces()
        {
            OPdbTraceTolerance tol = new OPdbTraceTolerance { m_fPercentMin = 10, m_fPercentMax = 20 };
            OPdbCurveData data = new OPdbCurveData();
            OPdbBreakerCurveData bd = data.mBreakerData;
            // The alias is 130 characters long, and the test expects all of it back.
            bd.m_LTPickup.m_DiscreteData.Add(new OPdbDiscreteData(0.5f, -10, 10, new string('a', 130)));
            bd.m_STPickup.m_ePickupDef = OPdbPickupData.PICKUP_DEF.PICKUP_DEF_CONTINUOUS;
            bd.m_STPickup.m_fPickupLow = 1.5f;
            bd.m_STPickup.m_fPickupHigh = 10;
            // Each trace is built from NoRecord and then filled by its initializer, because its
            // constructors only read a record.
            bd.m_LTTraces.m_Traces.Add(new OPdbTraceLTLine(NoRecord()) { m_Label = "LT", m_Tolerance = tol, m_fExponent = 2, m_fMultiple = 6, m_fTime = 4 });
            bd.m_STTraces.m_Traces.Add(new OPdbTraceEquation(NoRecord()) { m_Label = "EQ", m_Tolerance = tol, m_Equation = "Tdm / x", m_fStartX = 1, m_fEndX = 5 });
            // The script trace has a parameterless constructor, and its CRLF is expected back
            // unchanged.
            bd.m_InstTraces.m_Traces.Add(new OPdbTraceScript { m_Script = "Sub UpdateLogCurve\r\nEnd Sub" });
            // The I²t tolerance is a second OPdbTraceTolerance, separate from the shared tol, and
            // only its 15 % maximum is checked.
            bd.m_GndTraces.m_Traces.Add(new OPdbTraceGnd(NoRecord())
            {
                m_Label = "GND",
                m_Tolerance = tol,
                m_fExponent = 2,
                m_fMultiple = 3,
                m_fTime = 0.2f,
                bISquareTEnabled = true,
                m_ISquareTTolerance = new OPdbTraceTolerance { m_fPercentMax = 15 }
            });
            // The 128-character file name is also checked whole on the way back.
            bd.m_LTDigitizerSettings.m_BackgroundFileName = new string('b', 128);
            bd.m_bShiftTimeBand = true;

            OPdbBreakerCurveData back = WriteAndRead(data, out _).mBreakerData;

            Assert.Equal(new string('a', 130), back.m_LTPickup.m_DiscreteData[0].m_Alias);
            Assert.Equal(0.5f, back.m_LTPickup.m_DiscreteData[0].m_fMultiple);
            Assert.Equal(OPdbPickupData.PICKUP_DEF.PICKUP_DEF_CONTINUOUS, back.m_STPickup.m_ePickupDef);
            Assert.Equal(1.5f, back.m_STPickup.m_fPickupLow);
            // Assert.IsType needs the exact derived type, so the trace kind must survive the round
            // trip, and it returns the cast trace.
            OPdbTraceLTLine lt = Assert.IsType<OPdbTraceLTLine>(back.m_LTTraces.m_Traces[0]);
            // The 20 comes from tol.m_fPercentMax, so the shared tolerance was written with the
            // trace.
            Assert.Equal(("LT", 2f, 6f, 4f, 20f), (lt.m_Label, lt.m_fExponent, lt.m_fMultiple, lt.m_fTime, lt.m_Tolerance.m_fPercentMax));
            OPdbTraceEquation eq = Assert.IsType<OPdbTraceEquation>(back.m_STTraces.m_Traces[0]);
            Assert.Equal(("EQ", "Tdm / x", 1f, 5f), (eq.m_Label, eq.m_Equation, eq.m_fStartX, eq.m_fEndX));
            Assert.Equal("Sub UpdateLogCurve\r\nEnd Sub", Assert.IsType<OPdbTraceScript>(back.m_InstTraces.m_Traces[0]).m_Script);
            OPdbTraceGnd gnd = Assert.IsType<OPdbTraceGnd>(back.m_GndTraces.m_Traces[0]);
            Assert.Equal(OPdbTrace.TraceType.CURVE_TRACETYPE_GND, gnd.GetTraceType());
            Assert.Equal(("GND", 3f, 0.2f, true, 15f), (gnd.m_Label, gnd.m_fMultiple, gnd.m_fTime, gnd.bISquareTEnabled, gnd.m_ISquareTTolerance.m_fPercentMax));
            Assert.Equal(new string('b', 128), back.m_LTDigitizerSettings.m_BackgroundFileName);
            Assert.True(back.m_bShiftTimeBand);
        }

        [Fact]
        public void LargeCurveTakesTheLongLengthField()
        {
            // Text that does not pack makes the encrypted part longer than 65534 bytes.
            Random random = new Random(1);
            // Seed 1 makes the same 40000 characters on every run.
            char[] text = new char[40000];
            for (int i = 0; i < text.Length; i++)
                text[i] = (char)random.Next(0x4E00, 0x9FFF);
            OPdbCurveData data = new OPdbCurveData();
            data.mRelayData.m_Traces.m_Traces.Add(new OPdbTraceScript { m_Script = new string(text) });

            OPdbTrace back = WriteAndRead(data, out byte[] blob).mRelayData.m_Traces.m_Traces[0];

            // A payload this large is expected to put 0xFF, 0xFF at bytes 4 and 5 of the blob.
            Assert.Equal(new byte[] { 0xFF, 0xFF }, blob[4..6]);
            Assert.Equal(new string(text), ((OPdbTraceScript)back).m_Script);
        }

        /// <summary>
        /// Builds an old-schema record by hand and then a current record in the same stream.
        /// </summary>
        [Fact]
        public void OriginalPickupRecordReadsWithoutAliases()
        {
            MemoryStream raw = new MemoryStream();
            BinaryWriter w = new BinaryWriter(raw);
            w.Write((int)OPdbPickupData.SCHEMA_TYPES.PICKUP_SCHEMA_0);
            w.Write((int)OPdbPickupData.PICKUP_DEF.PICKUP_DEF_DISCRETE);
            // One discrete entry follows, and its three floats are expected back as multiple,
            // tolerance maximum and tolerance minimum (2, 10, -5).
            w.Write(1);
            w.Write(2f);
            w.Write(10f);
            w.Write(-5f);
            new OPdbPickupData { m_ePickupDef = OPdbPickupData.PICKUP_DEF.PICKUP_DEF_CONTINUOUS, m_fPickupLow = 1.5f }.SerializeSaveToDatabase(w);
            // Rewinds so both readers start at the first record.
            raw.Position = 0;
            BinaryReader r = new BinaryReader(raw);

            OPdbDiscreteData old = new OPdbPickupData(r).m_DiscreteData[0];
            Assert.Equal((2f, 10f, -5f), (old.m_fMultiple, old.m_fPctTolMax, old.m_fPctTolMin));
            // Reading the second record proves the old-schema read took exactly its own bytes.
            Assert.Equal(1.5f, new OPdbPickupData(r).m_fPickupLow);
        }

        [Fact]
        public void EncryptedTextDecryptsAndEqualTextsDiffer()
        {
            string first = TripleDESImp.TripleDesEncrypt("Long time pickup");

            Assert.Equal("Long time pickup", TripleDESImp.Encoder.GetString(TripleDESImp.TripleDesDecrypt(first)));
            // Two encryptions of the same text give different strings, yet the first still
            // decrypts to the original.
            Assert.NotEqual(first, TripleDESImp.TripleDesEncrypt("Long time pickup"));
        }

        [Fact]
        public void OldUnpackedBlobReadsAndUnknownSchemaFails()
        {
            OPdbCurveData data = new OPdbCurveData();
            data.mBreakerData.m_GNDDigitizedAt = "150A";
            MemoryStream raw = new MemoryStream();
            BinaryWriter w = new BinaryWriter(raw);
            // The schema number is written straight before the curve, with no
            // ConvertToCurveBinBytes step.
            w.Write((int)OPdbCurveData.CurveSchema.CURVEDATA_SCHEMA_0);
            data.SerializeSaveCurve(w);
            Curve curve = new Curve { CurveDataBin = raw.ToArray() };

            Assert.False(curve.bHasLatestSchema());
            Assert.Equal("150A", curve.Deserialize().mBreakerData.m_GNDDigitizedAt);
            // Assert.Throws requires exactly System.Exception, not a subclass of it.
            curve.CurveDataBin = new byte[8];
            Assert.Throws<Exception>(() => curve.Deserialize());
        }
    }
}
