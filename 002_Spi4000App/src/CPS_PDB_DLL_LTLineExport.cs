/*
 * Reads and writes the line-based trace kinds, each nesting its parent's block inside its own
 * schema tag. OPdbTraceLine adds exponent, multiple and time after the common trace header, and
 * OPdbTraceLTLine only wraps that block. OPdbTraceSTLine adds an enable flag and a second
 * tolerance, and OPdbTraceGnd wraps the STLine block. OPdbTraceLine and OPdbTraceSTLine hide their
 * parent's BaseDeserialize and call it through base, so the outermost tag is read first.
 */
using System;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using System.IO;

namespace Spi4000App
{
	public class OPdbTraceLine : OPdbTrace
	{
		
		public float m_fExponent;
		public float m_fMultiple;
		public float m_fTime;

		public OPdbTraceLine()
		{
		}
        public OPdbTraceLine(BinaryReader r)
		{
			BaseDeserialize(r);
		}
		/// <summary>
		/// Hides OPdbTrace.BaseDeserialize, so OPdbTraceLTLine's call reaches this version, which
		/// reads the line tag before the trace header.
		/// </summary>
		public void BaseDeserialize(BinaryReader r)
		{
            if ((Int32)SCHEMA_TYPES.CURRENT_LINE_TRACE_SCHEMA == r.ReadInt32() )
			{
				base.BaseDeserialize(r);
				m_fExponent = r.ReadSingle();
				m_fMultiple = r.ReadSingle();
				m_fTime = r.ReadSingle();
			}
		}
		public void SerializeSaveToDatabaseTrace(BinaryWriter w)
		{
            Int32 schema = (Int32)SCHEMA_TYPES.CURRENT_LINE_TRACE_SCHEMA;
			w.Write(schema);
			BaseSaveToDatabase(w);
			w.Write(m_fExponent);
			w.Write(m_fMultiple);
			w.Write(m_fTime);
		}

		public enum SCHEMA_TYPES
		{
			CURRENT_LINE_TRACE_SCHEMA = 0x226000
		};
    }

	public class OPdbTraceLTLine : OPdbTraceLine
	{
		public enum SCHEMA_TYPES
		{
			CURRENT_LTLINE_TRACE_SCHEMA = 0x227000
		};

        /// <summary>
        /// The parameterless OPdbTraceLine constructor runs first and reads nothing. The stream
        /// must hold the LTLINE tag, the line tag, the trace header and then three floats.
        /// </summary>
        public OPdbTraceLTLine(BinaryReader r)
        {
 			traceType = TraceType.CURVE_TRACETYPE_LTLINE;
			if ((Int32)OPdbTraceLTLine.SCHEMA_TYPES.CURRENT_LTLINE_TRACE_SCHEMA == r.ReadInt32() )
			{
				BaseDeserialize(r);
			}
		}
		public override void SerializeSaveToDatabase(BinaryWriter w)
		{
            Int32 schema = (Int32)SCHEMA_TYPES.CURRENT_LTLINE_TRACE_SCHEMA;
			w.Write(schema);
			SerializeSaveToDatabaseTrace(w);
		}

		public override TraceType GetTraceType ()
		{
			return TraceType.CURVE_TRACETYPE_LTLINE;
		}

	}

	public class OPdbTraceSTLine : OPdbTraceLine
	{
		public enum SCHEMA_TYPES
		{
			CURRENT_STLINE_TRACE_SCHEMA = 0x228000
		};

        public bool bISquareTEnabled;
        public OPdbTraceTolerance m_ISquareTTolerance;

		public OPdbTraceSTLine()
		{
			traceType = TraceType.CURVE_TRACETYPE_STLINE;
        }
        public OPdbTraceSTLine(BinaryReader r)
        {
			traceType = TraceType.CURVE_TRACETYPE_STLINE;
			BaseDeserialize(r);
		}
		/// <summary>
		/// The STLINE tag is read here rather than in the constructor, so OPdbTraceGnd reaches it
		/// after reading its own tag. The flag is true when any low four bits are set: 0xF gives
		/// true, 0x10 gives false.
		/// </summary>
		public void BaseDeserialize(BinaryReader r)
		{
            if ((Int32)SCHEMA_TYPES.CURRENT_STLINE_TRACE_SCHEMA == r.ReadInt32() )
			{
				base.BaseDeserialize(r);
                Int32 val1 = r.ReadInt32();
                bISquareTEnabled = Convert.ToBoolean(val1 & 0x0f);
                m_ISquareTTolerance = new OPdbTraceTolerance(r);
			}
		}
		public override void SerializeSaveToDatabase(BinaryWriter w)
		{
            Int32 schema = (Int32)SCHEMA_TYPES.CURRENT_STLINE_TRACE_SCHEMA;
			w.Write(schema);
			SerializeSaveToDatabaseTrace(w);
            
            Int32 isEnabled = (bISquareTEnabled == true) ? 0xF : 0;
            w.Write(isEnabled);
			m_ISquareTTolerance.SaveToDatabase(w);
		}
		public override TraceType GetTraceType()
        {
			return TraceType.CURVE_TRACETYPE_STLINE;
        }
	}

	public class OPdbTraceGnd : OPdbTraceSTLine
	{
		public enum GND_SCHEMA_TYPES
		{
			CURRENT_GND_TRACE_SCHEMA = 0x229000
		};

        /// <summary>
        /// OPdbTraceSTLine() runs first and sets STLINE, which this assignment replaces.
        /// BaseDeserialize resolves to OPdbTraceSTLine's, so the stream must hold the GND, STLINE
        /// and line tags in that order before the trace header.
        /// </summary>
        public OPdbTraceGnd(BinaryReader r)
        {
			traceType = TraceType.CURVE_TRACETYPE_GND;
			if ((Int32)OPdbTraceGnd.GND_SCHEMA_TYPES.CURRENT_GND_TRACE_SCHEMA == r.ReadInt32() )
			{
				BaseDeserialize(r);
			}
		}
		public override void SerializeSaveToDatabase(BinaryWriter w)
		{
            Int32 schema = (Int32)GND_SCHEMA_TYPES.CURRENT_GND_TRACE_SCHEMA;
			w.Write(schema);
			base.SerializeSaveToDatabase(w);

		}
		public override TraceType GetTraceType()
		{
			return TraceType.CURVE_TRACETYPE_GND;
		}
	}

}
