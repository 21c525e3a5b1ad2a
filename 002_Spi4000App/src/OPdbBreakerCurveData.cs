using System;
using System.IO;

namespace Spi4000App
{
    /// <summary>
    /// Breaker curve data is used to store the current data structures.
    /// </summary>
    public class OPdbBreakerCurveData
    {
        /// <summary>
        /// This enumeration holds the prevoius and the current schema.  When
        /// updating for a new feature/software release, update this to reflect whether 
        /// we need to use a newer form.  
        /// </summary>
        private enum CurveSchema
        {
            /// <summary>
            /// The reader accepts only CURRENT_BREAKERCURVE_SCHEMA. A blob stamped with any older
            /// value here throws rather than being migrated.
            /// </summary>
            BREAKERCURVE_SCHEMA_0 = 0x00233000, // original
            BREAKERCURVE_SCHEMA_1 = 0x00233001, // adds in LT/ST sensor multiples
            BREAKERCURVE_SCHEMA_2 = 0x00233002, // m_LTDigitizerSettings, m_STDigitizerSettings, m_ETHDigitizerSettings
            BREAKERCURVE_SCHEMA_3 = 0x00233003, // m_LTDigitizedAt, m_STDigitizedAt, m_ETDigitizedAt, m_ETHDigitizerSettings
            BREAKERCURVE_SCHEMA_4 = 0x00233004, // m_CombinedCurveDigitizerSettings, m_GndPickup
            BREAKERCURVE_SCHEMA_5 = 0x00233005, // m_bUseLTMultipleForST,m_bUseLTMultipleForGnd
            CURRENT_BREAKERCURVE_SCHEMA = 0x00233006, // m_bShiftTimeBand, m_bLTShiftTimeBand, m_bSTShiftTimeBand, m_bGNDShiftTimeBand
        }

        /// <summary>
        /// This enumeration defines the sort of tolerance mode that we are in.
        /// </summary>
        public enum CURVE_TOLERANCE_TYPE
        {
            /// <summary>
            /// The implicit values are MIN = 0, NONE = 1 and MAX = 2.
            /// </summary>
            CURVE_TOLERANCE_TYPE_MIN = 0,
            CURVE_TOLERANCE_TYPE_NONE,
            CURVE_TOLERANCE_TYPE_MAX
        }

        // START DATA TO STORE BELOW (in order please!)
        public int Schema;

        public OPdbPickupData m_LTPickup;
        public OPdbPickupData m_STPickup;
        public OPdbPickupData m_InstPickup;
        public OPdbPickupData m_GndPickup;

        /// <summary>
        /// Individual type curves are stored here for breakers.  Long time, short time
        /// instantaneous and ground are all separate.
        /// </summary>
        public OPdbTraceData m_LTTraces;
        public OPdbTraceData m_STTraces;
        public OPdbTraceData m_InstTraces;
        public OPdbTraceData m_GndTraces;

        /// <summary>
        /// Settings to allow us to recreate the curves for modification.
        /// </summary>
        public OPdbDigitData m_LTDigitizerSettings;
        public OPdbDigitData m_STDigitizerSettings;
        public OPdbDigitData m_GNDDigitizerSettings;
        public OPdbDigitData m_CombinedCurveDigitizerSettings; // This is for when whe map 2 curves as a single one.

        /// <summary>
        /// We can have sensor multiples for the curves (useful for moving and resizing according to 
        /// some other set of characteristics)
        /// </summary>
        public OSensorMultipleArray m_LTSensorMultiples;
        public OSensorMultipleArray m_STSensorMultiples;
        public OSensorMultipleArray m_GndSensorMultiples;

        /// <summary>
        /// These are names, but they are for different RMS settings so that we can reset to where the curve
        /// was created.
        /// </summary>
        public String m_LTDigitizedAt;
        public String m_STDigitizedAt;
        public String m_GNDDigitizedAt;

        /// <summary>
        /// Sometime the LTPickups are used as multiples
        /// </summary>
        public bool m_bUseLTMultipleForST;
        public bool m_bUseLTMultipleForGnd;

        /// <summary>
        /// Time bands are segregated between LT and ST.  Note that the m_bShiftTimeBand is a higher level
        /// flag for somewhere else that when set, means to read from LT/ST shift flags
        /// </summary>
        public bool m_bShiftTimeBand;
        public bool m_bLTShiftTimeBand;
        public bool m_bSTShiftTimeBand;
        public bool m_bGNDShiftTimeBand;

        /// <summary>
        /// Every reference member is created here, so SerializeSaveToDatabase can write a new
        /// instance without null checks. The strings start empty rather than null.
        /// </summary>
        public OPdbBreakerCurveData()
        {
            Schema = (int)CurveSchema.CURRENT_BREAKERCURVE_SCHEMA;
            m_LTPickup = new OPdbPickupData();
            m_STPickup = new OPdbPickupData();
            m_InstPickup = new OPdbPickupData();
            m_GndPickup = new OPdbPickupData();
            m_LTTraces = new OPdbTraceData();
            m_STTraces = new OPdbTraceData();
            m_InstTraces = new OPdbTraceData();
            m_GndTraces = new OPdbTraceData();
            m_LTDigitizerSettings = new OPdbDigitData();
            m_STDigitizerSettings = new OPdbDigitData();
            m_GNDDigitizerSettings = new OPdbDigitData();
            m_CombinedCurveDigitizerSettings = new OPdbDigitData();
            m_LTSensorMultiples = new OSensorMultipleArray();
            m_STSensorMultiples = new OSensorMultipleArray();
            m_GndSensorMultiples = new OSensorMultipleArray();
            m_LTDigitizedAt = "";
            m_STDigitizedAt = "";
            m_GNDDigitizedAt = "";
            m_bUseLTMultipleForST = false;
            m_bUseLTMultipleForGnd = false;
            m_bShiftTimeBand = false;
            m_bLTShiftTimeBand = false;
            m_bSTShiftTimeBand = false;
            m_bGNDShiftTimeBand = false;
        }

