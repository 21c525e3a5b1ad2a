/*
 * Lets the user narrow a breaker down level by level (type, manufacturer, family, model, trip
 * unit, curve name) and commits the result to g.Data.BreakerInfo on OK. The window edits a clone,
 * so no choice reaches the shared breaker info until OnOk replaces it, and Cancel just discards
 * the clone. Each level's click handler snapshots the clone into tmpBi, fills a Picker from
 * g.curveLoader using the current selection, and then calls Update. Update compares against the
 * snapshot to blank every level below a changed one, then fills in any level that has exactly one
 * candidate.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Shared;
using PelneRix;

namespace Spi4000App
{
    /// <summary>
    /// Interaction logic for SelectBreaker.xaml
    /// </summary>
    public partial class SelectBreaker : Window
    {
        /// <summary>
        /// Working copy bound as DataContext; every handler edits this object, and OnOk publishes
        /// it.
        /// </summary>
        public BreakerInfoClass breakerInfo;

        /// <summary>
        /// Snapshot taken just before each picker opens; Update compares it with breakerInfo to
        /// find which level changed, so a handler must set it before calling Update.
        /// </summary>
        protected BreakerInfoClass tmpBi;

        public SelectBreaker()
        {
            Owner = g.Main;
            breakerInfo = g.Data.BreakerInfo.Clone();// This should be a copy of the breaker database
            InitializeComponent();
            // Bound to the clone, not the shared object, so picker choices show in the window
            // without touching g.Data.BreakerInfo.
            DataContext = breakerInfo;

            // This marks the shared breaker info, not the clone; OnOk sets the same source again
            // on the object it publishes.
            g.Data.BreakerInfo.BreakerSource = SourceEnum.LIBRARY;
            // The loader is created on first use and reused afterwards while g.curveLoader stays
            // set.
            if (g.curveLoader == null)
            {
                g.curveLoader = new CurveLibraryLoader();
            }

        }
        private void OnBreakerType(object sender, RoutedEventArgs e)
        {
            tmpBi = breakerInfo.Clone();
            Picker p = new Picker();
            // Only the first two entries of BreakerTypeStrings are offered; each item carries its
            // index, and that index is cast straight to TypeEnum below, so the string order must
            // match the enum.
            for (int i = 0; i < 2; i++)
            {
                PickerItem pi = new PickerItem(BreakerInfoClass.BreakerTypeStrings[i], i);            // Value, no return val
                p.Items.Add(pi);
            }
            if (p.ShowDialog() == true)
            {
                breakerInfo.BreakerType = (BreakerInfoClass.TypeEnum)p.RetVal;
                Update();
            }
        }
        /// <summary>
        /// The Clear methods cascade downward: clearing a level also clears every level beneath it,
        /// so ClearManufacturer blanks all five string fields and ClearCurveName blanks one.
        /// </summary>
        protected void ClearManufacturer()
        {
            breakerInfo.Manufacturer = "";
            ClearFamily();
        }
        protected void ClearFamily()
        {
            breakerInfo.Family = "";
            ClearModel();
        }
        protected void ClearModel()
        {
            breakerInfo.Model = "";
            ClearTripUnit();
        }
        protected void ClearTripUnit()
        {
            breakerInfo.TripUnit = "";
            ClearCurveName();
        }
        protected void ClearCurveName()
        {
            breakerInfo.CurveName = "";
        }

        /// <summary>
        /// Logic to update everything if a higher level has changed. Only deals with empty strings.
        /// </summary>
        protected void Update()
        {
            // The checks run top to bottom against the pre-pick snapshot. Example: changing Family
            // from A to B clears Model, TripUnit and CurveName; the later checks then see those
            // fields differ from the snapshot and clear them again, which leaves them blank as
            // before.
            if (tmpBi.BreakerType != breakerInfo.BreakerType)
            {
                ClearManufacturer();
            }
            if (tmpBi.Manufacturer != breakerInfo.Manufacturer)
            {
                ClearFamily();
            }
            if (tmpBi.Family != breakerInfo.Family)
            {
                ClearModel();
            }
            if (tmpBi.Model != breakerInfo.Model)
            {
                ClearTripUnit();
            }
            if (tmpBi.TripUnit != breakerInfo.TripUnit)
            {
                ClearCurveName();
            }
            breakerInfo.OnPropertyChanged();// Updates bindings.

            // Auto-fill runs in level order so one forced value can unlock the next: if the
            // selection allows one family with one model, Family and then Model are filled in the
            // same pass. A level is filled only when it is blank and the loader returns exactly
            // one candidate; zero or several leave it blank. Levels below Family also need the
            // level above to be set.
            if (breakerInfo.Family == "") // If the family is blank look at down levels
            {
                List<string> l1 = g.curveLoader.GetFamalies(breakerInfo);
                if (l1.Count == 1)
                {
                    breakerInfo.Family = l1[0];
                }
            }

            if (breakerInfo.Model == "")
            {
                if (breakerInfo.Family != "")
                {
                    List<string> l1 = g.curveLoader.GetModels(breakerInfo);
                    if (l1.Count == 1)
                    {
                        breakerInfo.Model = l1[0];
                    }
                }
            }
            if (breakerInfo.TripUnit == "")
            {
                if (breakerInfo.Model != "")
                {
                    List<string> l1 = g.curveLoader.GetTripUnits(breakerInfo);
                    if (l1.Count == 1)
                    {
                        breakerInfo.TripUnit = l1[0];
                    }
                }
            }
            if (breakerInfo.CurveName == "")
            {
                if (breakerInfo.TripUnit != "")
                {
                    List<string> l1 = g.curveLoader.GetCurveNames(breakerInfo);
                    if (l1.Count == 1)
                    {
                        breakerInfo.CurveName = l1[0];
                    }
                }
            }

            breakerInfo.OnPropertyChanged();// Updates bindings.
        }
        private void OnManufacturer(object sender, RoutedEventArgs e)
        {
            tmpBi = breakerInfo.Clone();
            Picker p = new Picker();
            // Candidates are filtered by the current contents of breakerInfo, so they depend on
            // the levels already chosen.
            p.AddStr(g.curveLoader.GetManufactures(breakerInfo));
            if (p.ShowDialog() == true)
            {
                breakerInfo.Manufacturer = (string)p.RetVal;
                List<string> l1 = g.curveLoader.GetFamalies(breakerInfo);
                if (l1.Count == 1)
                {
                    breakerInfo.Family = l1[0];
                }
                Update();
            }
        }
        private void OnModel(object sender, RoutedEventArgs e)
        {
            tmpBi = breakerInfo.Clone();
            Picker p = new Picker();
            p.AddStr(g.curveLoader.GetModels(breakerInfo));
            if (p.ShowDialog() == true)
            {
                breakerInfo.Model = (string)p.RetVal;
                Update();
            }
        }
        private void OnTripUnit(object sender, RoutedEventArgs e)
        {
            tmpBi = breakerInfo.Clone();
            Picker p = new Picker();
            p.AddStr(g.curveLoader.GetTripUnits(breakerInfo));
            if (p.ShowDialog() == true)
            {
                breakerInfo.TripUnit = (string)p.RetVal;
                Update();
            }
        }
        private void OnCurveName(object sender, RoutedEventArgs e)
        {
            tmpBi = breakerInfo.Clone();
            Picker p = new Picker();
            p.AddStr(g.curveLoader.GetCurveNames(breakerInfo));
            if (p.ShowDialog() == true)
            {
                breakerInfo.CurveName = (string)p.RetVal;
                Update();
            }
        }
        private void OnFamalies(object sender, RoutedEventArgs e)
        {
            tmpBi = breakerInfo.Clone();
            Picker p = new Picker();
            p.AddStr(g.curveLoader.GetFamalies(breakerInfo));
            if (p.ShowDialog() == true)
            {
                breakerInfo.Family = (string)p.RetVal;
                Update();
            }
        }
        private void OnOk(object sender, RoutedEventArgs e)
        {
            // The shared breaker info is replaced before the curve is loaded, so it stays replaced
            // even if LoadCurve returns false.
            g.Data.BreakerInfo = breakerInfo;
            g.Data.BreakerInfo.BreakerSource = SourceEnum.LIBRARY;
            bool retVal = false;

            // DialogResult is true only when LoadCurve succeeds, and only then is
            // g.CurveLibToFromReg called with ToFrom.TO.
            if (CurveHelper.LoadCurve())
            {
                g.CurveLibToFromReg(ToFrom.TO);
                retVal = true;
            }

            this.DialogResult = retVal;
            this.Close();
        }
        public void OnCancel(object sender, RoutedEventArgs e)
        {
            // Cancel leaves g.Data.BreakerInfo untouched apart from the source flag set in the
            // constructor.
            this.DialogResult = false;
            this.Close();
        }
    }
}
