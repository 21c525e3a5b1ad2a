/*
 * Sets up the WPF application before any screen opens and provides a few helpers that are used by
 * the whole application. The constructor reads the "/embedded" switch and fixes the data folder
 * and the resource culture. OnStartup then reads the PDB switches, registers the Enter-key class
 * handlers, writes the embedded firmware to disk and, on embedded hardware only, creates the USB
 * manager and the web server over the data subfolders. ThisIsDallenoHardware is set once in the
 * constructor, and later steps read it to decide what to create, so it must be set before
 * OnStartup runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using PelneRix;
using PelneRix.ManagerOfUSB;
using PelneRix.WebServer;
using Syncfusion.Licensing;

namespace Spi4000App
{
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set only from the command line in the constructor. It gates tablet removal, USB manager
        /// creation and web server start-up.
        /// </summary>
        public static bool ThisIsDallenoHardware = false;
        /// <summary>
        /// Stays null unless running embedded, and null is then what Logger.InitializeLogger
        /// receives.
        /// </summary>
        public static USB_Manager usb;
        public static string AppDataPath { get; private set; }
        public App()
        {
            // Check if this is the Meggerhardware
            foreach (string arg in Environment.GetCommandLineArgs())
            {
                // The match ignores case, so "/EMBEDDED" also enables the hardware mode.
                if (arg.Equals("/embedded", StringComparison.OrdinalIgnoreCase))
                {
                    App.ThisIsDallenoHardware = true;
                }
            }
            // Copies the flag into the shared library so both assemblies agree on the mode.
            PelneRix.mg.bEmbedded = ThisIsDallenoHardware;

            // this is especially important with the embedded version, mouse clicks are processed as Z error
            if (ThisIsDallenoHardware)
            {
                DisableWPFTabletSupport();
            }

            {
                // Root of the drive the executable runs from, for example "D:\" for an app under
                // D:\Spi.
                string root = Path.GetPathRoot(AppContext.BaseDirectory);

                {
                    // The data folder is moved onto the drive the application runs from; with the
                    // app on D:\ and common data under C:\ProgramData, it becomes
                    // D:\ProgramData\Dalleno\SPI4000.
                    string embeddedPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalleno", "SPI4000");
                    if (!embeddedPath.StartsWith(root))
                    {
                        // Swaps only the drive root, so the folder layout below it is kept on the
                        // application's drive.
                        embeddedPath = embeddedPath.Replace(Path.GetPathRoot(embeddedPath), root);
                    }

                    // CreateDirectory succeeds when the folder already exists, so repeated starts
                    // reuse the same data folder.
                    AppDataPath = Directory.CreateDirectory(embeddedPath).FullName;
                    Directory.CreateDirectory(Path.Combine(AppDataPath, "Results"));
                    // Runs in the constructor, before OnStartup, so both resource sets have their
                    // culture before any window loads text.
                    SetCultureAndLanguage();
                }
            }

        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Unlike "/embedded", these switches are compared exactly, so "/pdb" in lower case is
            // ignored.
            foreach (string arg in e.Args)
            {
                if (arg == "/Pdb")
                {
                    g.m_bStartPdbInterface = true;
                }

                if (arg == "/AltPdb")
                {
                    // The alternate interface also needs the base PDB interface, so both flags are
                    // set.
                    g.m_bStartAltPdbInterface = true;
                    g.m_bStartPdbInterface = true;
                }
            }

            // get license key from the Syncfusion licensing website
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");

            // Class handlers catch KeyDown on every TextBox and CheckBox in every window without
            // per-control wiring.
            EventManager.RegisterClassHandler(typeof(TextBox), TextBox.KeyDownEvent, new KeyEventHandler(TextBox_KeyDown));
            EventManager.RegisterClassHandler(typeof(System.Windows.Controls.CheckBox), System.Windows.Controls.CheckBox.KeyDownEvent, new KeyEventHandler(TextBox_KeyDown));

            if (ThisIsDallenoHardware)
            {
                usb = new USB_Manager();
            }

            // Receives the possibly null USB manager and the data folder fixed in the constructor.
            Logger.InitializeLogger(usb, ThisIsDallenoHardware, AppDataPath);

            // Runs on every start, so the firmware folder is rebuilt from the executable's
            // resources each time.
            PlaceFirmware();


            if (ThisIsDallenoHardware)
            {
                // Each entry pairs a folder under AppDataPath with a description; the optional
                // last argument lists allowed extensions separated by spaces, as in ".csv
                // .pdbxml".
                var folders = new List<WebserverItem>
                {
                    new WebserverItem("Results", Path.Combine(AppDataPath, "Results"), Spi4000App.Properties.Resources.ResultsFolderDiscription, false),
                    new WebserverItem("Logs", Path.Combine(AppDataPath, "Logs"), Spi4000App.Properties.Resources.LoggingFolderDiscription, true),
                    new WebserverItem("SoftwareUpdateFiles", Path.Combine(AppDataPath, "SoftwareUpdateFiles"), Spi4000App.Properties.Resources.SoftwareUpdeteFolderDiscription, false, ".exe"),
                    new WebserverItem("Translations", Path.Combine(AppDataPath, "Translations"), Spi4000App.Properties.Resources.LanguageFolderDiscription, false, ".resx"),
                    new WebserverItem("Curves", Path.Combine(AppDataPath, "Curves"), "This is for Curve vb file", false, ".vb" ),
                    new WebserverItem("PDB_TagMap", Path.Combine(AppDataPath, "PDB_TagMap"), "This is for mapping", false, ".csv .pdbxml")
                };

                App.WebServer = new CustomHttpListener(folders, g.Settings.SetIpAddressForWebServer, Logger.Log);
                // Gives the web server the version to report alongside its folder listings.
                App.WebServer.SoftwareVersionNumber = g.Version;
                PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Warning;
            }
        }

        /// <summary>
        /// Created only in OnStartup on embedded hardware; otherwise it stays null.
        /// </summary>
        private static PelneRix.WebServer.CustomHttpListener WebServer;

        public static void SetUnitSN_ForWebServer(string snMessage)
        {
            // Does nothing when the web server was never created, for example on desktop runs.
            if (App.WebServer != null)
            {
                App.WebServer.InstrumentSN = snMessage;
            }
        }

        private void PlaceFirmware()
        {
            try
            {
                // Errors are swallowed so that a folder that does not exist yet does not stop
                // start-up.
                Directory.Delete(g.FirmwareFolder, true);
            }
            catch { }

            Directory.CreateDirectory(g.FirmwareFolder);
            // Stays null until a matching resource is found, so the log message shows no path if
            // the failure came earlier.
            string path = null;
            try
            {
                Assembly myAssembly = Assembly.GetExecutingAssembly();
                string[] ResourceNames = myAssembly.GetManifestResourceNames();

                string key = "TheFirmware";

                foreach (string ResourceName in ResourceNames)
                {
                    // Picks the first resource whose name contains the key and ends in "LDR", in
                    // any case.
                    if (ResourceName.EndsWith("LDR", StringComparison.OrdinalIgnoreCase) && ResourceName.Contains(key))
                    {
                        // Drops everything up to and including the character after the key;
                        // "Spi4000App.TheFirmware.main.LDR" gives IndexOf 11, plus 11 plus 1, so
                        // removing 23 characters leaves "main.LDR".
                        string filename = ResourceName.Remove(0, ResourceName.IndexOf(key) + key.Length + 1);
                        path = Path.Combine(g.FirmwareFolder, filename);
                        using (Stream stream = File.OpenWrite(path))
                        {
                            myAssembly.GetManifestResourceStream(ResourceName).CopyTo(stream);
                            // Leaving the loop after the first copy means at most one firmware
                            // file is written.
                            break; // only moving one file today
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Issue Getting Firmware file " + path, ex);
            }
        }

        private void SetCultureAndLanguage()
        {
            // Used whenever the setting file is missing, unreadable or names a language the app
            // does not use.
            string languageName = LanguageData.EnglishDefault;
            try
            {
                if (File.Exists(LanguageData.LanguageSettingPath))
                {
                    string savedCulture = File.ReadAllText(LanguageData.LanguageSettingPath);
                    if(LanguageData.IsUsedByApp(savedCulture))
                    {
                        languageName = savedCulture;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed read keeps the English default instead of stopping start-up.
                Logger.Log($"Issue setting Language: {ex}");
            }

            var culture = new CultureInfo(languageName);
            Spi4000App.Properties.Resources.Culture = culture;
            // Both the application and the library resources are switched, so all screens show
            // text in one language.
            PelneRix.Properties.Resources.Culture = culture;
        }

        private void TextBox_KeyDown(object sender, RoutedEventArgs e)
        {
            KeyEventArgs keyargs = e as KeyEventArgs;
            if (keyargs != null)
            {
                if (keyargs.Key == Key.Return)
                {
                    UIElement element = e.OriginalSource as UIElement;
                    if (element != null)
                    {
                        // This control type is left alone, so Enter does not move focus away from
                        // it.
                        if (element is TextBoxNoTab)
                        {
                            return;
                        }

                        TextBox TB = e.OriginalSource as TextBox;
                        if (TB != null)
                        {
                            // A multi-line box needs Enter for new lines, so it keeps the key.
                            if (TB.AcceptsReturn)
                            {
                                return;
                            }
                        }

                        e.Handled = false;
                        // Enter acts like Tab for single-line boxes and check boxes, moving focus
                        // to the next control in tab order.
                        element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }
                }
            }
        }


        /// <summary>
        /// This is to process the mouse down of any entry box on any screen
        /// It will come up a number pad for number entry
        /// This will only work with properly bound editboxes
        /// with binding path as "Text" - yes it can be changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void EntryBoxMouseDown(object sender, RoutedEventArgs e)
        {
            // get number from user
            NumberPad messageWindow = new NumberPad(null);

            // Background priority defers the modal dialog until the current mouse input has been
            // processed, so the dialog does not open in the middle of the click.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                messageWindow.ShowDialog();
                // set the edit box to the returned number
                if (sender is TextBox)
                {
                    TextBox t = (TextBox)sender;

                    // A "discard" result leaves the box's text unchanged.
                    if (messageWindow.ResultValue != "discard")
                    {
                        t.Text = messageWindow.ResultValue;
                    }
                }
                return;
            }));
        }

        #region bad
        public static void DisableWPFTabletSupport()
        {
            // Get a collection of the tablet devices for this window.  
            TabletDeviceCollection devices = Tablet.TabletDevices;

            // Without tablet devices there is nothing to remove, and the reflection calls are
            // skipped.
            if (devices.Count > 0)
            {
                // Get the Type of InputManager.
                Type inputManagerType = typeof(System.Windows.Input.InputManager);

                // Call the StylusLogic method on the InputManager.Current instance.
                object stylusLogic = inputManagerType.InvokeMember("StylusLogic",
                        BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty,
                        null, InputManager.Current, null);

                if (stylusLogic != null)
                {
                    //  Get the type of the stylusLogic returned from the call to StylusLogic.  
                    Type stylusLogicType = stylusLogic.GetType();

                    // Loop until there are no more devices to remove.  
                    while (devices.Count > 0)
                    {
                        // Remove the first tablet device in the devices collection.  
                        stylusLogicType.InvokeMember("OnTabletRemoved",
                                BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic,
                                null, stylusLogic, new object[] { (uint)0 });
                    }
                }
            }
        }

        private void Window_KeyDown(object sender, RoutedEventArgs e)
        {
            KeyEventArgs k = (KeyEventArgs)e;
            // The exact type is checked, so only a MessageWindow itself, not a subclass, closes on
            // Enter.
            if ((k.Key == Key.Return) && (sender.GetType() == typeof(MessageWindow)))
            {
                MessageWindow m = (MessageWindow)sender;
                m.Close();
            }
        }
        #endregion

    }
}
