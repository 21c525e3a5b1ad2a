using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using PelneRix;
using Spi4000App.Properties;

namespace Spi4000App
{
    /// <summary>
    /// The program's globals. Static fields are set in the order they are written: the tag map
    /// first, because every TagMapRecord joins it when made; then the instrument interface, whose
    /// line frequency the unit lists read; then the data model with its elements, the settings and
    /// the manual view model, which writes the active element's parameters. No WPF object is made
    /// here, so the data classes can be used without a window.
    /// </summary>
    public static partial class g
    {
        public static TagMapCollection m_TagMap = new TagMapCollection();

        public const int NUM_PHASES = 4;        // A, B, C and N
        public const int NUM_RANGES = 4;        // the MeterRanges
        public const int NUM_TEMP_SENSORS = 3;
        public static int NUM_TAPS = 24;        // 32 when the instrument runs on 240 V
        public const float ZERO_FLOAT_CUTOFF = 0.0001f;

        /// <summary>
        /// Unit lists (see UnitListClass) of values kept in cycles and in milliseconds.
        /// </summary>
        public const string CycleBasedUnits = "cy:1/ms/s";
        public const string MsBasedUnits = "ms:1/s/cy|10:10000";

        /// <summary>
        /// The pickup text that switches an element off (TestElement.m_PickupFactor).
        /// </summary>
        public const string OffStr = "Off";
        public const string UnsetSn = "Unset";

        /// <summary>
        /// The screen on which the icon bar shows Reconnect instead of Home.
        /// </summary>
        public const SCREENS IconBar_Username = SCREENS.HOME_SCREEN;

        public static DateTime StartTime = DateTime.Now;
        public static string Version = typeof(g).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "";

        public static SpiInterface spiInterface = new SpiInterface();
        public static ELEMENTS ActiveElement = ELEMENTS.MANUAL;
        public static SpiModel Data = new SpiModel();
        public static SettingsClass Settings = new SettingsClass();
        public static ManualViewModel manualViewModel = new ManualViewModel();
        public static HardwareViewModel hardwareViewModel = new HardwareViewModel();
        public static TempLookupCollection m_TempLookup = new TempLookupCollection();
        public static CompanyInfo CompanyInfoPending = new CompanyInfo();

        public static SpiMainWindow Main;
        public static CurveFileList m_CurveFileList;
        public static CurveLibraryLoader curveLoader;
        public static FirmwareUpdating.FirmwareUpdatingEntryPoint firmwareUpdate;
        /// <summary>
        /// The report screen (a reportControl sets itself here), which File > Print prints.
        /// </summary>
        public static System.Windows.Controls.UserControl ReportsViewReference;
        public static object ActiveScreenViewModel;
        public static TestRecord ActiveTestRecord;

        public static List<CurvePoint> EasyTccPhase = new List<CurvePoint>();
        public static List<CurvePoint> EasyTccGround = new List<CurvePoint>();

        public static List<string> DeviceFilterList = new List<string> { "SPI4000" };

        public static volatile bool bIsRunning;
        public static volatile bool bAbort;
        public static volatile bool IsSim;
        public static ActiveTestMode activeTestMode;
        public static bool bShowIconBar = true;
        public static bool bDirtyCurve;
        public static bool m_bMultipleMoldedCaseEnabled;
        public static bool m_bStartPdbInterface;
        public static bool m_bStartAltPdbInterface;
        public static bool m_bDatabaseOk;
        public static string LastPdbXmlFile = "";
        public static string LastPdbXmlDir = "";
        public static string PickupFactorLabel = "";

        public static SCREENS ActiveScreen { get; private set; } = SCREENS.HOME_SCREEN;

        #region data

