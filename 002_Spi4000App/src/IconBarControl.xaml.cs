/*
 * Code-behind for a toolbar control whose buttons and menu hand each user action to the static `g`
 * object, and whose visibility properties are read by XAML bindings with the control as its own
 * DataContext. Those getters work out their value from `g` state on every read and raise no change
 * notification, so `Refresh` has to be called to make the bar show new state. `OnFile` shows a
 * modal `FileMenu` and acts on the option it returns: opening, saving, clearing or printing data,
 * saving a log, or opening a file explorer window. Most branches that change data end with
 * `g.Main.Refresh()` so the screens redraw.
 */
using PelneRix;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using PdbFormViewerLib;
using Spi4000App.Properties;

namespace Spi4000App
{
    /// <summary>
    /// Interaction logic for IconBarControl.xaml
    /// </summary>
    public partial class IconBarControl : UserControl
    {
        public IconBarControl()
        {
            InitializeComponent();

            // initialize the bindings
            this.DataContext = this;
        }

        // refresh the binding
        public void Refresh()
        {
            // Setting null and then `this` again makes WPF re-read every binding, because the
            // properties below raise no change notification and re-assigning the same DataContext
            // alone would not re-evaluate them.
            this.DataContext = null;
            this.DataContext = this;
        }

        #region Command Binding Logic

