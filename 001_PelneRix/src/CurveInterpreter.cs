using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace PelneRix
{
    /// <summary>
    /// The breaker settings a curve script reads, as the object named Settings.
    /// </summary>
    [ComVisible(true)]
    public class PowerDBCurveInfo
    {
        public double LT_PU { get; set; }
        public string LTBand { get; set; } = "";
        public double ST_PU { get; set; }
        public string STBand { get; set; } = "";
        public double INST_PU { get; set; }
        public string GND_PU { get; set; } = "";
        public string GNDBand { get; set; } = "";
        public int I2T { get; set; }
        public int GndI2T { get; set; }
        public int LtSlope { get; set; }
        public double SensorRating { get; set; }
        public double GroundSensorRating { get; set; }
        public double PlugRating { get; set; }
        public double FrameSize { get; set; }
    }

    /// <summary>
    /// What a curve script's GetSettings sets, as the object named p. Option strings take the
    /// forms "min:..,max:..,step:..,default:.." or "values:a,b,c". Tolerances are percent, NaN when
    /// the script leaves them.
    /// </summary>
    [ComVisible(true)]
    public class VbScriptParams
    {
        public string LtCurveOptions { get; set; }
        public string LtPickupOptions { get; set; }
        public string StCurveOptions { get; set; }
        public string StPickupOptions { get; set; }
        public string InstOptions { get; set; }
        public string GroundCurveOptions { get; set; }
        public string GroundPickupOptions { get; set; }

        public string PickupLabel { get; set; } = Properties.Resources.Pickup + ":";
        public string CurveLabel { get; set; } = Properties.Resources.BandLbl;
        public string SensorRatingLbl { get; set; } = "";
        public string GroundSensorRatingLbl { get; set; } = "";
        public string PlugRatingLabel { get; set; } = "";
        public string FrameSizeLabel { get; set; } = "";

        public string I2tOptions { get; set; } = "0,2";
        public string GndI2tOptions { get; set; } = "0,2";
        public string LtInTOptions { get; set; } = "";

        public string LtPickupMode { get; set; } = "";
        public string StPickupMode { get; set; } = "";
        public string InstPickupMode { get; set; } = "";
        public string GndPickupMode { get; set; } = "";

        public string Manufacturer { get; set; } = "";
        public string Family { get; set; } = "";
        public string Model { get; set; } = "";
        public string TripUnit { get; set; } = "";
        public string CurveName { get; set; } = "";

        /// <summary>
        /// Lines the script adds, separated by "\n", for the log.
        /// </summary>
        public string LogLines { get; set; } = "";

        public bool AllowPickupEntry { get; set; } = true;
        public bool AllowDelayEntry { get; set; } = true;
        public bool AllowLtDelayEntry { get; set; }
        public bool AllowStDelayEntry { get; set; }
        public bool AllowGndDelayEntry { get; set; }
        public bool AllowLtPickupEntry { get; set; }
        public bool AllowStPickupEntry { get; set; }
        public bool AllowGndPickupEntry { get; set; }
        public bool IsInstPuMultOfLt { get; set; }
        public bool IsShortTimePuMultOfLt { get; set; }
        public bool IsAmpCurve { get; set; }
        public bool IsGndAmpCurve { get; set; }
        public bool HasLtPickupTest { get; set; }
        public bool HasGroundSensor { get; set; }
        public bool HasNeutralTests { get; set; }
        public bool PlugRatingEnabled { get; set; }
        public bool FrameAsMultEnabled { get; set; }
        public bool IsAirFrame { get; set; } = true;

        public double LtMaxPuTol { get; set; } = double.NaN;
        public double LtMinPuTol { get; set; } = double.NaN;
        public double StMaxPuTol { get; set; } = double.NaN;
        public double StMinPuTol { get; set; } = double.NaN;
        public double InstMaxPuTol { get; set; } = double.NaN;
        public double InstMinPuTol { get; set; } = double.NaN;
        public double GndMaxPuTol { get; set; } = double.NaN;
        public double GndMinPuTol { get; set; } = double.NaN;
    }

    /// <summary>
    /// The band being built, as the object named Curve: the script calls Curve.AddMin x, y and
    /// Curve.AddMax x, y with X rising.
    /// </summary>
    [ComVisible(true)]
    public class CurveBands
    {
        internal List<CurvePoint> m_Min;
        internal List<CurvePoint> m_Max;

        public void AddMin(object x, object y)
        {
            m_Min.Add(NewPoint(x, y));
        }

        public void AddMax(object x, object y)
        {
            m_Max.Add(NewPoint(x, y));
        }

        private static CurvePoint NewPoint(object x, object y)
        {
            return new CurvePoint(Convert.ToDouble(x, CultureInfo.InvariantCulture), Convert.ToDouble(y, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// Runs a VBScript curve script through the Windows Script Control. The script sees the
    /// objects Settings (PowerDBCurveInfo), p (VbScriptParams) and Curve (CurveBands), and defines
    /// Sub GetSettings, Sub PhaseCurve and Sub GroundCurve. Each run loads the script afresh, so
    /// only p carries values from one pass to the next.
    /// </summary>
    public class CurveInterpreter
    {
        private string m_Script = "";
        private dynamic m_Engine;
        private PowerDBCurveInfo m_Info = new PowerDBCurveInfo();
        private VbScriptParams m_Params = new VbScriptParams();
        private CurveBands m_Bands = new CurveBands();
        private string m_ErrorLines = "";

        /// <summary>
        /// Loads the script once to find syntax errors.
        /// </summary>
        public bool Init(string script)
        {
            m_Script = script;
            m_Params = new VbScriptParams();
            return Run(null);
        }

        public void LoadSettingsFromInfo(PowerDBCurveInfo info)
        {
            m_Info = info;
        }

        public bool RunGetSettings()
        {
            return Run("GetSettings");
        }

        public VbScriptParams GetVbScriptParams()
        {
            return m_Params;
        }

        public bool RunPhaseCurve(List<CurvePoint> min, List<CurvePoint> max)
        {
            return RunCurve("PhaseCurve", min, max);
        }

        public bool RunGroundCurve(List<CurvePoint> min, List<CurvePoint> max)
        {
            return RunCurve("GroundCurve", min, max);
        }

        /// <summary>
        /// The message of the last failure, with the line number and text of the script line.
        /// </summary>
        public string GetErrorLines()
        {
            return m_ErrorLines;
        }

        private bool RunCurve(string sub, List<CurvePoint> min, List<CurvePoint> max)
        {
            min.Clear();
            max.Clear();
            m_Bands.m_Min = min;
            m_Bands.m_Max = max;
            return Run(sub);
        }

        private bool Run(string sub)
        {
            m_ErrorLines = "";
            try
            {
                if (m_Engine == null)
                {
                    Type type = Type.GetTypeFromCLSID(Guid.Parse("0E59F1D5-1FBE-11D0-8FF2-00A0D10038BC"));
                    m_Engine = Activator.CreateInstance(type, false);
                }
                m_Engine.Reset();
                m_Engine.Language = "vbscript";
                m_Engine.AddObject("Settings", m_Info, false);
                m_Engine.AddObject("p", m_Params, false);
                m_Engine.AddObject("Curve", m_Bands, false);
                m_Engine.AddCode(m_Script);
                if (sub != null)
                {
                    m_Engine.Run(sub);
                }
                return true;
            }
            catch (Exception e)
            {
                m_ErrorLines = Properties.Resources.ScriptError + " " + e.Message;
                try
                {
                    int line = m_Engine.Error.Line;
                    if (line > 0)
                    {
                        string[] lines = m_Script.Split('\n');
                        m_ErrorLines = Properties.Resources.ScriptError + " " + m_Engine.Error.Description + "\n"
                            + "Line " + line.ToString() + ", column " + m_Engine.Error.Column.ToString() + ":\n"
                            + (line <= lines.Length ? lines[line - 1].Trim() : "");
                    }
                }
                catch
                {
                    // The engine itself could not be created, so only the exception tells why.
                }
                return false;
            }
        }
    }
}