        public static TestElement ActiveElementObj
        {
            get { return Data.TimingPuTests[(int)ActiveElement]; }
        }
        public static TestElement LongTimeElement
        {
            get { return Data.TimingPuTests[(int)ELEMENTS.LONG_TIME]; }
        }
        public static TestElement ShortTimeElement
        {
            get { return Data.TimingPuTests[(int)ELEMENTS.SHORT_TIME]; }
        }
        public static TestElement InstElement
        {
            get { return Data.TimingPuTests[(int)ELEMENTS.INSTANT]; }
        }
        public static TestElement GroundElement
        {
            get { return Data.TimingPuTests[(int)ELEMENTS.GROUND_FAULT]; }
        }
        /// <summary>
        /// The four elements that have trip curves.
        /// </summary>
        public static IEnumerable<TestElement> Elements
        {
            get { return new[] { LongTimeElement, ShortTimeElement, InstElement, GroundElement }; }
        }
        public static BreakerInfoClass BreakerInfo
        {
            get { return Data.BreakerInfo; }
        }

        public static bool IsGeneric()
        {
            return Data.BreakerInfo.BreakerSource == SourceEnum.GENERIC;
        }

        /// <summary>
        /// True when any of the four curve elements holds a result.
        /// </summary>
        public static bool m_bHasNormalResults
        {
            get { return Elements.Any(e => !e.IsEmpty()); }
        }

        public static Visibility GroundFaultVisible
        {
            get { return GroundElement.IsEnabled() ? Visibility.Visible : Visibility.Hidden; }
        }

        /// <summary>
        /// True while the report screen is shown, which includes printing it.
        /// </summary>
        public static bool InReport
        {
            get { return ActiveScreen == SCREENS.REPORT; }
        }

        /// <summary>
        /// App.AppDataPath, unless another folder is set (as the tests do: App is a WPF type).
        /// </summary>
        public static string ProgramData
        {
            get { return m_ProgramData ?? AppDataPath(); }
            set { m_ProgramData = value; }
        }
        private static string m_ProgramData;
        private static string AppDataPath() { return App.AppDataPath; }
        public static string FirmwareFolder
        {
            get { return Path.Combine(ProgramData, "Firmware"); }
        }
        /// <summary>
        /// The program's log (Logger writes Logs\spilog.txt); curve scripts log there too.
        /// </summary>
        public static string LogFile
        {
            get { return Path.Combine(ProgramData, "Logs", "spilog.txt"); }
        }
        public static string m_AutoSaveFileName
        {
            get { return Path.Combine(ProgramData, "AutoSave.pdbXml"); }
        }

        #endregion

        #region running tests

        /// <summary>
        /// A test loop ends on an abort, a lost connection, a simulated trip or when the
        /// instrument reports trip, done or abort.
        /// </summary>
        public static bool bExit
        {
            get
            {
                SpiInterface.STATE state = spiInterface.State;
                return bAbort || spiInterface.ConnectionLost || spiInterface.bSimBreakerTrip ||
                    state == SpiInterface.STATE.TRIP || state == SpiInterface.STATE.DONE || state == SpiInterface.STATE.ABORT;
            }
        }

        /// <summary>
        /// A test goes on to its next phase (after a find-I that ended done) unless it was
        /// aborted, the breaker tripped or the connection was lost.
        /// </summary>
        public static bool OkToContinue()
        {
            SpiInterface.STATE state = spiInterface.State;
            return !bAbort && !spiInterface.ConnectionLost && !spiInterface.bSimBreakerTrip &&
                state != SpiInterface.STATE.TRIP && state != SpiInterface.STATE.ABORT;
        }

        /// <summary>
        /// True when pulses of parms last fTimingPulseCycles: for a pulse set up on the manual screen,
        /// and for a timing row of the short time, instantaneous or ground element on the timing
        /// screen.
        /// </summary>
        public static bool UseAlternatePulseTime(ControlParms parms)
        {
            if (parms.bUseTimingPulseCycles)
            {
                return true;
            }
            return ActiveScreen == SCREENS.TIMING_SCREEN && !ActiveElementObj.IsLongTime() &&
                ActiveTestRecord != null && ActiveTestRecord.IsTiming;
        }

        /// <summary>
        /// Full-scale current of the simulated output at 100 %.
        /// </summary>
        private const double SimFullScaleAmps = 40000.0;

