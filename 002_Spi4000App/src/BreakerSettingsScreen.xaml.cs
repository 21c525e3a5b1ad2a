/*
 * Runs a WPF screen for viewing and editing a breaker's trip settings next to its time-current
 * graph. The constructor makes the screen its own DataContext, so the public properties act as
 * binding sources; most of them read from or write to g.Data.BreakerInfo. Button handlers open
 * pickers or an on-screen keyboard to change a TestElement, which they take from the clicked
 * button's DataContext. After a change they usually call RefreshCurve or Refresh. Refresh binds
 * the four element panels to either the main TimingPuTests entries or the alternate settings,
 * updates the graph model and raises a change for all properties. Two private flags, IsPlotGround
 * and bLargeGraph, hold which plot is shown and whether the graph fills the screen; neither is
 * stored in BreakerInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using PelneRix;

namespace Spi4000App 
{
    /// <summary>
    /// Interaction logic for BreakerSettingsScreen.xaml
    /// </summary>
    public partial class BreakerSettingsScreen : BaseScreen 
    {

        /// <summary>
        /// Picks whether the graph and the plot labels use the ground curve or the phase curve.
        /// OnPlotPhaseOrGround flips it and OnCurrentMultipleGroundPhaseSelection sets it.
        /// </summary>
        private bool IsPlotGround = false;

        /// <summary>
        /// When true, LeftPanelWidth is 0, the icon bar is hidden and the full-screen visibilities
        /// swap. Only ToggleFullScreenGraph changes it.
        /// </summary>
        private bool bLargeGraph = false;

        public BreakerSettingsScreen() {
            // Set before the XAML loads, so the bindings InitializeComponent creates resolve
            // against this screen's properties.
            DataContext = this;

            InitializeComponent();

            // Refresh gives the four element panels their data and pushes the current plot choice
            // into the graph model.
            Refresh();
        }

        /// <summary>
        /// Returns color names as strings, and the WPF binding converts them to brushes: Blue for a
        /// generic breaker, Maroon otherwise.
        /// </summary>
        public String  LblColor {
            get {
                if (g.IsGeneric())
                    return "Blue" ; 
                else 
                return "Maroon"  ;
            }
        }

        public override void OnHelp() { g.Help(Properties.Resources.BreakerSettingsHelp + Properties.Resources.IconBarHelp); }

        /// <summary>
        /// 590 in the normal layout and 0 in large-graph mode. The empty setter throws away any
        /// write, so the width only follows bLargeGraph. The other empty setters on this screen
        /// behave the same way.
        /// </summary>
        public double LeftPanelWidth {
            get {
                if (bLargeGraph)
                    return 0;
                else
                    return 590;
            }
            set { }
        }

        public string BreakerName {
            get { return g.Data.BreakerInfo.Name; }
        }

        public string CurveName {
            get { return g.Data.BreakerInfo.CurveName; }
        }

        /// <summary>
        /// The setting-set flag is reset to false whenever the mode is AS_TESTED.
        /// </summary>
        private bool m_bSetting2Active = false ;

        /// <summary>
        /// Reads and writes the main field or the Alt field depending on m_bSetting2Active, so one
        /// text box edits whichever setting set is highlighted.
        /// </summary>
        public String SensorOrFrameStr {
            get  {
                if (m_bSetting2Active == false)
                    return g.Data.BreakerInfo.SensorOrFrameStr ; 
                else 
                    return g.Data.BreakerInfo.AltSensorOrFrameStr;
            }

            set {
                if (m_bSetting2Active == true)
                    g.Data.BreakerInfo.AltSensorOrFrameStr = value  ;
                else
                    g.Data.BreakerInfo.SensorOrFrameStr = value  ;
            }
        }
       
        /// <summary>
        /// Holds a single value with no Alt counterpart, so both setting sets share the ground
        /// sensor text.
        /// </summary>
        public String GroundSensorOrFrameStr {
            get { return g.Data.BreakerInfo.GroundSensorOrFrameStr; }
            set { g.Data.BreakerInfo.GroundSensorOrFrameStr = value;  }
        }

        /// <summary>
        /// Exactly one of Settings1Color and Settings2Color is Yellow at a time, which marks the
        /// active setting set.
        /// </summary>
        public String Settings1Color {
            get {
                if (m_bSetting2Active == false)
                    return "Yellow";  
                else
                    return "LightGray"  ;
            }
        }

        public String Settings2Color {
            get {
                if (m_bSetting2Active == true)
                    return "Yellow"  ;
                else
                    return "LightGray"  ;
            }
        }

        public String SettingsModeStr {
            get {
                // Looks up the resource text whose key is the enum member's name.
                return g.ResourceStr(g.Data.BreakerInfo.m_SettingMode.ToString());
            }
        }

        public static bool m_bDualSettings {
            // True for every mode except AS_TESTED. Being static, it reads the shared BreakerInfo
            // and not any per-screen state.
            get { return g.Data.BreakerInfo.m_SettingMode != SettingModeEnum.AS_TESTED; }
        }
        public String Settings1Str {
            get {
                String S = "";
                // split out the As found from the As left string explanation
                string[] SA = g.ResourceStr(g.Data.BreakerInfo.m_SettingMode.ToString()).Split('-');
                // Needs exactly one hyphen. Resource text "A-B" splits into ["A", "B"], and
                // Settings1Str returns "B". Text with no hyphen, or with two, gives an empty
                // string.
                if (SA.Count() == 2)
                    S = SA[1];
                return S;
            }
        }

        /// <summary>
        /// The setting-set controls stay collapsed in AS_TESTED mode and appear in any dual mode.
        /// </summary>
        public System.Windows.Visibility SettingsModeVisible {
            get {
                if (m_bDualSettings==false)
                    return System.Windows.Visibility.Collapsed;
                else
                    return System.Windows.Visibility.Visible; 
            }
        }

        public System.Windows.Visibility BreakerInfoVisible {
            get
            {
                // Hidden when m_Notes fails the mg.IsNullOrWhiteSpace check. OnCurveInfo shows
                // those same notes.
                return mg.IsNullOrWhiteSpace(g.Data.BreakerInfo.m_Notes) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            }
        }

        public String Settings2Str {
            get
            {

                String S = "";
                // split out the As found from the As left string explanation
                string[] SA = g.ResourceStr(g.Data.BreakerInfo.m_SettingMode.ToString()).Split('-');
                // Takes the part before the hyphen, so for "A-B" Settings2Str returns "A", the
                // mirror of Settings1Str.
                if (SA.Count() == 2)
                    S = SA[0];

                return S;
            }
        }
        
        /// <summary>
        /// Routed to the main or Alt tap/plug value by m_bSetting2Active, in the same way as
        /// SensorOrFrameStr.
        /// </summary>
        public String TapOrPlugStr {
            get {
                if (m_bSetting2Active == false)
                    return g.Data.BreakerInfo.TapOrPlugStr; 
                else
                    return g.Data.BreakerInfo.AltTapOrPlugStr; 
            }
            set {
                if (m_bSetting2Active == true)
                    g.Data.BreakerInfo.AltTapOrPlugStr = value ; 
                else
                    g.Data.BreakerInfo.TapOrPlugStr = value ; 
            }
        }
        /// <summary>
        /// Unlike GroundSensorOrFrameStr, the ground tap/plug value has separate main and Alt
        /// fields.
        /// </summary>
        public String GroundTapOrPlugStr {
            get {
                if (m_bSetting2Active == false)
                    return g.Data.BreakerInfo.GroundTapOrPlugStr; 
                else
                    return g.Data.BreakerInfo.AltGroundTapOrPlugStr; 
            }
            set {
                if (m_bSetting2Active == true)
                    g.Data.BreakerInfo.AltGroundTapOrPlugStr = value ; 
                else
                    g.Data.BreakerInfo.GroundTapOrPlugStr = value ; 
            }
        }

        

        /// <summary>
        /// Read-only exactly when the curve is imported, which matches the ImportedCurveMsg guard
        /// in the band, pickup and I2t handlers.
        /// </summary>
        public bool SensorRatingReadOnly {
            get {
                if (g.Data.BreakerInfo.IsImportedCurve == false)
                    return false ; 
                else
                    return true;
            }
            set {
            }
        }

        public String SensorOrFrameLbl {
            get { return g.Data.BreakerInfo.SensorOrFrameLbl; }
            set { }
        }

        public String GroundSensorOrFrameLbl {
            get { return g.Data.BreakerInfo.GroundSensorOrFrameLbl;  }
            set { }
        }

        /// <summary>
        /// GroundSensorVisible and GroundTapOrPlugVisible both follow UseGroundSensor alone, so the
        /// two controls always show or hide together.
        /// </summary>
        public System.Windows.Visibility GroundSensorVisible {
            get
            {
                return g.Data.BreakerInfo.UseGroundSensor == false ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            }
            set { }
        }

        public System.Windows.Visibility GroundTapOrPlugVisible {
            get
            {
                return g.Data.BreakerInfo.UseGroundSensor == false ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            }
            set { }
        }

        public String PlugRatingStr {
            get { return g.Data.BreakerInfo.PlugRatingStr; }
            set {
                // Writes the parsed number into PlugRating, while the getter reads PlugRatingStr.
                // The curve is reloaded at once, so the graph follows each edit.
                g.Data.BreakerInfo.PlugRating = g.ParseWithUnit(value);
                RefreshCurve();
            }
        }

        /// <summary>
        /// Collapsed unless PlugRatingEnabled is set on the breaker.
        /// </summary>
        public System.Windows.Visibility PlugRatingVisisble {
            get {
                return g.Data.BreakerInfo.PlugRatingEnabled == false ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            }
            set {

            }
        }

        public String PlugRatingLbl {
            get { return g.Data.BreakerInfo.PlugRatingLbl; }
            set { }
        }

        public String GroundSesnorOrFrameLbl {
            get { return g.Data.BreakerInfo.GroundSensorOrFrameLbl;  }
            set { }
        }

        public String TapOrPlugLbl {
            get { return g.Data.BreakerInfo.TapOrPlugLbl; }
            set { }
        }

        public String GroundTapOrPlugLbl {
            get { return g.Data.BreakerInfo.GroundTapOrPlugLbl;  }
        }


        public string PlotAsCurrentOrMultStr {
            get {
                // Uses the current-or-multiple flag of whichever plot, ground or phase, is shown
                // at the moment.
                bool bIsCurrent = IsPlotGround ? g.Data.BreakerInfo.IsGroundPlotCurrent : g.Data.BreakerInfo.IsPlotCurrent;
                return bIsCurrent ? Properties.Resources.PlotAsCurrent : Properties.Resources.PlotAsMult;
            }
            set { }
        }

        public string PlotPhaseOrGround {
            get {
                return IsPlotGround ? Properties.Resources.PlotGround : Properties.Resources.PlotPhase;
            }
            set { }
        }


        /// <summary>
        /// Needs a button whose DataContext is a TestElement. Band changes are refused for imported
        /// curves.
        /// </summary>
        public void OnBandButton(object sender, RoutedEventArgs e) {
            if (g.Data.BreakerInfo.IsImportedCurve == true)
                g.Message(Properties.Resources.ImportedCurveMsg);
            else
            {
                String sRetVal = "";
                TestElement Item = (TestElement)((System.Windows.Controls.Button)sender).DataContext;
                // Does nothing when the element has no band choices and neither the breaker nor
                // the element allows typed delay entry. A list with one entry still opens the
                // keyboard, even when typing is not allowed.
                if (Item.m_BandList.Count == 0 && g.Data.BreakerInfo.AllowDelayEntry == false && Item.m_bAllowDelayEntry == false)
                    return;

                // With zero or one band choice, the on-screen keyboard opens seeded with the
                // current band. With more choices, a picker opens instead, and its entry box shows
                // only if either allow-entry flag is set.
                if (Item.m_BandList.Count <= 1)
                {
                    OnScreenKeyBoard P = new OnScreenKeyBoard(Item.m_Band);
                    P.ShowDialog();
                    if (!String.IsNullOrEmpty(P.ResultValue))
                    {
                        sRetVal = P.ResultValue;
                    }
                }
                else
                {
                    var P = new Picker(Item.m_BandList, 90);
                    P.EnterBoxVisible = g.Data.BreakerInfo.AllowDelayEntry == true || Item.m_bAllowDelayEntry == true;
                    if (P.ShowDialog() == true)
                        sRetVal = P.RetValStr;
                }
                // An empty result, from a cancelled dialog or from a blank keyboard entry, leaves
                // the band unchanged. Otherwise the new band marks the curve dirty and the curve
                // is reloaded.
                if (sRetVal != "")
                {
                    Item.m_Band = sRetVal;
                    g.bDirtyCurve = true;
                    RefreshCurve();
                    Refresh();
                }
            }
        }

        /// <summary>
        /// The curve is reloaded first, so the graph model's refresh inside Refresh works on the
        /// recalculated curve.
        /// </summary>
        public void RefreshCurve() 
        {
            CurveHelper.LoadCurve();
            Refresh();
        }

        /// <summary>
        /// Overwrites all four alternate elements with copies of the main short time, long time,
        /// instantaneous and ground fault entries, which drops any alternate values entered before.
        /// </summary>
        public void CloneMainSettings() {
            g.Data.m_AlternateSettings.m_ShortTime.SetFrom(g.Data.TimingPuTests[(int)puType.SHORTTIME]);
            g.Data.m_AlternateSettings.m_LongTime.SetFrom(g.Data.TimingPuTests[(int)puType.LONGTIME]);
            g.Data.m_AlternateSettings.m_Inst.SetFrom(g.Data.TimingPuTests[(int)puType.INST]);
            g.Data.m_AlternateSettings.m_GroundFault.SetFrom(g.Data.TimingPuTests[(int)puType.GROUNDFAULT]);
        }

        public override void Refresh()
        {
            if (g.Data.BreakerInfo.m_SettingMode == SettingModeEnum.AS_TESTED)
                m_bSetting2Active = false; 
            // to prevent bindings from using old data
            LongTime.DataContext = null;
            ShortTime.DataContext = null;
            Inst.DataContext = null;
            GroundFault.DataContext = null;
            

            // IsPlotGround is given to the model before model.Refresh, so the model recomputes for
            // the plot that is shown.
            breakerGraph.model.IsTraceSelectionVisible = false;
            breakerGraph.model.IsPlotGround = IsPlotGround;
            breakerGraph.model.Refresh();
            // The reference traces are in amps, so they are shown only while the plot shown,
            // phase or ground, is in current.
            if (IsPlotGround ? g.Data.BreakerInfo.IsGroundPlotCurrent : g.Data.BreakerInfo.IsPlotCurrent)
            {
                if (IsPlotGround)
                    breakerGraph.model.RefLine = g.EasyTccGround;
                else
                    breakerGraph.model.RefLine = g.EasyTccPhase;
            }
            else
                breakerGraph.model.RefLine = new List<CurvePoint>();

            // A null property name means that every property changed, so all bindings on
            // BreakerInfo read their values again.
            g.Data.BreakerInfo.OnPropertyChanged(null);


            // Set 1 binds the panels to TimingPuTests, indexed by the puType values cast to int.
            // Set 2 binds them to the alternate settings.
            if (m_bSetting2Active == false)
            {
                LongTime.DataContext = g.Data.TimingPuTests[(int)puType.LONGTIME];
                ShortTime.DataContext = g.Data.TimingPuTests[(int)puType.SHORTTIME];
                Inst.DataContext = g.Data.TimingPuTests[(int)puType.INST];
                GroundFault.DataContext = g.Data.TimingPuTests[(int)puType.GROUNDFAULT];
            }
            else
            {
                // A blank alternate long-time band is taken to mean the alternate set was never
                // filled in, so the main settings are copied over before binding.
                if (String.IsNullOrWhiteSpace(g.Data.m_AlternateSettings.m_LongTime.m_Band))
                    CloneMainSettings();
                LongTime.DataContext = g.Data.m_AlternateSettings.m_LongTime;
                ShortTime.DataContext = g.Data.m_AlternateSettings.m_ShortTime;
                Inst.DataContext = g.Data.m_AlternateSettings.m_Inst;
                GroundFault.DataContext = g.Data.m_AlternateSettings.m_GroundFault;
            }

            // Raised after the panels are rebound and the flags are final, so getters such as the
            // colors, the visibilities and the routed Str properties return the new state.
            OnPropertyChanged(null);

            // The time axis label follows the cycles-or-seconds setting; the text for each is
            // built from the Time resource plus a unit suffix.
            if (g.Settings.IsTimeCycles)
                breakerGraph.model.CyclesOrSeconds = Properties.Resources.Time + "  (cy)";
            else
                breakerGraph.model.CyclesOrSeconds = Properties.Resources.Time + "  (s)";

            // Gives the same result as the ternary test above: the phase flag when phase is
            // plotted, the ground flag when ground is plotted.
            bool bIsCurrent = g.Data.BreakerInfo.IsPlotCurrent && !IsPlotGround || (IsPlotGround && g.Data.BreakerInfo.IsGroundPlotCurrent);
            if (bIsCurrent)
                breakerGraph.model.CurrentOrMult = Properties.Resources.Current + "(A)";
            else
                breakerGraph.model.CurrentOrMult = Properties.Resources.Multiple;


            // The axis labels are plain fields on the model, so these named notifications are what
            // make the graph show the new text.
            breakerGraph.model.RaisePropertyChange("Refresh");
            breakerGraph.model.RaisePropertyChange("CurrentOrMult");
            breakerGraph.model.RaisePropertyChange("CyclesOrSeconds");

            g.SetToPowerDB();
        }

        public void OnEditCurve(object sender, RoutedEventArgs e) {
            // The log and graph-size entries name the action a choice performs. While logging is
            // on, the entry offered is LogPointsOff.
            var sLogPointsOption = g.Settings.LogCurvePointsToFile ? Properties.Resources.LogPointsOff : Properties.Resources.LogPointsOn;
            var sGraphSizeOption = bLargeGraph ? Properties.Resources.DisplaySmallGraph : Properties.Resources.DisplayLargeGraph;
            // The first three entries show the current ground, neutral and long-time pickup state.
            // Choosing one opens a picker to change that state.
            var Lst = new List<String> {
                HasGroundSensorLbl,
                HasNeutralTestsStr,
                HasLongTimePickupStr,
                Properties.Resources.VbEdit,
                Properties.Resources.VbLoad,
                sLogPointsOption,
                Properties.Resources.ViewLogFile,
                Properties.Resources.ClearLog,
                Properties.Resources.LoadEasyTcc,
                Properties.Resources.HelpOnScript,
                sGraphSizeOption
            };
            // Clear is offered only when phase reference points are loaded.
            if (g.EasyTccPhase.Count > 0)
                Lst.Add(Properties.Resources.ClearEasyTcc);

            var sJson = "";
            // The paste entry appears only when the clipboard text starts with
            // ReferenceTraces.Key. Its label is compared as a literal string further down.
            if (Clipboard.ContainsText())
                sJson = Clipboard.GetText();
            String sRefTraces = "Paste Reference Traces";
            if (sJson.StartsWith(ReferenceTraces.Key))
                Lst.Add(sRefTraces);
            var P = new Picker(Lst, 450);
            if (P.ShowDialog() == true) {
                if (P.RetValStr == sRefTraces) {
                    // Removes the key prefix so that only the JSON that follows it is
                    // deserialized.
                    var refTraces = Newtonsoft.Json.JsonConvert.DeserializeObject<ReferenceTraces>(sJson.Substring(ReferenceTraces.Key.Length));
                    g.EasyTccGround.Clear();
                    g.EasyTccPhase.Clear();
                    // Both lists are cleared, then filled with the minimum trace reversed followed
                    // by the maximum trace in order. For example, min [a, b] and max [c, d] give
                    // [b, a, c, d], one path that runs back along min and out along max.
                    AddPoints(refTraces.m_MinGnd , g.EasyTccGround , true);
                    AddPoints(refTraces.m_MaxGnd , g.EasyTccGround );
                    AddPoints(refTraces.m_MinPhase, g.EasyTccPhase , true);
                    AddPoints(refTraces.m_MaxPhase, g.EasyTccPhase );
                }
                else if (P.RetValStr == Properties.Resources.VbEdit) {
                    BreakerInfoClass BreakerInfo = g.Data.BreakerInfo;
                    // Editing needs a script-sourced breaker whose curve file exists. A missing
                    // file shows its path and stops before the main refresh.
                    if (BreakerInfo.BreakerSource == SourceEnum.SCRIPT) {
                        if (!System.IO.File.Exists(BreakerInfo.CurveFile)) {
                            g.Message(Properties.Resources.FileNotFound + "\n" + BreakerInfo.CurveFile);
                            return;
                        } else
                        {
                            // The extension check ignores case through ToLower, so ".CRV" is also
                            // blocked.
                            if (System.IO.Path.GetExtension(BreakerInfo.CurveFile).ToLower() == ".crv")
                                g.Message(Properties.Resources.LockedFileWarning); // This is an imported curve, do NOT allow editing
                            else
                            {                   
                                var C = new CurveEditor(true);
                                C.ShowDialog();

                                // After the editor closes, the source is set to SCRIPT again and
                                // the curve reloaded, whether or not anything was changed.
                                g.Data.BreakerInfo.BreakerSource = SourceEnum.SCRIPT;
                                CurveHelper.LoadCurve();
                            }
                        }
                    } else if (g.Data.BreakerInfo.BreakerSource == SourceEnum.LIBRARY)
                    {
                    }
                }
                else if (P.RetValStr == HasGroundSensorLbl) 
                    DisplayHasGroundPicker();
                else if (P.RetValStr == HasNeutralTestsStr) 
                    DisplayHasNeutralPicker();
                else if (P.RetValStr == HasLongTimePickupStr) 
                    DisplayHasLtPickupPicker();
                else if (P.RetValStr == sLogPointsOption) {
                    g.Settings.LogCurvePointsToFile = !g.Settings.LogCurvePointsToFile;
                    // The message is shown only when logging has just been turned off.
                    if (g.Settings.LogCurvePointsToFile == false)
                        g.Message(Properties.Resources.LogPointsMsg);
                } else if (P.RetValStr == Properties.Resources.ClearLog) {
                    // Any failure to delete, such as a missing file, is swallowed.
                    try { System.IO.File.Delete(g.LogFile); } catch { }
                } else if (P.RetValStr == Properties.Resources.HelpOnScript) {         
                    g.Help(Properties.Resources.CurveScripting);
                } else if (P.RetValStr == Properties.Resources.ClearEasyTcc) {
                    g.EasyTccPhase.Clear();
                    g.EasyTccGround.Clear();
                } else if (P.RetValStr == Properties.Resources.ViewLogFile) {
                    // Nothing is shown when no log file exists yet.
                    if (System.IO.File.Exists(g.LogFile))
                        g.HelpTxt(System.IO.File.ReadAllText(g.LogFile));
                } else if (P.RetValStr == sGraphSizeOption) { 
                    ToggleFullScreenGraph();
                } else if (P.RetValStr == Properties.Resources.LoadEasyTcc) {
                    var P2 = new Picker(new List<string> { Properties.Resources.LoadAsReference, Properties.Resources.LoadAsUpperLowerBands }, 350);
                    if (P2.ShowDialog() == true) {
                        // The second picker offers only two entries, so any choice other than
                        // reference loads the traces as upper and lower bands.
                        if (P2.RetValStr == Properties.Resources.LoadAsReference)
                            CurveHelper.LoadEasyTcc(false);
                        else  // load as upper lower limits
                            CurveHelper.LoadEasyTcc(true);
                    }
                }
                else if (P.RetValStr == Properties.Resources.SaveToDatabase) {
                    Logger.Log("SaveToDatabase selected - Not allowed, doing nothing");
                }else {
                // Reached by the VbLoad choice, the only listed entry without a branch above. Once
                // a file is picked, the manufacturer, the curve and the data are reset before the
                // new script curve loads.
                Logger.Log("before get curve filename ");
                    if (CurveHelper.GetCurveFileName() == true) {
                        g.Data.BreakerInfo.Manufacturer = "";
                        g.Data.ResetCurve();
                        g.Data.ClearData(true);
                        g.Data.BreakerInfo.BreakerSource = SourceEnum.SCRIPT;
                        CurveHelper.LoadCurve();
                    }
                }
                // Runs after every confirmed choice, including choices that changed nothing.
                g.Main.Refresh();
            }
        }

        /// <summary>
        /// Appends to Dst without clearing it, so the caller must clear Dst first. With bReverse,
        /// Src is read from its last point back to its first.
        /// </summary>
        private void AddPoints(List<System.Windows.Point> Src, List<CurvePoint> Dst, bool bReverse=false) {
            if (bReverse) {
                for (var i = Src.Count - 1; i >= 0; i--)
                    Dst.Add(new CurvePoint (Src [i])); } else  {
                for (var i = 0; i < Src.Count ; i++)
                    Dst.Add(new CurvePoint(Src[i]));}
        }
        

        /// <summary>
        /// Only the screen-local flag changes; the current-or-multiple flags in BreakerInfo keep
        /// their values.
        /// </summary>
        public void OnPlotPhaseOrGround(object sender, RoutedEventArgs e) {
            IsPlotGround = !IsPlotGround;
            Refresh();
        }


        /// <summary>
        /// A cancelled picker leaves everything as it was. A confirmed pick sets UseGroundSensor
        /// true only for the HasGroundSensor text.
        /// </summary>
        protected void DisplayHasGroundPicker() {
            var P = new Picker(new List<string> { Properties.Resources.HasGroundSensor, Properties.Resources.HasNoGroundSensor }, 450);
            if (P.ShowDialog() == true) {
                g.Data.BreakerInfo.UseGroundSensor = P.RetValStr == Properties.Resources.HasGroundSensor;
                g.Data.BreakerInfo.m_bOverRideUseGroundSensor = true;   // set the override for the file saver
            }
        }

        /// <summary>
        /// Works like the ground picker, and then also calls g.SetToPowerDB once the neutral flag
        /// changes.
        /// </summary>
        protected void DisplayHasNeutralPicker() {
            var P = new Picker(new List<string> { Properties.Resources.HasNeutralPhase, Properties.Resources.HasNoNeutralPhase }, 450);
            if (P.ShowDialog() == true) {
                g.Data.BreakerInfo.m_bHasNeutral = P.RetValStr == Properties.Resources.HasNeutralPhase;
                g.Data.BreakerInfo.m_bOverRideHasNeutral = true;
                g.SetToPowerDB();
            }
        }

        /// <summary>
        /// Text describing the current state, used as an entry in the OnEditCurve menu.
        /// </summary>
        public string HasLongTimePickupStr {
            get { return g.Data.BreakerInfo.m_bHasLongTimePickupTest == false? Properties.Resources.HasNoLongTimePickupTest : Properties.Resources.HasLongTimePickupTest  ; }
        }

        protected void DisplayHasLtPickupPicker() {
            var P = new Picker(new List<string> { Properties.Resources.HasLongTimePickupTest, Properties.Resources.HasNoLongTimePickupTest }, 450);
            if (P.ShowDialog() == true) {
                g.Data.BreakerInfo.m_bHasLongTimePickupTest = P.RetValStr == Properties.Resources.HasLongTimePickupTest;
                g.Data.BreakerInfo.m_bOverRideHasLtPickup = true;   // set the override for the file saver
            }
        }

        /// <summary>
        /// Returns the same text as HasGroundSensorLbl.
        /// </summary>
        public string GroundSensorStr {
            get { return g.Data.BreakerInfo.UseGroundSensor == false ? Properties.Resources.HasNoGroundSensor : Properties.Resources.HasGroundSensor; }
        }

        /// <summary>
        /// Chooses one of four labels: phase or ground, combined with current or multiple.
        /// </summary>
        public string CurrentMultipleGroundPhaseStr {
            get {
                string S = "";
                bool bIsCurrent = IsPlotGround ? g.Data.BreakerInfo.IsGroundPlotCurrent : g.Data.BreakerInfo.IsPlotCurrent;
                if (bIsCurrent)
                    S = IsPlotGround ? Properties.Resources.PlottingGroundCurrent : Properties.Resources.PlottingPhaseCurrent;
                else
                    S = IsPlotGround ? Properties.Resources.PlottingGroundMultiple : Properties.Resources.PlottingPhaseMultiple;
                return S;
            }
        }

        /// <summary>
        /// Each choice sets only the flag of the plot it names. Choosing ground current, for
        /// example, leaves IsPlotCurrent for phase unchanged.
        /// </summary>
        public void OnCurrentMultipleGroundPhaseSelection(object sender, RoutedEventArgs e) {
            var P = new Picker(new List<string> { 
                                Properties.Resources.PlottingPhaseCurrent, 
                                Properties.Resources.PlottingPhaseMultiple, 
                                Properties.Resources.PlottingGroundCurrent, 
                                Properties.Resources.PlottingGroundMultiple }, 400);
            if (P.ShowDialog() == true) {
                if (P.RetValStr == Properties.Resources.PlottingPhaseCurrent) {
                    g.Data.BreakerInfo.IsPlotCurrent = true;
                    IsPlotGround = false;
                }
                if (P.RetValStr == Properties.Resources.PlottingPhaseMultiple) {
                    g.Data.BreakerInfo.IsPlotCurrent = false;
                    IsPlotGround = false;
                }
                if (P.RetValStr == Properties.Resources.PlottingGroundCurrent) {
                    g.Data.BreakerInfo.IsGroundPlotCurrent = true;
                    IsPlotGround = true;
                }
                if (P.RetValStr == Properties.Resources.PlottingGroundMultiple) {
                    g.Data.BreakerInfo.IsGroundPlotCurrent = false;
                    IsPlotGround = true;
                }
                Refresh();
            }
        }

        public void OnPickupButton(object sender, RoutedEventArgs e) {
            if (g.Data.BreakerInfo.IsImportedCurve == true)
                g.Message(Properties.Resources.ImportedCurveMsg);
            else
            {
                // Needs the button's DataContext to be a TestElement.
                TestElement Item = (TestElement)((System.Windows.Controls.Button)sender).DataContext;

                if (Item.IsLongTime() == false)
                {
                    // Only elements other than long time are offered the Off choice, once. Long
                    // time never gets it here.
                    if (!Item.m_PickupFactorList.Contains(g.OffStr))
                        Item.m_PickupFactorList.Add(g.OffStr);
                }

                // The entry box shows if either the breaker or the element allows a typed pickup.
                var P = new Picker(Item.m_PickupFactorList, 90);
                P.EnterBoxVisible = g.Data.BreakerInfo.AllowPickupEntry == true || Item.m_bAllowPickupEntry == true;
                if (Item.m_PickupFactorList.Count > 1)
                {
                    // Off is last, so Count > 1 means a value comes before it. When the element is
                    // Off, the entry box starts from the first list value rather than the Off text.
                    P.m_InitialEnterBoxValue = Item.m_PickupFactor == g.OffStr ? Item.m_PickupFactorList[0] : Item.m_PickupFactor;
                }

                // The returned text, which may be the Off entry, becomes the pickup factor. The
                // curve is then marked dirty and reloaded, and the main window refreshed.
                if (P.ShowDialog() == true)
                {
                    g.bDirtyCurve = true;
                    Item.m_PickupFactor = P.RetValStr;
                    RefreshCurve();
                    g.Main.Refresh();
                }
            }
        }

        /// <summary>
        /// The two flags are set together and always stay opposite: the icon bar is hidden exactly
        /// while the large graph is on.
        /// </summary>
        protected void ToggleFullScreenGraph()
        {
            bLargeGraph = !bLargeGraph;
            g.bShowIconBar = !bLargeGraph;
            g.Main.Refresh();
        }

        private void OnSetting1Button(object sender, RoutedEventArgs e)
        {
            // Refresh rebinds the panels to the main entries.
            m_bSetting2Active = false;
            Refresh();
        }

        private void OnSetting2Button(object sender, RoutedEventArgs e)
        {
            // In AS_TESTED mode, Refresh at once clears this flag again, so set 2 can only stay
            // selected in a dual mode.
            m_bSetting2Active = true;
            Refresh();
        }

        private void OnDualSettingsButton(object sender, RoutedEventArgs e)
        {

            var P = new Picker(new List<string> { Properties.Resources.NormalPicker, Properties.Resources.AsFoundAsLeft, Properties.Resources.AsFoundAsLeft_AsTested, Properties.Resources.AsFound_AsLeftAsTested }, 500);
            
            if (P.ShowDialog() == true) {
                SettingModeEnum PrevMode = g.Data.BreakerInfo.m_SettingMode ; 
                // RetVal is cast straight to SettingModeEnum, so the four picker entries must stay
                // in the enum's order, with the normal entry mapping to AS_TESTED.
                g.Data.BreakerInfo.m_SettingMode = (SettingModeEnum)P.RetVal ; 
                // Leaving dual mode also drops the selection of set 2.
                if (g.Data.BreakerInfo.m_SettingMode == SettingModeEnum.AS_TESTED)
                    m_bSetting2Active = false;
                // Cloning happens only when moving from AS_TESTED into a dual mode. Switching between
                // two dual modes keeps the alternate values already entered.
                if (PrevMode == SettingModeEnum.AS_TESTED && g.Data.BreakerInfo.m_SettingMode != SettingModeEnum.AS_TESTED)
                    CloneMainSettings();
                // Refresh also fills blank alternate settings, for modes where cloning was
                // skipped.
                Refresh();
            }
        }

        /// <summary>
        /// Refused for imported curves. The toggle reloads the curve without setting g.bDirtyCurve,
        /// unlike the band and pickup handlers.
        /// </summary>
        private void OnI2tButton(object sender, RoutedEventArgs e) {
            if (g.Data.BreakerInfo.IsImportedCurve == true)
                g.Message(Properties.Resources.ImportedCurveMsg);
            else
            {
                TestElement Item = (TestElement)((System.Windows.Controls.Button)sender).DataContext;
                Item.ToggleI2t();
                CurveHelper.LoadCurve();
                Refresh();
            }
        }

        private void OnPickupBaseButton(object sender, RoutedEventArgs e)
        {
            TestElement Item = (TestElement)((System.Windows.Controls.Button)sender).DataContext;

            // The first three pickup bases are offered for every element.
            List<string> xLst = new List<string>
            {
                g.GetPuModeStr(PICKUP_MODE.X_SENSOR_FRAME), // X(SENSOR/FRAME)
                g.GetPuModeStr(PICKUP_MODE.X_TAP_PLUG), //X(TAP/PLUG)
                g.GetPuModeStr(PICKUP_MODE.AMPS), //AMPS
            };
            // Elements that are neither ground nor long time also get the long-time-pickup
            // multiple. Ground elements get the ground-sensor multiple, and long-time elements get
            // only the first three.
            if (Item.IsGround() == false && Item.IsLongTime() == false) { // X(long time pu)
                xLst.Add(g.GetPuModeStr(PICKUP_MODE.X_LTPU));
            } else if (Item.IsGround()) { // X(Ground SENSOR)
                xLst.Add(g.GetPuModeStr(PICKUP_MODE.X_GND_SENSOR));
            }

            var P = new Picker(xLst, 200);

            if (P.ShowDialog() == true) {
                // Choosing X_GND_SENSOR turns the ground sensor on. Any other mode on a ground
                // element turns it off, and non-ground elements leave it alone.
                Item.m_ePickupMode = g.GetPickupModeFromStr(P.RetValStr);
                if (Item.m_ePickupMode == PICKUP_MODE.X_GND_SENSOR)
                    g.Data.BreakerInfo.UseGroundSensor = true;
                else {
                    if (Item.IsGround())
                        g.Data.BreakerInfo.UseGroundSensor = false;
                }
                Refresh();
            }
        }
        public System.Windows.Visibility GraphVis {
            get {
                // Hidden keeps the graph's layout space, where Collapsed would give it up.
                return g.IsGeneric() ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
            }
            set { }
        }

        /// <summary>
        /// FullScreenVis and NotFullScreenVis are always opposite, both following bLargeGraph.
        /// </summary>
        public System.Windows.Visibility FullScreenVis {
            get { return bLargeGraph ? System.Windows.Visibility.Collapsed :System.Windows.Visibility.Visible; }
            set { }
        }
        public System.Windows.Visibility NotFullScreenVis {
            get { return bLargeGraph ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }
            set { }
        }

        private void OnFullScreen(object sender, RoutedEventArgs e) {
            ToggleFullScreenGraph();
        }

        /// <summary>
        /// Acts only for generic breakers. Any label other than Frame becomes Frame. Pickup modes
        /// are updated before Refresh, so the rebound panels show the modes that match the new
        /// label.
        /// </summary>
        private void OnFrameLbl_Click(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (!g.IsGeneric())
                return;
            if (g.Data.BreakerInfo.SensorOrFrameLbl == Properties.Resources.Frame)
                g.Data.BreakerInfo.SensorOrFrameLbl = Properties.Resources.Sensor;
            else
                g.Data.BreakerInfo.SensorOrFrameLbl = Properties.Resources.Frame;
            g.UpdatePickupModes();
            Refresh();
        }
        
        public String HasGroundSensorLbl {
            get { return g.Data.BreakerInfo.UseGroundSensor == false ? Properties.Resources.HasNoGroundSensor : Properties.Resources.HasGroundSensor; }
        }

        public String HasNeutralTestsStr {
            get { return g.Data.BreakerInfo.m_bHasNeutral == false ? Properties.Resources.HasNoNeutralPhase : Properties.Resources.HasNeutralPhase; }
        }

        /// <summary>
        /// Same rules as the frame label click, swapping between Tap and Plug.
        /// </summary>
        private void OnTapLbl_Click(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (!g.IsGeneric())
                return;
            if (g.Data.BreakerInfo.TapOrPlugLbl == Properties.Resources.Tap)
                g.Data.BreakerInfo.TapOrPlugLbl = Properties.Resources.Plug;
            else
                g.Data.BreakerInfo.TapOrPlugLbl = Properties.Resources.Tap;
            g.UpdatePickupModes();
            Refresh();
        }

        /// <summary>
        /// Toggles the ground sensor directly, without setting the override flag that
        /// DisplayHasGroundPicker sets.
        /// </summary>
        private void OnGroundSensor_Click(object sender, RoutedEventArgs e) {
            g.Data.BreakerInfo.UseGroundSensor = !g.Data.BreakerInfo.UseGroundSensor;
            Refresh();
        }

        /// <summary>
        /// Toggles the neutral flag without setting its override flag, and then calls
        /// g.SetToPowerDB, as the neutral picker does.
        /// </summary>
        private void OnHasNeutralTests_Click(object sender, RoutedEventArgs e) {
            g.Data.BreakerInfo.m_bHasNeutral = !g.Data.BreakerInfo.m_bHasNeutral;
            g.SetToPowerDB();
            Refresh();
        }

        /// <summary>
        /// Toggles the long-time pickup test flag without setting m_bOverRideHasLtPickup.
        /// </summary>
        private void OnHasLongTimePickup_Click(object sender, RoutedEventArgs e) {
            g.Data.BreakerInfo.m_bHasLongTimePickupTest = !g.Data.BreakerInfo.m_bHasLongTimePickupTest;
            Refresh();
        }

        /// <summary>
        /// Shows the breaker notes, the same text whose presence controls BreakerInfoVisible.
        /// </summary>
        private void OnCurveInfo(object sender, RoutedEventArgs e) {
            mg.Message(g.Data.BreakerInfo.m_Notes);
        }
    }
}
