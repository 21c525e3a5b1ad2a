/*
 * Loads breaker time-current curves into g.Data.BreakerInfo in one of two ways, and reads trip
 * times off a curve. The first imports an XML curve file: a recursive walk collects settings into
 * the shared static Import and appends points to g.EasyTccPhase and g.EasyTccGround, then
 * LoadEasyTcc splits those points into lower and upper bands and copies Import onto the breaker
 * and element settings. The second runs a curve script through PelneRix: the current element
 * settings are sent to the interpreter, the option strings it returns are applied through
 * ParseParm, the settings are sent again, and only then are the phase and ground curves run. Both
 * ways end by deriving curves and updating point tags. Chosen folders and file names are stored in
 * the registry.
 */
using PelneRix;
using Spi4000App.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml;

namespace Spi4000App
{

    public static class CurveHelper
    {
        #region Curve Script Functions
        /// <summary>
        /// Filled field by field by CheckNodeForCurvePoints and read by LoadEasyTcc. It is never
        /// replaced, so a field whose node is absent from a file keeps the value an earlier import
        /// left in it.
        /// </summary>
        private static TCCParams Import = new TCCParams();

        /// <summary>
        /// Shows an open dialog for .tez files and reads the chosen file; when asked, it also
        /// splits the points into bands and applies the file's settings. Cancelling returns with
        /// nothing read. Without bLoadAsUpperLowerBands the points stay in g.EasyTccPhase and
        /// g.EasyTccGround and Import is updated, but nothing is copied onto the breaker.
        /// </summary>
        internal static void LoadEasyTcc(bool bLoadAsUpperLowerBands)
        {
            // Create OpenFileDialog 
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Starts in the folder last stored by SetCurveDir, or in C:\ when the registry read
            // falls back to its default.
            dlg.InitialDirectory = GetCurveDir();
            // Set filter for file extension and default file extension 
            dlg.Filter = "Easy TCC files (*.tez)|*.tez";
            dlg.FilterIndex = 2;
            dlg.RestoreDirectory = true;
            if (dlg.ShowDialog() == true)
            {
                // Open document 
                string lCurveFile = dlg.FileName;
                CurveHelper.ReadTccXML(lCurveFile);
                // Remembers the folder of the chosen file for the next dialog.
                CurveHelper.SetCurveDir(lCurveFile);
            }
            else
            {
                return;
            }
            BreakerInfoClass bInfo = g.Data.BreakerInfo;

            if (bLoadAsUpperLowerBands)
            {
                // using the transition X value to split the curves in to 4 sections min Ph, min gnd, max Ph, max Gnd
                bInfo.MaxCurve.Clear();
                bInfo.MinCurve.Clear();
                bInfo.MaxGndCurve.Clear();
                bInfo.MinGndCurve.Clear();
                // The split expects the lower band listed with X rising, followed by the upper
                // band with X falling. The first drop in X marks the switch, and later points go
                // to the front of MaxCurve so that it also ends up with X rising. Example: X 1, 3,
                // 10, 8, 4, 1.5 gives MinCurve 1, 3, 10 and MaxCurve 1.5, 4, 8.
                bool HaveSeenTransition = false;
                // Starting at 0 means a first point with a positive X never counts as a drop.
                double PreviousX = 0;
                foreach (CurvePoint p in g.EasyTccPhase)
                {
                    if (p.X < PreviousX)
                    {
                        HaveSeenTransition = true;
                        // When the drop lands on exactly the first lower-band X, the loop stops
                        // there, so that point and every later one are left out of both bands.
                        if (p.X == bInfo.MinCurve[0].X)
                        {
                            // min curve was only 1 point, its actually a max curve
                            break;
                        }
                    }
                    // Once a drop has been seen, every later point goes to MaxCurve, whether X
                    // rises or falls after it.
                    if (HaveSeenTransition)
                    {
                        bInfo.MaxCurve.Insert(0,p);
                    }
                    else
                    {
                        bInfo.MinCurve.Add(p);
                    }
                    PreviousX = p.X;
                }
                // The ground list starts its own split, so its first point is never compared
                // with the last phase X.
                HaveSeenTransition = false;
                PreviousX = 0;
                // The ground split has no early stop and puts every ground point in one of its two
                // bands.
                foreach (CurvePoint p in g.EasyTccGround)
                {
                    if (p.X < PreviousX)
                    {
                        HaveSeenTransition = true;
                    }
                    if (HaveSeenTransition)
                    {
                        bInfo.MaxGndCurve.Insert(0,p);
                    }
                    else
                    {
                        bInfo.MinGndCurve.Add(p);
                    }
                    PreviousX = p.X;
                }
                // Cleared because ReadTccXML appends, so the next import starts from empty lists.
                g.EasyTccPhase.Clear();
                g.EasyTccGround.Clear();

                // The source is set first: the sensor setter reloads the curve, and a script
                // source would run again over the bands just split.
                bInfo.BreakerSource = SourceEnum.IMPORTED;
                // FrameSize holds a parsed number turned back into text, and TapOrPlugRating holds
                // the parsed TripTapPlug value. A value that did not parse arrives as 0.
                bInfo.SensorOrFrameStr = Import.FrameSize;
                bInfo.TapOrPlugRating = Import.SensorRating;
                bInfo.Manufacturer = Import.Manufacturer;
                bInfo.Model = Import.Model;
                // Pickups are copied as text made from the parsed numbers. GfPickup is already the
                // raw text of DescriptionGPU and is copied unchanged. The two I2t fields carry the
                // 2 or 0 set during the XML walk.
                g.LongTimeElement.m_PickupFactor = Import.LtPickup.ToString();
                g.LongTimeElement.m_Band = Import.LtCurve;
                g.ShortTimeElement.m_PickupFactor = Import.StPickup.ToString();
                g.ShortTimeElement.m_Band = Import.StCurve;
                g.ShortTimeElement.m_I2t = Import.I2t_In;
                g.GroundElement.m_PickupFactor = Import.GfPickup.ToString();
                g.GroundElement.m_Band = Import.GfCurve;
                g.GroundElement.m_I2t = Import.GroundI2t_In;
                g.InstElement.m_PickupFactor = Import.InstPickup.ToString();

                // Validation comes first, and both current flags are set before the derived curves
                // are made from the imported bands.
                g.Data.ValidateMultiple();
                bInfo.IsCurveCurrent = true;
                bInfo.IsGroundCurveCurrent = true;
                g.Data.BreakerInfo.CreateDerivedCurves();
                // The sensor setter wrote the point tags from the previous curve; these are the
                // imported ones.
                g.Data.BreakerInfo.UpdateCurvePointsTags();
                // Set last. PrepareCurve is where this flag is cleared again for script curves.
                bInfo.IsImportedCurve = true;
            }
        }

