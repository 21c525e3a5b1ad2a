/*
 * Reads and writes a script trace: schema tag, common trace header, script text, then the script
 * type as an Int32.
 */
using System;
using System.IO;

namespace Spi4000App
{

    public class OPdbTraceScript : OPdbTrace
    {
        public string m_Script;

		public int m_SavedType;

        public enum SCHEMA_TYPES
        {
            CURRENT_SCRIPT_TRACE_SCHEMA = 0x235000
        };
		public enum SCRIPT_TYPES
		{
			VB_SCRIPT,
			EZ_TCC_SCRIPT
		};

		/// <summary>
		/// Fills label, tolerance and script so the trace can be saved without being read, since
		/// BaseSaveToDatabase writes m_Label and m_Tolerance.
		/// </summary>
		public OPdbTraceScript()
		{
			m_Script = "";
			m_SavedType = (int)SCRIPT_TYPES.VB_SCRIPT;
			traceType = TraceType.CURVE_TRACETYPE_SCRIPT;
			m_Label = "lbl";
			m_Tolerance = new OPdbTraceTolerance();
		}
        public OPdbTraceScript(BinaryReader r)
        {
			traceType = TraceType.CURVE_TRACETYPE_SCRIPT;
            if ((Int32)OPdbTraceScript.SCHEMA_TYPES.CURRENT_SCRIPT_TRACE_SCHEMA == r.ReadInt32() )
            {
                BaseDeserialize(r);
                m_Script = OStringHelper.ReadASCIIString(r);
				// Stored as a raw int with no range check. SCRIPT_TYPES gives VB_SCRIPT 0 and
				// EZ_TCC_SCRIPT 1.
				m_SavedType = r.ReadInt32();
            }
        }
		public override OPdbTrace.TraceType GetTraceType()
        {
			return TraceType.CURVE_TRACETYPE_SCRIPT;
        }

		public override void SerializeSaveToDatabase(BinaryWriter w)
		{
            Int32 schema = (Int32)SCHEMA_TYPES.CURRENT_SCRIPT_TRACE_SCHEMA;
			w.Write(schema);
			BaseSaveToDatabase(w);
			OStringHelper.WriteASCIIString(w, m_Script);
			w.Write(m_SavedType);
		}


    }
}
