/*
 * Backs the settings screen: each click handler flips or picks one value on g.Settings (or on
 * g.Data.BreakerInfo) and then calls OnPropertyChanged so the bound controls redraw, since
 * DataContext is g.Settings itself. Some handlers also push the change outward, to the SPI
 * hardware through g.spiInterface, to PowerDB through g.SetToPowerDB, or to the registry.
 * Picker-based handlers cast the picker's return value to an enum or switch on it, so the order of
 * each option list is tied to those values. The simulator button writes an executable embedded in
 * this assembly to disk and starts it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Shared;
using System.IO;
using PelneRix;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Spi4000App
{
    public partial class SettingsControl : BaseScreen
    {
        public SettingsControl()
        {
            InitializeComponent();
            DataContext = g.Settings;
            // A PowerDB tag editor is dropped, and live update switched off, when PowerDB is no
            // longer running.
            if( g.m_PdbFormTagEditor != null && PelneRix.PdbFormTagEditor.IsPdbRunning() == false )
            {
                g.m_PdbFormTagEditor = null;
                g.Settings.IsLivePowerDbUpdate = false;
            }

            // If this tool is one of Meggers tools... Purchased Ethernet IP address will come from SPI4000
            // Otherwise we need to display the console ethernet IP address
            WebTrInfoButton.Visibility = App.ThisIsDallenoHardware ? Visibility.Visible : Visibility.Collapsed;
            // The Web Transfer button shows only on App.ThisIsDallenoHardware and the Simulator
            // button only when it is false.
            SimulatorButton.Visibility = App.ThisIsDallenoHardware ? Visibility.Collapsed : Visibility.Visible;

            g.spiInterface.Read();

            // Cleared whatever the check above found; that check matters only for turning
            // IsLivePowerDbUpdate off.
            g.m_PdbFormTagEditor = null;
        }

        public override void Refresh()
        {
            // Assigning the same object again would not make WPF re-evaluate bindings, so
            // DataContext goes through null to force every binding to re-read g.Settings.
            DataContext = null;
            DataContext = g.Settings;
        }
        private void OnTouchMode(object sender, RoutedEventArgs e)
        {
            // Toggle pattern used by most handlers here: flip the flag, then raise
            // OnPropertyChanged so the bound controls show the new value; without that call the
            // screen keeps the old one.
            g.Settings.TouchMode = !g.Settings.TouchMode;
            g.Settings.OnPropertyChanged();
        }
        private void OnAutoSave(object sender, RoutedEventArgs e)
        {
            g.Settings.IsAutoSave = !g.Settings.IsAutoSave;
            g.Settings.OnPropertyChanged();
        }

        /// <summary>
        /// Writes a numbered trace line to the console, then calls COMHelper.getActiveObject for
        /// progID; a failure is reported to the console rather than thrown, and the returned object
        /// is not kept.
        /// </summary>
        static void GetObj(int i, string progID)
        {
            string str = "\n" + i.ToString() + ") Object obj = GetActiveObject(\"" + progID + "\")";
            Console.WriteLine(str);
            try
            {
                COMHelper.getActiveObject(progID);
            }
            catch (Exception e)
            {
                // Only the first 43 characters of the exception text are printed.
                Console.Write("\n   Failure: obj did not get initialized\n   Exception = " + e.ToString().Substring(0, 43));
            }
        }
        private void OnPowerDBLiveUpdate(object sender, RoutedEventArgs e)
        {
            // Only switching on needs checks; switching off is applied directly.
            bool val = !g.Settings.IsLivePowerDbUpdate;
            if (val == true)
            {
                // Short-circuit order matters: g.ConnectToPowerDB is attempted only when PowerDB
                // is running, and the startup options appear only after a successful connection.
                if (PelneRix.PdbFormTagEditor.IsPdbRunning() && g.ConnectToPowerDB())
                {
                    g.Settings.DisplayPowerDBStartupOptions();
                }
                else
                {
                    // No PowerDb running, so I cannot connect!!
                    val = false; // false out connecting to that!
                }
            }
            // If either check failed, val was reset, so the flag stays false instead of showing a
            // live connection.
            g.Settings.IsLivePowerDbUpdate = val;
            g.Settings.OnPropertyChanged();
        }

        private void OnPowerDBUseAltTags(object sender, RoutedEventArgs e)
        {
            g.Settings.UseAlternateTags = !g.Settings.UseAlternateTags;
            g.Settings.OnPropertyChanged();
        }

        private void OnSetFormGuid(object sender, RoutedEventArgs e)
        {
            // The prompt is seeded with the current GUID, and the entry box is widened to fit it.
            EnterWindow ew = new EnterWindow("PowerDB Form GUID:", g.Settings.PowerDbFormGuid, "30");
            ew.enterBox.MinWidth = 500;
            if (ew.ShowDialog() == true)
            {
                // Only an accepted dialog changes anything; the new GUID goes both to settings and
                // to the PDB_FORM_GUID registry key.
                g.Settings.PowerDbFormGuid = ew.EnterText;
                g.RegistryWriteStr(RegKey.PDB_FORM_GUID, ew.EnterText);
            }
        }

        private void OnEditTagMapping(object sender, RoutedEventArgs e)
        {
            // The tag map editor starts from g.m_TagMap, the current form GUID and
            // App.AppDataPath; its dialog result is not read here.
            TagMap m = new TagMap(g.m_TagMap);
            m.m_FormGuid = g.Settings.PowerDbFormGuid;
            m.InitDirectory(App.AppDataPath);
            m.ShowDialog();
        }
        private void OnIncludeGraphInReport(object sender, RoutedEventArgs e)
        {
            g.Settings.IsIncludeGraphInReport = !g.Settings.IsIncludeGraphInReport;
            g.Settings.OnPropertyChanged();
            // Besides the binding update, this setting refreshes the main window and is sent on
            // through g.SetToPowerDB.
            g.Main.Refresh();
            g.SetToPowerDB();
        }
        private void OnCompressedReport(object sender, RoutedEventArgs e)
        {
            g.Settings.IsCompressedReport = !g.Settings.IsCompressedReport;
            g.Settings.OnPropertyChanged();
        }
        private void OnUseAsFoundAsLeft(object sender, RoutedEventArgs e)
        {
            // These two options live on the breaker info in g.Data, not on g.Settings, so they are
            // sent through g.SetToPowerDB; OnPropertyChanged on g.Settings is still raised to
            // refresh the screen.
            g.Data.BreakerInfo.m_bHasAsFoundAsLeft = !g.Data.BreakerInfo.m_bHasAsFoundAsLeft;
            g.SetToPowerDB();
            g.Settings.OnPropertyChanged();
        }
        private void OnHasNeutralPhase(object sender, RoutedEventArgs e)
        {
            g.Data.BreakerInfo.m_bHasNeutral = !g.Data.BreakerInfo.m_bHasNeutral;
            g.SetToPowerDB();
            g.Settings.OnPropertyChanged();
        }

        public override void OnHelp()
        {
            g.Help("settings help");
        }

        private void OnTimerUnit(object sender, RoutedEventArgs e)
        {
            g.Settings.IsTimeCycles = !g.Settings.IsTimeCycles;
            g.Settings.OnPropertyChanged();
        }

        private void OnPhaseLabel(object sender, RoutedEventArgs e)
        {
            Picker p = new Picker();
            // The picker is filled around the current PhaseLabelMode, and its return value is cast
            // straight to PhaseLabelEnum.
            g.AddToPicker(p, g.Settings.PhaseLabelMode, 300);
            if (p.ShowDialog() == true)
            {
                g.Settings.PhaseLabelMode = (SettingsClass.PhaseLabelEnum)p.RetVal;
                g.Settings.OnPropertyChanged();
            }
        }
        private void OnEnableDfl(object sender, RoutedEventArgs e)
        {
            g.Settings.bUseDflOnTiming = !g.Settings.bUseDflOnTiming;
            g.Settings.OnPropertyChanged();
        }

        private void OnSeriesMode(object sender, RoutedEventArgs e)
        {
            // The flag is flipped first so SetSeriesMode receives the new state; no result from
            // SetSeriesMode is read, so the setting changes either way.
            g.Settings.bSeriesModeEnabled = !g.Settings.bSeriesModeEnabled; // Toggle it.
            g.spiInterface.SetSeriesMode(g.Settings.bSeriesModeEnabled); // Send toggled interpreation
            g.Settings.OnPropertyChanged();
        }
        private void OnEthernetMode(object sender, RoutedEventArgs e)
        {
            g.Settings.IsDhcp = !g.Settings.IsDhcp;
            g.Settings.OnPropertyChanged();
        }
        private void OnShowInputVoltage(object sender, RoutedEventArgs e)
        {
            g.Settings.IsShowInputVoltage = !g.Settings.IsShowInputVoltage;
            g.Settings.OnPropertyChanged();
        }
        private void OnDefaultSettingsOptons(object sender, RoutedEventArgs e)
        {
            // The list order fixes the picker's return index: 0 saves as default, 1 restores
            // defaults, 2 restores factory settings, matching the switch below, so reordering one
            // means reordering the other.
            List<string> l1 = new List<string>() { Spi4000App.Properties.Resources.SaveAsDefault, Spi4000App.Properties.Resources.RestoreDefault, Spi4000App.Properties.Resources.RestoreFactory };
            Picker p = new Picker(l1, 300);
            if (p.ShowDialog() == true)
            {
                switch (p.RetVal)
                {
                    case 0:
                        g.Settings.SaveAsDefault();
                        break;
                    case 1:
                        g.Settings.RestoreDefault();
                        break;
                    case 2:
                        g.Settings.RestoreFactory();
                        break;
                }
                g.Settings.OnPropertyChanged();
            }
            // Raised again even when the picker was cancelled, so the screen re-reads g.Settings
            // in every case.
            g.Settings.OnPropertyChanged();
        }
        private void OnStopMode(object sender, RoutedEventArgs e)
        {
            // The return value is cast to TIMER_STOP_MODE, so the order of TimerModes must follow
            // that enum's values.
            Picker p = new Picker(SettingsClass.TimerModes, 400);
            if (p.ShowDialog() == true)
            {
                g.Settings.StopMode = (SettingsClass.TIMER_STOP_MODE)p.RetVal;
                g.Settings.OnPropertyChanged();
            }
        }
        private void OnCalibration(object sender, RoutedEventArgs e)
        {
            ManualCalDlg dlg = new ManualCalDlg();
            dlg.ShowDialog();
            // Runs after ShowDialog returns, however the dialog was closed.
            g.spiInterface.CalMode(false); // Take it out of cal mode when exiting.
        }
        private void OnVoltageMode(object sender, RoutedEventArgs e) //Set Line Input SPI120 or SPI240
        {
            bool returnValue = false; // 120V is default (Initialized values)
            Picker p = new Picker(SettingsClass.VoltageModes, 400);
            if (p.ShowDialog() == true)
            {
                // Matched against the localized resource text, so any other selection requests 120
                // V mode.
                if (p.RetValStr == Properties.Resources.LineVoltageMode240)
                    returnValue = true; // 240V selected!
                // The hardware call is made for either choice; bUse240VoltMode changes only when
                // it returns true, otherwise the old setting stays and a message is shown.
                if (g.spiInterface.SetTo240VacMode(returnValue))
                {
                    g.Settings.bUse240VoltMode = returnValue; // Reflect user change in correct dialogs in GUI
                }
                else
                {
                    // 240V selected, but not there
                    new MessageWindow(Properties.Resources.LineInputNot240, "30");
                }
                g.Settings.OnPropertyChanged();
            }
        }
        public Visibility VoltageModeVisible
        {
            get
            {
                // The voltage-mode control is shown only for build Ver.v4001; every other build
                // collapses it.
                if (g.spiInterface.SpiBuildVersion != Ver.v4001)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        protected void UpdateFirmware()
        {
            new MessageWindow("Update firware TBD", "30");
        }

        private void OnChangeDatabase(object sender, RoutedEventArgs e)
        {
        }

        private void LanguageButton_Click(object sender, RoutedEventArgs e)
        {
            LanguageSettingsWindow langWindow = new LanguageSettingsWindow();
            langWindow.ShowDialog();
        }

        private void WebTrInfoButton_Click(object sender, RoutedEventArgs e)
        {
            // The message is the transfer text followed on a new line by
            // g.Settings.WebServerIpMessage.
            String infoMessage = Properties.Resources.WebToolTransferMessage + Environment.NewLine + g.Settings.WebServerIpMessage;
            new MessageWindow(infoMessage, "20");
        }

        private void SoftwareUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            SoftwareUpdateWindow updateWin = new SoftwareUpdateWindow();
            updateWin.ShowDialog();
        }

        private void SimulatorButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless g.ProgramData already exists; only the Simulator subfolder
            // beneath it is created.
            if (Directory.Exists(g.ProgramData))
            {
                // Extraction overwrites any Spi4000Sim.exe already in that folder.
                string newExeFile = GetEmbeddedFileAndWriteOut(Path.Combine(g.ProgramData, "Simulator"), "Spi4000Sim.exe");

                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.FileName = newExeFile;

                // A failed write-out has been logged; a missing file is not started.
                if (File.Exists(newExeFile))
                {
                    process.Start();
                }
            }
        }

        private string GetEmbeddedFileAndWriteOut(string dirPath, string fileName)
        {
            var newExeFile = Path.Combine(dirPath, fileName);
            try
            {
                // CreateDirectory does nothing if the folder exists, so repeated runs reuse it.
                Directory.CreateDirectory(dirPath);

                Assembly tmpasm = Assembly.GetExecutingAssembly();
                var resources = tmpasm.GetManifestResourceNames();
                foreach (var item in resources)
                {
                    // Manifest resource names carry a namespace and folder prefix, so the file is
                    // found by suffix; the first match is written and the loop stops.
                    if (item.EndsWith(fileName))
                    {
                        using (MemoryStream stream = new MemoryStream())
                        {
                            using (Stream peStream = tmpasm.GetManifestResourceStream(item))
                            {
                                // The resource is copied into memory and written in one call,
                                // replacing any existing file at newExeFile.
                                peStream.CopyTo(stream);
                                File.WriteAllBytes(newExeFile, stream.ToArray());
                            };
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, not rethrown, so the caller gets the path either way.
                Logger.Log("Issue gettng embedded:" + newExeFile, ex);
            }
            // If no resource matched, nothing was written, and a file left there earlier would
            // still pass the caller's existence check.
            return newExeFile;
        }
    }
}