        /// <summary>
        /// Simulation: the readings follow the active element's output percentage.
        /// </summary>
        public static void UpdateSimCurrent()
        {
            double percent = ActiveElementObj.controlParms.fPercentOutput;
            double amps = percent / 100.0 * SimFullScaleAmps;
            spiInterface.MeasuredCurrent = amps;
            spiInterface.SlidingCurrent = amps;
            spiInterface.LatchMeasuredAC = amps;
            spiInterface.fLastTap = percent / 100.0 * NUM_TAPS;
        }

        /// <summary>
        /// Simulation: sets the active element's output percentage that gives this current.
        /// </summary>
        public static void UpdateSimPercentOut(double requestedCurrent)
        {
            ActiveElementObj.controlParms.fPercentOutput = requestedCurrent / SimFullScaleAmps * 100.0;
        }

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;

        /// <summary>
        /// true keeps the PC and its display awake (during a long continuous output); false lets
        /// them sleep again.
        /// </summary>
        public static void SleepEnableDisable(bool bKeepAwake)
        {
            SetThreadExecutionState(bKeepAwake ? (ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED) : ES_CONTINUOUS);
        }

        public static void Sleep(int ms)
        {
            Thread.Sleep(ms);
        }

        /// <summary>
        /// A text for an instrument error code. Code 13 is a time-out.
        /// </summary>
        public static string ErrorMsg(int code)
        {
            return (code == 13) ? code.ToString() + " (time-out)" : code.ToString();
        }

        /// <summary>
        /// Full scale of a meter range in amps: 40000, 4000, 400 or 40.
        /// </summary>
        public static double OC_MeterRangeMax(MeterRanges range)
        {
            return 40000.0 / Math.Pow(10, (int)range);
        }

        #endregion

        #region navigation

        /// <summary>
        /// Shows a screen. The template selector is set again on every call: a ContentControl picks
        /// a new template only when its content changes, and going from one timing element to
        /// another keeps TIMING_SCREEN.
        /// </summary>
        public static void SetScreen(SCREENS screen)
        {
            ScreenTemplateSelector.ActiveScreen = screen;
            ActiveScreen = screen;
            Main.ScreenControl.ContentTemplateSelector = null;
            Main.ActiveScreen = screen;
            Main.ScreenControl.ContentTemplateSelector = Main.screenTemplateSelector;
            Main.Refresh();
        }

        public static void OnHome() { SetScreen(SCREENS.HOME_SCREEN); }
        public static void OnSettings() { SetScreen(SCREENS.SETTINGS); }
        public static void OnNameplate() { SetScreen(SCREENS.NAMEPLATE); }
        public static void OnResistance() { SetScreen(SCREENS.RESISTANCE); }
        public static void OnBreakerSettings() { SetScreen(SCREENS.BREAKER_SETTINGS); }
        public static void OnMoldedCase() { ShowElement(ELEMENTS.MOLDED_CASE, SCREENS.MOLDED_CASE); }
        public static void OnHardwareTesting() { SetScreen(SCREENS.HW_TESTING); }

        /// <summary>
        /// Shows the report and lays it out at once, so that File > Print can print
        /// ReportsViewReference right after.
        /// </summary>
        public static void OnViewReport()
        {
            SetScreen(SCREENS.REPORT);
            Main.UpdateLayout();
        }

        public static void OnManual() { ShowElement(ELEMENTS.MANUAL, SCREENS.MANUAL_SCREEN); }
        public static void OnLongTime() { ShowElement(ELEMENTS.LONG_TIME, SCREENS.TIMING_SCREEN); }
        public static void OnShortTime() { ShowElement(ELEMENTS.SHORT_TIME, SCREENS.TIMING_SCREEN); }
        public static void OnInst() { ShowElement(ELEMENTS.INSTANT, SCREENS.TIMING_SCREEN); }
        public static void OnGround() { ShowElement(ELEMENTS.GROUND_FAULT, SCREENS.TIMING_SCREEN); }

