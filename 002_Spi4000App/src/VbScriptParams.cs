/*
 * Defines two COM-visible parameter holders whose point arrays are pre-filled, so code on the
 * other side can write into entries that already exist. VbScriptParamsEq mirrors a list of points
 * into an object array. TCCParams carries breaker settings, tolerances, option strings and labels,
 * and CurveHelper keeps one instance as the store for values read from an imported curve file.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Spi4000App
{
    [ComVisible(true)]
    public class VbScriptParamsEq
    {
        /// <summary>
        /// Sized by MAX_POINTS, so it has 300 slots, although only NumPoints of them are filled.
        /// </summary>
        public object[] Curve = new object[MAX_POINTS];
        public double FromX { get; set; }
        public double Pickup
        {
            get;
            set; 
        }
        public double Tdm
        {
            get;
            set;
        }
        public double ToX { get; set; }
        /// <summary>
        /// The initializer runs before the constructor, so the constructor fills 100 points.
        /// Changing this value afterwards does not resize the list or the array.
        /// </summary>
        public int NumPoints { get; set; } = 100;
        public string LogLines = "";
        public List<CurvePoint> CurveList = new List<CurvePoint>();
        private static int MAX_POINTS = 300;

        public VbScriptParamsEq()
        {
            CurveList.Clear();
            if (NumPoints > MAX_POINTS)
            { NumPoints = MAX_POINTS; }
            // Each slot gets the same new CurvePoint that is added to CurveList at that index.
            for (int i = 0; i < NumPoints; i++)
            {
                CurvePoint S = new CurvePoint(0,0);
                CurveList.Add(S);
                Curve[i] = S;
            }
        }
    }

    [ComVisible(true)]
    public class TCCParams
    {
        public double LtPickup;
        public string FrameSize;
        public double StPickup;
        public string LtCurve = "";
        /// <summary>
        /// NaN marks a tolerance that has not been set.
        /// </summary>
        public double LtMinPuTol = Double.NaN;
        public double LtMaxPuTol = Double.NaN;
        public double StMinPuTol = Double.NaN;
        public double StMaxPuTol = Double.NaN;
        public double InstMinPuTol = Double.NaN;
        public double InstMaxPuTol = Double.NaN;
        public double GndMinPuTol = Double.NaN;
        public double GndMaxPuTol = Double.NaN;
        public string StCurve = "";
        public string GfCurve = "";
        public string PhaseCurveRef;
        public string GroundCurveRef;
        public string LogLines = "";
        public double InstPickup;
        public string GfPickup;
        /// <summary>
        /// CurveHelper writes 2 or 0 into I2t_In and GroundI2t_In while reading an imported file.
        /// </summary>
        public int I2t_In;
        public int GroundI2t_In;
        public string I2tOptions = "0,2";
        public double SensorRating;
        public double GroundSensorRating;
        public bool HasGroundSensor;
        public double LtDelay;
        public double StDelay;
        public double GfDelay;
        public bool AllowPickupEntry = true;
        public bool AllowDelayEntry = true;
        public string SensorRatingLbl = "";
        public bool IsAirFrame { get; set; } = true;
        public string Manufacturer { get; set; } = "";
        public string Family { get; set; } = "";
        public string Model { get; set; } = "";
        public string TripUnit { get; set; } = "";
        public string CurveName { get; set; } = "";
        public bool IsPickupInAmps { get; set; }
        public bool IsAmpCurve { get; set; }
        public object[] MaxCurve = new object[300];
        public object[] MinCurve = new object[300];
        public string LtCurveOptions { get; set; }
        public string LtPickupOptions { get; set; }
        public string StCurveOptions { get; set; }
        public string StPickupOptions { get; set; }
        public string GroundCurveOptions { get; set; }
        public string InstOptions { get; set; }
        public string GroundPickupOptions { get; set; }

        public string PickupLabel { get; set; } = Properties.Resources.Pickup + ":";
        public string CurveLabel { get; set; } = Properties.Resources.BandLbl;

        public int NumMinPoints { get; set; }
        public int NumMaxPoints { get; set; }

        /// <summary>
        /// Clears both lists and fills each with 300 new zero points, placing every point at the
        /// same index in MinCurve or MaxCurve. The loop count matches the 300-slot arrays.
        /// </summary>
        public void LoadCsharpPoints(List<CurvePoint> Min, List<CurvePoint> Max)
        {
            Min.Clear();
            Max.Clear();
            for (int i = 0; i < 300; i++)
            {
                CurvePoint S = new CurvePoint(0, 0);
                Min.Add(S);
                MinCurve[i] = S;
                S = new CurvePoint(0, 0);
                Max.Add(S);
                MaxCurve[i] = S;
            }
        }


    }
}
