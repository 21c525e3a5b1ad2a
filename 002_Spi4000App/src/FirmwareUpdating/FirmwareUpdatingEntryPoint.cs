/*
 * Checks whether the connected instrument's firmware matches the newest .LDR file in the firmware
 * folder, and can offer the user an update. The constructor picks that file once by creation time.
 * IsFirmwareTheSame takes a version from the device string and from a hex span inside the file,
 * then compares them. When the versions differ and the caller forces it, AskAndUpdate shows the
 * choice on the UI dispatcher. A firmware choice leads to UpdateUnit, which closes the instrument
 * socket, runs the updating window, then reopens the socket and queries the unit again.
 */
namespace Spi4000App.FirmwareUpdating
{
    using System;
    using System.IO;
    using System.Windows;

    public class FirmwareUpdatingEntryPoint
    {

        /// <summary>
        /// Set once in the constructor; it is null when the folder holds no .LDR file or cannot be
        /// listed.
        /// </summary>
        private readonly FileInfo ProposedFile;
        /// <summary>
        /// Hex text that brackets the version inside the joined file data; GetVersionFromWithInFile
        /// decodes whatever lies between HeaderText and FooterText.
        /// </summary>
        private readonly string HeaderText = "3934383635354343364643362D";
        private readonly string FooterText = "2D393438363535434336464336";



        public FirmwareUpdatingEntryPoint()
        {
            ProposedFile = GetNewestFile(g.FirmwareFolder);
        }
        /// <summary>
        /// Item1 is true when the caller may keep going with the connected unit, and Item2 carries
        /// the mismatch message. Item1 turns false once the versions differ on real hardware, not a
        /// simulator; exceptions are logged rather than thrown.
        /// </summary>
        public Tuple<bool, string> IsFirmwareTheSame(string versionNumberOfDevice, PelneRix.MeggerDeviceInfo meggerDeviceInfo, bool forceUpdateIfDifferent)
        {
            // A unit whose serial number is still unset is not checked at all.
            if (meggerDeviceInfo.SN == g.UnsetSn)
            {
                return new Tuple<bool, string>(true, "");
            }
            bool CurrentlyRunning = true;

            string message = null;

            try
            {
                var DeviceVersion = GetVersionNumbers(versionNumberOfDevice);

                if (ProposedFile != null && ProposedFile.Exists)
                {
                    //if detected file is older then a majorued message will appear of how to upload the right version. 
                    var FilesVerions = GetVersionNumbers(GetVersionFromWithInFile(ProposedFile));

                    if (string.IsNullOrEmpty(FilesVerions))
                    {
                        //if this is the case we could not determine the version number of the file.  Fail with out Messaging user.
                        return new Tuple<bool, string>(true, "");
                    }
                    // Both strings go through the same conversion, so the two results are compared
                    // and not the raw text.
                    var FilesFirmwareVersions = PelneRix.mg.DoubleTryParseStrip(FilesVerions);
                    var DecvieFirmwareVersions = PelneRix.mg.DoubleTryParseStrip(DeviceVersion);

                    // Any difference, older or newer, goes on from here; the direction only
                    // changes the button wording.
                    if (FilesFirmwareVersions != DecvieFirmwareVersions)
                    {
                        string firmwareMessage = null;
                        string softWareMessage = null;

                        // A simulator with a mismatch keeps Item1 true and the message null, so it
                        // is never prompted.
                        if (meggerDeviceInfo.IsSimulator == false)
                        {
                            CurrentlyRunning = false;
                            var IsFileNewer = IsFileVersionNewer(FilesVerions, DeviceVersion);
                            

                            //decides what the buttons will have for wording
                            firmwareMessage = IsFileNewer ? Properties.Resources.FirmwareMessageRecommend : Properties.Resources.FirmwareMessageNotRecommend;

                            //decides what the buttons will have for wording
                            softWareMessage = IsFileNewer == false ? Properties.Resources.FirmwareMessageSoftwareInstead : null; 

                            // Example: device "1.2.3" and file "1.2.4" give a message naming 1.2.3
                            // as current and 1.2.4 as detected.
                            message =
                                Properties.Resources.ConnectionScreenPopup_DifferentFirmwareDetected + Environment.NewLine +
                                Properties.Resources.ConnectionScreenPopup_CurrentFirmwareVersion
                                + " " + DeviceVersion + Environment.NewLine + Properties.Resources.ConnectionScreenPopup_DetectedFirmwareVersion + " " + FilesVerions;

                            

                            // Without the force flag the caller only gets the message and false
                            // back, and no dialog is shown.
                            if (forceUpdateIfDifferent)
                            {

                               AskAndUpdate(message, firmwareMessage, softWareMessage, meggerDeviceInfo);

                            }
                        }
                    }

                }
                else
                {
                    // Also reached when no .LDR file was found; ProposedFile?.Name then adds an
                    // empty name to the log line.
                    Logger.Log("LDR File " + ProposedFile?.Name + " is missing or an issue");
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Issue getting Firmware files and Comparing versions to instrument.", ex);

            }

            // message stays null unless a mismatch on real hardware was found.
            return new Tuple<bool, string>(CurrentlyRunning, message);

        }
        /// <summary>
        /// Kept apart from IsFirmwareTheSame so that the compare runs without loading WPF.
        /// </summary>
        private void AskAndUpdate(string message, string firmwareMessage, string softWareMessage, PelneRix.MeggerDeviceInfo meggerDeviceInfo)
        {
                               // Invoke blocks the calling thread until the dialog closes, along
                               // with any update or software window it leads to.
                               Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                                    () =>
                                    {

                                    FirmwareMessageWindow Ans = new FirmwareMessageWindow(message, firmwareMessage, softWareMessage);
                                    Ans.ShowDialog();


                                        if (Ans.ChosenUpdate == 1)
                                        {
                                            Logger.Log("Updating firmware from file " + ProposedFile.FullName + ".");
                                            
                                            UpdateSPI(meggerDeviceInfo);
                                            
                                        }
                                        else if (Ans.ChosenUpdate == 2)
                                        {
                                            SoftwareUpdateWindow SUW = new SoftwareUpdateWindow();
                                            SUW.ShowDialog();
                                            
                                            
                                        }
                                        else
                                        {
                                            // Declining both updates shuts down the whole
                                            // application.
                                            Application.Current.Shutdown();
                                        }
                                }));
        }
        /// <summary>
        /// This gives outside callers the same update path as the dialog's firmware choice. It does
        /// nothing when no file was found.
        /// </summary>
        public void UpdateSPI(PelneRix.MeggerDeviceInfo meggerDeviceInfo)
        {

            UpdateUnit(meggerDeviceInfo);
        }

