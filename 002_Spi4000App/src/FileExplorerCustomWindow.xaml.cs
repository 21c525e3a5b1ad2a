/*
 * Hosts a file explorer user control in a window. The control is set up with a fixed list of
 * application data folders under g.ProgramData, each paired with a localized display name. It also
 * receives the App.ThisIsDallenoHardware flag as its embedded mode, the app's USB manager, a
 * logging delegate and a callback that closes this window.
 */
using PelneRix.CustomFileExplorer;
using PelneRix.ManagerOfUSB;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Spi4000App
{
    /// <summary>
    /// Interaction logic for FileExplorerCustomWindow.xaml
    /// </summary>
    public partial class FileExplorerCustomWindow : Window
    {
        /// <summary>
        /// Spi4000 file explorer constructor
        /// </summary>
        public FileExplorerCustomWindow()
        {
            // This must run first so that MainGrid exists before the explorer is added to it.
            InitializeComponent();

            // The same flag that removes the window chrome and maximizes the window is also passed
            // to the explorer as its embedded argument.
            if (App.ThisIsDallenoHardware)
            {
                this.WindowStyle = WindowStyle.None;
                this.WindowState = WindowState.Maximized;
            }

            // Creacion de UserControl FileExplorer
            // Add UserControl in Grid
            MainGrid.Children.Add(GetMeggerFileExplorer(App.ThisIsDallenoHardware, App.usb));
        }

        /// <summary>
        /// Create instance of the file explorer
        /// </summary>
        /// <param name="embedded"></param>
        /// <param name="usbManager"></param>
        /// <returns></returns>
        UserControl GetMeggerFileExplorer(bool embedded, USB_Manager usbManager)
        {
            // Each entry combines a subfolder of g.ProgramData with a display name from the
            // resources, giving six folders in total.
            List<FolderInformation> listFolders = new List<FolderInformation>()
            {
                    new FolderInformation(Path.Combine(g.ProgramData, "Results"), Spi4000App.Properties.Resources.FolderNameResults),
                    new FolderInformation(Path.Combine(g.ProgramData, "Curves"), Spi4000App.Properties.Resources.FolderNameCurves),
                    new FolderInformation(Path.Combine(g.ProgramData, "Translations"), Spi4000App.Properties.Resources.FolderNameLanguages),
                    new FolderInformation(Path.Combine(g.ProgramData, "Logs"), Spi4000App.Properties.Resources.FolderNameLogging),
                    new FolderInformation(Path.Combine(g.ProgramData, "SoftwareUpdateFiles"), Spi4000App.Properties.Resources.FolderNameSoftwareUpdates),
                    new FolderInformation(Path.Combine(g.ProgramData, "PDB_TagMap"), Spi4000App.Properties.Resources.FolderNamePDBTagMap),
            };

            // The explorer receives this window itself, Logger.Log for logging, and CloseWindow as
            // a delegate to invoke.
            return new FileExplorer(
                    this,
                    embedded,
                    usbManager,
                    Logger.Log,
                    listFolders,
                    CloseWindow);
        }

        /// <summary>
        /// This is handed to the explorer as a callback, so the control can close the window that
        /// hosts it.
        /// </summary>
        private void CloseWindow()
        {
            Close();
        }

    } // Class end
} // Namespace end

// File end.
