using System;
using System.Collections.Generic;
using System.IO;

namespace Spi4000App
{
    /// <summary>
    /// This class inherits from a float list, and thus is special in that it's a list.  
    /// It is just some curve sensor multiples.
    /// </summary>
    public class OSensorMultipleArray : List<float>
    {
        /// <summary>
        /// An enumeration that tells us what is the current and allowed schema for serialization for this class.
        /// When updating for a new feature/software release, update this to reflect whether
        /// we need to use a newer form.  
        /// </summary>
        public enum SCHEMA_TYPES
        {
            CURRENT_SENSOR_MULTIPLE_SCHEMA = 0x00888000
        };

        /// <summary>
        /// Our constructor
        /// </summary>
        public OSensorMultipleArray()
        {
            Clear();
        }

        /// <summary>
        /// Write these to the database in binary form
        /// </summary>
        /// <param name="w"></param>
        public void SerializeSaveToDatabase(BinaryWriter w)
        {
            Int32 Schema = (int)SCHEMA_TYPES.CURRENT_SENSOR_MULTIPLE_SCHEMA;
            w.Write(Schema);
            // Layout: schema tag, item count, then one 4-byte float per multiple.
            int Count = this.Count;
            w.Write(Count);
            for (int i = 0; i < Count; i++)
            {
                w.Write(this[i]);
            }
        }

        /// <summary>
        /// Read in from a binary file
        /// </summary>
        /// <param name="r"></param>
        public OSensorMultipleArray(BinaryReader r)
        {
            int Sch = r.ReadInt32();
            // An unrecognised tag is not rejected. Only the tag is consumed and the list stays
            // empty.
            if (Sch == (int)SCHEMA_TYPES.CURRENT_SENSOR_MULTIPLE_SCHEMA)
            {
                // A zero or negative count adds nothing.
                int ItemCt = r.ReadInt32();
                for (int i = 0; i < ItemCt; i++)
                {
                    float Multiple = r.ReadSingle();
                    Add(Multiple);
                }
            }
        }
    }
}
