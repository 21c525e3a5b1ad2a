using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;

namespace Spi4000App
{
    /// <summary>
    /// This class holds the traces that define a breaker curve.
    /// </summary>
    public class OPdbTraceData
    {
        /// <summary>
        /// An enumeration that tells us what is the current and allowed schema for serialization for this class.
        /// When updating for a new feature/software release, update this to reflect whether
        /// we need to use a newer form.  
        /// </summary>
        enum CurveSchema
        {
            CURRENT_TRACE_ARRAY_SCHEMA = 0x00224000,
        };

        // START DATA TO STORE BELOW (in order please!)

        /// <summary>
        /// m_Traces is just our variable that holds the curve data
        /// </summary>
        public List<OPdbTrace> m_Traces;

        /// <summary>
        /// Exact, case-sensitive label match, and the first match wins. With no match it falls back
        /// to the first trace. Null is returned only when the list is empty.
        /// </summary>
        public OPdbTrace FindTraceByLabel(string band)
        {
            OPdbTrace Ret = null;
            foreach (OPdbTrace Trace in m_Traces)
            {
                if (Trace.m_Label == band)
                {
                    Ret = Trace;
                    break;
                }
            }
            if (Ret == null && m_Traces.Count > 0)
            {
                Ret = m_Traces[0];
            }
            return Ret;
        }

        /// <summary>
        /// Our constructor
        /// </summary>
        public OPdbTraceData()
        {            
            // Fine, just breaker stuff
            m_Traces = new List<OPdbTrace>();
        }

        /// <summary>
        /// This function reads in data from a database into our m_Traces list.
        /// </summary>
        /// <param name="r"></param>
        public OPdbTraceData(BinaryReader r)
        {
            // Fine, just breaker stuff            
            m_Traces = new List<OPdbTrace>();            

            int Schema = r.ReadInt32();
            if (Schema == (int)CurveSchema.CURRENT_TRACE_ARRAY_SCHEMA)
            {
                int NumTraces = r.ReadInt32();
                for (int i = 0; i < NumTraces; i++)
                {
                    // The type tag written before each trace is read first and passed with the
                    // reader to CreateTrace.
                    OPdbTrace.TraceType eType = (OPdbTrace.TraceType)r.ReadInt32();
                    OPdbTrace Trace = OPdbTrace.CreateTrace(r, eType);
                    m_Traces.Add(Trace);
                }
            }
            else
            {
                // An unknown trace array tag aborts the whole load. Nothing is skipped.
                throw new Exception("Wrong schema");
            }
        }

        /// <summary>
        /// This function writes a special breaker curve holder structure that we built
        /// to include tolerance information and more.  This is actually on the base
        /// class here, because breakers/relays use the same format;  
        /// </summary>
        /// <param name="w"></param>
        public void SerializeSaveToDatabase(BinaryWriter w)
        {
            // First write the schema
            Int32 Schema = (int)CurveSchema.CURRENT_TRACE_ARRAY_SCHEMA;
            w.Write(Schema);

            // Now write out our typed trace vectors
            int UsedTraces = m_Traces.Count;
            w.Write(UsedTraces);
            for (int j = 0; j < UsedTraces; j++)
            {
                // The type must precede the trace body, because the reader uses it to decide how
                // to read that trace.
                int Type = (int)(m_Traces[j].GetTraceType());
                w.Write(Type);
                m_Traces[j].SerializeSaveToDatabase(w);
            }
        }
    }
}
