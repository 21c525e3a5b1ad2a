using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Spi4000App
{
    /// <summary>
    /// OPdbDiscreteData is just a container for different pickups and their tolerances
    /// for discrete pickups.
    /// </summary>
    public class OPdbDiscreteData
    {
        public float m_fMultiple;
        public float m_fPctTolMin;
        public float m_fPctTolMax;
        public string m_Alias;

        public OPdbDiscreteData(float Multiple = 0.0f,
                       float PctTolMin = 0.0f,
                       float PctTolMax = 0.0f,
                       string Alias = "")
        {
            // All defaults are zero with an empty alias. The reader fills the fields afterwards.
            m_fMultiple = Multiple;
            m_fPctTolMin = PctTolMin;
            m_fPctTolMax = PctTolMax;
            m_Alias = Alias;
        }
    }

    /// <summary>
    /// This class defines the pickups that we can use for a curve.  It is either
    /// continuous or discrete.
    /// </summary>
    public class OPdbPickupData
    {
        public enum PICKUP_DEF
        {
            /// <summary>
            /// Stored in the stream as a 4-byte int.
            /// </summary>
            PICKUP_DEF_DISCRETE = 0,
            PICKUP_DEF_CONTINUOUS = 1,
        }

        /// <summary>
        /// An enumeration that tells us what is the current and allowed schema for serialization for this class.
        /// When updating for a new feature/software release, update this to reflect whether
        /// we need to use a newer form.  
        /// </summary>
        public enum SCHEMA_TYPES
        {
            /// <summary>
            /// Both tags are read. Only CURRENT_PICKUP_SCHEMA discrete entries carry an alias
            /// string.
            /// </summary>
            PICKUP_SCHEMA_0 = 0x00221000,  // original
            CURRENT_PICKUP_SCHEMA = 0x00221001, // adds alias
        };

        // START DATA TO STORE BELOW (in order please!)
        public PICKUP_DEF m_ePickupDef;

        // Storing pickup as a low, high step and tolerances
        public float m_fPickupLow; // Lower val is in indexes
        public float m_fPickupHigh; // Upper val is the value we next index to
        public float m_fPickupStep; // Difference is the step value
        public float m_fPickupPctTolMin; // And pickup tolerances that are expressed as % of pickup
        public float m_fPickupPctTolMax; // Pickup cannot be negative

        // Storing pickup ad discrete items with values
        public List<OPdbDiscreteData> m_DiscreteData;

        /// <summary>
        /// Constructor:  Initialize variables
        /// </summary>
        public OPdbPickupData()
        {
            m_DiscreteData = new List<OPdbDiscreteData>();
            m_fPickupLow = 0.0f;
            m_fPickupHigh = 0.0f;
            m_fPickupStep = 0.0f;
            m_fPickupPctTolMin = 0.0f;
            m_fPickupPctTolMax = 0.0f;
            m_ePickupDef = PICKUP_DEF.PICKUP_DEF_DISCRETE;
        }

        /// <summary>
        /// This function reads data from a database and populates class's members with it.
        /// If new data is added to database, it should also be added to this function.
        /// </summary>
        /// <param name="r"></param>
        public OPdbPickupData(BinaryReader r)
        {
            int Sch = r.ReadInt32();
            m_DiscreteData = new List<OPdbDiscreteData>();
            // An unrecognised tag is not rejected. Only the tag is consumed, and the pickup keeps
            // zeroed fields, an empty list and the discrete type.
            if (Sch == (int)SCHEMA_TYPES.CURRENT_PICKUP_SCHEMA || Sch == (int)SCHEMA_TYPES.PICKUP_SCHEMA_0)
            {
                m_ePickupDef = (PICKUP_DEF)r.ReadInt32();
                // Any stored type other than 1 is read in the discrete layout.
                if (m_ePickupDef == PICKUP_DEF.PICKUP_DEF_CONTINUOUS)
                {
                    m_fPickupLow = r.ReadSingle();
                    m_fPickupHigh = r.ReadSingle();
                    m_fPickupStep = r.ReadSingle();
                    m_fPickupPctTolMin = r.ReadSingle();
                    m_fPickupPctTolMax = r.ReadSingle();
                }
                else
                {
                    int DiscreteCt = r.ReadInt32();
                    for (int i = 0; i < DiscreteCt; i++)
                    {
                        OPdbDiscreteData DiscretePt = new OPdbDiscreteData();
                        DiscretePt.m_fMultiple = r.ReadSingle();
                        // On disk the order is multiple, then max tolerance, then min tolerance.
                        // The writer uses the same order.
                        DiscretePt.m_fPctTolMax = r.ReadSingle();
                        DiscretePt.m_fPctTolMin = r.ReadSingle();
                        if (Sch == (int)SCHEMA_TYPES.CURRENT_PICKUP_SCHEMA)
                        {
                            DiscretePt.m_Alias = OStringHelper.ReadASCIIString(r);
                        }
                        m_DiscreteData.Add(DiscretePt);
                    }
                }
            }
        }

        /// <summary>
        /// This function writes the class's members to a database which can be loaded later.  If 
        /// any other data needs to be stored to the database, it should be added to this function.  
        /// </summary>
        /// <param name="w"></param>
        public void SerializeSaveToDatabase(BinaryWriter w)
        {
            int Schema = (int)SCHEMA_TYPES.CURRENT_PICKUP_SCHEMA;
            w.Write(Schema);
            int PickupType = (int)m_ePickupDef;
            w.Write(PickupType);
            if ((int)m_ePickupDef >= (int)PICKUP_DEF.PICKUP_DEF_CONTINUOUS)
            {
                w.Write(m_fPickupLow);
                w.Write(m_fPickupHigh);
                w.Write(m_fPickupStep);
                w.Write(m_fPickupPctTolMin);
                w.Write(m_fPickupPctTolMax);
            }
            else
            {
                int Count = m_DiscreteData.Count;
                w.Write(Count);
                for (int i = 0; i < Count; i++)
                {
                    OPdbDiscreteData Info = m_DiscreteData[i];
                    w.Write(Info.m_fMultiple);
                    w.Write(Info.m_fPctTolMax);
                    w.Write(Info.m_fPctTolMin);
                    // The alias is always written, because the tag written is always
                    // CURRENT_PICKUP_SCHEMA.
                    OStringHelper.WriteASCIIString(w, Info.m_Alias);
                }
            }
        }

        /// <summary>
        /// This function returns a generic discrete data list.  If the class member defintion  
        /// (m_ePickupDef) is discrete, a copy of the discrete list is returned.  If the 
        /// pickup data is continuous, a list of pickups is generated and returned.
        /// </summary>
        /// <param name="Data"></param>
        private void GetPickupData(ref List<OPdbDiscreteData> Data)
        {
            if (m_ePickupDef == OPdbPickupData.PICKUP_DEF.PICKUP_DEF_CONTINUOUS)
            {
                float Val = m_fPickupLow;
                // Steps from Low up to High, appending to Data. Low 1, High 2, Step 0.5 gives 1
                // and 1.5, plus 2 whenever the cutoff is positive. If Low is already past High,
                // nothing is added.
                while (Val - m_fPickupHigh < g.ZERO_FLOAT_CUTOFF)
                {
                    OPdbDiscreteData NewData = new OPdbDiscreteData(Val, m_fPickupPctTolMin, m_fPickupPctTolMax, "");
                    Data.Add(NewData);

                    // Checked after the first add, so a zero or negative step yields exactly one
                    // entry instead of looping forever.
                    if (m_fPickupStep <= 0.0)
                    {
                        break;
                    }

                    Val += m_fPickupStep;
                }
            }
            else if (m_ePickupDef == OPdbPickupData.PICKUP_DEF.PICKUP_DEF_DISCRETE)
            {
                // Data is reassigned here, so entries already in the caller's list are dropped,
                // while the continuous branch appends to them. Any other type leaves Data
                // unchanged.
                Data = g.GetClone(m_DiscreteData);
            }
        }

        /// <summary>
        /// This function returns a list of pickups as strings.  This list can either
        /// be what is stored for a discrete list or can be populated from continuous 
        /// pickup values.  A string can be used for the display text for an index change
        /// such as identifying which pickup we have changed to in a combobox.
        /// </summary>
        /// <returns></returns>
        public List<String> GetPickupList()
        {
            List<OPdbDiscreteData> Data = new List<OPdbDiscreteData>();
            GetPickupData(ref Data);
            List<String> Ret = new List<String>();

            // A single entry with multiple 0 is shown as "none".
            if (Data.Count() == 1 && Data[0].m_fMultiple == 0)
            {
                Ret.Add("none");
            }
            else
            {
                foreach (OPdbDiscreteData dp in Data)
                {
                    // Truncates to three decimals: 1.2345 gives 1234.6, then 1234, then 1.234.
                    // ToString uses the current culture's decimal separator.
                    double Val = (int)(dp.m_fMultiple * 1000.0 + 0.1) / 1000.0;
                    Ret.Add(Val.ToString());
                }
            }

            return Ret;
        }

        /// <summary>
        /// This function sets the tolerances (Output parameters) for a specific pickup that is passed to the
        /// function.  If the pickup cannot be found, the function returns false and returns the closest 
        /// available pickup into fPickup.
        /// </summary>
        /// <param name="fPickup"></param>
        /// <param name="fTolMin"></param>
        /// <param name="fTolMax"></param>
        /// <param name="bAbsolute"></param>
        /// <param name="bMultiplier"></param>
        /// <returns></returns>
        public bool GetToleranceForPickup(ref float fPickup, out float fTolMin, out float fTolMax, bool bAbsolute = true, bool bMultiplier = false)
        {
            bool Found = false;
            float Closest = Single.NaN;
            fTolMax = 0;
            fTolMin = 0;

            List<OPdbDiscreteData> Data = new List<OPdbDiscreteData>();
            GetPickupData(ref Data);

            int Count = Data.Count();
            for (int i = 0; i < Count; i++)
            {
                OPdbDiscreteData dp = Data[i];
                // The first entry seeds Closest. On a tie in distance the earlier entry is kept.
                if (Single.IsNaN(Closest) || Math.Abs(dp.m_fMultiple - fPickup) < Math.Abs(Closest - fPickup))
                {
                    Closest = dp.m_fMultiple;
                }
                // If several entries match, the last one sets the tolerances.
                if (g.FLOAT_APPROX_EQUAL(fPickup, dp.m_fMultiple, g.ZERO_FLOAT_CUTOFF))
                {
                    Found = true;
                    if (bAbsolute)
                    {
                        // Converts a percentage into pickup units: pickup 2.0 with a 10 percent
                        // minimum gives 0.2.
                        fTolMin = fPickup * (dp.m_fPctTolMin / 100.0f);
                        fTolMax = fPickup * (dp.m_fPctTolMax / 100.0f);
                    }
                    else
                    {
                        fTolMin = dp.m_fPctTolMin;
                        fTolMax = dp.m_fPctTolMax;
                    }
                }
            }

            // With no entries, Closest stays NaN, fPickup is left as passed, and the tolerances
            // stay 0.
            if (!Found && !Single.IsNaN(Closest))
            {
                fPickup = Closest;
            }

            // Applied even when no pickup matched, in which case the zero tolerances are passed
            // through.
            if (bMultiplier)
            {
                fTolMin = (float)g.ToK(fTolMin);
                fTolMax = (float)g.ToK(fTolMax);
            }

            return Found;

        }


    }
}
