/*
 * Installs an application onto a chosen drive from archives and installer packages embedded in
 * this executable. The constructor reads command-line switches, kills any running copy of the
 * target application and fills the drive list; with the embedded or passive switch, the install
 * starts at once for the drive whose root begins with the target drive letter. InstallToDrive
 * first copies curve files into a program-data folder on that drive. It then either runs the
 * embedded MSI, when the drive is the system drive, or extracts and copies the release archive
 * under Program Files. Work on background threads reports through UpdateMessage, which hands text
 * to the UI thread, and each extraction step reuses one temp folder that is deleted before and
 * after use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SPI_Installer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set by the "/embedded" switch; it also starts the install without user input, makes
        /// StartApp pass "/embedded" on, and closes the window once the file copy is done.
        /// </summary>
        public static bool ThisIsDallenoHardware;
        private bool                          DoPassiveInstall;
        /// <summary>
        /// First line of the shown message; progress updates overwrite it with a file count, and
        /// RunMSI sets a closing text.
        /// </summary>
        private string                        ProgressMessage;
        /// <summary>
        /// Read and then incremented, so the first progress update shows "Installed 0 Files"; it is
        /// reset to zero before each file-copy install.
        /// </summary>
        private int                           ProgressCounter;
        /// <summary>
        /// True when KillApp ended at least one process; DoEmbeddedInstall then waits one second
        /// before it writes files.
        /// </summary>
        private readonly bool                 ApplicationWasShutDown;
        /// <summary>
        /// The common application data folder with its drive root removed, e.g. C:\ProgramData\A\B
        /// becomes ProgramData\A\B, so it can be combined with the root of any other drive.
        /// </summary>
        private readonly string               SpiProgramDataMinusRoot;
        /// <summary>
        /// Compared by prefix against drive root names, so "D" matches "D:\"; it is replaced by a
        /// "/targetDrive=" value or by the combo box selection.
        /// </summary>
        private          string               TargetDrive           = "D";
        private readonly string               TargetApplicationName = "Spi4000App";

        public MainWindow()
        {
            this.InitializeComponent();
            var spiProgramData = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), "Dalleno", "SPI4000" );
            this.SpiProgramDataMinusRoot = spiProgramData.Replace( Path.GetPathRoot( spiProgramData ), string.Empty );
            var args = Environment.GetCommandLineArgs();
            // Index 0 is the executable path and does not match any switch; switches may come in
            // any order, and each is found by substring, so "/targetDrive=E" splits on '=' into
            // "/targetDrive" and "E" and sets TargetDrive to "E".
            for ( var i = 0; i < args.Length; i++ )
            {
                if ( args[i].Equals( "/embedded", StringComparison.OrdinalIgnoreCase ) ) { MainWindow.ThisIsDallenoHardware = true; }
                else
                {
                    if ( args[i].IndexOf( "/targetDrive=", StringComparison.OrdinalIgnoreCase ) >= 0 )
                    {
                        var target = args[i].Split( '=' );
                        if ( target.Length > 1 ) { this.TargetDrive = target[1]; }
                    }
                    else
                    {
                        if ( args[i].IndexOf( "/passive", StringComparison.OrdinalIgnoreCase ) >= 0 ) { this.DoPassiveInstall = true; }
                    }
                }
            }
            // Processes are killed before SetupComboBox, which may start an install straight away
            // in embedded or passive mode.
            this.ApplicationWasShutDown = this.KillApp();
            this.SetupComboBox();
            // The drive prompt is shown only when the install is not driven by the "/embedded"
            // switch.
            if ( !MainWindow.ThisIsDallenoHardware ) { this.UpdateMessage( "Choose the drive you want the SPI4000 installed to:", false ); }
        }

        /// <summary>
        /// Posts the update with BeginInvoke, so worker threads can call it; the text is built, and
        /// the counter is read and incremented, only when the UI thread runs the action.
        /// </summary>
        private void UpdateMessage( string message, bool progressUpdate = false )
        {
            this.Dispatcher.BeginInvoke( new Action( () =>
                                                     {
                                                         // E.g. with the counter at 5 this shows "Installed 5
                                                         // Files" and leaves the counter at 6.
                                                         if ( progressUpdate ) { this.ProgressMessage = string.Format( "Installed {0} Files", this.ProgressCounter++ ); }
                                                         var showMessage = this.ProgressMessage + Environment.NewLine + message;
                                                         this.MessageTextBlock.Text = showMessage;
                                                     } ) );
        }

        /// <summary>
        /// The list starts with a placeholder at index 0; selecting it raises SelectionChanged,
        /// which sets TargetDrive to the placeholder text and disables the install button until a
        /// real drive is picked.
        /// </summary>
        private void SetupComboBox()
        {
            var driveStrings = new List<string>();
            driveStrings.Add( "No Selection." );
            foreach ( var drive in DriveInfo.GetDrives() )
            {
                if ( MainWindow.ThisIsDallenoHardware || this.DoPassiveInstall )
                {
                    if ( drive.RootDirectory.FullName.StartsWith( this.TargetDrive ) )
                    {
                        this.UpdateMessage( "Starting Update. Please Wait" );
                        // InstallToDrive is async void and returns at its first await, so the loop
                        // goes on listing drives while the install runs.
                        this.InstallToDrive( null, drive.RootDirectory.Root.Name );
                    }
                }
                driveStrings.Add( drive.RootDirectory.Root.Name );
            }
            this.DriveComboBox.ItemsSource = driveStrings;
            this.DriveComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Looks processes up by name without the ".exe" extension and reports whether any were
        /// found and killed.
        /// </summary>
        private bool KillApp()
        {
            var killedSomething = false;
            foreach ( var process in Process.GetProcessesByName( this.TargetApplicationName ) )
            {
                process.Kill();
                killedSomething = true;
            }
            return killedSomething;
        }

        /// <summary>
        /// Runs on a worker thread: creates the curves folder under the program-data path on the
        /// given drive, with full control for everyone, extracts the embedded curve archive into
        /// temp, and copies each file flat into that folder; subfolders are dropped, so a later
        /// file with the same name overwrites an earlier one.
        /// </summary>
        private void InstallCurvesFolderFiles( string rootDirectory )
        {
            if ( Directory.Exists( rootDirectory ) )
            {
                var oldCurveFolder = this.LocalCreateDirectory( Path.Combine( rootDirectory, this.SpiProgramDataMinusRoot, "Curves" ) );
                this.UpdateMessage( "Now installing Curve files. 1 minute." );
                try
                {
                    //now extract the files into the folder
                    var tempPath = this.GetAndDeleteTempPathAndFolder();
                    // MoveEmbeddedFile writes the archive into the same temp folder it is
                    // extracted to, so the archive itself is among the listed files and is skipped
                    // below.
                    ZipFile.ExtractToDirectory( this.MoveEmbeddedFile( tempPath, ".Embedded_ProgramData.CurveFolder.", "CurvesToInstall.zip" ), tempPath );

                    var AllFiles = Directory.GetFiles( tempPath, "*.*", SearchOption.AllDirectories );
                    foreach ( var file in AllFiles )
                    {
                        if ( !file.EndsWith( "CurvesToInstall.zip" ) )
                        {
                            var unzipFile = new FileInfo( file );
                            var newFileName = Path.Combine( oldCurveFolder, unzipFile.Name );
                            if ( unzipFile.Exists )
                            {
                                try
                                {
                                    // A failed delete is ignored; File.Create then either
                                    // truncates the existing file or throws to the outer catch.
                                    if ( File.Exists( newFileName ) ) { File.Delete( newFileName ); }
                                }
                                catch ( Exception ) { }
                                using ( var target = File.Create( newFileName ) )
                                {
                                    using ( var source = File.OpenRead( unzipFile.FullName ) ) { source.CopyTo( target ); }
                                    // Flush(true) forces the written data through to disk before
                                    // the stream is closed.
                                    target.Flush( true );
                                }
                            }
                        }
                    }
                }
                catch ( Exception ex ) { MessageBox.Show( "Issue Installing Curve files " + oldCurveFolder + ":  " + ex.Message ); }
                // Clears the temp folder whether the copy succeeded or failed.
                this.GetAndDeleteTempPathAndFolder();
                this.UpdateMessage( "Finished Curve files." );
            }
        }

        /// <summary>
        /// Returns a fixed folder under the user temp path and deletes it recursively if present,
        /// without creating it again; MoveEmbeddedFile recreates it when it writes a resource.
        /// </summary>
        private string GetAndDeleteTempPathAndFolder()
        {
            var tempPath = Path.Combine( Path.GetTempPath(), "Temporary" );
            if ( Directory.Exists( tempPath ) ) { Directory.Delete( tempPath, true ); }
            return tempPath;
        }

        /// <summary>
        /// This will take all embedded files that contain the string folderItIsIn somewhere int he name and search ends with searchEndsWithString and put them in folderPath
        /// </summary>
        /// <param name="folderPath">Temp path and folder where the file will be put</param>
        /// <param name="folderItIsIn">The string that the embedded file should contain</param>
        /// <param name="searchEndsWithString">The string ending the embedded file.</param>
        private string MoveEmbeddedFile( string folderPath, string folderItIsIn, string searchEndsWithString )
        {
            // Writes the first manifest resource whose name contains the given text and ends with
            // the given suffix, and returns that file's path; if none matches it returns the
            // folder path, and errors are reported, not thrown.
            var tempPath = this.LocalCreateDirectory( folderPath );
            try
            {
                var thisExe = Assembly.GetExecutingAssembly();
                foreach ( var resource in thisExe.GetManifestResourceNames() )
                {
                    if ( resource.Contains( folderItIsIn ) && resource.EndsWith( searchEndsWithString ) )
                    {
                        // The file is named with the full resource name, which for embedded files
                        // is dot-separated and contains the folder text being searched for.
                        tempPath = Path.Combine( tempPath, resource );
                        using ( var target = File.Create( tempPath ) )
                        {
                            using ( var source = thisExe.GetManifestResourceStream( resource ) ) { source.CopyTo( target ); }
                            target.Flush( true );
                            break;
                        }
                    }
                }
            }
            catch ( Exception ex ) { this.UpdateMessage( "Issue getting Embedded " + ex.Message ); }
            return tempPath;
        }

        /// <summary>
        /// CreateDirectory does nothing if the folder exists; the result is null when creation
        /// fails, but it is the path when only GrantAccess fails, because fullName is set first.
        /// </summary>
        private string LocalCreateDirectory( string path )
        {
            string fullName = null;
            try
            {
                fullName = Directory.CreateDirectory( path ).FullName;
                this.GrantAccess( fullName );
            }
            catch ( Exception ex ) { this.UpdateMessage( ex.Message ?? "" ); }
            return fullName;
        }

        /// <summary>
        /// Same as LocalCreateDirectory without changing permissions; DoEmbeddedInstall checks for
        /// the null it returns on failure.
        /// </summary>
        private string CreateApplicationDirectory( string path )
        {
            string fullName = null;
            try { fullName = Directory.CreateDirectory( path ).FullName; }
            catch ( Exception ex ) { this.UpdateMessage( ex.Message ?? "" ); }
            return fullName;
        }

        /// <summary>
        /// Adds an allow rule giving full control to the Everyone (World) SID, inherited by files
        /// and subfolders; NoPropagateInherit limits the inheritance to direct children.
        /// </summary>
        private void GrantAccess( string fullPath )
        {
            var dInfo = new DirectoryInfo( fullPath );
            var dSecurity = dInfo.GetAccessControl();
            dSecurity.AddAccessRule( new FileSystemAccessRule( new SecurityIdentifier( WellKnownSidType.WorldSid, null ),
                                                               FileSystemRights.FullControl,
                                                               InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                                                               PropagationFlags.NoPropagateInherit,
                                                               AccessControlType.Allow ) );
            dInfo.SetAccessControl( dSecurity );
        }

        /// <summary>
        /// E.g. "E:\" gives E:\Program Files followed by two fixed subfolder names.
        /// </summary>
        private string GetApplicationPath( string rootPath ) { return Path.Combine( rootPath, "Program Files", "Dalleno", "SPI4000" ); }

        /// <summary>
        /// Runs on the UI thread and hides the controls while it works. The curve files are always
        /// installed first, then the package route is picked by comparing the drive with the root
        /// of the system directory, e.g. "C:\".
        /// </summary>
        private async void InstallToDrive( object sender, string rootDirectory )
        {
            if ( Directory.Exists( rootDirectory ) )
            {
                this.DriveComboBox.Visibility = this.InstallButton.Visibility = Visibility.Hidden;
                await Task.Run( () => { this.InstallCurvesFolderFiles( rootDirectory ); } );
                // Exact string comparison; drive root names from DriveInfo use the same "C:\" form
                // that GetPathRoot returns.
                if ( rootDirectory.Equals( Path.GetPathRoot( Environment.SystemDirectory ) ) )
                {
                    //we are installing to the main drive
                    if ( Directory.Exists( @"C:\Program Files (x86)\Dalleno\SPI4000" ) )
                    {
                        //there is a legacy drive or a newer drive installed. prompt to remove it.
                        if ( MessageBox.Show( "We must remove other version of SPI4000 to install this one." + Environment.NewLine + "Do you want to Remove it?",
                                              string.Empty,
                                              MessageBoxButton.YesNo ) == MessageBoxResult.Yes )
                        {
                            // Runs on the UI thread and blocks it until msiexec exits.
                            this.UninstallOlderOrNewerMSI();
                        }
                        else
                        {
                            //the other version stays, so nothing is installed; the drive can be chosen again.
                            this.DriveComboBox.Visibility = this.InstallButton.Visibility = Visibility.Visible;
                            return;
                        }
                    }
                    // RunMSI is started without await, so this method returns while the package
                    // installs.
                    Task.Run( () => { this.RunMSI(); } );
                }
                else
                {
                    // Reset on the UI thread before the copy starts, so the progress count starts
                    // again from zero.
                    this.ProgressCounter = 0;
                    await Task.Run( () => { this.DoEmbeddedInstall( rootDirectory ); } );
                    if ( MainWindow.ThisIsDallenoHardware )
                    {
                        // In embedded mode DoEmbeddedInstall has already started the application,
                        // so the window can close.
                        this.Close();
                    }
                }
            }
            else { MessageBox.Show( "You must select a valid Drive" ); }
        }

        /// <summary>
        /// Extracts the release archive, finds the folder that holds the application executable,
        /// and mirrors that folder's tree under the application path; .zip and .pdb files are
        /// deleted from temp instead of copied.
        /// </summary>
        private void DoEmbeddedInstall( string rootDirectory )
        {
            this.UpdateMessage( "Starting Process", true );
            if ( this.ApplicationWasShutDown ) { Thread.Sleep( 1000 ); }
            try
            {
                var tempPath = this.GetAndDeleteTempPathAndFolder();
                ZipFile.ExtractToDirectory( this.MoveEmbeddedFile( tempPath, "ThingsToInstall", "Release.zip" ), tempPath );
                var AllFiles = Directory.GetFiles( tempPath, "*.*", SearchOption.AllDirectories );
                string originalRootPath = null;
                foreach ( var file in AllFiles )
                {
                    // E:g. if the executable is at Temp\Temporary\Release\Spi4000App.exe the
                    // package root is Temp\Temporary\Release, and a file in Release\x\ is copied
                    // to the application path plus \x\; if no executable is found the root stays
                    // null and each file's Replace throws into the per-file catch.
                    if ( file.EndsWith( "\\Spi4000App.exe" ) )
                    {
                        var localPath = new FileInfo( file );
                        originalRootPath = localPath.DirectoryName;
                        break;
                    }
                }
                var targetRootFolder = this.GetApplicationPath( rootDirectory );
                var applicationRoot = this.CreateApplicationDirectory( targetRootFolder );
                if ( applicationRoot != null )
                {
                    foreach ( var file in AllFiles )
                    {
                        var localPath = new FileInfo( file );
                        try
                        {
                            if ( localPath.Extension.Equals( ".zip", StringComparison.OrdinalIgnoreCase ) ||
                                 localPath.Extension.Equals( ".pdb", StringComparison.OrdinalIgnoreCase ) ) { localPath.Delete(); }
                            else
                            {
                                var fileName = Path.Combine( applicationRoot, localPath.Name );
                                if ( !localPath.DirectoryName.Equals( originalRootPath ) )
                                {
                                    var newDirectory = localPath.DirectoryName.Replace( originalRootPath, applicationRoot );
                                    fileName = Path.Combine( this.CreateApplicationDirectory( newDirectory ), localPath.Name );
                                }
                                // File.Create overwrites any existing file at the target, so
                                // rerunning the install replaces files in place.
                                using ( var source = localPath.OpenRead() ) { using ( var target = File.Create( fileName ) ) { source.CopyTo( target ); target.Flush( true ); } }
                                this.UpdateMessage( "Writing Files", true );
                            }
                        }
                        catch ( Exception ex ) { this.UpdateMessage( "Issue 3185 " + ex.Message ); }
                    }
                }
                this.UpdateMessage( "Finished Writing Files." + Environment.NewLine + "All Done; Thanks!" );
                // Clears the extracted files once copying is done; a failure before this line
                // skips the cleanup.
                this.GetAndDeleteTempPathAndFolder();
                if ( MainWindow.ThisIsDallenoHardware )
                {
                    //start the application.
                    this.UpdateMessage( "Finished Writing Files. Starting Application." );
                    this.StartApp( this.GetApplicationPath( rootDirectory ) );
                }
            }
            catch ( Exception ex ) { this.UpdateMessage( "Issue 4591 " + ex.Message ); }
        }

        /// <summary>
        /// Starts the executable only if it exists and does not wait for it, passing "/embedded" on
        /// when this installer was started that way.
        /// </summary>
        private void StartApp( string appPath )
        {
            var fileToRun = Path.Combine( appPath, this.TargetApplicationName + ".exe" );
            if ( File.Exists( fileToRun ) )
            {
                new Process
                {
                    StartInfo =
                    {
                        FileName  = fileToRun,
                        Arguments = MainWindow.ThisIsDallenoHardware ? "/embedded" : "",
                    },
                }.Start();
            }
        }

        /// <summary>
        /// Runs on a worker thread: writes the embedded .cab and .msi into the same temp folder,
        /// renaming the cab to cab1.cab, and runs the package while the window is minimized; window
        /// changes go through the dispatcher because this is not the UI thread.
        /// </summary>
        private void RunMSI()
        {
            var tempPath = this.GetAndDeleteTempPathAndFolder();
            var cab = new FileInfo( this.MoveEmbeddedFile( tempPath, "ThingsToInstall", ".cab" ) );
            cab.MoveTo( Path.Combine( cab.Directory.FullName, "cab1.cab" ) );
            var msi = this.MoveEmbeddedFile( tempPath, "ThingsToInstall", ".msi" );
            this.Dispatcher.BeginInvoke( new Action( () => { this.WindowState = WindowState.Minimized; } ) );
            this.StartMSI( msi );
            // Runs only after StartMSI has waited for the package to exit, so the files are no
            // longer in use.
            this.GetAndDeleteTempPathAndFolder();
            this.Dispatcher.BeginInvoke( new Action( () =>
                                                     {
                                                         this.WindowState = WindowState.Normal;
                                                         this.ProgressMessage = "All Done Enjoy!";
                                                         this.UpdateMessage( "Thanks for choosing Dalleno" );
                                                     } ) );
        }

        /// <summary>
        /// UseShellExecute opens the .msi through its file association, and WaitForExit blocks the
        /// calling worker thread until that process ends.
        /// </summary>
        private void StartMSI( string path )
        {
            var msi = new Process
            {
                StartInfo =
                {
                    FileName  = path,
                    Arguments = "",
                    UseShellExecute = true,
                },
            };
            msi.Start();
            msi.WaitForExit();
        }

        /// <summary>
        /// A 32-bit process on 64-bit Windows uses Sysnative to reach the native System32 copy of
        /// msiexec, which file system redirection would otherwise hide.
        /// </summary>
        private void UninstallOlderOrNewerMSI()
        {
            var guid = "{11491B3D-235E-4634-A775-2706F7A9728C}";
            if ( !string.IsNullOrWhiteSpace( guid ) )
            {
                var msiexec = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.Windows ),
                                            Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess
                                                ? "Sysnative\\msiexec.exe"
                                                : "System32\\msiexec.exe" );
                // "/x" uninstalls by product code, and "/passive" shows only a progress bar with
                // no prompts; WaitForExit holds the caller until it finishes.
                var parameters = "/x " + guid + " /passive";
                var startInfo = new ProcessStartInfo( msiexec, parameters );
                var process = new Process { StartInfo = startInfo };
                process.Start();
                process.WaitForExit();
            }
        }

        /// <summary>
        /// The selected value is either a drive root string or the placeholder text, and only an
        /// existing directory enables the install button.
        /// </summary>
        private void DriveComboBox_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            this.TargetDrive = this.DriveComboBox.SelectedValue.ToString();
            this.InstallButton.IsEnabled = Directory.Exists( this.TargetDrive );
        }

        private void Install_Button_Click( object sender, RoutedEventArgs e )
        {
            // Existence is checked again because a drive can be removed between selecting it and
            // clicking the button.
            if ( Directory.Exists( this.TargetDrive ) ) { this.InstallToDrive( sender, this.TargetDrive ); }
            else { MessageBox.Show( "You must select a valid Drive" ); }
        }
    }

}
