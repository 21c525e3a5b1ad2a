/*
 * Drives the timing and pickup test screen for the active test element, using the shared state on
 * g. The constructor binds the results table and chooses the ground or phase breaker curves.
 * During a test, FastRefresh updates the readouts and the vertical test line on the graph, and
 * OnTestDone saves the results and clears that line. For long-time elements, the wheel and the
 * arrow keys change the pickup level through PickupBump, the same path the increment buttons use.
 * The buttons at the end add or remove timing points and switch the pickup mode, then rebuild the
 * view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using PelneRix;

namespace Spi4000App
{
    public partial class TimingScreen : BaseScreen
    {
        public float Time;
        protected double PanelHeight;

        public TimingScreen()
        {
            InitializeComponent();
            SizeChanged += OnWindowSizeChanged;
            PreviewMouseWheel += OnMouseWheelScroll;
            // Registered with handledEventsToo set to true, so the arrow keys still reach
            // OnDirectionKey when a child control has already handled them.
            AddHandler(KeyDownEvent, new KeyEventHandler(OnDirectionKey), true);

            ResultsTable.m_TestElement = g.ActiveElementObj;

            Refresh();

            //update breaker graph curves
            if (g.ActiveElementObj == g.GroundElement)
            {
                // Ground elements use the ground-current limit curves; all other elements use the
                // phase curves.
                breakerGraph.model.MinLine = g.Data.BreakerInfo.MinIGndCurve;
                breakerGraph.model.MaxLine = g.Data.BreakerInfo.MaxIGndCurve;
            }
            else
            {
                breakerGraph.model.MinLine = g.Data.BreakerInfo.MinICurve;
                breakerGraph.model.MaxLine = g.Data.BreakerInfo.MaxICurve;
            }
            // Signals a change so the graph redraws with the newly assigned curves.
            breakerGraph.model.RaisePropertyChange(".ctor");
            breakerGraph.model.traceSelection = g.Data.traceSelection;
        }
        /// <summary>
        /// Update the time bar on the timing bargraph
        /// </summary>
        /// <param name="Current"></param>
        /// <param name="Time"></param>
        public override void UpdateTimeBar(double Current, double Time)
        {
            TestRecord rec = g.ActiveTestRecord;

            double minVal = 0;
            double maxVal = 100;
            // Generic tests and empty curves keep the 0 to 100 default range.
            if ((!g.IsGeneric()) && (breakerGraph.model.MinLine.Count > 0))
            {
                // With a minimum curve running from (0.5 A, 1000 s) down to (20 A, 0.05 s), minVal
                // is 0.05 and maxVal is 1000.
                minVal = breakerGraph.model.MinLine.Last().Y; //threshold value for pickup bar
                maxVal = breakerGraph.model.MinLine.First().Y; //maximum time on timing, zero on pickup
            }

            // Both calls pass Current as both x values, so the line is vertical; a timing test
            // ends it at the measured time, a pickup test spans the full curve range.
            if (rec.IsTiming)
            {
                // Timing tests judge pass or fail on elapsed time, and pickup tests on current.
                bool bPass = rec.IsPass(Time);
                breakerGraph.SetTestLine(Current, minVal, Current, Time, bPass, true);
            }
            else
            {
                bool bPass = rec.IsPass(Current);
                breakerGraph.SetTestLine(Current, minVal, Current, maxVal, bPass, false);
            }

        }
        public override void OnTestDone()
        {
            ResultsTable.SaveResults();
            // All-zero coordinates take the test line off the graph once the test is over.
            breakerGraph.SetTestLine(0, 0, 0, 0, false, false);

            //save the active element results
            if (g.ActiveElementObj.IsGround())
            {
                g.Data.UpdateResultsPoint(g.ActiveElementObj, (int)ResultsTable.ActivePhase);
            }
            else
            {
                g.Data.UpdateResultsPoint(g.ActiveElementObj, (int)ResultsTable.ActivePhase);
            }
            // Autosaves only after the results point is updated, so the saved data includes this
            // test.
            g.AutoSave();
        }

        public override void OnHelp()
        {
            g.Help("timing help");
        }


        // called at the fast refresh rate
        public override void FastRefresh(double I)
        {
            Logger.Log("Fast refresh" + I.ToString());
            TimeBox.Text = g.spiInterface.TimeStr;
            CurrentBox.Text = g.FormatIEqual(I);
            VoltageBox.Text = g.ActiveElementObj.InputVoltageStr;
            TemperaturesDisplay.Content = g.ActiveElementObj.Temperatures;
            UpdateTimeBar(I, g.spiInterface.TestTime);
            // Focus is taken back on every fast refresh, so key presses reach this screen during a
            // test.
            Focus();
        }

        // called at the very slow temperature rate update
        public override void TemperatureRefresh()
        {
            TemperaturesDisplay.Content = g.ActiveElementObj.Temperatures;
        }



        public override void Refresh()
        {
            // clear curves
            if (g.IsGeneric())
            {
                // Generic tests have no breaker curves, so any old ones are removed.
                breakerGraph.ClearCurves();
            }
            if (g.ActiveElementObj != null)
            {
                // Setting null first makes the bindings update again even when the same element is
                // assigned.
                DataContext = null;
                DataContext = g.ActiveElementObj;
                g.Data.UpdateResultsPoints();

                breakerGraph.model.IsPlotGround = g.ActiveElementObj.IsGround();
                breakerGraph.model.Refresh();

                // set time or cycles label
                if (g.Settings.IsTimeCycles == true)
                {
                    breakerGraph.model.CyclesOrSeconds = Properties.Resources.Time + "  (cy)";
                }
                else
                {
                    breakerGraph.model.CyclesOrSeconds = Properties.Resources.Time + "  (s)";
                }
                ResultsTable.m_TestElement = g.ActiveElementObj;
                ResultsTable.Refresh(null);

                // Called at the end of every refresh that has an active element.
                g.SetToPowerDB();
            }
        }

        protected void OnWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            PanelHeight = e.NewSize.Height;
        }

        #region Scroll handling
        private void PickupBump(bool up)
        {
            // A negative increment flips the direction, so the same up request moves the pickup
            // level the other way; for example, with -5, up=true becomes Bump(false, -5).
            if (g.ActiveElementObj.controlParms.fPercentIncrement < 0)
            {
                up = !up;
            }
            g.spiInterface.Bump(up, g.ActiveElementObj.controlParms.fPercentIncrement);
        }

        protected void OnMouseWheelScroll(object sender, MouseWheelEventArgs e)
        {
            // Only long-time elements respond to the wheel; a zero Delta does nothing.
            if (g.ActiveElementObj.IsLongTime())
            {
                if (g.spiInterface?.controlParms != null)
                {
                    if (e.Delta > 0)
                    {
                        PickupBump(true);
                    }
                    else if (e.Delta < 0)
                    {
                        PickupBump(false);
                    }
                }
            }
        }

        protected void OnDirectionKey(object sender, KeyEventArgs e)
        {
            if (g.ActiveElementObj.IsLongTime())
            {
                if (e.Key == System.Windows.Input.Key.Up)
                {
                    PickupBump(true);
                    e.Handled = true;
                }
                else if (e.Key == System.Windows.Input.Key.Down)
                {
                    PickupBump(false);
                    e.Handled = true;
                }
            }
        }
        #endregion

        #region button events

        protected void OnIncrement(object sender, RoutedEventArgs e)
        {
            PickupBump(true);
        }

        protected void OnDecrement(object sender, RoutedEventArgs e)
        {
            PickupBump(false);
        }

        private void OnAddRemoveTimingPoint(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            TestElement te = (TestElement)b.DataContext;
            var timings = te.Records;

            // Any tag other than "plus" is handled as a remove request.
            if (b.Tag.ToString() == "plus")
            {
                // Adding stops at four records, counting every record in the list.
                if (timings.Count > 3)
                {
                    g.Message(Properties.Resources.TooManyTiming, false);
                }
                else
                {
                    var rec = new TestRecord(true, timings.Count, te);
                    timings.Add(rec);
                }
            }
            else
            {
                // Removing always leaves at least one timing point; the last record's tags are
                // cleared before it is dropped.
                if (te.NumTimingPoints() > 1)
                {
                    var rec = timings[timings.Count - 1];
                    rec.ClearTags();
                    timings.RemoveAt(timings.Count - 1);
                }
                else
                {
                    g.Message(Properties.Resources.NoTimingPointsToRemove, false);
                }
            }
            // Rebuilds the data context and results table so the changed record list is shown.
            Refresh();
        }
        private void OnPickupMode(object sender, RoutedEventArgs e)
        {
            List<string> list = new List<string>();
            list.Add(Properties.Resources.PickupModeAccurateMenu);
            list.Add(Properties.Resources.PickupModeFastMenu);

            Button b = (Button)sender;
            TestElement te = (TestElement)b.DataContext;
            Picker pk = new Picker(list, 400);
            var res = pk.ShowDialog();
            // Cancelling the picker leaves the mode and the button text unchanged.
            if (res == true)
            {
                te.m_PickupModeIsPulse = (pk.RetValStr == Properties.Resources.PickupModeAccurateMenu);
                if (!te.m_PickupModeIsPulse)
                {
                    // Fast mode sets the ramp pulse time to 50 ms; accurate mode leaves the
                    // current value as it is.
                    te.controlParms.fRampPulseMs = 50;
                }
                b.Content = te.PickupModeText;
            }
        }
        #endregion
    }
}