        /// <summary>
        /// Returns the time on Curve at Current by straight-line interpolation between log10
        /// values. X must rise and every X, Y and Current must be positive. Example: between
        /// (1,100) and (10,1), Current 3.162 gives log X 0.5, halfway, so log Y is 1 and the time
        /// is 10. At the first X the time is the first point's. An empty curve, or a Current below
        /// the first X or beyond the last X, returns 0.
        /// </summary>
        public static double TimeFromCurrent(List<CurvePoint> Curve,double Current)
        {
            double Time = 0;
            if (Curve.Count > 0)
            {
                // Starting lastPoint at the first point lets the first pass recognise that point
                // through p == lastPoint.
                CurvePoint lastPoint = Curve[0];
                foreach (CurvePoint p in Curve)
                {
                    if (p.X >= Current)
                    {
                        // Below the first point the current is under the band, so there is no trip
                        // time, and there is nothing to interpolate from.
                        if (p == lastPoint)
                        {
                            if (p.X == Current)
                                Time = p.Y;
                            break;
                        }
                        // Reached only when lastPoint.X < Current <= p.X. So pX is above lastX,
                        // the fraction lies in (0, 1] and the division never divides by zero.
                        double logPointX = Math.Log10(Current);
                        double lastX = Math.Log10(lastPoint.X);
                        double lastY = Math.Log10(lastPoint.Y);
                        double pX = Math.Log10(p.X);
                        double pY = Math.Log10(p.Y);
                        // The fraction of the way from lastPoint to p in log X.
                        double fraction = (logPointX - lastX) / (pX - lastX);

                        // interpolate linearly on the log-log scale
                        double logY = lastY + (pY - lastY) * fraction;
                        // time = 10^logY

                        Time = Math.Pow(10, logY);
                        break;
                    }
                    // Only points below Current become lastPoint, so the pair used for
                    // interpolation brackets Current.
                    lastPoint = p;
                }
            }
            return Time;
        }

