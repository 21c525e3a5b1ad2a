using System;
using System.IO;

namespace Spi4000App
{
    /// <summary>
    /// Relay curve data is used to store the current data structures.
    /// </summary>
    public class OPdbRelayCurveData
    {
        /// <summary>
        /// This enumeration holds the prevoius and the current schema.  When
        /// updating for a new feature/software release, update this to reflect whether 
        /// we need to use a newer form.  
        /// </summary>
        enum CurveSchema
        {
            RELAYCURVE_SCHEMA_0 = 0x00232000, // Initial one
            CURRENT_RELAYCURVE_SCHEMA = 0x00232001,
        }

        // START DATA TO STORE BELOW (in order please!)
        public int Schema;

        public OPdbTraceData m_Traces;
        public OPdbDigitData m_Digitizer;

        /// <summary>
        /// Schema is left at 0 here. The writer stamps the current value regardless.
        /// </summary>
        public OPdbRelayCurveData()
        {
            m_Traces = new OPdbTraceData();
            m_Digitizer = new OPdbDigitData();
        }

        /// <summary>
        /// Read up a class from a database
        /// </summary>
        /// <param name="r"></param>
        public OPdbRelayCurveData(BinaryReader r)
        {
            Schema = r.ReadInt32();
            // Both bounds are the current value, so only CURRENT_RELAYCURVE_SCHEMA is accepted.
            // RELAYCURVE_SCHEMA_0 data throws.
            if (Schema >= (int)CurveSchema.CURRENT_RELAYCURVE_SCHEMA &&
                Schema <= (int)CurveSchema.CURRENT_RELAYCURVE_SCHEMA)
            {
                m_Traces = new OPdbTraceData(r);
                m_Digitizer = new OPdbDigitData(r);
            }
            else
            {
                throw new Exception("Wrong schema");
            }
        }

        /// <summary>
        /// Write this class to a database file
        /// </summary>
        /// <param name="w"></param>
        public void SerializeSaveToDatabase(BinaryWriter w)
        {
            Int32 Schema = (int)CurveSchema.CURRENT_RELAYCURVE_SCHEMA;
            w.Write(Schema);
            // Traces come before the digitizer settings, matching the read order.
            m_Traces.SerializeSaveToDatabase(w);
            m_Digitizer.SerializeSaveToDatabase(w);
        }
    }
}