        /// <summary>
        /// Compares the dotted parts from left to right as ints, and equal versions give false.
        /// Example: file "1.10.2" against instrument "1.9.5" gives true, because 10 &gt; 9 at the
        /// second part.
        /// </summary>
        private bool IsFileVersionNewer(string fileVersion, string InstrumentVersion)
        {
            bool responce = false;
            string[] f =  fileVersion.Split('.');

            string[] i = InstrumentVersion.Split('.');

            if (f.Length < i.Length)
            {
                //if the # of numbers or greater then file is older (when there are less numbers)
                return false;
            }
            else if (f.Length > i.Length)
            {
                //if the # of numbers or less then file is new if a whole number after was not less.
                return true;
            }

            for (int x = 0; x < f.Length; x++)
            {
                // A part that fails to parse on either side is skipped, and the next part decides.
                if (int.TryParse(f[x], out int file) && int.TryParse(i[x], out int instr))
                {
                    if (file > instr)
                    {
                        responce = true;
                        break;
                    }
                    if (file < instr)
                    {
                        break;
                    }
                }
            }

            return responce;
        }
        /// <summary>
        /// Each line longer than 11 chars loses its first 9 and last 2, and the rest are joined. A
        /// 20-char line keeps indices 9 to 17. The hex pairs between the markers are then decoded
        /// as one char per pair.
        /// </summary>
        private string GetVersionFromWithInFile(FileInfo fileInfo)
        {
            string Ans = string.Empty;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            
            try
            {
                string[] lines = File.ReadAllLines(fileInfo.FullName);

                foreach (string line in lines)
                {
                    if(line.Length > 11)
                    {
                        sb.Append(line.Substring(9, line.Length - 11));
                    }
                }
                //grab lines, and add remove pre and post....
            }
            catch (Exception ex)
            {
                Logger.Log("Issue getting version from firmware file."  , ex);

            }
            var str = sb.ToString();

            // When HeaderText is absent, IndexOf gives -1 and headerIndex becomes
            // HeaderText.Length - 1, which the check below rejects.
            var headerIndex = str.IndexOf(HeaderText) + HeaderText.Length;
            var footerIndex = str.IndexOf(FooterText);
            var punshcount = footerIndex - headerIndex;
            // The span between the markers must be 4 to 39 hex chars, so it decodes to at most 19
            // characters.
            if(headerIndex >= HeaderText.Length && footerIndex > 0 && footerIndex > headerIndex && punshcount > 3 && punshcount < 40)
            {
                var punsch = str.Substring(headerIndex,  punshcount);
                for (int i = 0; i < punsch.Length; i+=2)
                {
                    // An odd trailing hex digit is dropped.
                    if (i+1 < punsch.Length)
                    {
                        try
                        {
                            var single = (char)Convert.ToUInt32(punsch.Substring(i, 2), 16);
                            Ans += single.ToString();
                        }
                        catch 
                        {
                            // A pair that is not valid hex clears the characters decoded so far;
                            // later pairs still append.
                            Ans = string.Empty;
                        }
                        
                    }
                }

            }

            // Empty when the file cannot be read or the markers are missing; IsFirmwareTheSame
            // treats empty as an unknown version.
            return Ans;
        }

          
        /// <summary>
        /// The socket close runs on a pool thread and is not awaited before the updating window
        /// opens; it is awaited before the socket is opened again.
        /// </summary>
        private void UpdateUnit(PelneRix.MeggerDeviceInfo meggerDeviceInfo)
        {
            // Without a file nothing happens, and the socket stays open.
            if (ProposedFile != null && ProposedFile.Exists)
            {
                var t = System.Threading.Tasks.Task.Run(new Action(() => {
                    g.spiInterface.CloseSocket();
                }));


                PelneRix.MsFirmwareUpdating.FirmwareUpdatingWindow FUW = new PelneRix.MsFirmwareUpdating.FirmwareUpdatingWindow(ProposedFile.FullName, meggerDeviceInfo, g.DeviceFilterList, App.ThisIsDallenoHardware);
                FUW.ShowDialog();
                // The unit restarts with the new firmware; the caller goes on talking to it, so a
                // new socket is opened and the new version read.
                t.Wait();
                g.spiInterface.Open();
                g.spiInterface.QueryConfig();
            }
        }
        