        /// <summary>
        /// Collapsed rather than Hidden removes the button from the layout, so other buttons close
        /// the gap on the screen where `g.ActiveScreen` equals `g.IconBar_Username`.
        /// </summary>
        public Visibility HomeButtonVis
        {
            get
            {
                if (g.ActiveScreen == g.IconBar_Username)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        public Visibility ShortTimeVis
        {
            get
            {
                // Hidden keeps the button's layout slot, so the buttons beside it do not shift
                // when this element is turned on or off.
                if (g.ShortTimeElement.IsEnabled())
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }

        public Visibility InstVis
        {
            get
            {
                if (g.InstElement.IsEnabled())
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }

        public Visibility PdbRefreshVisible
        {
            get
            {
                if (g.Settings.IsLivePowerDbUpdate)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }

        /// <summary>
        /// Always the opposite of `HomeButtonVis`: the reconnect button takes the place of the home
        /// button, and only on the `g.IconBar_Username` screen.
        /// </summary>
        public Visibility ReconnectVis
        {
            get
            {
                if (HomeButtonVis == Visibility.Collapsed)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        private void OnLongTime(object sender, RoutedEventArgs e)
        {
            g.OnLongTime();
        }
        private void OnDummy(object sender, RoutedEventArgs e)
        {

        }
        private void OnManual(object sender, RoutedEventArgs e)
        {
            g.OnManual();
        }

        private void OnNameplate(object sender, RoutedEventArgs e)
        {
            g.OnNameplate();
        }

        private void OnRefreshPdb(object sender, RoutedEventArgs e)
        {
            // Reads first, then refreshes, so the redraw shows the newly read values.
            g.ReadFromPowerDB();
            g.Main.Refresh();
        }

        private void OnShortTime(object sender, RoutedEventArgs e)
        {
            g.OnShortTime();
        }

        private void OnInst(object sender, RoutedEventArgs e)
        {
            g.OnInst();
        }

        private void OnGround(object sender, RoutedEventArgs e)
        {
            g.OnGround();
        }

        private void OnMoldedCase(object sender, RoutedEventArgs e)
        {
            g.OnMoldedCase();
        }

        private void OnHome(object sender, RoutedEventArgs e)
        {
            g.OnHome();
        }

        private void OnSettings(object sender, RoutedEventArgs e)
        {
            g.OnSettings();
        }

        /// <summary>
        /// Holds the open, save and save-as resource strings, in that order.
        /// </summary>
        public static List<string> FileOptions = new List<string> { Properties.Resources.FileOpen, Properties.Resources.FileSave, Properties.Resources.FileSaveAs };

        private void OnFile(object sender, RoutedEventArgs e)
        {
            FileMenu fm = new FileMenu(null, 38, 160, false);
            // Copied from the current settings before the menu opens, so every branch below uses
            // the tag and form settings in force at the time of the click.
            PelneRix.TagMapRecord.bUseAltTags = g.Settings.UseAlternateTags;
            g.m_TagMap.FormGUID = g.Settings.PowerDbFormGuid;

            // Two filter entries, one for `.pdbxml` files and one for `.csv` files; the open
            // branch uses it.
            string PowerDbXmlFilter = @"PowerDB XML file (*.pdbxml)|*.PdbXml| Text file  (*.csv)|*.csv";
            if (fm.ShowDialog() == true)
            {
                switch (fm.RetVal)
                {
                    case FileMenu.FM_OPTIONS.FM_OPEN_PREV_FILE:
                        g.Main.SaveFile(g.LastPdbXmlFile);
                        break;

                    case FileMenu.FM_OPTIONS.FM_OPEN_FILE:
                        MessageWindow warnMessage = new OkCancelWindow(Properties.Resources.FileOpenWarning, "30");
                        if (warnMessage.IsOk)
                        {
                            Microsoft.Win32.OpenFileDialog openFileDlg = new Microsoft.Win32.OpenFileDialog();
                            openFileDlg.Filter = PowerDbXmlFilter;
                            // Only on this hardware does the dialog start in the Results folder
                            // under `g.ProgramData`; otherwise the dialog picks its own start
                            // folder.
                            if (App.ThisIsDallenoHardware)
                                openFileDlg.InitialDirectory = Path.Combine(g.ProgramData, "Results");
                            Nullable<bool> result = openFileDlg.ShowDialog();
                            if (result == true)
                            {
                                // The chosen path and its folder are stored, and the folder is
                                // written to the registry, before the file is read.
                                g.LastPdbXmlFile = openFileDlg.FileName;
                                g.LastPdbXmlDir = Path.GetDirectoryName(openFileDlg.FileName);
                                g.RegistryWriteStr(RegKey.PDB_LAST_DIR, g.LastPdbXmlDir);
                                g.ReadFile(openFileDlg.FileName);
                                // Redraws so the screens show what was read.
                                g.Main.Refresh();
                            }
                        }
                        break;

                    case FileMenu.FM_OPTIONS.FM_SAVE:
                        g.Main.SaveFile("");
                        break;

                    case FileMenu.FM_OPTIONS.FM_PRINT:
                        // The flag is set for the length of this branch and cleared at its end,
                        // before the final refresh.
                        mg.m_bPrintingReport = true;
                        g.OnViewReport();    // need to update the reportviewcontrol

                        string filename = "";
                        bool fileNameFlag = false;
                        if (App.ThisIsDallenoHardware)
                        {
                            // The default name puts year, day, month, hours, minutes and seconds
                            // after `ResultData_`, so each print gets a different suggested name.
                            string defaultFileName = string.Format("ResultData_{0:yyyy-dd-M--HH-mm-ss}", DateTime.Now);

                            EntryBoxAndListOptions pdfFileName = new EntryBoxAndListOptions(true, Properties.Resources.NameFileMessage, defaultFileName, false, null);
                            pdfFileName.ShowDialog();
                            if (pdfFileName.OkClicked)
                            {
                                // A name is rejected if it is empty or contains any character from
                                // `Path.GetInvalidFileNameChars()`; for example "a/b" contains
                                // '/', so a message is shown, `fileNameFlag` stays false and no
                                // PDF is written.
                                if (!string.IsNullOrEmpty(pdfFileName.TheTextBoxResult) &&
                                    !(pdfFileName.TheTextBoxResult.IndexOfAny(Path.GetInvalidFileNameChars()) > -1))
                                {
                                    filename = Path.Combine(App.AppDataPath, "Results", pdfFileName.TheTextBoxResult);
                                    fileNameFlag = true;
                                }
                                else
                                    new MessageWindow(Properties.Resources.SaveFileNameMessage, "30");
                            }
                        }
                        else
                        {
                            Microsoft.Win32.SaveFileDialog printDlg = new Microsoft.Win32.SaveFileDialog();
                            printDlg.Filter = @"Pdf Files|*.pdf";
                            printDlg.InitialDirectory = Path.Combine(g.ProgramData, "Results");
                            printDlg.OverwritePrompt = true;
                            // The cast turns the nullable dialog result into a bool, and
                            // `fileNameFlag` is true only when the user confirmed a file name.
                            fileNameFlag = (bool)printDlg.ShowDialog();
                            filename = printDlg.FileName;
                        }
                        if (fileNameFlag)
                        {
                            // Forces a `.pdf` extension whatever was typed: "Report.txt" becomes
                            // "Report.pdf" and "Report" becomes "Report.pdf".
                            filename = Path.ChangeExtension(filename, ".pdf");

                            PdbFormViewerLib.FormDocker formDocker = new PdbFormViewerLib.FormDocker();
                            formDocker.SavePDFForControl(g.ReportsViewReference, filename);
                            try
                            {
                                // With `UseShellExecute` on, the PDF opens in whatever application
                                // the system links to `.pdf`; if that fails, the exception is
                                // swallowed and the file stays saved.
                                var process = new Process
                                {
                                    StartInfo = new ProcessStartInfo
                                    {
                                        UseShellExecute = true,
                                        FileName = filename
                                    }
                                };

                                process.Start();
                            }
                            catch
                            {
                                // no idea how to open file automatically
                            }
                        }
                        mg.m_bPrintingReport = false;
                        g.Main.Refresh();
                        break;

                    case FileMenu.FM_OPTIONS.FM_NEW:
                        // Passes false to `ClearData`, then refreshes so the screens show the
                        // cleared data.
                        g.Data.ClearData(false);
                        g.Main.Refresh();
                        break;

                    case FileMenu.FM_OPTIONS.FM_SAVELOG:
                        Logger.SaveLog(App.usb);
                        break;

                    case FileMenu.FM_OPTIONS.FM_GRAPH_VIEWER:
                        // Shown as a modal window, so `OnFile` does not return until the window is
                        // closed.
                        FileExplorerCustomWindow fileExplorer = new FileExplorerCustomWindow();
                        fileExplorer.ShowDialog();
                        break;
                }

            }

        }


        private void OnViewReport(object sender, RoutedEventArgs e)
        {
            g.OnViewReport();
        }

        public Visibility GroundFaultVisible
        {
            get
            {
                if (g.GroundElement.IsEnabled())
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
            set
            {

            }
        }

        public Visibility MoldedCaseVisible
        {
            get
            {
                // Shown when multiple molded-case mode is on or when the current breaker's type is
                // `MOLDED_CASE`; either condition alone is enough.
                if (g.m_bMultipleMoldedCaseEnabled || g.Data.BreakerInfo.BreakerType == BreakerInfoClass.TypeEnum.MOLDED_CASE)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }

        private void OnResistance(object sender, RoutedEventArgs e)
        {
            g.OnResistance();
        }

        private void OnBreakerSettings(object sender, RoutedEventArgs e)
        {
            g.OnBreakerSettings();
        }

        private void OnReset(object sender, RoutedEventArgs e)
        {
            // Clears `bFoundCurrent` before the interface reset, then refreshes so the screens
            // show the reset state.
            g.manualViewModel.bFoundCurrent = false;
            g.spiInterface.Reset();
            g.Main.Refresh();
        }

        private void OnReconnect(object sender, RoutedEventArgs e)
        {
            g.Main.ReconnectToFirmware(false);
        }

        private void OnHelp(object sender, RoutedEventArgs e)
        {
            g.Main.OnHelp();
        }

        private void CurvesHelpButton_Click(object sender, RoutedEventArgs e)
        {
            // Shown as a modal window; the handler returns once the help page is closed.
            CurveHelpPage helpPage = new CurveHelpPage();
            helpPage.ShowDialog();
        }
        #endregion Command Binding Logic
    }
}