        private static void ShowElement(ELEMENTS element, SCREENS screen)
        {
            ActiveElement = element;
            SetScreen(screen);
        }

        public static void ClearFocus()
        {
            Main.ClearFocus();
        }

        #endregion

        #region messages and text

        /// <summary>
        /// Shows a message; with yesNo it asks and returns true for Yes.
        /// </summary>
        public static bool Message(string msg, bool yesNo = false)
        {
            return mg.Message(msg, yesNo);
        }

        public static void Help(string text)
        {
            HelpWindow help = new HelpWindow(Main);
            help.HelpText = text;
            help.ShowDialog();
        }

        /// <summary>
        /// Shows plain text such as a log file.
        /// </summary>
        public static void HelpTxt(string text)
        {
            Help(text);
        }

        /// <summary>
        /// The string resource of this name in the current language, or null when there is none.
        /// </summary>
        public static string ResourceStr(string key)
        {
            return Resources.ResourceManager.GetString(key, Resources.Culture);
        }

        /// <summary>
        /// The text of an enum value: the resource named as the value, or else the name itself.
        /// </summary>
        public static string Str(Enum value)
        {
            return ResourceStr(value.ToString()) ?? value.ToString();
        }

        /// <summary>
        /// Translates a label from a curve script: the resource of that name, or else the label.
        /// </summary>
        public static string Translate(string text)
        {
            return ResourceStr(text) ?? text;
        }

        /// <summary>
        /// Adds every value of current's enum type, in numeric order and under its Str text, so
        /// that RetVal is the chosen value. width is the picker's button width: the window is
        /// made at least that wide.
        /// </summary>
        public static void AddToPicker(Picker p, Enum current, double width)
        {
            p.MinWidth = width;
            foreach (Enum value in Enum.GetValues(current.GetType()))
            {
                p.Items.Add(new PickerItem(Str(value), value));
            }
        }

        /// <summary>
        /// The phase label (A, B, C, N by default) in the style Settings.PhaseLabelMode chooses.
        /// </summary>
        public static string PhaseStr(int phaseNdx)
        {
            string[] labels = new[] { "A", "B", "C", "N" };
            if (Settings.PhaseLabelMode == SettingsClass.PhaseLabelEnum.RST)
            {
                labels = new[] { "R", "S", "T", "N" };
            }
            else if (Settings.PhaseLabelMode == SettingsClass.PhaseLabelEnum.Phase123)
            {
                labels = new[] { "1", "2", "3", "N" };
            }
            return labels[phaseNdx];
        }

        private static string[] m_PuModeLabels;
        private static string[] m_GroundPuModeLabels;

        /// <summary>
        /// Builds the pickup-base labels again from the breaker's sensor, tap and ground sensor
        /// labels, which curve scripts and the settings screen change.
        /// </summary>
        public static void UpdatePickupModes()
        {
            BreakerInfoClass bi = Data.BreakerInfo;
            string ltpu = "x LTPU";
            string gndSensor = "x " + (bi.GroundSensorOrFrameLbl != "" ? bi.GroundSensorOrFrameLbl : Resources.Ground + " " + Resources.Sensor);
            m_PuModeLabels = new[] { "A", "x " + bi.SensorOrFrameLbl, "x " + bi.TapOrPlugLbl, ltpu, gndSensor };
            m_GroundPuModeLabels = new[] { "A", gndSensor, "x " + bi.GroundTapOrPlugLbl, ltpu, gndSensor };
        }

        /// <summary>
        /// The label of a pickup base, such as "x Sensor"; a ground element with its own sensor
        /// gets the ground labels. NONE gives "".
        /// </summary>
        public static string GetPuModeStr(PICKUP_MODE mode, bool isGround = false)
        {
            if (mode == PICKUP_MODE.NONE)
            {
                return "";
            }
            if (m_PuModeLabels == null)
            {
                UpdatePickupModes();
            }
            bool useGround = isGround && Data.BreakerInfo.UseGroundSensor;
            return (useGround ? m_GroundPuModeLabels : m_PuModeLabels)[(int)mode];
        }

