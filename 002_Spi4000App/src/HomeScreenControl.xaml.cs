/*
 * Home screen code-behind that sets DataContext to itself so the XAML can bind to its read-only
 * properties, which read their values through g. Most button handlers pass straight to methods on
 * g. Breaker selection runs in two steps: OnSelectBreaker shows a list of breaker sources, and for
 * solid-state or molded-case it calls PickBreakerFile. PickBreakerFile takes a curve file from a
 * filtered three-column picker, stores it, refreshes breaker details and loads the curve. Each
 * completed choice except the last changes g's screen to BREAKER_SETTINGS, and any confirmed
 * choice ends with g.Main.Refresh().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelneRix;
using System.Windows.Controls;


namespace Spi4000App
{
    public partial class HomeScreenControl : BaseScreen
    {
        public HomeScreenControl()
        {
            InitializeComponent();
            // Binding to this control itself lets the XAML reach GroundFaultVisible, BreakerName
            // and CurveName by name. It must run after InitializeComponent has created the
            // elements.
            DataContext = this;
        }

        public System.Windows.Visibility GroundFaultVisible 
        { 
            get {return g.GroundFaultVisible;}
            set{}
        }

        public override void OnHelp()
        {
            g.Help(Properties.Resources.IconBarHelp + Properties.Resources.HomeScreenHelp);
        }

        public String BreakerName
        {
            get { return g.Data.BreakerInfo.Name; }
            set {; }
        }

        public string CurveName 
        { 
            get {return g.Data.BreakerInfo.CurveName;} 
        }

        private void OnLongTime(object sender, System.Windows.RoutedEventArgs e)
        {
            g.OnLongTime();
        }
 
        private void OnDummy(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void OnSelectBreaker(object sender, System.Windows.RoutedEventArgs e)
        {
            // The list order is the order shown in the picker. Each branch below compares the
            // picked string against the same resource strings, so the two must stay in step.
            List<String> sl = new()
            {
                Properties.Resources.GenericBreaker,
                Properties.Resources.MoldedCaseBreaker,
                Properties.Resources.SolidStateBreaker,
                Properties.Resources.LoadEasyTcc
            };
            // The second argument, 400, is passed through to Picker unchanged.
            Picker p = new(sl, 400);
            // "is true" handles a nullable result. A false or null result from closing the dialog
            // skips every branch and the final Refresh.
            if (p.ShowDialog() is true)
            {
                if (p.RetValStr == Properties.Resources.GenericBreaker)
                {
                    g.Data.SetToGeneric(true, true);
                    g.SetScreen(SCREENS.BREAKER_SETTINGS);
                }
                if (p.RetValStr == Properties.Resources.SolidStateBreaker)
                {
                    PickBreakerFile("SolidState");
                }
                if (p.RetValStr == Properties.Resources.MoldedCaseBreaker)
                {
                    PickBreakerFile("MoldedCase");
                }
                if (p.RetValStr == Properties.Resources.LoadFromCurveFile)
                {
                    if (CurveHelper.GetCurveFileName())
                    {
                        g.Data.ResetCurve();
                        g.Data.ClearData(true);
                        g.Data.BreakerInfo.BreakerSource = SourceEnum.SCRIPT;
                        g.Data.BreakerInfo.BreakerType = BreakerInfoClass.TypeEnum.AIR_FRAME;
                        g.Data.BreakerInfo.Manufacturer = "";
                        CurveHelper.LoadCurve();
                        g.SetScreen(SCREENS.BREAKER_SETTINGS);
                    }
                }
                if (p.RetValStr == Properties.Resources.LoadEasyTcc)
                {
                    // Unlike the file branch above, this switches to the settings screen without
                    // checking any result from LoadEasyTcc.
                    CurveHelper.LoadEasyTcc(true);
                    g.SetScreen(SCREENS.BREAKER_SETTINGS);
                }
                g.Main.Refresh();
            }
        }

        private void OnManual(object sender, System.Windows.RoutedEventArgs e)
        {
            g.OnManual();
        }

        private void OnShortTime(object sender, System.Windows.RoutedEventArgs e)
        {
            g.OnShortTime();
        }

        private void OnInst(object sender, System.Windows.RoutedEventArgs e)
        {
            g.OnInst();
        }

        private void OnGround(object sender, System.Windows.RoutedEventArgs e)
        {
            g.OnGround();
        }

        /// <summary>
        /// Only pick-list entries whose m_Extra equals type are offered. "SolidState" gives
        /// AIR_FRAME, and any other value gives MOLDED_CASE.
        /// </summary>
        public void PickBreakerFile(string type)
        {
            // Only entries whose m_Extra equals the type string are offered. Passing "SolidState"
            // keeps only entries tagged "SolidState".
            ThreeColumnPicker p = new ThreeColumnPicker(g.m_CurveFileList.m_PickList.Where(x => x.m_Extra == type).ToList(), null);
            p.m_Header1 = "Manufacturer";
            p.m_Header2 = "Family";
            p.m_Header3 = "Model";
            if (p.ShowDialog() is true)
            {
                // The "as" cast gives null both when nothing was selected and when the selected
                // object is not a CurveFileInfo. Either case ends in the log branch below.
                CurveFileInfo? fi = p.m_Selection?.m_Obj as CurveFileInfo;
                string? filePath = fi?.m_FilePath;
                if(fi != null && filePath != null)
                {
                    // Order matters here. The path is written to the registry before ResetCurve
                    // and ReadFromPowerDB run. It is then read back, with filePath passed as the
                    // second argument, so that CurveFile reflects the stored value afterwards.
                    g.Data.BreakerInfo.CurveFile = filePath;
                    g.RegistryWriteStr(RegKey.CURVE_FILE, g.Data.BreakerInfo.CurveFile);
                    g.Data.ResetCurve();
                    g.ReadFromPowerDB();
                    g.Data.BreakerInfo.CurveFile = g.RegistryReadStr(RegKey.CURVE_FILE, filePath);
                    // Short-circuit order matters. The prompt appears only when ClearData(false)
                    // returned false and live PowerDB update is on. Declining the prompt resets
                    // the curve; accepting it keeps the settings read from PowerDB.
                    bool bCleared = g.Data.ClearData(false);
                    if (!bCleared &&
                        g.Settings?.IsLivePowerDbUpdate == true &&
                        !new OkCancelWindow(Properties.Resources.KeepPowerDBCurveSettingsPrompt, "30").IsOk)
                    {
                        g.Data.ResetCurve();
                    }
                    g.Data.BreakerInfo.BreakerSource = SourceEnum.SCRIPT;
                    g.Data.BreakerInfo.BreakerType = type == "SolidState" ? BreakerInfoClass.TypeEnum.AIR_FRAME : BreakerInfoClass.TypeEnum.MOLDED_CASE;
                    // p.m_Selection cannot be null here, because fi was taken from it and was
                    // checked above.
                    g.Data.BreakerInfo.Manufacturer = p.m_Selection.m_Col1;
                    g.Data.BreakerInfo.Family = p.m_Selection.m_Col2;
                    g.Data.BreakerInfo.Model = p.m_Selection.m_Col3;
                    // Model comes before Family here, the reverse of the picker columns. A model
                    // "A" and family "B" give "A B".
                    g.Data.BreakerInfo.TripUnit = fi.m_Model + " " + fi.m_Family;
                    g.Data.BreakerInfo.CurveFile = g.RegistryReadStr(RegKey.CURVE_FILE, filePath);
                    // After a confirmed clear the curve is reset, so the script gives its
                    // defaults rather than the generic settings.
                    if (bCleared)
                        g.Data.ResetCurve();
                    CurveHelper.LoadCurve();
                    g.SetScreen(SCREENS.BREAKER_SETTINGS);
                }
                else
                {
                    // Each flag shows which link in the chain was null. A null record also makes
                    // both later flags true.
                    Logger.Log($"Portion of selected record contained null information. Null-check: Record {p.m_Selection == null}. FileInfo {fi == null}. FilePath {filePath == null}");
                }
            }
        }
    }
}
