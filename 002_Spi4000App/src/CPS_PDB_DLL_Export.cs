/*
 * Reads and writes the binary blocks shared by all trace records: OStringHelper handles
 * length-prefixed strings, OPdbTraceTolerance a fixed tolerance block, and OPdbTrace the common
 * header of label plus tolerance. Each block starts with an Int32 schema tag that the reader
 * checks before reading any fields; on a mismatch only the tag is consumed and the fields keep
 * their defaults. Writers emit fields in the order readers consume them, so a change to one side
 * must be made to both. CreateTrace picks the subclass from a type the caller supplies, not from
 * the stream.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Data.OleDb;
using System.Data.Odbc;
using System.IO;

namespace Spi4000App
{
	public class OStringHelper
	{
		/// <summary>
		/// Decodes the length prefix as a ladder: a byte below 255 is the length; 255 escapes to a
		/// UInt16, where 0xFFFE flags UTF-16 text and restarts the ladder; a UInt16 below 65535 is
		/// the length; 65535 escapes to a UInt32. Example: bytes FF FE FF 03 give a UTF-16 length
		/// of 3. A UInt32 of 0xFFFFFFFF leaves the size at zero.
		/// </summary>
		static private void GetStringSize(BinaryReader r, ref UInt32 StrSize, ref bool bUnicode)
		{
			StrSize = 0;
			bUnicode = false;
            int val = r.ReadByte();
			if (val < 255)
			{
                StrSize = (UInt32)val;
				return;
			}

			UInt16 val2 = r.ReadUInt16();
			if (val2 == 0xFFFE)
			{
				bUnicode = true;
                int val3 = r.ReadByte();
				if (val3 < 255)
				{
					StrSize = (UInt32)val3;
					return;
				}
				val2 = r.ReadUInt16();
			}

			if (val2 < 65535)
			{
				StrSize = val2;
				return;
			}
			UInt32 val4 = r.ReadUInt32();

			if (val4 < 0xFFFFFFFF)
			{
				StrSize = val4;
				return;
			}
		}

		/// <summary>
		/// The length counts UTF-16 code units for Unicode text and bytes otherwise, so Unicode
		/// reads two bytes per unit. A zero length returns an empty string and reads no text bytes.
		/// </summary>
		static public String ReadASCIIString(BinaryReader r)
		{
			String strReturn = "";
			bool bUnicode = false;

			UInt32 ULen = 0;
			GetStringSize(r, ref ULen, ref bUnicode);
		
			if (ULen > 0)
			{
				if (bUnicode)
				{
					var BTextBuf = r.ReadBytes((Int32)(ULen * 2));
					strReturn = System.Text.Encoding.Unicode.GetString(BTextBuf);
				}
				else
				{
					var BTextBuf = r.ReadBytes((Int32)(ULen));
					strReturn = System.Text.Encoding.UTF8.GetString(BTextBuf);
				}
			}
			return strReturn;
		}

        /// <summary>
        /// Always writes the UTF-16 form: FF FE FF, then the length in code units, then the
        /// little-endian code units. Below 255 the length is one byte; below 65534 it is FF plus a
        /// little-endian UInt16; otherwise it is FF FF FF plus three bytes and a zero. Example: 300
        /// characters give FF FE FF FF 2C 01, then 600 text bytes.
        /// </summary>
        static public void WriteASCIIString(BinaryWriter w, String text)
		{
			var BBuffer = System.Text.Encoding.Unicode.GetBytes(text);
			int nLen = text.Length;
			byte ff = 0xff;
			byte fe = 0xfe;
			byte zero = 0;
			w.Write(ff);			// first 2 ff marks the string is Unicode
			w.Write(fe);           // next 2 ff fe marks header is in Unicode
			w.Write(ff);           // if length < ff it is in 1 byte			
			if (nLen < 255)
			{
                byte val = (byte)nLen;
				w.Write(val);
			}

			else if (nLen < 65534)
			{
                byte val2 = (byte)(nLen / 256);
                byte val3 = (byte)(nLen % 256);
				w.Write(ff);        // ff marks the next value is in 2-bytes				
				w.Write(val3);       // nLen % 256 first
				w.Write(val2);       // nLen / 256 second
			}
			else
			{		
				byte val2 = (byte)(nLen / 65536);
				int n1 = nLen % 65536;
                byte val3 = (byte)(n1 / 256);
                byte val4 = (byte)(n1 % 256);
				w.Write(ff);        // ff marks the next value is in 4-bytes					
				w.Write(ff);
				w.Write(ff);
				w.Write(val4);       // nLen % 65536 % 256, last
				w.Write(val3);       // nLen % 65536 / 256
				w.Write(val2);       // nLen / 65536    fist
				w.Write(zero);
			}

			w.Write(BBuffer);      // Write the text buffer
		}
	}

	public class OPdbTraceTolerance
	{
		public enum SCHEMA_TYPES
		{
			CURRENT_TRACE_TOLERANCE_SCHEMA = 0x222000
		};

		public enum TOLERANCE_TYPE
		{
			TOLERANCE_TYPE_PERC = 0,
			TOLERANCE_TYPE_ABS,
			TOLERANCE_TYPE_ABS_PLUS_PERC,
			TOLERANCE_TYPE_ABS_OR_PERC,
			TOLERANCE_TYPE_MIN_MAX,
		}
		public TOLERANCE_TYPE m_eType;
		public float m_fAbsoluteMin;
		public float m_fAbsoluteMax;
		public float m_fPercentMin;
		public float m_fPercentMax;

		/// <summary>
		/// Returns the signed tolerance for one side: the MAX side gets the max value, any other
		/// side gets the min value negated. Only TOLERANCE_TYPE_PERC fills PercentTol. Every other
		/// type, the combined ones included, fills AbsTol and leaves PercentTol at 1. Example: ABS
		/// with m_fAbsoluteMin 0.5, asked for a non-MAX side, gives AbsTol -0.5 and PercentTol 1.
		/// </summary>
		public void Get(OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE ToleranceType, out double PercentTol, out double AbsTol)
		{
			PercentTol = 1;
			AbsTol = 0;

			if (m_eType == TOLERANCE_TYPE.TOLERANCE_TYPE_PERC)
			{
				if (ToleranceType == OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE.CURVE_TOLERANCE_TYPE_MAX)
					PercentTol = m_fPercentMax;
				else
					PercentTol = -m_fPercentMin;
			}
			else
			{
				if (ToleranceType == OPdbBreakerCurveData.CURVE_TOLERANCE_TYPE.CURVE_TOLERANCE_TYPE_MAX)
					AbsTol = m_fAbsoluteMax;
				else
					AbsTol = -m_fAbsoluteMin;

			}
		}
		public OPdbTraceTolerance()
		{
			m_eType = TOLERANCE_TYPE.TOLERANCE_TYPE_PERC;
			m_fAbsoluteMin = 0;
			m_fAbsoluteMax = 0;
			m_fPercentMin = 0;
			m_fPercentMax = 0;
		}
		/// <summary>
		/// Reads the 24-byte block SaveToDatabase writes. If the tag differs, the fields stay zero
		/// and the type is percent, because an enum field defaults to 0.
		/// </summary>
		public OPdbTraceTolerance(BinaryReader r)
		{
            if ((Int32)SCHEMA_TYPES.CURRENT_TRACE_TOLERANCE_SCHEMA == r.ReadInt32() )
			{
				m_eType = (TOLERANCE_TYPE)r.ReadInt32();
				m_fAbsoluteMin = r.ReadSingle();
				m_fAbsoluteMax = r.ReadSingle();
				m_fPercentMin = r.ReadSingle();
				m_fPercentMax = r.ReadSingle();
			}
		}
		public void SaveToDatabase(BinaryWriter w)
		{
            Int32 schema = (Int32)SCHEMA_TYPES.CURRENT_TRACE_TOLERANCE_SCHEMA;
			w.Write(schema);
            Int32 eTol = (Int32)m_eType;
			w.Write(eTol);
			w.Write(m_fAbsoluteMin);
			w.Write(m_fAbsoluteMax);
			w.Write(m_fPercentMin);
			w.Write(m_fPercentMax);

		}
	}
	
	public class OPdbTrace
	{
		private enum TraceScema
		{
			TRACE_SCHEMA_1 = 0x223000,
			CURRENT_TRACE_SCHEMA = 0x223001
		};

		public enum TraceType
		{
			CURVE_TRACETYPE_POINTS = 0,
			CURVE_TRACETYPE_EQUATION = 1,
			CURVE_TRACETYPE_LTLINE = 2,
			CURVE_TRACETYPE_STLINE = 3,
			CURVE_TRACETYPE_GND = 4,
			CURVE_TRACETYPE_INST = 5,
			CURVE_TRACETYPE_SCRIPT = 6
		}

		public String m_Label;
		public OPdbTraceTolerance m_Tolerance;
		public TraceType traceType;

		public virtual TraceType GetTraceType()
		{
			return traceType;
		}

		/// <summary>
		/// Both schema values are read identically, label first and then tolerance. If the tag
		/// matches neither, m_Label and m_Tolerance stay null.
		/// </summary>
		public void BaseDeserialize(BinaryReader r)
		{
			Int32 HDRVAL = r.ReadInt32();
			if (HDRVAL == (Int32)TraceScema.CURRENT_TRACE_SCHEMA ||
				HDRVAL == (Int32)TraceScema.TRACE_SCHEMA_1)
			{                
				m_Label = OStringHelper.ReadASCIIString(r);
				m_Tolerance = new OPdbTraceTolerance(r);
			}
		}
		/// <summary>
		/// Always writes the current schema, so a record read under TRACE_SCHEMA_1 is saved as
		/// current. m_Tolerance must be non-null.
		/// </summary>
		public void BaseSaveToDatabase(BinaryWriter w)
		{
            Int32 schema = (Int32)TraceScema.CURRENT_TRACE_SCHEMA;
			w.Write(schema);
			OStringHelper.WriteASCIIString(w, m_Label);
			m_Tolerance.SaveToDatabase(w);
		}

        /// <summary>
        /// The base version writes nothing for any type; subclasses override it to write their own
        /// tag and fields.
        /// </summary>
        public virtual void SerializeSaveToDatabase(BinaryWriter w)
		{
			switch (traceType)
			{
				case TraceType.CURVE_TRACETYPE_POINTS:
					break;
				case TraceType.CURVE_TRACETYPE_EQUATION:
					break;
				case TraceType.CURVE_TRACETYPE_LTLINE:
					break;
				case TraceType.CURVE_TRACETYPE_STLINE:
					break;
				case TraceType.CURVE_TRACETYPE_GND:
					break;
				case TraceType.CURVE_TRACETYPE_INST:
					break;
				case TraceType.CURVE_TRACETYPE_SCRIPT:
					break;
			}

		}

		/// <summary>
		/// Each constructor consumes its own record from r. traceType is assigned afterwards, so
		/// the returned object always carries eTraceType.
		/// </summary>
		internal static OPdbTrace CreateTrace(BinaryReader r, TraceType eTraceType)
		{
			OPdbTrace trace = null;
			switch (eTraceType)
			{
				case TraceType.CURVE_TRACETYPE_POINTS:
					trace = new OPdbTracePoints(r);
					break;
				case TraceType.CURVE_TRACETYPE_EQUATION:
					trace = new OPdbTraceEquation(r);
					break;
				case TraceType.CURVE_TRACETYPE_LTLINE:
					trace = new OPdbTraceLTLine(r);
					break;
				case TraceType.CURVE_TRACETYPE_STLINE:
					trace = new OPdbTraceSTLine(r);
					break;
				case TraceType.CURVE_TRACETYPE_GND:
					trace = new OPdbTraceGnd(r);
					break;
				case TraceType.CURVE_TRACETYPE_INST:
					trace = new OPdbTraceInst(r);
					break;
				case TraceType.CURVE_TRACETYPE_SCRIPT:
					trace = new OPdbTraceScript(r);
					break;
			}
			trace.traceType = eTraceType;
			return trace;
		}
	}
}
