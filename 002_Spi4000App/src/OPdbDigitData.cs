using System;
using System.IO;

namespace Spi4000App
{
    /// <summary>
    /// A helper class that makes reading and writing to the database easier and more uniform.
    /// In this case, it handles reading and writing the OPdbDigitData class.
    /// </summary>
    public class OPdbDigitData
    {
        /// <summary>
        /// This is a float literal widened to double, so the cutoff is the float nearest 1e-6, not
        /// exactly 1e-6.
        /// </summary>
        static double ZERO_FLOAT_CUTOFF = 0.000001f;
        /// <summary>
        /// An enumeration that tells us what is the current and allowed schema for serialization for this class.
        /// When updating for a new feature/software release, update this to reflect whether
        /// we need to use a newer form.  
        /// </summary>
        enum CurveSchema
        {
            CURRENT_CURVE_DIGITIZER_SETTINGS_SCHEMA = 0x00239000,
        }

        // START DATA TO STORE BELOW (in order please!)

        public bool m_bLinearX;
        public bool m_bLinearY;
        public int m_NumDecadesX;
        public int m_NumDecadesY;
        public int m_ExpX;
        public int m_ExpY;
        public double m_dMinX;
        public double m_dMinY;
        public double m_dMaxX;
        public double m_dMaxY;
        public double m_dBgRectTop;
        public double m_dBgRectBottom;
        public double m_dBgRectLeft;
        public double m_dBgRectRight;
        public String m_BackgroundFileName;

        public OPdbDigitData()
        {
            InitVars();
        }

        public void InitVars()
        {
            m_bLinearX = false;
            m_bLinearY = false;
            m_NumDecadesX = 0;
            m_NumDecadesY = 0;
            m_ExpX = 0;
            m_ExpY = 0;

            m_dMinX = 0;
            m_dMinY = 0;
            m_dMaxX = 0;
            m_dMaxY = 0;

            m_dBgRectTop = 0;
            m_dBgRectBottom = 0;
            m_dBgRectLeft = 0;
            m_dBgRectRight = 0;

            m_BackgroundFileName = "";
        }

        /// <summary>
        /// Empty means equal to a freshly constructed instance: all numbers zero within the cutoff,
        /// flags false and an empty file name. Such settings serialize as the flag alone.
        /// </summary>
        public bool IsEmpty()
        {
            OPdbDigitData NewDigit = new OPdbDigitData();
            return IsEqual(NewDigit);
        }

        public bool IsEqual(OPdbDigitData Comp)
        {
            bool Ret = true;

            // The file name must match exactly. A null name is not equal to the empty default.
            Ret = Ret && m_BackgroundFileName == Comp.m_BackgroundFileName;
            Ret = Ret && (DoublesApproxEqual(m_dBgRectTop, Comp.m_dBgRectTop, ZERO_FLOAT_CUTOFF));
            Ret = Ret && (DoublesApproxEqual(m_dBgRectBottom, Comp.m_dBgRectBottom, ZERO_FLOAT_CUTOFF));
            Ret = Ret && (DoublesApproxEqual(m_dBgRectLeft, Comp.m_dBgRectLeft, ZERO_FLOAT_CUTOFF));
            Ret = Ret && (DoublesApproxEqual(m_dBgRectRight, Comp.m_dBgRectRight, ZERO_FLOAT_CUTOFF));
            Ret = Ret && m_bLinearX == Comp.m_bLinearX;
            Ret = Ret && m_bLinearY == Comp.m_bLinearY;
            Ret = Ret && m_NumDecadesX == Comp.m_NumDecadesX;
            Ret = Ret && m_NumDecadesY == Comp.m_NumDecadesY;
            Ret = Ret && m_ExpX == Comp.m_ExpX;
            Ret = Ret && m_ExpY == Comp.m_ExpY;
            Ret = Ret && DoublesApproxEqual(m_dMinX, Comp.m_dMinX, ZERO_FLOAT_CUTOFF);
            Ret = Ret && DoublesApproxEqual(m_dMinY, Comp.m_dMinY, ZERO_FLOAT_CUTOFF);
            Ret = Ret && DoublesApproxEqual(m_dMaxX, Comp.m_dMaxX, ZERO_FLOAT_CUTOFF);
            Ret = Ret && DoublesApproxEqual(m_dMaxY, Comp.m_dMaxY, ZERO_FLOAT_CUTOFF);

            return Ret;
        }

