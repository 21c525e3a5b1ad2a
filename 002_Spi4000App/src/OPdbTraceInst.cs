/*
 * Reads and writes an instantaneous trace: schema tag, common trace header, an Int32 flag, then
 * opening and clearing times as floats, in the same order on both sides.
 */
using System;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using System.IO;
using System.Windows;

namespace Spi4000App
{
    public class OPdbTraceInst : OPdbTrace
    {
        public float m_fOpeningTime;
        public float m_fClearingTime;
        public bool m_bInstantaneous;

        public enum SCHEMA_TYPES
        {
            CURRENT_INST_TRACE_SCHEMA = 0x225000
        };

        public OPdbTraceInst(BinaryReader r)
        {
			traceType = TraceType.CURVE_TRACETYPE_INST;
            if ((Int32)OPdbTraceInst.SCHEMA_TYPES.CURRENT_INST_TRACE_SCHEMA == r.ReadInt32() )
            {
                BaseDeserialize(r);
                Int32 btemp = r.ReadInt32();
				// Any nonzero low nibble reads as true, so both 1 and 0xF give true.
				m_bInstantaneous = Convert.ToBoolean(btemp & 0x0f);
                m_fOpeningTime = r.ReadSingle();
                m_fClearingTime = r.ReadSingle();
            }
        }

		public override void SerializeSaveToDatabase(BinaryWriter w)
		{
            Int32 schema = (Int32)SCHEMA_TYPES.CURRENT_INST_TRACE_SCHEMA;
			w.Write(schema);
			BaseSaveToDatabase(w);
			// Convert.ToInt32 writes 1 or 0, which the low-nibble test in the constructor reads
			// back unchanged.
			w.Write(Convert.ToInt32(m_bInstantaneous));
			w.Write(m_fOpeningTime);
			w.Write(m_fClearingTime);
		}
		#region MYCODE

		public override OPdbTrace.TraceType GetTraceType()
        {
			return TraceType.CURVE_TRACETYPE_INST;
        }
		#endregion
	}

}