        /// <summary>
        /// Keeps only the chars from '.' through '9', which are '.', '/' and the digits. Example:
        /// "v1.2.3 rev" becomes "1.2.3".
        /// </summary>
        private string GetVersionNumbers(string text)
        {
            string Ans = "";
            for (int I = 0; I < text.Length; I++)
            {
                char x = text[I];
                //valid numbers and decimals
                if (x >= '.' && x <= '9')
                {
                    Ans += x;
                }
            }

            return Ans;
        }
        /// <summary>
        /// Picks the .LDR file, matched in any letter case, with the latest creation time, and the
        /// first one listed wins a tie. A missing or unreadable folder is logged and gives null.
        /// </summary>
        private FileInfo GetNewestFile(string directoryFullName)
        {
            FileInfo Ans = null;

            try
            {
                // Starting from MinValue lets any real file's time win the first compare.
                DateTime mostRecentUpdate = DateTime.MinValue;

                string[] files = Directory.GetFiles(directoryFullName);

                foreach (var file in files)
                {
                    FileInfo FI = new FileInfo(file);
                    if (FI.Exists && FI.Extension.Equals(".LDR", StringComparison.OrdinalIgnoreCase))
                    {
                        DateTime temp = FI.CreationTime;

                        if (temp > mostRecentUpdate)
                        {
                            mostRecentUpdate = temp;
                            Ans = FI;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Issue getting Newest File. Search code 92948.", ex);
            }

            return Ans;
        }
    }
}