        /// <summary>
        /// The pickup mode of a label from GetPuModeStr, or of a mode name such as "X_SENSOR_FRAME"
        /// from a curve script. Anything else gives X_TAP_PLUG, as TestElement reads an unknown mode.
        /// </summary>
        public static PICKUP_MODE GetPickupModeFromStr(string str)
        {
            PICKUP_MODE[] modes = (PICKUP_MODE[])Enum.GetValues(typeof(PICKUP_MODE));
            foreach (PICKUP_MODE mode in modes)
            {
                if (string.Equals(str, mode.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    return mode;
                }
            }
            // The plain labels are tried before the ground ones, because a ground element's
            // sensor label is also the label of X_GND_SENSOR.
            foreach (bool isGround in new[] { false, true })
            {
                foreach (PICKUP_MODE mode in modes.Where(m => m != PICKUP_MODE.NONE))
                {
                    if (str == GetPuModeStr(mode, isGround))
                    {
                        return mode;
                    }
                }
            }
            return PICKUP_MODE.X_TAP_PLUG;
        }

        #endregion

        #region numbers and units

        public static double ToK(double percent)
        {
            return 1.0 + percent / 100.0;
        }

        /// <summary>
        /// Cycles at the instrument's line frequency in milliseconds.
        /// </summary>
        public static double ToMs(double cycles)
        {
            return spiInterface.CyToMs(cycles);
        }

        public static bool FLOAT_APPROX_EQUAL(float a, float b, float tolerance)
        {
            return Math.Abs(a - b) <= tolerance;
        }

        /// <summary>
        /// Splits "1,234.5 ms" into the number and the unit ("ms"), parsing in the current culture.
        /// False when the number part does not parse.
        /// </summary>
        private static bool SplitNumberAndUnit(string text, out double value, out string unit)
        {
            text = (text ?? "").Trim();
            NumberFormatInfo nfi = CultureInfo.CurrentCulture.NumberFormat;
            int ndx = 0;
            while (ndx < text.Length && (char.IsDigit(text[ndx]) || text[ndx] == '-' || text[ndx] == '+' || text[ndx] == ' ' ||
                   nfi.NumberDecimalSeparator.IndexOf(text[ndx]) >= 0 || nfi.NumberGroupSeparator.IndexOf(text[ndx]) >= 0))
            {
                ndx++;
            }
            unit = UnitListClass.Normalize(text.Substring(ndx));
            return double.TryParse(text.Substring(0, ndx), NumberStyles.Number, CultureInfo.CurrentCulture, out value);
        }

        /// <summary>
        /// Parses a number with an optional unit into seconds or amps and gives the unit: "50 ms"
        /// gives 0.05 and "ms", "3 cy" gives 0.05 at 60 Hz, "2 kA" gives 2000 and "kA". Other units
        /// (such as "%") leave the number as it is; text that does not parse gives 0.
        /// </summary>
        public static double ParseWithUnit(string text, out string unit)
        {
            double value;
            SplitNumberAndUnit(text, out value, out unit);
            return value * UnitListClass.UnitSize(unit);
        }

        public static double ParseWithUnit(string text)
        {
            string unit;
            return ParseWithUnit(text, out unit);
        }

        /// <summary>
        /// The time unit that times are shown in: cycles or seconds, as set in the settings.
        /// </summary>
        public static string TimeUnitMs
        {
            get { return Settings.IsTimeCycles ? "cy" : "s"; }
        }

        /// <summary>
        /// Seconds shown in the given unit (s, ms or cy), or in the unit the settings choose: 0.05
        /// gives "0.05 s", "50 ms" or "3 cy" at 60 Hz.
        /// </summary>
        public static string TimeAndUnit(double seconds, string unit = "")
        {
            unit = UnitListClass.Normalize(unit);
            if (unit == "")
            {
                unit = TimeUnitMs;
            }
            double value = seconds / UnitListClass.UnitSize(unit);
            return value.ToString(unit == "s" ? "0.###" : "0.#") + " " + unit;
        }

        /// <summary>
        /// Amps shown in A (one decimal below 1000 A, none above) or in the given unit: 1234.5
        /// gives "1,235 A", or "1.235 kA" with "kA".
        /// </summary>
        public static string CurrentAndUnitStr(double amps, string unit = "")
        {
            unit = UnitListClass.Normalize(unit);
            if (unit == "kA")
            {
                return (amps / 1000.0).ToString("0.###") + " kA";
            }
            return amps.ToString(Math.Abs(amps) >= 1000.0 ? "N0" : "N1") + " A";
        }

        /// <summary>
        /// "Current = 1,234 A".
        /// </summary>
        public static string FormatIEqual(double amps)
        {
            return Resources.Current + " = " + CurrentAndUnitStr(amps);
        }

        /// <summary>
        /// Parses text (a unit is converted as in ParseWithUnit) and stores it in target when it
        /// lies in [min, max]; otherwise shows the range, written with format, and returns false.
        /// </summary>
        public static bool ValidateValue(string text, double min, double max, ref double target, string format = "N1")
        {
            double value;
            string unit;
            bool ok = SplitNumberAndUnit(text, out value, out unit);
            value *= UnitListClass.UnitSize(unit);
            if (ok && value >= min && value <= max)
            {
                target = value;
                return true;
            }
            Message(string.Format(Resources.ValueOutOfRange, min.ToString(format), max.ToString(format)));
            return false;
        }

        /// <summary>
        /// The number at the start of text, leading other characters skipped: "x1.5 s" gives
        /// "1.5".
        /// </summary>
        public static string StripUntilNonNum(string text)
        {
            int start = 0;
            while (start < text.Length && !(char.IsDigit(text[start]) || text[start] == '-' || text[start] == '.'))
            {
                start++;
            }
            int end = start;
            while (end < text.Length && (char.IsDigit(text[end]) || text[end] == '-' || text[end] == '.' ||
                   text[end] == 'e' || text[end] == 'E' || text[end] == '+'))
            {
                end++;
            }
            return text.Substring(start, end - start);
        }

        /// <summary>
        /// Where the segments a1-a2 and b1-b2 cross on log-log axes. False when they do not cross,
        /// are parallel or have a point that is not above zero.
        /// </summary>
        public static bool FindLogSegmentIntersection(Point a1, Point a2, Point b1, Point b2, out Point p)
        {
            p = new Point(0, 0);
            if (a1.X <= 0 || a1.Y <= 0 || a2.X <= 0 || a2.Y <= 0 || b1.X <= 0 || b1.Y <= 0 || b2.X <= 0 || b2.Y <= 0)
            {
                return false;
            }
            double ax = Math.Log10(a1.X), ay = Math.Log10(a1.Y);
            double adx = Math.Log10(a2.X) - ax, ady = Math.Log10(a2.Y) - ay;
            double bx = Math.Log10(b1.X), by = Math.Log10(b1.Y);
            double bdx = Math.Log10(b2.X) - bx, bdy = Math.Log10(b2.Y) - by;
            double denom = adx * bdy - ady * bdx;
            if (denom == 0)
            {
                return false;
            }
            double t = ((bx - ax) * bdy - (by - ay) * bdx) / denom;
            double u = ((bx - ax) * ady - (by - ay) * adx) / denom;
            if (t < 0 || t > 1 || u < 0 || u > 1)
            {
                return false;
            }
            p = new Point(Math.Pow(10, ax + t * adx), Math.Pow(10, ay + t * ady));
            return true;
        }

        #endregion

        #region lists

        /// <summary>
        /// Cuts the list down to newCount items.
        /// </summary>
        public static void Resize<T>(List<T> list, int newCount)
        {
            if (list.Count > newCount)
            {
                list.RemoveRange(newCount, list.Count - newCount);
            }
        }

        /// <summary>
        /// Fills every slot with a new T and returns the array.
        /// </summary>
        public static T[] Populate<T>(T[] array) where T : new()
        {
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = new T();
            }
            return array;
        }