        /// <summary>
        /// Read up a class from a database
        /// </summary>
        /// <param name="r"></param>
        public OPdbBreakerCurveData(BinaryReader r)
        {
            // The read order must match SerializeSaveToDatabase exactly. Note that the three
            // DigitizedAt strings come after the three digitizer settings and before the combined
            // settings, which is not declaration order.
            Schema = r.ReadInt32();
            if (Schema == (int)CurveSchema.CURRENT_BREAKERCURVE_SCHEMA)
            {
                m_LTPickup = new OPdbPickupData(r);
                m_STPickup = new OPdbPickupData(r);
                m_InstPickup = new OPdbPickupData(r);
                m_GndPickup = new OPdbPickupData(r);
                m_LTTraces = new OPdbTraceData(r);
                m_STTraces = new OPdbTraceData(r);
                m_InstTraces = new OPdbTraceData(r);
                m_GndTraces = new OPdbTraceData(r);
                m_LTDigitizerSettings = new OPdbDigitData(r);
                m_STDigitizerSettings = new OPdbDigitData(r);
                m_GNDDigitizerSettings = new OPdbDigitData(r);
                m_LTDigitizedAt = OStringHelper.ReadASCIIString(r);
                m_STDigitizedAt = OStringHelper.ReadASCIIString(r);
                m_GNDDigitizedAt = OStringHelper.ReadASCIIString(r);
                m_CombinedCurveDigitizerSettings = new OPdbDigitData(r);
                m_LTSensorMultiples = new OSensorMultipleArray(r);
                m_STSensorMultiples = new OSensorMultipleArray(r);
                m_GndSensorMultiples = new OSensorMultipleArray(r);
                // Flags are stored as 4-byte ints. Any non-zero value reads as true.
                m_bUseLTMultipleForST = r.ReadInt32() != 0;
                m_bUseLTMultipleForGnd = r.ReadInt32() != 0;
                m_bShiftTimeBand = r.ReadInt32() != 0;
                m_bLTShiftTimeBand = r.ReadInt32() != 0;
                m_bSTShiftTimeBand = r.ReadInt32() != 0;
                m_bGNDShiftTimeBand = r.ReadInt32() != 0;
            }
            else
            {                
                // Older breaker schemas are not converted. The whole curve load fails here.
                throw new Exception("Wrong breaker curve schema");
            }
        }

        /// <summary>
        /// Write this class to a database file
        /// </summary>
        /// <param name="w"></param>
        public void SerializeSaveToDatabase(BinaryWriter w)
        {
            // Always stamps the current schema, whatever Schema held when read. This local hides
            // the field.
            int Schema = (int)CurveSchema.CURRENT_BREAKERCURVE_SCHEMA;
            w.Write(Schema);

            // Now we want to save all the pickup tables
            m_LTPickup.SerializeSaveToDatabase(w);
            m_STPickup.SerializeSaveToDatabase(w);
            m_InstPickup.SerializeSaveToDatabase(w);
            m_GndPickup.SerializeSaveToDatabase(w);

            // Now we want to save all the traces
            m_LTTraces.SerializeSaveToDatabase(w);
            m_STTraces.SerializeSaveToDatabase(w);
            m_InstTraces.SerializeSaveToDatabase(w);
            m_GndTraces.SerializeSaveToDatabase(w);

            // The combined settings are written later, after the text, to match the read order.
            m_LTDigitizerSettings.SerializeSaveToDatabase(w);
            m_STDigitizerSettings.SerializeSaveToDatabase(w);
            m_GNDDigitizerSettings.SerializeSaveToDatabase(w);


            // Now we want to save the texts: 
            OStringHelper.WriteASCIIString(w, m_LTDigitizedAt);
            OStringHelper.WriteASCIIString(w, m_STDigitizedAt);
            OStringHelper.WriteASCIIString(w, m_GNDDigitizedAt);

            m_CombinedCurveDigitizerSettings.SerializeSaveToDatabase(w);
            m_LTSensorMultiples.SerializeSaveToDatabase(w);
            m_STSensorMultiples.SerializeSaveToDatabase(w);
            m_GndSensorMultiples.SerializeSaveToDatabase(w);
            // Each flag takes 4 bytes, written as 1 or 0.
            w.Write(m_bUseLTMultipleForST ? 1 : 0);
            w.Write(m_bUseLTMultipleForGnd ? 1 : 0);
            w.Write(m_bShiftTimeBand ? 1 : 0);
            w.Write(m_bLTShiftTimeBand ? 1 : 0);
            w.Write(m_bSTShiftTimeBand ? 1 : 0);
            w.Write(m_bGNDShiftTimeBand ? 1 : 0);
        }
    }
}
