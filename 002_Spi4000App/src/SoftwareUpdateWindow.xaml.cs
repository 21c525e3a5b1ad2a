/*
 * Finds an installer executable and shows how its version compares with the running application.
 * The constructor scans ready removable drives, then a SoftwareUpdateFiles folder under
 * g.ProgramData, and takes the first .exe whose version resource has the expected company and
 * product names. The browse button, hidden when App.ThisIsDallenoHardware is set, lets the user
 * pick a file instead. CheckThisFileOut leaves its verdict in the shared ProposedFile and
 * VersionInfo fields, which SetupDisplayWithResults reads to fill the text and enable Continue;
 * Continue then starts that installer.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using Microsoft.Win32;
using Spi4000App.Properties;
using System;

namespace Spi4000App
{
	public partial class SoftwareUpdateWindow : Window
	{
		/// <summary>
		/// Set only by CheckThisFileOut; null keeps Continue disabled and makes LaunchUpdate do
		/// nothing.
		/// </summary>
		private FileInfo ProposedFile;

		private string InitialDirectory;

		/// <summary>
		/// Holds the last .exe examined, even a rejected one, so it is read only alongside a
		/// non-null ProposedFile.
		/// </summary>
		private FileVersionInfo VersionInfo;

		public SoftwareUpdateWindow()
		{
			InitializeComponent();
			base.Owner = Application.Current.MainWindow;
			LookForFile();
			if (App.ThisIsDallenoHardware)
			{
				ButtonBrowes.Visibility = Visibility.Hidden;
			}
		}

		private void SetupDisplayWithResults()
		{
			ButtonContinue.IsEnabled = ProposedFile != null;
			string note = string.Empty;
			string prodVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
			if (VersionInfo != null && ProposedFile != null)
			{
				Version a = new Version(prodVersion);
				Version b = new Version(VersionInfo.ProductVersion);
				// Example: installer 2.1.0 against running 2.0.5 gives 1, so the upgrade note is
				// shown; equal versions give 0.
				switch (b.CompareTo(a))
				{
				case 0:
					note = Properties.Resources.SoftwareUpdateWindow_NoteSAMEVersion;
					break;
				case 1:
					note = Properties.Resources.SoftwareUpdateWindow_NoteUpgrade;
					break;
				case -1:
					note = Properties.Resources.SoftwareUpdateWindow_NoteDowngrade;
					break;
				}
			}
			string results = (ProposedFile != null) ? (Properties.Resources.SoftwareUpdateWindow_FoundSoftware + " " + VersionInfo.ProductVersion) : Properties.Resources.SoftwareUpdateWindow_CouldNotFindSoftware;
			TextBlockYesNoQuestion.Text = Properties.Resources.SoftwareUpdateWindow_CurrentSoftware + " " + prodVersion + Environment.NewLine + results + Environment.NewLine + note;
		}

		private void LookForFile()
		{
			bool fileFound = false;
			try
			{
				DriveInfo[] drives = DriveInfo.GetDrives();
				foreach (DriveInfo driveInfo in drives)
				{
					// A removable drive with no medium in it (an empty card reader slot) is passed over.
					if (driveInfo.DriveType != DriveType.Removable || !driveInfo.IsReady)
					{
						continue;
					}
					InitialDirectory = driveInfo.RootDirectory.FullName;
					// Only top-level files of the drive root are examined, not subfolders.
					List<FileInfo> files = GetExternalStorageFiles(driveInfo.RootDirectory.FullName);
					for (int j = 0; j < files.Count; j++)
					{
						if (CheckThisFileOut(files[j]))
						{
							fileFound = true;
							break;
						}
					}
					if (fileFound)
					{
						break;
					}
				}
			}
			catch (Exception ex)
			{
				// A failure on any drive ends the whole drive scan, but the ProgramData folder
				// below is still tried.
				Logger.Log("Exception getting files from thumbdrive.", ex);
			}
			try
			{
				if (!fileFound)
				{
					string folder = Path.Combine(g.ProgramData, "SoftwareUpdateFiles");
					if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
					{
						InitialDirectory = folder;
						List<FileInfo> files2 = GetExternalStorageFiles(folder);
						for (int i = 0; i < files2.Count; i++)
						{
							if (CheckThisFileOut(files2[i]))
							{
								fileFound = true;
								break;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Log("Exception getting files from webserver folder.", ex);
			}
			SetupDisplayWithResults();
		}

		private bool CheckThisFileOut(FileInfo posibleFile)
		{
			bool result = false;
			// Cleared first, so rejecting a file also drops any earlier accepted choice.
			ProposedFile = null;
			if (posibleFile == null || posibleFile.Extension == null)
			{
				return false;
			}
			if (posibleFile.Exists && posibleFile.Extension.ToUpper().Equals(".EXE"))
			{
				try
				{
					VersionInfo = FileVersionInfo.GetVersionInfo(posibleFile.FullName);
					// A missing version resource or a read error falls into the empty catch and
					// counts as a rejection.
					if (VersionInfo.CompanyName.Equals("RaldaVo") && VersionInfo.ProductName.Equals("WPFSPI4000installingProduct2"))
					{
						ProposedFile = posibleFile;
						result = true;
					}
				}
				catch
				{
				}
			}
			return result;
		}

		/// <summary>
		/// Reads the browser download folder from the current user's registry, falls back to the
		/// profile's downloads folder, and returns null if the lookup throws.
		/// </summary>
		private string GetDownloadsFolder()
		{
			string path = string.Empty;
			try
			{
				RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Internet Explorer\\Main");
				if (registryKey != null)
				{
					path = (string)registryKey.GetValue("Default Download Directory");
				}
				if (string.IsNullOrEmpty(path))
				{
					path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\downloads";
				}
				return path;
			}
			catch
			{
				return null;
			}
		}

		private void LaunchUpdate()
		{
			if (ProposedFile != null)
			{
				string argStr = string.Empty;
				if (App.ThisIsDallenoHardware)
				{
					// Only the drive letter of the application's base directory is passed as the
					// target, e.g. C for C:\App\; /embedded replaces /passive on the flagged
					// hardware.
					argStr += $" /embedded /targetDrive={AppDomain.CurrentDomain.BaseDirectory[0]}";
				}
				else
				{
					argStr += $" /passive /targetDrive={AppDomain.CurrentDomain.BaseDirectory[0]}";
				}
				new Process
				{
					StartInfo = 
					{
						FileName = ProposedFile.FullName,
						Arguments = argStr,
						UseShellExecute = true
					}
				}.Start();
			}
		}

		private void OpenFileDialog()
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.DefaultExt = ".exe";
			dialog.Filter = "Executable Files|*.exe";
			dialog.InitialDirectory = InitialDirectory;
			if (dialog.ShowDialog().Value)
			{
				FileInfo fileInfo = new FileInfo(dialog.FileName);
				if (fileInfo != null)
				{
					// A rejected pick has already cleared ProposedFile, so the refreshed display
					// reports no installer and Continue is disabled.
					if (!CheckThisFileOut(fileInfo))
					{
						MessageBox.Show(Properties.Resources.SoftwareUpdateWindow_CouldNotFindSoftware);
					}
					SetupDisplayWithResults();
				}
			}
		}

		private List<FileInfo> GetExternalStorageFiles(string path)
		{
			return (from e in Directory.GetFiles(path)
				select new FileInfo(e)).ToList();
		}

		private void ButtonNo_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void ButtonBrowes_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog();
		}

		private void ButtonContinue_Click(object sender, RoutedEventArgs e)
		{
			// Disabled before launching so that a second click cannot start the installer again.
			ButtonContinue.IsEnabled = false;
			LaunchUpdate();
		}
	}
}