        public static List<T> GetClone<T>(List<T> list)
        {
            return new List<T>(list);
        }

        #endregion

        #region files and registry

        /// <summary>
        /// Writes the tag map to m_AutoSaveFileName when auto-save is on; the program reads it
        /// back at the next start.
        /// </summary>
        public static void AutoSave()
        {
            if (Settings.IsAutoSave)
            {
                m_TagMap.SaveToFile(m_AutoSaveFileName);
            }
        }

        /// <summary>
        /// Reads a results file (.pdbXml or .csv) into the tag map. The file's row counts make
        /// the manual records and molded case breakers it holds, and the file is read again into
        /// them; then the breaker's curve is loaded for the breaker read. A missing file changes
        /// nothing.
        /// </summary>
        public static void ReadFile(string path)
        {
            if (!m_TagMap.ReadFromFile(path))
            {
                return;
            }
            if (MakeRowsRead())
            {
                m_TagMap.ReadFromFile(path);
            }
            Data.BreakerInfo.UpdateCurveAfterRead(false);
        }

        /// <summary>
        /// Makes the manual records and molded case breakers that the row counts just read call
        /// for; true when any was made, so that the caller reads again into them.
        /// </summary>
        private static bool MakeRowsRead()
        {
            int nManual = Data.m_ManualNumRows;
            int nMoldedCase = Data.m_MoldedCaseNumRows;
            bool bAdded = false;
            while (Data.m_ManualRecords.Count < nManual)
            {
                Data.m_ManualRecords.NewRecord();
                bAdded = true;
            }
            Data.m_ManualRecords.Refresh();
            while (Data.m_MultiMoldedCaseRecords.Count < nMoldedCase)
            {
                Data.m_MultiMoldedCaseRecords.NewRecord();
                bAdded = true;
            }
            Data.m_MultiMoldedCaseRecords.Refresh();
            return bAdded;
        }

