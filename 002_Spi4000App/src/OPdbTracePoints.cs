/*
 * Reads and writes a point trace: schema tag, common trace header, then two point lists. Each list
 * is an Int32 count followed by that many X/Y pairs of doubles, with m_XYData first and
 * m_MinXYData second on both sides.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Data.Common;
using System.IO;
using System.Windows;

namespace Spi4000App
{
    public class OPdbTracePoints : OPdbTrace
    {
        public List<Point> m_XYData;
        public List<Point> m_MinXYData;
        
        public enum SCHEMA_TYPES
        {
            CURRENT_POINT_TRACE_SCHEMA = 0x230001
        };

        public OPdbTracePoints(BinaryReader r)
        {
			traceType = TraceType.CURVE_TRACETYPE_POINTS;
            // On a tag mismatch neither list is created, so both stay null.
            if ((Int32)OPdbTracePoints.SCHEMA_TYPES.CURRENT_POINT_TRACE_SCHEMA == r.ReadInt32() )
            {
                BaseDeserialize(r);
                // Each point takes 16 bytes, so a count of 3 consumes 48 bytes. A count of zero or
                // less leaves the list empty.
                Int32 ptCount = r.ReadInt32();
                m_XYData = new List<Point>();
                for (Int32 i = 0; i < ptCount; ++i)
                {
                    Point pt = new Point();
                    pt.X = r.ReadDouble();
                    pt.Y = r.ReadDouble();
                    m_XYData.Add(pt);
                }
                m_MinXYData = new List<Point>();
                ptCount = r.ReadInt32();
                for (Int32 i = 0; i < ptCount; ++i)
                {
                    Point pt = new Point();
                    pt.X = r.ReadDouble();
                    pt.Y = r.ReadDouble();
                    m_MinXYData.Add(pt);
                }
            }
        }
		public override void SerializeSaveToDatabase(BinaryWriter w)
		{
            Int32 schema = (Int32)SCHEMA_TYPES.CURRENT_POINT_TRACE_SCHEMA;
			w.Write(schema);
			BaseSaveToDatabase(w);
            // The count written is the list's Count, so the reader's loop consumes exactly the
            // pairs written here.
            Int32 JustPts = m_XYData.Count;
			w.Write(JustPts);
			for (Int32 i = 0; i < JustPts; ++i)
			{
				Double pt = m_XYData[i].X;
				w.Write(pt);
				pt = m_XYData[i].Y;
				w.Write(pt);
			}
            Int32 ptSize = m_MinXYData.Count;
			w.Write(ptSize);
			for (Int32 i = 0; i < ptSize; ++i)
			{
				Double pt = m_MinXYData[i].X;
				w.Write(pt);
				pt = m_MinXYData[i].Y;
				w.Write(pt);
			}
		}
        public override TraceType GetTraceType()
        {
			return TraceType.CURVE_TRACETYPE_POINTS;
        }
    }

}