        public static bool FloatsApproxEqual(float FirstVal, float SecVal, float ApproxCutoff)
        {
            bool Ret = false;
            // The bound is inclusive: a difference exactly equal to the cutoff counts as equal.
            if (Math.Abs(FirstVal - SecVal) <= ApproxCutoff)
            {
                Ret = true;
            }
            return Ret;
        }

        public static bool DoublesApproxEqual(double FirstVal, double SecVal, double ApproxCutoff)
        {
            bool Ret = false;
            if (Math.Abs(FirstVal - SecVal) <= ApproxCutoff)
            {
                Ret = true;
            }
            return Ret;
        }

        /// <summary>
        /// This function reads data from a database and populates class's members with it.
        /// If new data is added to database, it should also be added to this function.
        /// </summary>
        /// <param name="r"></param>
        public OPdbDigitData(BinaryReader r)
        {
            int Sch = r.ReadInt32();
            if (Sch == (int)CurveSchema.CURRENT_CURVE_DIGITIZER_SETTINGS_SCHEMA)
            {
                // The writer emits 1 or 0. The reader also treats any value whose low four bits
                // are all set as non-empty.
                int Empty = r.ReadInt32();
                if (Empty == 1 || (Empty & 0x0000000F) == 0x0000000F)
                {
                    m_BackgroundFileName = OStringHelper.ReadASCIIString(r);
                    m_dBgRectTop = r.ReadDouble();
                    m_dBgRectBottom = r.ReadDouble();
                    m_dBgRectLeft = r.ReadDouble();
                    m_dBgRectRight = r.ReadDouble();
                    m_bLinearX = r.ReadInt32() != 0;
                    // A linear axis stores min and max. A log axis stores the decade count and
                    // exponent. The pair not read keeps its zero default.
                    if (m_bLinearX)
                    {
                        m_dMinX = r.ReadDouble();
                        m_dMaxX = r.ReadDouble();
                    }
                    else
                    {
                        m_NumDecadesX = r.ReadInt32();
                        m_ExpX = r.ReadInt32();
                    }
                    m_bLinearY = r.ReadInt32() != 0;
                    if (m_bLinearY)
                    {
                        m_dMinY = r.ReadDouble();
                        m_dMaxY = r.ReadDouble();
                    }
                    else
                    {
                        m_NumDecadesY = r.ReadInt32();
                        m_ExpY = r.ReadInt32();
                    }
                }
                else
                {
                    // An empty record carries no bytes after the flag. Resetting makes the fields
                    // match a new instance, including an empty file name.
                    InitVars();
                }
            }
            else
            {
                throw new Exception("Wrong schema");
            }
        }

        /// <summary>
        /// This function writes the class's members to a database which can be loaded later.  If 
        /// any other data needs to be stored to the database, it should be added to this function.  
        /// </summary>
        /// <param name="w"></param>
        public void SerializeSaveToDatabase(BinaryWriter w)
        {
            int Schema = (int)CurveSchema.CURRENT_CURVE_DIGITIZER_SETTINGS_SCHEMA;
            w.Write(Schema);

            // Empty settings are written as flag 0 with nothing after. The reader relies on this
            // to skip the payload.
            bool Empty = IsEmpty();

            w.Write(Empty ? 0 : 1); //Write a non-zero if its not empty
            if (!Empty)
            {
                OStringHelper.WriteASCIIString(w, m_BackgroundFileName);
                w.Write(m_dBgRectTop);
                w.Write(m_dBgRectBottom);
                w.Write(m_dBgRectLeft);
                w.Write(m_dBgRectRight);
                w.Write(m_bLinearX ? 1 : 0);
                if (m_bLinearX)
                {
                    w.Write(m_dMinX);
                    w.Write(m_dMaxX);
                }
                else
                {
                    w.Write(m_NumDecadesX);
                    w.Write(m_ExpX);
                }

                w.Write(m_bLinearY ? 1 : 0);
                if (m_bLinearY)
                {
                    w.Write(m_dMinY);
                    w.Write(m_dMaxY);
                }
                else
                {
                    w.Write(m_NumDecadesY);
                    w.Write(m_ExpY);
                }
            }
        }
    }
}
