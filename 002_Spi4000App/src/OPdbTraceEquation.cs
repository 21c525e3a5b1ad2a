/*
 * Reads and writes an equation trace: schema tag, common trace header, equation string, then start
 * and end X as floats. The constructor and SerializeSaveToDatabase must keep this order. If the
 * tag differs, only its 4 bytes are read and the fields keep their defaults.
 */
using System;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using System.IO;

namespace Spi4000App
{
    public class OPdbTraceEquation : OPdbTrace
    {

        public String m_Equation;
        public float m_fStartX;
        public float m_fEndX;

        public enum SCHEMA_TYPES
        {
            CURRENT_EQ_TRACE_SCHEMA = 0x231000
        };

        public OPdbTraceEquation(BinaryReader r)
        {
			traceType = TraceType.CURVE_TRACETYPE_EQUATION;
            if ((Int32)OPdbTraceEquation.SCHEMA_TYPES.CURRENT_EQ_TRACE_SCHEMA == r.ReadInt32() )
            {
                BaseDeserialize(r);
                this.m_Equation = OStringHelper.ReadASCIIString(r);
                this.m_fStartX = r.ReadSingle();
                this.m_fEndX = r.ReadSingle();
            }
        }
		public override TraceType GetTraceType()
        {
			return TraceType.CURVE_TRACETYPE_EQUATION;
        }

		public override void SerializeSaveToDatabase(BinaryWriter w)
		{
            Int32 schema = (Int32)SCHEMA_TYPES.CURRENT_EQ_TRACE_SCHEMA;
			w.Write(schema);
			BaseSaveToDatabase(w);
			OStringHelper.WriteASCIIString(w, m_Equation);
			w.Write(m_fStartX);
			w.Write(m_fEndX);
		}


    }
}
