/*
 * Loads a temperature correction table from an embedded CSV resource into an observable
 * collection, and interpolates a factor from it. The constructor fills the rows once. GetK then
 * walks them in file order, so the lookup relies on the rows ascending by Temperature.
 */
using System;
using System.Globalization;

namespace Spi4000App
{
     /// <summary>
     /// One table row. The fields are public so TryParse can write into them directly with "out".
     /// </summary>
     public class TempLookupRecord
    {
         public double Temperature = 0;
         public double K_Oil = 0;
         public double K_Solid = 0;
         public double Mult1556 = 0;
    }

    public class TempLookupCollection : System.Collections.ObjectModel.ObservableCollection<TempLookupRecord>
    {
        public TempLookupCollection()
        {
            // The first line is a header. Carriage returns and quotes are stripped, and rows
            // without exactly four fields, such as a trailing blank line, are skipped. The table
            // is written with '.' decimals, so it is read in the invariant culture. A field that
            // fails to parse stays 0.
            string[] records = Properties.Resources.Table_100_14_2003.Split('\n');
            bool isHeader = true;
            foreach (string record in records)
            {
                if (isHeader == true)
                {
                    isHeader = false;
                    continue;
                }
                string[] vals = record.Replace("\r", "").Replace("\"", "").Split(',');
                if (vals.Length == 4)
                {
                    TempLookupRecord r = new TempLookupRecord();
                    double.TryParse(vals[0], NumberStyles.Float, CultureInfo.InvariantCulture, out r.Temperature);
                    double.TryParse(vals[1], NumberStyles.Float, CultureInfo.InvariantCulture, out r.K_Oil);
                    double.TryParse(vals[2], NumberStyles.Float, CultureInfo.InvariantCulture, out r.K_Solid);
                    double.TryParse(vals[3], NumberStyles.Float, CultureInfo.InvariantCulture, out r.Mult1556);
                    Add(r);
                }
            }
        }

        /// <summary>
        /// Finds the first row whose Temperature is at or above Temp, then interpolates K_Solid
        /// linearly from the row before it. For rows (20, 1.0) and (30, 0.9), a Temp of 25 gives a
        /// ratio of 0.5 and a result of 0.95. At or below the first row, that row's K_Solid is
        /// returned. Above the last row, or with an empty table, the result is 1.0. Only K_Solid
        /// enters the result.
        /// </summary>
        public double GetK(double Temp)
        {
            double val = 1.0;
            TempLookupRecord? prevRec = null;
            foreach (TempLookupRecord rec in this)
            { 
                if (Temp <= rec.Temperature)
                {
                    if(prevRec != null)
                    {
                        // deltaTemp cannot be zero here. A previous row with the same Temperature
                        // would already have met the test and ended the loop.
                        double deltaTemp = rec.Temperature - prevRec.Temperature;
                        double deltaK = rec.K_Solid - prevRec.K_Solid;
                        double ratio = (Temp - prevRec.Temperature) / deltaTemp;
                        val = prevRec.K_Solid + (deltaK * ratio);
                    }
                    else
                    {
                        val = rec.K_Solid;
                    }
                    break;
                }
                prevRec = rec;
            }
            return val;
        }

    }
}
