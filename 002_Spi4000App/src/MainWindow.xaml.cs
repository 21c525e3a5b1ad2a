/*
 * Main application window. On first render it shows a splash animation, loads settings, the tag
 * map and the last auto-saved data, and connects to a device chosen through UDP discovery. It also
 * starts a thread that polls the device while no test is running. Each test goes through Start,
 * which resets the interface, installs the ControlParms and runs one RunBackground* method on a
 * new "Execution" thread. Most of these methods poll spiInterface.Query until g.bExit is set, then
 * call EndRun, which queues MainEndRun on the UI thread to switch output off and report trips or
 * errors. Background threads reach the UI only through the dispatcher-based refresh methods, which
 * share one 500 ms stopwatch. g.bIsRunning is the shared flag that gates idle polling and the run
 * bar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;
using System.Threading.Tasks;
using PelneRix;
using Syncfusion.Licensing;
using System.Windows.Controls;
using System.IO;
using Microsoft.Win32;

namespace Spi4000App
{
    public partial class SpiMainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised through OnPropertyChanged; in this file only the ActiveScreen setter raises it,
        /// and other bound values reach the UI when MainThreadRefresh resets DataContext.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Splash-screen storyboards created by RotateObject; CleanUpStoryboard stops and clears
        /// them once initialization finishes.
        /// </summary>
        private List<Storyboard> StoryboardsList;
        /// <summary>
        /// Thread that runs the current test's RunBackground* method; each Start replaces it with a
        /// new thread.
        /// </summary>
        private Thread m_ExecutionThread;
        /// <summary>
        /// Idle polling thread, created only by the startup call of ReconnectToFirmware; it is
        /// marked as a background thread, so it does not keep the process alive.
        /// </summary>
        private Thread m_BackgroundQryThread;
        /// <summary>
        /// Makes GetI return SlidingCurrent instead of CurrentBasedOnTime. Start clears it; the
        /// continuous percent-out run and the smooth-ramp run set it.
        /// </summary>
        private bool m_bUseSlidingAc;

        public SCREENS _ActiveScreen;

        /// <summary>
        /// Hidden whenever no test is running; bindings pick up the change when MainThreadRefresh
        /// resets DataContext.
        /// </summary>
        public System.Windows.Visibility RunBarVisible
        {
            get
            {
                if (g.bIsRunning == false)
                    return System.Windows.Visibility.Hidden;
                return System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// Returned as a string for use as a bound height; the setter discards assignments.
        /// </summary>
        public string IconBarVisibleHeight													//Used to make IconBar disappear
        {
            get
            {
                if (g.bShowIconBar == false)
                    return "0";
                return "60";
            }
            set
            {
            }
        }

        public SCREENS ActiveScreen								//Which screen is active
        {
            get { return this._ActiveScreen; }
            set 
            {
                this._ActiveScreen = value;
                // IsManualScreen is derived from this value, but only "ActiveScreen" is announced
                // here.
                this.OnPropertyChanged("ActiveScreen");
            }
        }

        private int QueryWaitTime = 50; //Delay between queries in the test loops
        private HomeScreenControl HomeScreen = new HomeScreenControl();

        /// <summary>
        /// RunningMessage and RunBackground are plain auto-properties with no change notification.
        /// SetBackgroundRunningMsg sets them and then forces a full refresh so the run bar shows
        /// them.
        /// </summary>
        public string RunningMessage { get; set; } = Spi4000App.Properties.Resources.Running;
        public string RunBackground { get; set; } = "Red";

        public ScreenTemplateSelector screenTemplateSelector = new ScreenTemplateSelector();

        /// <summary>
        /// Constructor for MainWindow
        /// </summary>
        public SpiMainWindow()
        {
            if (App.ThisIsDallenoHardware)
            {
                WindowStyle = WindowStyle.None;//These all shut off the taskbar and any other things, like exit and minimize
                WindowState = WindowState.Maximized;//Makes it Fill the whole screen
                g.Settings.TouchMode = true;
            }

            g.UpdatePickupModes();//Used to tell SPI between 1 to 1, and the Time Based pickup styles

            g.m_CurveFileList = new CurveFileList(App.AppDataPath + @"\Curves");

            // The global tag map is handed to DynamicXamlControl through a static field before
            // InitializeComponent creates any controls.
            DynamicXamlControl.s_LocalTagMap = g.m_TagMap;

            // Starting the throttle stopwatch here lets the first throttled refresh run once 500
            // ms have passed.
            RefreshTimer.Start();

            //Initializes All code before run
            InitializeComponent();
            // g.Main is set after InitializeComponent, so named elements such as ScreenControl
            // exist when other code reaches the window through g.
            g.Main = this;
            // Keeps the run bar above the other elements of its panel.
            Panel.SetZIndex(runBarControl, 1000);

            // The window binds to its own properties, such as RunBarVisible, IconBarVisibleHeight
            // and ActiveScreen.
            DataContext = this;
        }
        /// <summary>
        /// async void because this is an event handler. The splash rings keep spinning while
        /// InitializeApp awaits the device connection; afterwards the blocking grid is hidden and
        /// the animations are stopped.
        /// </summary>
        private async void Window_ContentRendered(object sender, EventArgs e)
        {
            RotateObject(OutsideCircle, true);//Used to rotate the Ring on Splash Screen
            RotateObject(InsideCircle, false);
            await InitializeApp();
            BlockingWaitingGrid.Visibility = System.Windows.Visibility.Collapsed; // disable blocking when done loading
            // clean up storyboard
            CleanUpStoryboard(StoryboardsList);
        }
        /// <summary>
        /// The order of steps matters. Startup flags become settings, the optional database link is
        /// opened, and the device connection is awaited before the tag map, the auto-save file and
        /// the first screen are loaded. Always returns true.
        /// </summary>
        private async Task<bool> InitializeApp()
        {
            // The m_bStart* flags can only switch the matching settings on, never off.
            if (g.m_bStartPdbInterface)
                g.Settings.IsLivePowerDbUpdate = true;
            if (g.m_bStartAltPdbInterface)
                g.Settings.UseAlternateTags = true;

            if (g.Settings.IsLivePowerDbUpdate)
                g.ConnectToPowerDB();//Used for the PowerDB connections
            await ReconnectToFirmware(true);

            g.m_bDatabaseOk = false;
            g.Settings.PowerDbFormGuid = g.RegistryReadStr(RegKey.PDB_FORM_GUID, "ABCQAUKY3GGHJPMONLRZ");
            g.LastPdbXmlDir = g.RegistryReadStr(RegKey.PDB_LAST_DIR, "");
            // The default tag map file is loaded unless live updates are on and the database form
            // already carries a tag map.
            if (!g.Settings.IsLivePowerDbUpdate || !g.PowerDBFormHasTagMap())
            {
                TagMap.LastFile = App.AppDataPath + @"\Default.PdbTm";
                g.m_TagMap.LoadTagMap(TagMap.LastFile, ref g.Settings.PowerDbFormGuid);//Loads the Tagmap file
            }

            // Without the interface flag, the last auto-save is reloaded and the home screen
            // opens; with it, a new database form is started and the breaker settings screen opens
            // instead.
            if (g.m_bStartPdbInterface == false)
            {
                g.ReadFile(g.m_AutoSaveFileName);//Pulls up the last time the app was opened
            }

            if (g.m_bStartPdbInterface == true)
            {
                g.InitNewFormPowerDB();
                g.SetScreen(SCREENS.BREAKER_SETTINGS);

            }
            else
            {
                g.SetScreen(SCREENS.HOME_SCREEN);
            }
            g.Data.BreakerInfo.UpdateCurveAfterRead(false);

            Refresh();
            return true;
        }
        /// <summary>
        /// Runs on the BackgroundQry thread. While no test is running, it queries the device and
        /// invokes MainThreadTemperatureRefresh on the UI thread, then pauses with g.Sleep(10000).
        /// The loop exits only if Application.Current is null after a query.
        /// </summary>
        public void BackgroundQryMethod()
        {
            while (true)
            {
                if (g.bIsRunning == false)
                {
                    g.spiInterface.Query();
                    // Checked before Dispatcher.Invoke because Application.Current can be null
                    // once the application is shutting down.
                    if (Application.Current == null)
                    {
                        break;
                    }
                    Application.Current.Dispatcher.Invoke(MainThreadTemperatureRefresh);
                }

                g.Sleep(10000);
            }
        }
        // method for spinning Wheel (the ring, not the Triangle) For splash Screen
        private void RotateObject(DependencyObject dependencyObject, bool clockWise)
        {
            // setup rotating animation
            int from = (clockWise) ? 0 : 360;
            // From and To are swapped for counterclockwise rotation; the 5-second storyboard and
            // its animation both repeat until CleanUpStoryboard stops them.
            int to = (clockWise) ? 360 : 0;
            Storyboard sb = new Storyboard()
            {
                RepeatBehavior = RepeatBehavior.Forever,
                Duration = new Duration(TimeSpan.FromSeconds(5))
            };

            var animation = new DoubleAnimation()
            {
                From = from,
                To = to,
                Duration = sb.Duration,
                RepeatBehavior = RepeatBehavior.Forever
            };

            Storyboard.SetTarget(animation, dependencyObject);
            // The target's RenderTransform must be a RotateTransform for this property path to
            // resolve.
            Storyboard.SetTargetProperty(animation, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));
            sb.Children.Add(animation);
            sb.Begin();

            if (StoryboardsList == null)
                StoryboardsList = new List<Storyboard>();
            StoryboardsList.Add(sb);
        }
        /// <summary>
        /// A null list is ignored. Stop, Remove and Clear run on this window's dispatcher; an
        /// exception for one storyboard is written to the console and the remaining storyboards are
        /// still processed.
        /// </summary>
        private void CleanUpStoryboard(List<Storyboard> storyboards)
        {
            if(storyboards != null)
            {
                foreach (Storyboard storyboard in storyboards)
                {
                    try
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            storyboard.Stop();
                            storyboard.Remove();
                            storyboard.Children.Clear();
                        });
                    }
                    catch(Exception e)
                    {
                        System.Console.WriteLine(e.Message);
                    }
                } 
            }
        }

        /// <summary>
        /// Method for closing window, (RIGHT BEFORE THE APP IS SHUT OFF) Also asks for saving before it shuts
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // This handler is attached only by the startup call of ReconnectToFirmware. The
            // auto-save runs whatever the user answers; a true answer then saves to
            // LastPdbXmlFile, and SaveFile opens a dialog when that name is empty. The close is
            // never cancelled here.
            g.AutoSave();
            if (mg.Message(Spi4000App.Properties.Resources.SaveOnExitMsg, true))
            {
                SaveFile(g.LastPdbXmlFile);
            }            
        }
        /// <summary>
        /// Method responisible for saving a file
        /// </summary>
        public void SaveFile(string FileName)
        {
            // Before any branch, the settings' tag-map tag is set to MakePdbVar(",") when
            // alternate tags are on, and emptied otherwise. Three paths follow. On
            // ThisIsDallenoHardware with no name, an on-screen dialog writes one file per chosen
            // extension. With no name on other hardware, the standard save dialog is used. With a
            // name, the map is saved directly.
            if (g.Settings.UseAlternateTags)
            {
                g.Settings.m_TagMapTag.m_sValue = g.m_TagMap.MakePdbVar(",");
            }
            else
            {
                g.Settings.m_TagMapTag.m_sValue = "";
            }

            // SaveFileDialog filter syntax: description and pattern pairs separated by '|'.
            string sFileTypesAvailable = "PowerDB XML file (*.pdbxml)|*.PdbXml| Text file  (*.csv)|*.csv";
            
            if (App.ThisIsDallenoHardware && string.IsNullOrWhiteSpace(FileName))
            {
                List<string> typeList = new List<string>();
                typeList.Add(".pdbXml");//Hooks to what the user selects from the drop down
                typeList.Add(".csv");

                EntryBoxAndListOptions aDialog = new EntryBoxAndListOptions(App.ThisIsDallenoHardware, Spi4000App.Properties.Resources.NameFileMessage, FileName, true, typeList);//Opens up the Save Dialog
                aDialog.ShowDialog();

                if (aDialog.OkClicked)//If the user Clicks OK
                {
                    // The name must be nonempty and contain no character from
                    // Path.GetInvalidFileNameChars; otherwise an error message is shown and
                    // nothing is saved.
                    if (!string.IsNullOrEmpty(aDialog.TheTextBoxResult) &&
                        aDialog.TheTextBoxResult.IndexOfAny(Path.GetInvalidFileNameChars()) == -1)
                    {
                        if (aDialog.selectedItems.Count > 0)
                        {
                            foreach (string fileExt in aDialog.selectedItems)
                            {

                                // Files go under AppDataPath\Results, and each selected extension
                                // replaces any extension the user typed; for example, "test.txt"
                                // with ".csv" becomes Results\test.csv. Unlike the dialog path,
                                // this path updates neither LastPdbXmlFile nor LastPdbXmlDir.
                                string path = Path.Combine(App.AppDataPath, "Results", aDialog.TheTextBoxResult);
                                path = Path.ChangeExtension(path, fileExt);

                                g.m_TagMap.SaveToFile(path);                                

                            }
                        }
                        else
                        {
                            //Error message in case something is wrong!
                            new MessageWindow(Spi4000App.Properties.Resources.SaveFileValledType, "30");
                            return;
                        }

                    }
                    else
                    {//Error Message
                        new MessageWindow(Spi4000App.Properties.Resources.SaveFileNameMessage, "30");
                        return;
                    }
                }
            }
            else if (string.IsNullOrWhiteSpace(FileName))
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = sFileTypesAvailable;
                if (Directory.Exists(g.LastPdbXmlDir))
                {
                    saveFileDialog.InitialDirectory = g.LastPdbXmlDir;
                }
                else
                {
                    saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
                // With the overwrite prompt off, the dialog accepts an existing file name without
                // asking.
                saveFileDialog.OverwritePrompt = false;
                var response = saveFileDialog.ShowDialog();
                // ShowDialog returns bool?; only an explicit true saves, and the chosen folder is
                // remembered in the registry for the next dialog.
                if (response == true)
                {
                    g.m_TagMap.SaveToFile(saveFileDialog.FileName);
                    g.LastPdbXmlFile = saveFileDialog.FileName;
                    g.LastPdbXmlDir = Path.GetDirectoryName(saveFileDialog.FileName);
                    g.RegistryWriteStr(RegKey.PDB_LAST_DIR, g.LastPdbXmlDir);
                }
            }
            else
            {
                // A supplied name is saved as is, with no dialog and no update to the remembered
                // file or folder.
                g.m_TagMap.SaveToFile(FileName);
            }
        }

		public void MainThreadTemperatureRefresh()
		{
			// Called on the UI thread by BackgroundQryMethod; does nothing when no screen is
			// shown.
			BaseScreen screen = GetScreen();
			if (screen != null)
			{
				screen.TemperatureRefresh();
			}
		}

		public string ScreenWidth
        {
            get { return "1200"; }
        }

        /// <summary>
        /// Closes any open socket and picks a device from UDP discovery, either automatically or
        /// through the picker dialog. It then opens the connection on a pool thread and reads the
        /// device configuration. A failed open, or a reported firmware version of "1.0" on a real
        /// device, falls back to simulation. Only the startup call starts the polling thread and
        /// hooks the Closing handler, so later calls add neither again. Always returns true.
        /// </summary>
        public async Task<bool> ReconnectToFirmware(bool startup = false)
        {
			g.spiInterface.CloseSocket();
			g.spiInterface.DeviceInfo = null;
             MsUdpScanner discovery = new MsUdpScanner(g.DeviceFilterList, 8001);
            MeggerDevicePicker picker = new MeggerDevicePicker(discovery, 500);
            picker.Prompt = Spi4000App.Properties.Resources.SelectDevice;

            discovery.DeviceDetected += picker.UpdateDisplay;

			if (startup)
			{
				// The pause gives discovery time to fill picker.MeggerDevices before the count is
				// checked.
				await Task.Delay(350);//Delays the scanner for 350 miliseconds
				// Auto-selection needs exactly one detected device on ThisIsDallenoHardware; zero
				// or several devices fall through to the picker dialog.
				if (picker.MeggerDevices.Count == 1 && App.ThisIsDallenoHardware)
				{
					g.spiInterface.DeviceInfo = picker.MeggerDevices[0];
				}
			}

			if (g.spiInterface.DeviceInfo == null)
			{
				// Cancelling the dialog leaves DeviceInfo null, and m_IpAddress and IsSim keep
				// their previous values.
				if ((bool)picker.ShowDialog())
				{
					g.spiInterface.DeviceInfo = (MeggerDeviceInfo)picker.RetVal;
				}
			}

			if (g.spiInterface.DeviceInfo != null)
			{
				g.spiInterface.m_IpAddress = g.spiInterface.DeviceInfo.IpAddress;
				g.IsSim = g.spiInterface.DeviceInfo.IsSimulator;
			}

            discovery.ShutDown();

            // Open runs on a thread-pool thread so the UI thread is not held while connecting.
            bool bOpenOk = await Task.Run(() => g.spiInterface.Open());
            if (bOpenOk == false)
            {
                new MessageWindow(Spi4000App.Properties.Resources.CouldNotConnectF, "30");
                g.IsSim = true;
            }

            g.spiInterface.QueryConfig();

            // Skipped when Open failed, because IsSim is already true by then. On rejection,
            // DeviceInfo is cleared, which also skips the firmware comparison below.
            if (g.spiInterface.FirmwareVersion == "1.0" && !g.IsSim)
            {
                new MessageWindow(Spi4000App.Properties.Resources.BadFConnection, "30");
                g.spiInterface.CloseSocket();
                g.spiInterface.DeviceInfo = null;
                g.IsSim = true;
            }

            await Task.Delay(100);//Adds a delay of 100 miliseconds before anything else happens.

                // The firmware comparison and the serial-number registration happen only when a
                // device is still selected.
                if (g.spiInterface.DeviceInfo != null)
                {
                    g.firmwareUpdate = new FirmwareUpdating.FirmwareUpdatingEntryPoint();
                    g.firmwareUpdate.IsFirmwareTheSame(g.spiInterface.FirmwareVersion, g.spiInterface.DeviceInfo, true);

                    App.SetUnitSN_ForWebServer(g.spiInterface.SerialNum);
                }

            g.spiInterface.Reset();

            await Task.Delay(2000);//2nd Time delay waits for other processes to finish
            g.spiInterface.Query();

            if (startup)
            {
                m_BackgroundQryThread = new Thread(BackgroundQryMethod);
                m_BackgroundQryThread.Name = "BackgroundQry";
                m_BackgroundQryThread.IsBackground = true;
                m_BackgroundQryThread.Start();

                Closing += new CancelEventHandler(MainWindow_Closing);
            }

            return true;
        }

        public void ClearFocus()
        {
            // Focus moves first to the Dummy element and then to the current screen, taking it
            // away from whatever element held it.
            Dummy.Focus();
            BaseScreen currentBaseScreen = GetScreen();
            if (currentBaseScreen != null)
            {
                currentBaseScreen.Focus();
            }
        }
		
        public Visibility IsManualScreen
        {
            get
            {
                // Recomputed from ActiveScreen on each read; the setter ignores assignments.
                if (ActiveScreen == SCREENS.MANUAL_SCREEN)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
            set
            {
            }
        }
		
        protected void OnMouseLeftButtonDown(object sender, RoutedEventArgs e) //one mouse left button pressed triggered
        {
            ClearFocus();
        }

		private void PullSettingsIntoTestParams(ControlParms controlparms)
        {
            // Copies bUseDflOnTiming and maps the settings stop mode onto the trip mode the run
            // uses; a stop mode outside the five cases leaves tripmode unchanged.
            controlparms.bUseDflOnTiming = g.Settings.bUseDflOnTiming;//settings class

            switch (g.Settings.StopMode)
            {
                case SettingsClass.TIMER_STOP_MODE.CURRENT:
                    controlparms.tripmode = ControlParms.TRIPMODE.CURRENT_ACC;
                    break;
                case SettingsClass.TIMER_STOP_MODE.NC_CONTACT:
                    controlparms.tripmode = ControlParms.TRIPMODE.BI2_OPEN;
                    break;
                case SettingsClass.TIMER_STOP_MODE.NO_CONTACT:
                    controlparms.tripmode = ControlParms.TRIPMODE.BI2_CLOSED;
                    break;
                case SettingsClass.TIMER_STOP_MODE.V_APPLIED:
                    controlparms.tripmode = ControlParms.TRIPMODE.BI2_HIGH;
                    break;
                case SettingsClass.TIMER_STOP_MODE.V_REMOVED:
                    controlparms.tripmode = ControlParms.TRIPMODE.BI2_LOW;
                    break;
            }
        }

		//used at end of test, disables current flow and input from SPI and switches the screens
        private void EndRun()
        {
            // BeginInvoke queues MainEndRun without waiting, so the execution thread returns and
            // ends while the UI thread does the cleanup.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => MainEndRun()));
        }
        private void MainEndRun()//Handles what to do after the test/run is done
        {
            bool bNeedsFullAdcReset = false;

            // Output is switched off and the running flag is cleared before any message is shown
            // or logged.
            g.spiInterface.Off();
            g.bIsRunning = false;
            UpdateRunBar();
            GetScreen()?.OnTestDone();
            FastMainThreadRefresh();
            Refresh();

            // Trip handling applies only in FINDI mode. Measured current below 5% of the requested
            // current (for example, under 5 A when 100 A is requested) is reported as an open
            // breaker. Otherwise, a trip without bFindiTripOk is reported as a FindI trip and also
            // requests an ADC reset.
            if (g.spiInterface.bBreakerTrip && g.spiInterface.SpiMode == "FINDI")//Breaker Trip
            {
                string Msg = null;
                if (g.spiInterface.CurrentBasedOnTime < (g.spiInterface.controlParms.fRequestedCurrent * 0.050))
                {
                    Msg = Spi4000App.Properties.Resources.BreakerOpenMsg;
                }
                else if (g.spiInterface.controlParms.bFindiTripOk == false)
                {
                    Msg = Spi4000App.Properties.Resources.FindiTrip;
                    bNeedsFullAdcReset = true;
                }

                if (Msg != null)
                {
                    // With LogMessages set, messages are written to the log instead of being shown
                    // to the user.
                    if (g.spiInterface.controlParms.LogMessages)
                    {
                        Logger.Log("Message: " + Msg);
                    }
                    else
                    {
                        g.Message(Msg, false);
                    }
                }
            }

            if (g.spiInterface.ErrorCode != 0)//Firmware Errors
            {
                if (g.spiInterface.ErrorCode == 13)//Time-out error
                {
                    bNeedsFullAdcReset = true;
                }
                if (g.spiInterface.controlParms.LogMessages)
                {
                    Logger.Log("MessageERROR: " + g.spiInterface.ErrorMsg);
                }
                else
                {
                    g.Message("ERROR: " + g.spiInterface.ErrorMsg, false);
                }
            }

            if (g.spiInterface.ConnectionLost)
            {
                g.Message(Spi4000App.Properties.Resources.ConnectionLost, false);
            }

            if (bNeedsFullAdcReset)
            {
                // Runs last, after all messages, when a FindI trip or a time-out error asked for
                // it.
                g.spiInterface.CheckAdcReset();
            }
        }
        protected void BackgroundTemperature()//Used to check the internal temperature every 3 seconds 
        {
            while (true)
            {
                if (g.bIsRunning == false)
                {
                    g.spiInterface.Query();
                    // Refresh itself queues MainThreadRefresh on the UI thread when it is called
                    // from another thread.
                    Refresh();
                }

                Thread.Sleep(3000);
            }
        }



        protected void RunBackgroundWait()//Triggers delay test
        {
            Logger.Log("In background empty wait");
            // Waits in whole seconds: integer division means 2500 ms gives two one-second steps
            // and anything under 1000 ms gives none. A simulated trip or an abort ends the wait
            // early.
            int iTotalSec = g.spiInterface.controlParms.iWaitAfterMs / 1000;
            while ((iTotalSec > 0) && (g.spiInterface.bSimBreakerTrip == false) && (g.bAbort == false))
            {
                iTotalSec--;
                g.Sleep(1000);
            }
            Logger.Log("End background wait");

            EndRun();
        }

        protected void RunBackgroundFindi()//Triggers IN/Igrd/ufPickup Test
        {
            Logger.Log("In background Findi Only");
            RunFindI();
            Logger.Log("End Findi Only");
            EndRun();
        }

        protected void RunBackgroundTestPulse()//Triggers TestPulse Test
        {
            // Sets the meter range, waits one second, sends the test pulse, then polls until
            // g.bExit; in simulation the loop runs once and stops.
            g.spiInterface.SetRange(g.ActiveElementObj.controlParms.MeterRange);
            Thread.Sleep(1000);
            g.spiInterface.TestPulse();
            Logger.Log("In background TestPulse");
            g.spiInterface.Query();
            while (g.bExit == false)//repeats the Line, until the user exits!
            {
                g.spiInterface.Query();
                FastBackgroundThreadRefresh();
                g.Sleep(QueryWaitTime);
                if (g.IsSim)
                {
                    break;
                }
            }
            Logger.Log("End background Pulse loop");
            EndRun();
        }


        protected void RunBackgroundPulse()//Triggers the regular Pulse test
        {
            // Same polling as RunBackgroundTestPulse, but it first selects PULSE mode, applies the
            // stop-mode settings and sets bFindiTripOk, so MainEndRun does not treat a trip as a
            // failed FindI.
            g.activeTestMode = ActiveTestMode.PULSE;
            g.spiInterface.SetRange(g.ActiveElementObj.controlParms.MeterRange);
            PullSettingsIntoTestParams(g.ActiveElementObj.controlParms);
            g.ActiveElementObj.controlParms.bFindiTripOk = true;
            Thread.Sleep(1000);
            g.spiInterface.Pulse();
            Logger.Log("In background Pulse");
            g.spiInterface.Query();
            while (g.bExit == false)
            {
                g.spiInterface.Query();
                FastBackgroundThreadRefresh();
                g.Sleep(QueryWaitTime);
                if (g.IsSim)
                {
                    break;
                }
            }
            Logger.Log("End background Pulse loop");
            EndRun();
        }
        protected void RunBackgroundContinuousPercentOut()//Generates a constant flow of current at a specified % output through the breaker
        {
            m_bUseSlidingAc = true;//Fed into GetI();
            // Converts percent output to a tap value on a 0–NUM_TAPS scale. For example, 50% of 24 taps gives 12.0.
            g.spiInterface.fLastTap = g.NUM_TAPS * (g.ActiveElementObj.controlParms.fPercentOutput / 100.0);
            Logger.Log("In background Continuous percent out ");
            g.spiInterface.SetRange(g.ActiveElementObj.controlParms.MeterRange);
            PullSettingsIntoTestParams(g.ActiveElementObj.controlParms);
            // Unlike the other continuous runs, the parameters are sent to the device with
            // SetOperationParams before RunContinuous, and no FindI step is run.
            g.spiInterface.SetOperationParams(g.ActiveElementObj.controlParms);
            RunContinuous(false);
            Logger.Log("End background Continuous percent out loop");
            EndRun();
        }
        protected void RunBackgroundContinuousNoFindI()
        {
            // Goes straight to the continuous loop, with no FindI step and without sliding
            // current.
            Logger.Log("In background Continuous (no findI) ");
            g.spiInterface.SetRange(g.ActiveElementObj.controlParms.MeterRange);
            PullSettingsIntoTestParams(g.ActiveElementObj.controlParms);
            RunContinuous(g.Settings.bUseDflOnTiming);
            Logger.Log("End background Continuous percent out loop");
            EndRun();
        }

        protected void RunBackgroundContinuous()
        {
            // Runs FindI, then rests for fPretestSeconds (2.5 s gives 2500 ms) with the data
            // cleared and a rest message shown. It then restores the meter range recorded after
            // FindI and runs the continuous timing loop. g.OkToContinue is checked between stages,
            // so an abort stops the sequence.
            Logger.Log("In background Continuous");
            PullSettingsIntoTestParams(g.spiInterface.controlParms);
            RunFindI();
            if (g.OkToContinue())
            {
                double msRestPeriod = g.spiInterface.controlParms.fPretestSeconds * 1000;//Takes the rest time and converts into milliseconds
                Stopwatch RestTimer = new Stopwatch();
                RestTimer.Start();
                MeterRanges oldMeterRange = g.spiInterface.controlParms.MeterRange;
                Logger.Log("Resting..." + msRestPeriod.ToString("F1") + " ms");
                SetBackgroundRunningMsg(Spi4000App.Properties.Resources.RunMsg_Rest);
                g.spiInterface.ClearData();
                FastBackgroundThreadRefresh();
                while (g.OkToContinue())
                {
                    // BackgroundThreadRefresh defaults to bForce true, so each 10 ms pass
                    // refreshes the UI regardless of the 500 ms throttle.
                    Thread.Sleep(10);
                    if (RestTimer.ElapsedMilliseconds > msRestPeriod)//Once countdown is done, breaks out of loop
                    {
                        break;
                    }
                    BackgroundThreadRefresh();
                }

                if (g.OkToContinue())
                {
                    SetBackgroundRunningMsg(Spi4000App.Properties.Resources.Running);
                    g.spiInterface.SetRange(oldMeterRange);
                    RunContinuous(g.Settings.bUseDflOnTiming);
                }
            }

            Logger.Log("End background Continuous loop");
            EndRun();
        }
        protected void SetBackgroundRunningMsg(string msg, string Color = "Red")
        {
            RunningMessage = msg;
            // An empty message always resets the colour to red, whatever colour was passed.
            if(msg == "" )
            {
                Color = "Red";
            }
            RunBackground = Color;
            BackgroundThreadRefresh();
        }
        /// <summary>
        /// Runs FindI and then the ramp. For a long-time element, if that ramp ends without an
        /// abort, trip or bump, the ramp runs again with the step reversed and scaled by 0.7 to
        /// simulate drop-out. It then runs once more with the step reversed again to return to
        /// pickup. Example: a step of 2 becomes -1.4, then 1.4; the saved step is restored
        /// afterwards.
        /// </summary>
        protected void RunBackgroundSmoothRamp()
        {
            double SaveStep = g.spiInterface.controlParms.fPercentIncrement;
            g.spiInterface.controlParms.bBumped = false;
            PullSettingsIntoTestParams(g.ActiveElementObj.controlParms);
            Logger.Log("In background Smooth Ramp");
            RunFindI();
            if (g.ActiveElementObj.IsLongTime()){
                SetBackgroundRunningMsg(Spi4000App.Properties.Resources.Running_SimBreakerPickup, "Cyan");
            }
            if (g.OkToContinue())
            {
                m_bUseSlidingAc = true;
                RunSmoothRamp(g.Settings.bUseDflOnTiming);
            }
            if (g.ActiveElementObj.IsLongTime()) // if this is first LT test, attempt sim breaker drop out
            {
                if (!g.bAbort && g.spiInterface.State != SpiInterface.STATE.TRIP &&
                    !g.spiInterface.controlParms.bBumped)
                {
                    // Before each extra ramp the device is set done and both trip flags are
                    // cleared, so the ramp starts from a non-tripped state.
                    g.spiInterface.SetDone();
                    g.spiInterface.bBreakerTrip = false;
                    g.spiInterface.bSimBreakerTrip = false;
                    g.spiInterface.controlParms.fPercentIncrement *= -0.7;
                    SetBackgroundRunningMsg(Spi4000App.Properties.Resources.Running_SimBreakerDropout, "LightGreen");
                    RunSmoothRamp(g.Settings.bUseDflOnTiming);
                }
                // return back to normal direction
                if (!g.bAbort && g.spiInterface.State != SpiInterface.STATE.TRIP &&
                    !g.spiInterface.controlParms.bBumped)
                {
                    g.spiInterface.SetDone();
                    g.spiInterface.bBreakerTrip = false;
                    g.spiInterface.bSimBreakerTrip = false;
                    g.spiInterface.controlParms.fPercentIncrement *= -1;
                    SetBackgroundRunningMsg(Spi4000App.Properties.Resources.Running_SimBreakerPickup, "Cyan");
                    RunSmoothRamp(g.Settings.bUseDflOnTiming);
                }
                g.spiInterface.controlParms.fPercentIncrement = SaveStep;
            }
            Logger.Log("End background smoorth ramp");
            EndRun();
        }
        protected void RunBackgroundPulseRamp()
        {
            // Measured current starts at zero; in simulation, RunPulseRamp sets it as the
            // requested current grows.
            g.spiInterface.MeasuredCurrent = 0;
            PullSettingsIntoTestParams(g.spiInterface.controlParms);
            Logger.Log("In background Pulse Ramp");
            RunFindI();
            if (g.OkToContinue())
            {
                RunPulseRamp();
            }
            Logger.Log("End background pulse ramp ");
            EndRun();
        }
        /// <summary>
        /// Requests pickup with fRestCycles, then polls until g.bExit. In simulation, once
        /// fRampPulseMs plus the rest cycles (converted with g.ToMs) have elapsed since
        /// StepStartTime, the requested current is multiplied by g.ToK of the increment and fed to
        /// the simulator.
        /// </summary>
        protected void RunPulseRamp()
        {
            g.activeTestMode = ActiveTestMode.PULSE_RAMP;
            double CurrentRequestedCurrent = g.ActiveElementObj.controlParms.fRequestedCurrent;
            g.Sleep(500);
            Logger.Log("In run pulse Ramp");
            g.spiInterface.Pickup(g.spiInterface.controlParms.fRestCycles);
            DateTime StepStartTime = DateTime.Now;
            g.spiInterface.State = SpiInterface.STATE.IDLE;
            while (g.bExit == false)
            {
                g.spiInterface.Query();
                // Percent output is the last tap divided by NUM_TAPS, times 100; for example, tap
                // 6 of 24 gives 25%.
                g.ActiveElementObj.controlParms.fPercentOutput = (g.spiInterface.fLastTap / g.NUM_TAPS) * 100.0;
                if (g.IsSim)
                {
                    double totalTestMs = g.ActiveElementObj.controlParms.fRampPulseMs + g.ToMs(g.ActiveElementObj.controlParms.fRestCycles);
                    if ((DateTime.Now - StepStartTime).TotalMilliseconds > totalTestMs)
                    {
                        CurrentRequestedCurrent *= g.ToK(g.ActiveElementObj.controlParms.fPercentIncrement);
                        g.UpdateSimPercentOut(CurrentRequestedCurrent);
                        g.spiInterface.MeasuredCurrent = CurrentRequestedCurrent;
                    }
                }
                FastBackgroundThreadRefresh();
                g.Sleep(QueryWaitTime);
            }
            Logger.Log("End run pulse ramp");
        }
        /// <summary>
        /// Starts pickup with zero rest cycles from the IDLE state, then polls; the loop leaves
        /// only when g.bExit becomes true.
        /// </summary>
        protected void RunSmoothRamp(bool bUseDflOnTiming)
        {
            g.activeTestMode = ActiveTestMode.SMOOTH_RAMP;
            Logger.Log("In run Smooth Ramp");
            g.Sleep(500);
            g.spiInterface.State = SpiInterface.STATE.IDLE;
            g.spiInterface.Pickup(0);
            g.spiInterface.Query();
            BackgroundThreadRefresh();
            DateTime StepStartTime = DateTime.Now;
            while (g.bExit == false)
            {
                g.spiInterface.Query();
                g.ActiveElementObj.controlParms.fPercentOutput = (g.spiInterface.fLastTap / g.NUM_TAPS) * 100.0;
                if (g.bExit) break;
                FastBackgroundThreadRefresh();
                g.Sleep(QueryWaitTime);
            }
            Logger.Log("End run smooth ramp");
        }
        protected void RunContinuous(bool bUseDflOnTiming)
        {
            g.activeTestMode = ActiveTestMode.CONTINUOUS;
            // g.SleepEnableDisable is called with true before the timed run and with false after
            // the loop.
            g.SleepEnableDisable(true);
            Logger.Log("In run Continuous");
            g.Sleep(500);
            // DoTiming starts the timed run on the device; polling then continues until g.bExit.
            g.spiInterface.DoTiming(bUseDflOnTiming);
            g.spiInterface.Query();
            while (g.bExit == false)
            {
                g.ActiveElementObj.controlParms.fPercentOutput = (g.spiInterface.fLastTap / g.NUM_TAPS) * 100.0;
                g.spiInterface.Query();
                FastBackgroundThreadRefresh();
                g.Sleep(QueryWaitTime);
            }
            Logger.Log("End run Continuous loop");
            g.SleepEnableDisable(false);
        }
        /// <summary>
        /// Tries FindI up to 8 times. A try that ends in TRIP at 50% output or less, with sliding
        /// current below both -LowZeroThreshold and HighZeroThreshold, counts as a bad connection:
        /// output is doubled, capped at 50%, and FindI is retried. For example, 10% becomes 20, 40
        /// and then 50. Any other outcome ends the tries, and a final TRIP restores the percent
        /// output saved at entry.
        /// </summary>
        protected void RunFindI()//Drop Out and Pickup Test
        {
            g.activeTestMode = ActiveTestMode.FINDI;
            double PrevPercentOut = g.spiInterface.controlParms.fPercentOutput;
            g.ActiveElementObj.controlParms.fLatchRequestedCurrent = g.ActiveElementObj.controlParms.fRequestedCurrent;
            for (int i = 0; i < 8; i++)
            {
                Logger.Log("In FindI  (try " + i.ToString() + " )");
                g.spiInterface.FindI();
                g.spiInterface.Query();
                BackgroundThreadRefresh();
                SetBackgroundRunningMsg(Spi4000App.Properties.Resources.RunMsg_Find);
                while ((g.bExit == false) && (g.spiInterface.State != SpiInterface.STATE.DONE))
                {
                    g.spiInterface.Query();
                    g.ActiveElementObj.controlParms.fPercentOutput = (g.spiInterface.fLastTap / g.NUM_TAPS) * 100.0;
                    FastBackgroundThreadRefresh();
                    g.Sleep(QueryWaitTime);
                    // In simulation one pass is enough: the simulated output is set from the
                    // requested current and the wait stops.
                    if (g.IsSim)
                    {
                        g.UpdateSimPercentOut(g.ActiveElementObj.controlParms.fRequestedCurrent);
                        break;
                    }
                }
                g.Sleep(1000);
                if ((g.spiInterface.State == SpiInterface.STATE.TRIP) &&	//THIS CHECKS FOR A BAD CONNECTION
                     (g.spiInterface.controlParms.fPercentOutput <= 50) &&
                     (g.spiInterface.SlidingCurrent < (g.spiInterface.LowZeroThreshold * -1)) &&
                     (g.spiInterface.SlidingCurrent < g.spiInterface.HighZeroThreshold))
                {
                    g.spiInterface.controlParms.fPercentOutput *= 2;
                    if (g.spiInterface.controlParms.fPercentOutput >= 50)
                        g.spiInterface.controlParms.fPercentOutput = 50;
                }
                else
                    break;
            }
            if (g.spiInterface.State == SpiInterface.STATE.TRIP)
            {
                g.spiInterface.controlParms.fPercentOutput = PrevPercentOut;
            }
            Logger.Log("End Find I ");
            // The quick log is fetched after FindI whatever the outcome.
            g.spiInterface.GetQuickLog();
            SetBackgroundRunningMsg(Spi4000App.Properties.Resources.Running);//Brings the Red bar back to "Running" test mode

        }
        protected void RunBackgroundMomentary()
        {
            // Runs FindI only, like RunBackgroundFindi, then ends the run.
            Logger.Log("In background Momentry");
            RunFindI();
            Logger.Log("End background Momentry loop");
            EndRun();
        }
        public virtual void OnPropertyChanged(string propertyName = null)
        {
            // A null property name tells bindings that all properties have changed.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public void OnHelp()//used to bring up help screen
        {
            GetScreen()?.OnHelp();
        }
        public BaseScreen GetScreen()//takes the current screen and passes it on
        {
            // Expects ScreenControl's first visual child to be a ContentPresenter whose first
            // child is the BaseScreen; before the template is applied, or when a cast fails, the
            // result is null.
            BaseScreen currentControl = null;

            try
            {
                ContentControl contentControl = ScreenControl;
                if (VisualTreeHelper.GetChildrenCount(contentControl) > 0)
                {
                    ContentPresenter curContentPresenter = (ContentPresenter)VisualTreeHelper.GetChild(contentControl, 0);
                    if (VisualTreeHelper.GetChildrenCount(curContentPresenter) > 0)
                        currentControl = (BaseScreen)VisualTreeHelper.GetChild(curContentPresenter, 0);
                }
            }
            catch
            {
               
            }

            return currentControl;
        }
        public void FastMainThreadRefresh()//Refreshes current reading on the screen
        {
            // Runs on the UI thread; background loops reach it through
            // FastBackgroundThreadRefresh.
            BaseScreen screen = GetScreen();
            double I = GetI();
            if (screen != null)
            {
                screen.FastRefresh(I);
            }
        }
        public void MainThreadRefresh()//Visual Refreshes the pages for the user when needed
        {
            BaseScreen screen = GetScreen();
            if (g.bIsRunning)
            {
                // The time bar is fed the displayed current from GetI and the interface's
                // TestTime.
                double I = GetI();
                // The time bar is updated only while a run is active, the current is nonzero and a
                // screen is shown.
                if (I != 0 && screen != null)
                {
                    screen.UpdateTimeBar(I, g.spiInterface.TestTime);
                }
            }
            iconBarControl.Refresh();
            // Resetting DataContext to null and back makes every window binding re-read, which is
            // how the non-notifying properties here reach the UI.
            this.DataContext = null;
            this.DataContext = this;
            g.Data.OnPropertyChanged(null);
            if (screen != null)
            {
                screen.Refresh();
            }
            g.SetToPowerDB();
        }
        public double GetI()//Gets current amps reading during the run, either the sliding or the time based reading
        {
            double I = 0;
            I = g.spiInterface.CurrentBasedOnTime;
            if (m_bUseSlidingAc)
            {
                I = g.spiInterface.SlidingCurrent;
            }
                
            // Truncates rather than rounds: 12.37 becomes 12.3, and 1234.8 becomes 1234.
            I = (I > 1000) ? (int)I : (int)(I * 10) / 10.0; //whole amps above 1000, otherwise one decimal place

            return I;
        }
        /// <summary>
        /// Shared throttle for both background refresh methods; started in the constructor and
        /// restarted after each refresh that runs.
        /// </summary>
        private Stopwatch RefreshTimer = new Stopwatch();
        public void FastBackgroundThreadRefresh()
        {
            // When less than 500 ms have passed since the last refresh, the update is skipped;
            // otherwise the call blocks until the UI thread has run FastMainThreadRefresh.
            if (RefreshTimer.ElapsedMilliseconds < 500)
                return;
            Application.Current.Dispatcher.Invoke(FastMainThreadRefresh);
            RefreshTimer.Reset();
            RefreshTimer.Start();
		}
        public void BackgroundThreadRefresh(bool bForce=true)
        {
            // With the default bForce true it always refreshes; only bForce false applies the
            // throttle. Either way the stopwatch restarts, which delays the next fast refresh.
            if (RefreshTimer.ElapsedMilliseconds < 500 && !bForce)
            {
                Logger.Log("skipping refresh");
                return;
            }
            Application.Current.Dispatcher.Invoke(MainThreadRefresh);
            RefreshTimer.Reset();
            RefreshTimer.Start();
        }
        public void Refresh()
        {
            // Settings, inspection and nameplate sections are visible when any trip element has
            // data. Insulation is visible when contact or insulation resistance data exists. The
            // plots are visible when graphs are enabled, results exist and their own conditions
            // hold.
            g.Data.BreakerInfo.m_bSettingsVisible = !(g.LongTimeElement.IsEmpty() &&
                                                      g.ShortTimeElement.IsEmpty() &&
                                                      g.InstElement.IsEmpty() &&
                                                      g.GroundElement.IsEmpty());
            g.Data.BreakerInfo.m_bInspectionVisible = g.Data.BreakerInfo.m_bSettingsVisible;
            g.Data.BreakerInfo.m_bNameplateVisible = g.Data.BreakerInfo.m_bSettingsVisible;
            g.Data.BreakerInfo.m_bInsulationVisible = !(g.Data.m_ContactResistanceData.IsEmpty() &&
                                                        g.Data.m_InsulationResistanceData.IsEmpty());
            g.Data.BreakerInfo.m_bGroundPlotVisible = g.Settings.IsIncludeGraphInReport && (g.GroundFaultVisible == Visibility.Visible) && !g.IsGeneric() && g.m_bHasNormalResults;
            g.Data.BreakerInfo.m_bPhasePlotVisible = g.Settings.IsIncludeGraphInReport && (g.Data.BreakerInfo.MinICurve.Count > 0) && g.m_bHasNormalResults;

            // MainThreadRefresh runs directly on the UI thread and is queued at Background
            // priority from any other thread.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() => { MainThreadRefresh(); }));
            }
            else
            {
                MainThreadRefresh();
            }
        }

        #region Click Event Commands
		
        void OnHome(object sender, RoutedEventArgs e)
        {
            g.SetScreen(SCREENS.HOME_SCREEN);
        }
        void OnBreakerSettings(object sender, RoutedEventArgs e)
        {
            g.SetScreen(SCREENS.BREAKER_SETTINGS);
         }

        void OnInst(object sender, RoutedEventArgs e)
        {
            g.SetScreen(SCREENS.HOME_SCREEN);
        }
        void OnHelp(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region run buttons
		
        /// <summary>
        /// Each start method below hands its RunBackground* method to Start, which runs it on the
        /// execution thread.
        /// </summary>
        public void TestPulse(ControlParms controlParms)//Used to run the test pulse
        {
            g.spiInterface.controlParms = controlParms;
            Start(RunBackgroundTestPulse, controlParms);
        }
        public void Pulse(ControlParms controlParms)//Used to run the Regular family of Pulsed tests
        {
            g.spiInterface.controlParms = controlParms;
            Start(RunBackgroundPulse, controlParms);
        }

        public void StartSmoothRamp(ControlParms controlParms)//Used to start smooth ramp
        {
            Start(RunBackgroundSmoothRamp, controlParms);
        }
        public void StartBackgroundContinuous(ControlParms controlParms)
        {
            Start(RunBackgroundContinuous, controlParms);
        }
        public void StartBackgroundPulseRamp(ControlParms controlParms)//Used to start PulseRamp. 
        {
            Start(RunBackgroundPulseRamp, controlParms);
        }
        public void StartBackgroundContinuousPercentOut(ControlParms controlParms)
        {
            g.spiInterface.controlParms = controlParms;
            Start(RunBackgroundContinuousPercentOut, controlParms);
        }
        public void StartBackgroundContinuousNoFindI(ControlParms controlParms)
        {
            g.spiInterface.controlParms = controlParms;
            Start(RunBackgroundContinuousNoFindI, controlParms);
        }
        public void StartBackgroundMomentary(ControlParms controlParms)
        {
            Start(RunBackgroundMomentary, controlParms);
        }
        public void StartBackgroundFindi(ControlParms controlParms)//Used to start FindI() tests
        {
            Start(RunBackgroundFindi, controlParms);
        }
        public void StartBackgroundWait(ControlParms controlParms)
        {
            Start(RunBackgroundWait, controlParms);
        }


        /// <summary>
        /// Resets the device and the abort flag, installs the parameters, and clears bFindiTripOk
        /// and sliding-current mode. It then creates a new foreground thread named Execution and
        /// sets g.bIsRunning before starting it, so the idle poller stops querying.
        /// </summary>
        protected void Start(ThreadStart BackgroundMethod, ControlParms controlParms)
        {
            g.spiInterface.Reset();
            g.bAbort = false;
            g.spiInterface.controlParms = controlParms;
            // Cleared here; in this file only RunBackgroundPulse sets it to true.
            controlParms.bFindiTripOk = false;
            m_bUseSlidingAc = false;
            if (g.IsSim)
            {
                g.UpdateSimCurrent();

            }
            if (m_ExecutionThread != null)
            {
                m_ExecutionThread = null;
            }
            m_ExecutionThread = new Thread(BackgroundMethod);
            m_ExecutionThread.Name = "Execution";
            g.bIsRunning = true;
            UpdateRunBar();
            RunningMessage = Spi4000App.Properties.Resources.Running;
            m_ExecutionThread.Start();
            Refresh();
        }
        #endregion

        public void UpdateRunBar()
        {

        }
        public void OnStartupCheckDBStatus()
        {

        }

        private void MainWindow_GotFocus(object sender, RoutedEventArgs e)
        {
            // Runs each time the window gains focus.
            g.CheckForNewPowerDBForm();
        }
    }
}