        private const string RegPath = @"Software\Dalleno\SPI4000";

        public static string RegistryReadStr(RegKey key, string dflt)
        {
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(RegPath))
            {
                return (rk?.GetValue(key.ToString()) as string) ?? dflt;
            }
        }

        public static void RegistryWriteStr(RegKey key, string value)
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(RegPath))
            {
                rk.SetValue(key.ToString(), value ?? "");
            }
        }

        public static double RegistryReadDouble(RegKey key, double dflt)
        {
            double value;
            return double.TryParse(RegistryReadStr(key, ""), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : dflt;
        }

        public static void RegistryWriteDouble(RegKey key, double value)
        {
            RegistryWriteStr(key, value.ToString("R", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Stores the breaker picked from the curve library in the registry, or reads it back.
        /// </summary>
        public static void CurveLibToFromReg(ToFrom direction)
        {
            BreakerInfoClass bi = Data.BreakerInfo;
            if (direction == ToFrom.TO)
            {
                RegistryWriteStr(RegKey.MANUFACTURER, bi.Manufacturer);
                RegistryWriteStr(RegKey.FAMILY, bi.Family);
                RegistryWriteStr(RegKey.MODEL, bi.Model);
                RegistryWriteStr(RegKey.TRIP_UNIT, bi.TripUnit);
                RegistryWriteStr(RegKey.CURVE_NAME, bi.CurveName);
            }
            else
            {
                bi.Manufacturer = RegistryReadStr(RegKey.MANUFACTURER, bi.Manufacturer);
                bi.Family = RegistryReadStr(RegKey.FAMILY, bi.Family);
                bi.Model = RegistryReadStr(RegKey.MODEL, bi.Model);
                bi.TripUnit = RegistryReadStr(RegKey.TRIP_UNIT, bi.TripUnit);
                bi.CurveName = RegistryReadStr(RegKey.CURVE_NAME, bi.CurveName);
            }
        }

        #endregion
    }
}