        /// <summary>
        /// Adds to g.EasyTccPhase and g.EasyTccGround without clearing them first.
        /// </summary>
        public static void ReadTccXML(string filename)
        {
            XmlDocument xmlDoc = new XmlDocument();
            using (XmlReader reader = XmlReader.Create(filename))
            {
                xmlDoc.Load(reader); // Load the file.
                // The walk starts at the root with an empty path, so a child's path reads like
                // "/root/child". Ground points are told apart by that path.
                CheckNodeForCurvePoints(xmlDoc.DocumentElement, "");
            }
        }
        /// <summary>
        /// Returns the text between the first '&gt;' and the first "&lt;/" of an element's
        /// serialized XML. Example: "&lt;LTPU&gt;0.8&lt;/LTPU&gt;" gives "0.8".
        /// </summary>
        private static string StripXmlTag(string value)
        {
            int pS = value.IndexOf(">") + 1;
            int pE = value.IndexOf("</");
            return value.Substring(pS, pE - pS);
        }
        /// <summary>
        /// Strips the tag, passes the text through g.StripUntilNonNum, then parses with the
        /// invariant culture so a dot is the decimal separator in any locale. Text that fails to
        /// parse gives 0.
        /// </summary>
        private static double ParseXmlDouble(string Str)
        {
            double value = 0;
            Str = StripXmlTag(Str);
            Str = g.StripUntilNonNum(Str);
            double.TryParse(Str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
            return value;
        }
        /// <summary>
        /// Validates the settings, derives the extra curves and marks the curve as not imported.
        /// RunScriptAndMakeCurve calls it whether or not the script succeeded.
        /// </summary>
        public static void PrepareCurve()
        {
            g.Data.ValidateMultiple();
            g.Data.BreakerInfo.CreateDerivedCurves();
            g.Data.BreakerInfo.IsImportedCurve = false;
        }
        /// <summary>
        /// NaN stands for a tolerance the script left unset and is replaced by Default.
        /// SetMainAppUsingParams passes the long-time tolerance as Default, so StMaxPuTol NaN with
        /// LtMaxPuTol 0.1 yields 0.1. Any other value, 0 included, is kept.
        /// </summary>
        private static double PuTolerance(double d,double Default)
        {
            if (!double.IsNaN(d))
            { return d; }
            return Default;
        }

        /// <summary>
        /// Visits the tree depth first. The TCC check runs before the children, but every other
        /// match runs after them, so a parent's own fields are set once its subtree is done. Path
        /// holds the names of the node's ancestors, not its own name. Names must match exactly,
        /// including case, and a non-text node that matches nothing is only logged.
        /// </summary>
        private static void CheckNodeForCurvePoints(XmlNode node, string Path)
        {
            if (node.Name == "TCC")
            {
                // this is a SPICS curve file get the second part of the curve then set the SPI value accordingly.
                string SearchString = "GF Delay I²t = ";
                // Searches the whole serialized TCC element, so the first match anywhere inside it
                // counts. The two characters after the marker decide the ground I²t: "In" gives 2
                // and anything else gives 0. No match leaves GroundI2t_In as it was.
                int Pos = node.OuterXml.IndexOf(SearchString);
                if (Pos >= 0)
                {
                    string S = node.OuterXml.Substring(Pos + SearchString.Length);
                    Import.GroundI2t_In = S.Substring(0, 2) == "In" ? 2 : 0;
                }
            }

            string NewPath = Path + "/" + node.Name;
            foreach (XmlNode n in node)
            {
                CheckNodeForCurvePoints(n, NewPath);
            }
            if (node.Name != "#text")
            {
                // Every non-text node is logged with its full outer XML, so the root's entry holds
                // the whole document.
                Logger.Log("Node Name=" + node.Name + "     " + node.OuterXml);
            }
            if (node.Name == "FrameSize")
            {
                Import.FrameSize = ParseXmlDouble(node.OuterXml).ToString();
            }
            if (node.Name == "Manufacturer")
            {
                Import.Manufacturer = StripXmlTag(node.OuterXml);
            }
            if (node.Name == "Type")
            {
                Import.Model = StripXmlTag(node.OuterXml);
            }
            if (node.Name == "TripTapPlug")
            {
                Import.SensorRating = ParseXmlDouble(node.OuterXml);
            }
            if (node.Name == "LTPU")
            {
                Import.LtPickup = ParseXmlDouble(node.OuterXml);
            }
            if (node.Name == "LTDB")
            {
                // LtCurve, StCurve, GfCurve and FrameSize hold the parsed number turned back into
                // text in the current culture, so text that does not parse is stored as "0".
                Import.LtCurve = ParseXmlDouble(node.OuterXml).ToString();
            }
            if (node.Name == "STPU")
            {
                Import.StPickup = ParseXmlDouble(node.OuterXml);
            }
            if (node.Name == "DescriptionSTDB")
            {
                Import.StCurve = ParseXmlDouble(node.OuterXml).ToString();
            }
            if (node.Name == "DescriptionGDB")
            {
                Import.GfCurve = ParseXmlDouble(node.OuterXml).ToString();
            }
            if (node.Name == "DescriptionGPU")
            {
                // DescriptionGPU is kept as raw text rather than parsed, so a ground pickup that
                // is not a number is kept as written.
                Import.GfPickup = StripXmlTag(node.OuterXml);
            }
            if (node.Name == "DescriptionINST")
            {
                Import.InstPickup = ParseXmlDouble(node.OuterXml);
            }
            if (node.Name == "I2T")
            {
                string str = StripXmlTag(node.OuterXml);
                // Only the exact lower-case text "yes" selects 2. Anything else, including "Yes",
                // gives 0.
                Import.I2t_In = (str == "yes") ? 2 : 0;
            }
            if (node.Name == "Point")
            {
                string xStr;
                string yStr;
                // Attribute form: <Point x="1.5" y="20" /> splits on '=' into three parts, and
                // removing the quotes and the " y" and " />" endings leaves "1.5" and "20". Any
                // other split count, such as child elements <x> and <y>, is read through
                // SelectSingleNode.
                string[] Parts = node.OuterXml.Split('=');
                if (Parts.Length == 3)
                {
                    xStr = Parts[1].Replace("\"", "");
                    xStr = xStr.Replace(" y", "");
                    yStr = Parts[2].Replace("\"", "");
                    yStr = yStr.Replace(" />", "");
                }
                else
                {
                    xStr = node.SelectSingleNode("x").InnerText;
                    yStr = node.SelectSingleNode("y").InnerText;
                }
                double x = mg.DoubleTryParse(xStr);
                double y = mg.DoubleTryParse(yStr);
                Logger.Log("      " + x.ToString("F2") + "," + y.ToString("F2") + "   " + Path);
                // Path includes every ancestor, so a Point anywhere below a node whose name
                // contains "CurvePointsGF" is a ground point. All other points are phase points.
                if (Path.Contains("CurvePointsGF"))
                {
                    g.EasyTccGround.Add(new CurvePoint(x, y));
                }
                else
                {
                    g.EasyTccPhase.Add(new CurvePoint(x, y));
                }
            }
        }

        // VbScript defs
        public static object GetScriptObject()
        {
            Type type = Type.GetTypeFromCLSID(Guid.Parse("0E59F1D5-1FBE-11D0-8FF2-00A0D10038BC"));
            dynamic vbs = Activator.CreateInstance(type, false);
            vbs.Language = "vbscript";
            return vbs;
        }

        /// <summary>
        /// Loads the curve for the current breaker according to its source. It returns false only
        /// when a script file exists but yields an empty script, or when the script run fails. The
        /// generic breaker and the library source return true at once and skip UpdatePickupModes
        /// and the tag update. A missing script file, or any other source, skips the script but
        /// still reaches them.
        /// </summary>
        public static bool LoadCurve()
        {
            if (g.Data.BreakerInfo.Name == Resources.GenericBreaker)
            { return true; }
            bool RetVal = true;
            if (g.Data.BreakerInfo.BreakerSource == SourceEnum.LIBRARY)
            {
                Logger.Log("Loading Curve from library, should not connect to database");
                return true;
            }
            else
            {
                if (g.Data.BreakerInfo.BreakerSource == SourceEnum.SCRIPT)
                {
                    if (File.Exists(g.Data.BreakerInfo.CurveFile))
                    {
                        // The lines are joined with "\n" both to store the script and to run it.
                        List<string> CurveLines = CurveFileList.ReadSrcLines(g.Data.BreakerInfo.CurveFile);
                        string CurveScript = string.Join("\n", CurveLines);
                        if (!string.IsNullOrEmpty(CurveScript))
                        {
                            g.Data.BreakerInfo.CurveScript = CurveScript;
                            RetVal = RunScriptAndMakeCurve(CurveScript);
                            // peek into the script to get the notes
                            int i1 = CurveLines.FindIndex(item => item.Contains("UserNotes"));
                            int i2 = CurveLines.FindIndex(item => item.Contains("EndUserNotes"));
                            g.Data.BreakerInfo.m_Notes = "";
                            if (i2 > i1 + 1)
                            {
                                List<string> TmpNotes = CurveLines.GetRange(i1 + 1, i2 - i1 - 1);
                                TmpNotes = TmpNotes.Select(s => s.Length > 1 ? s.Substring(1) : string.Empty).ToList();
                                g.Data.BreakerInfo.m_Notes = string.Join("\n", TmpNotes);
                            }
                        }
                        else
                        {
                            RetVal = false;
                        }
                    }
                }
            }
            // Runs for every source that gets past the early returns, a failed script included, so
            // pickup modes and point tags follow whatever curves are now set.
            g.UpdatePickupModes();
            g.Data.BreakerInfo.UpdateCurvePointsTags();
            return RetVal;
        }

        /// <summary>
        /// Copies each point into a new list of this app's CurvePoint and skips null entries, so
        /// the result can be shorter than the input.
        /// </summary>
        static List<CurvePoint> ConvertPointsFromPelneRix(List<PelneRix.CurvePoint> CurveList)
        {
            List<CurvePoint> LocalCurveList = new List<CurvePoint>();

            foreach (PelneRix.CurvePoint p in CurveList)
            {
                if (p != null)
                {
                    LocalCurveList.Add(new CurvePoint(p.x, p.y));
                }
            }
            return LocalCurveList;
        }

        /// <summary>
        /// Hands the current element and breaker settings to the interpreter. LtSlope is the
        /// long-time I2t setting negated, SensorRating and PlugRating both take TapOrPlugRating,
        /// and a ground rating of 0 falls back to the phase rating.
        /// </summary>
        private static void SetParamsUsingMainApp(ref PelneRix.PowerDBCurveInfo CurveParams)
        {
            CurveParams.LT_PU = g.LongTimeElement.dPickupFactor;
            CurveParams.LTBand = g.LongTimeElement.m_Band;
            CurveParams.ST_PU = g.ShortTimeElement.dPickupFactor;
            CurveParams.STBand = g.ShortTimeElement.m_Band;
            CurveParams.INST_PU = g.InstElement.dPickupFactor;
            CurveParams.GND_PU = g.GroundElement.PickupFactorStr;
            CurveParams.GNDBand = g.GroundElement.m_Band;
            CurveParams.I2T = g.ShortTimeElement.m_I2t;
            CurveParams.GndI2T = g.GroundElement.m_I2t;
            CurveParams.LtSlope = g.LongTimeElement.m_I2t * -1;
            CurveParams.SensorRating = g.Data.BreakerInfo.TapOrPlugRating;
            CurveParams.GroundSensorRating = g.Data.BreakerInfo.GroundTapOrPlugRating;
            if (CurveParams.GroundSensorRating == 0)
            {
                CurveParams.GroundSensorRating = g.Data.BreakerInfo.TapOrPlugRating;
            }
            CurveParams.PlugRating = g.Data.BreakerInfo.TapOrPlugRating;
            CurveParams.FrameSize = g.Data.BreakerInfo.FrameSize;
        }
        /// <summary>
        /// Applies what the script reported back. The option lists come first, through ParseParm,
        /// which can also fill an empty setting from a script default. Then come entry permissions,
        /// labels, test visibility, pickup modes, tolerances and breaker identity. Values the user
        /// has marked as overridden, such as the long-time test row, ground sensor use and neutral
        /// tests, are left alone.
        /// </summary>
        private static void SetMainAppUsingParams(ref VbScriptParams vbsParams)
        {
            ParseParm(ELEMENTS.LONG_TIME, vbsParams.LtCurveOptions, IsPickup: false);
            ParseParm(ELEMENTS.LONG_TIME, vbsParams.LtPickupOptions, IsPickup: true);
            ParseParm(ELEMENTS.SHORT_TIME, vbsParams.StCurveOptions, IsPickup: false);
            ParseParm(ELEMENTS.SHORT_TIME, vbsParams.StPickupOptions, IsPickup: true);
            ParseParm(ELEMENTS.INSTANT, vbsParams.InstOptions, IsPickup: true);
            ParseParm(ELEMENTS.GROUND_FAULT, vbsParams.GroundCurveOptions, IsPickup: false);
            ParseParm(ELEMENTS.GROUND_FAULT, vbsParams.GroundPickupOptions, IsPickup: true);

            g.Data.BreakerInfo.AllowPickupEntry = vbsParams.AllowPickupEntry;
            g.Data.BreakerInfo.AllowDelayEntry = vbsParams.AllowDelayEntry;

            g.LongTimeElement.m_bAllowDelayEntry = vbsParams.AllowLtDelayEntry;
            g.ShortTimeElement.m_bAllowDelayEntry = vbsParams.AllowStDelayEntry;
            g.GroundElement.m_bAllowDelayEntry = vbsParams.AllowGndDelayEntry;
            g.LongTimeElement.m_bAllowPickupEntry = vbsParams.AllowLtPickupEntry;
            g.ShortTimeElement.m_bAllowPickupEntry = vbsParams.AllowStPickupEntry;
            g.GroundElement.m_bAllowPickupEntry = vbsParams.AllowGndPickupEntry;
            g.Data.BreakerInfo.IsInstPuMultOfLt = vbsParams.IsInstPuMultOfLt;
            g.Data.BreakerInfo.IsShortTimePuMultOfLt = vbsParams.IsShortTimePuMultOfLt;
            g.Data.m_AlternateSettings.CopyCommon();
            g.PickupFactorLabel = vbsParams.PickupLabel;
            g.Data.BreakerInfo.BandLabel = g.Translate(vbsParams.CurveLabel);
            // The sensor label starts as the resource text. SensorRatingLbl replaces it, and
            // FrameSizeLabel, applied later, replaces it again, so a frame label wins when both
            // are given. An empty script label keeps the earlier text.
            g.Data.BreakerInfo.SensorOrFrameLbl = Resources.SensorRating;
            if (vbsParams.SensorRatingLbl != "")
            { g.Data.BreakerInfo.SensorOrFrameLbl = g.Translate(vbsParams.SensorRatingLbl); }
            g.Data.BreakerInfo.GroundSensorOrFrameLbl = "";
            if(vbsParams.GroundSensorRatingLbl != "")
            { g.Data.BreakerInfo.GroundSensorOrFrameLbl = g.Translate(vbsParams.GroundSensorRatingLbl); }
            g.Data.BreakerInfo.PlugRatingLbl = Resources.PlugRating;
            if (vbsParams.PlugRatingLabel != "")
            { g.Data.BreakerInfo.PlugRatingLbl = g.Translate(vbsParams.PlugRatingLabel); }
            if (vbsParams.FrameSizeLabel != "")
            { g.Data.BreakerInfo.SensorOrFrameLbl = g.Translate(vbsParams.FrameSizeLabel); }
            // PlugRatingLabel sets both the plug rating label and the tap-or-plug label.
            g.Data.BreakerInfo.TapOrPlugLbl = Resources.Tap;
            if (vbsParams.PlugRatingLabel != "")
            { g.Data.BreakerInfo.TapOrPlugLbl = g.Translate(vbsParams.PlugRatingLabel); }
            g.Data.BreakerInfo.I2tOptions = vbsParams.I2tOptions;
            g.Data.BreakerInfo.I2tOptions = vbsParams.I2tOptions;
            g.Data.BreakerInfo.GndI2tOptions = vbsParams.GndI2tOptions;
            g.Data.BreakerInfo.LtInTOptions = vbsParams.LtInTOptions;
            g.Data.BreakerInfo.IsCurveCurrent = vbsParams.IsAmpCurve;
            g.Data.BreakerInfo.IsGroundCurveCurrent = vbsParams.IsGndAmpCurve;

            // The first long-time record. Its row visibility follows HasLtPickupTest unless
            // OverRideRowVisible is set.
            TestRecord lt_10x = g.LongTimeElement.Records[0];
            if (!lt_10x.OverRideRowVisible)
            {
                lt_10x.RowVisible = (vbsParams.HasLtPickupTest == true) ? Visibility.Visible : Visibility.Collapsed;
            }
            if (!g.Data.BreakerInfo.m_bOverRideUseGroundSensor)
            {
                g.Data.BreakerInfo.UseGroundSensor = vbsParams.HasGroundSensor;
            }
            if (!g.Data.BreakerInfo.m_bOverRideHasNeutral)
            {
                g.Data.BreakerInfo.m_bHasNeutral = vbsParams.HasNeutralTests;
            }
            g.Data.BreakerInfo.PlugRatingEnabled = vbsParams.PlugRatingEnabled;
            g.Data.BreakerInfo.IsFrameUsedAsMult = vbsParams.FrameAsMultEnabled;

            g.LongTimeElement.m_ePickupMode = g.GetPickupModeFromStr(vbsParams.LtPickupMode);
            g.ShortTimeElement.m_ePickupMode = g.GetPickupModeFromStr(vbsParams.StPickupMode);
            g.InstElement.m_ePickupMode = g.GetPickupModeFromStr(vbsParams.InstPickupMode);
            g.GroundElement.m_ePickupMode = g.GetPickupModeFromStr(vbsParams.GndPickupMode);

            // Long-time tolerances are copied as given, NaN included. The other elements fall back
            // to them through PuTolerance.
            g.LongTimeElement.MaxPuTol = vbsParams.LtMaxPuTol;
            g.LongTimeElement.MinPuTol = vbsParams.LtMinPuTol;
            g.ShortTimeElement.MaxPuTol = PuTolerance(vbsParams.StMaxPuTol,vbsParams.LtMaxPuTol);
            g.ShortTimeElement.MinPuTol = PuTolerance(vbsParams.StMinPuTol, vbsParams.LtMinPuTol);
            g.InstElement.MaxPuTol = PuTolerance(vbsParams.InstMaxPuTol, vbsParams.LtMaxPuTol);
            g.InstElement.MinPuTol = PuTolerance(vbsParams.InstMinPuTol, vbsParams.LtMinPuTol);
            g.GroundElement.MaxPuTol = PuTolerance(vbsParams.GndMaxPuTol, vbsParams.LtMaxPuTol);
            g.GroundElement.MinPuTol = PuTolerance(vbsParams.GndMinPuTol, vbsParams.LtMinPuTol);
            // Identity comes from the script only when no manufacturer is set, so an identity
            // already present is kept.
            if (g.Data.BreakerInfo.Manufacturer == "")
            {
                g.Data.BreakerInfo.Manufacturer = vbsParams.Manufacturer;
                g.Data.BreakerInfo.Family = vbsParams.Family;
                g.Data.BreakerInfo.Model = vbsParams.Model;
            }
            g.Data.BreakerInfo.TripUnit = vbsParams.TripUnit;
            g.Data.BreakerInfo.CurveName = vbsParams.CurveName;
            g.Data.BreakerInfo.BreakerType = vbsParams.IsAirFrame ? BreakerInfoClass.TypeEnum.AIR_FRAME : BreakerInfoClass.TypeEnum.MOLDED_CASE;
        }

        /// <summary>
        /// Runs the script in a fixed order: Init, send the settings, RunGetSettings, apply the
        /// returned parameters, send the settings again so that defaults chosen by ParseParm reach
        /// the interpreter, then build the curves. A failing step skips the script steps after it,
        /// and the interpreter's error lines are shown through g.Message.
        /// </summary>
        private static bool MakeCurveUsingPelneRix(string CurveScript)
        {
            PelneRix.CurveInterpreter Eval = new PelneRix.CurveInterpreter();
            PelneRix.PowerDBCurveInfo CurveParams = new PelneRix.PowerDBCurveInfo();

            bool OK = true;

            if ((Eval != null) && (CurveParams != null))
            {
                OK = Eval.Init(CurveScript);
                if (OK)
                {
                    SetParamsUsingMainApp(ref CurveParams);
                    Eval.LoadSettingsFromInfo(CurveParams);
                    OK = Eval.RunGetSettings();
                    if (OK)
                    {
                        VbScriptParams ScriptParams = Eval.GetVbScriptParams();

                        // LogLines is emptied before the settings are applied. Whatever it holds
                        // after the curve runs is logged one line at a time.
                        ScriptParams.LogLines = "";
                        SetMainAppUsingParams(ref ScriptParams);
                        SetParamsUsingMainApp(ref CurveParams);
                        Eval.LoadSettingsFromInfo(CurveParams);

                        // The same two lists go to the phase run and then to the ground run. The
                        // phase points are copied out before the ground run reuses them.
                        List<PelneRix.CurvePoint> Min = new List<PelneRix.CurvePoint>();
                        List<PelneRix.CurvePoint> Max = new List<PelneRix.CurvePoint>();

                        OK = Eval.RunPhaseCurve(Min, Max);

                        if (OK)
                        {
                            g.Data.BreakerInfo.MinCurve = ConvertPointsFromPelneRix(Min);
                            g.Data.BreakerInfo.MaxCurve = ConvertPointsFromPelneRix(Max);
                        }

                        // The ground curve is built only when the phase run succeeded and the
                        // ground pickup is not the off value; otherwise both ground bands are
                        // emptied. The ground bands are taken from the lists even when
                        // RunGroundCurve returns false.
                        if (OK && g.GroundElement.PickupFactorStr != g.OffStr)
                        {
                            OK = Eval.RunGroundCurve(Min, Max);
                            g.Data.BreakerInfo.MinGndCurve = ConvertPointsFromPelneRix(Min);
                            g.Data.BreakerInfo.MaxGndCurve = ConvertPointsFromPelneRix(Max);
                        }
                        else
                        {
                            g.Data.BreakerInfo.MinGndCurve.Clear();
                            g.Data.BreakerInfo.MaxGndCurve.Clear();
                        }
                        if (ScriptParams.LogLines != "")
                        {
                            string[] LogLines = ScriptParams.LogLines.Split('\n');
                            foreach (string s in LogLines)
                            {
                                Logger.Log(s);
                            }
                        }
                    }
                }
                if (!OK)
                {
                    g.Message(Eval.GetErrorLines(), false);
                }
            }
            return OK;
        }
        /// <summary>
        /// Builds the curve from the script and then calls PrepareCurve even when building failed,
        /// so the flags and derived curves are refreshed. With LogCurvePointsToFile set, all four
        /// bands are logged.
        /// </summary>
        public static bool RunScriptAndMakeCurve(string CurveScript)
        {
            bool OK = MakeCurveUsingPelneRix(CurveScript);
            PrepareCurve();
            if (g.Settings.LogCurvePointsToFile)
            {
                BreakerInfoClass localInfo = g.Data.BreakerInfo;
                LogCurve(localInfo.MinCurve, "Min Phase");
                LogCurve(localInfo.MaxCurve, "Max Phase");
                LogCurve(localInfo.MinGndCurve, "Min Ground");
                LogCurve(localInfo.MaxGndCurve, "Max Ground");
            }
            return OK;
        }
        /// <summary>
        /// Logs a header, then one line per point with its index and X and Y to two decimals,
        /// padded by the spaces written into the format.
        /// </summary>
        public static void LogCurve(List<CurvePoint> curve,string Type)
        {
            int Count = 0;
            Logger.Log("Logging curve " + Type);
            foreach (CurvePoint p in curve)
            {
                Logger.Log("  " + Count.ToString() + ") " + p.X.ToString("      0.00") + "," + p.Y.ToString("      0.00"));
                Count++;
            }
        }

        /// <summary>
        /// Parse a string of comma separated options of the form "min:0.25,max:4.0,step:0.25,decimals:2"
        /// also allows you to have a parameter like this "values:0.1,0.15,0.2,0.25,0.3,0.35,0.4,0.45,0.5,0.55"
        /// In either case the comma delimits the list elements but the parameter name determines the stucture.
        /// </summary>
        /// <param name="elementEnum"></param>
        /// <param name="str"></param>
        /// <param name="IsPickup"></param>
        public static void ParseParm(ELEMENTS elementEnum, string str, bool IsPickup)
        {
            // A null option string leaves the element's setting and list unchanged.
            if (str == null)
            {
                return;
            }

            // The element is looked up by the enum's integer value.
            TestElement lElement = g.Data.TimingPuTests[(int)elementEnum];

            // Lowering the case makes option names case-insensitive. It also lowers the values,
            // the default and every entry of a values list.
            str = str.ToLower();
            string[] sOptions = str.Split(',');
            string Decimals = "";
            List<string> ValuesList = new List<string>();
            double MinValue = 0;
            double MaxValue = 0;
            double StepSize = 0; ;
            string Default = "";
            string Setting = IsPickup ? lElement.m_PickupFactor : lElement.m_Band;
            foreach (string s in sOptions)
            {
                string[] StrVal = s.Split(':');
                // Only items with exactly one colon count. In "values:0.1,0.2" the first item has
                // the name "values", which matches nothing here, and the rest have no colon; the
                // values list is read further down.
                if (StrVal.Length == 2)
                {
                    string TrimmedName = StrVal[0].Trim();
                    double Val = 0;
                    // Parsed with the invariant culture. A number that fails to parse leaves Val
                    // at 0.
                    Double.TryParse(StrVal[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out Val);
                    if (TrimmedName == "min")
                    {
                        MinValue = Val;
                    }
                    if (TrimmedName == "max")
                    {
                        MaxValue = Val;
                    }
                    if (TrimmedName == "step")
                    {
                        StepSize = Val;
                    }
                    if (TrimmedName == "decimals")
                    {
                        Decimals = StrVal[1];    // don't trim this one 1.5 is a different thing than 1.50
                    }
                    if (TrimmedName == "default")
                    {
                        Default = StrVal[1];    
                    }
                }
            }
            // List mode is chosen when min and max are both 0 or absent. Everything after the
            // first "values:" then becomes the list, split on commas and not trimmed, including
            // any options written after it; "values:0.1, 0.2" gives "0.1" and " 0.2". Without
            // "values:" the list stays empty.
            if (MinValue == MaxValue && MinValue == 0)
            {
                int i = str.IndexOf("values:");
                if (i >= 0)
                {
                    i += 7;
                    ValuesList = str.Substring(i).Split(',').ToList();
                }
            }
            else
            {
                // Without a decimals option, decimals come from the fractional part of the step. 0
                // gives "0", under 0.1 gives "2", otherwise "1". Example: min 1, max 3, step 0.5
                // gives 1.0, 1.5, 2.0, 2.5, 3.0.
                double Frac = StepSize - (int)StepSize;
                if (Decimals == "")
                {
                    if (Frac == 0)
                    {
                        Decimals = "0";
                    }
                    else
                    {
                        if (Frac < 0.1)
                        {
                            Decimals = "2";
                        }
                        else
                        {
                            Decimals = "1";
                        }
                    }
                }
                // With a step, values run upward from min while below max. FloatApproxEqual stops
                // the loop when the running sum lands within 1e-7 of max, so max is not listed
                // twice. Example: min 2, max 5, step 1 lists 2, 3 and 4 in the loop, and 5 is
                // appended after it. A step of 0 lists only max.
                if (StepSize != 0)
                {
                    double Curr = MinValue;
                    while (Curr < MaxValue && !FloatApproxEqual(Curr,MaxValue))
                    {
                        ValuesList.Add(Curr.ToString("F" + Decimals));
                        Curr += StepSize;
                    }
                }
                // Max is always the last entry, even when the steps do not reach it exactly.
                ValuesList.Add(MaxValue.ToString("F" + Decimals));
            }
            // A blank or "0" setting takes the script's default, which may itself be empty.
            if (string.IsNullOrWhiteSpace(Setting) || Setting == "0")
            { Setting = Default; }

            if (IsPickup)
            {
                lElement.m_PickupFactor = Setting;
                lElement.m_PickupFactorList = ValuesList;
            }
            else
            {
                // Band lists are also passed through TranslateBandList; pickup lists are not.
                lElement.m_Band = Setting;
                lElement.m_BandList = ValuesList;
                lElement.TranslateBandList();
            }
        }
        /// <summary>
        /// Reads the stored curve folder, with C:\ as the fallback passed to the registry read.
        /// </summary>
        public static string GetCurveDir()
        {
            return g.RegistryReadStr(RegKey.CURVE_DIR, @"C:\");
        }
        /// <summary>
        /// Stores the folder part of fileName, not the file itself.
        /// </summary>
        public static void SetCurveDir(string fileName)
        {
            g.RegistryWriteStr(RegKey.CURVE_DIR, new FileInfo(fileName).DirectoryName);
        }
        /// <summary>
        /// Lets the user pick a .vb curve file and returns true only when one is chosen. The choice
        /// is stored as the breaker's curve file and in the registry, along with its folder.
        /// Nothing is loaded here.
        /// </summary>
        public static bool GetCurveFileName()
        {
            bool RetVal = false;
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = Resources.OpenTitle;
            openFileDialog.DefaultExt = "vb";
            openFileDialog.Filter = "SPI Curve Files (*.vb)|*.vb";
            Logger.Log("before get curve dir");
            openFileDialog.InitialDirectory = GetCurveDir();
            Logger.Log("before get file info ");
            if (!string.IsNullOrWhiteSpace(g.Data.BreakerInfo.CurveFile))
            {
                try
                {
                    // Only the name part is preselected; the folder comes from the stored curve
                    // folder. A path that FileInfo rejects is logged, and the dialog opens without
                    // a preselected name.
                    openFileDialog.FileName = new FileInfo(g.Data.BreakerInfo.CurveFile).Name;
                }
                catch (Exception e)
                {
                    Logger.Log("Exception while checking for file name", e);
                }
            }
            Logger.Log("before show dialog ");
            bool? ran = false;
            try
            {
                ran = openFileDialog.ShowDialog();
            }
            catch (Win32Exception )
            {
                // If showing the dialog raises Win32Exception, it is shown once more starting in
                // C:\. An exception from that second attempt is not caught.
                openFileDialog.InitialDirectory = @"C:\";
                ran = openFileDialog.ShowDialog();
            }

            if ((ran).Value)
            {
                RetVal = true;
                g.Data.BreakerInfo.CurveFile = openFileDialog.FileName;
                g.RegistryWriteStr(RegKey.CURVE_FILE, g.Data.BreakerInfo.CurveFile);
                CurveHelper.SetCurveDir(g.Data.BreakerInfo.CurveFile);
            }
            return RetVal;
        }
        #endregion

        /// <summary>
        /// Uses an absolute tolerance of 1e-7, whatever the size of the numbers.
        /// </summary>
        private static bool FloatApproxEqual(double LeftOperand,double RightOperand)
        {
            double Difference = Math.Abs(RightOperand - LeftOperand);
            return (Difference < 0.0000001);
        }
    }
}
