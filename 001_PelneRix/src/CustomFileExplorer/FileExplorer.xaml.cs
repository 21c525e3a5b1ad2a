/*
 * Shows the files of a set of device folders, one tab per folder, beside a list of a USB drive or
 * a user-chosen folder, and lets the user preview, rename, delete and copy files between the two
 * lists. The constructor builds the tabs, selects the first one and subscribes to USB device
 * changes, which are passed to the UI thread before either list is rebuilt. Selecting a file only
 * records its path; the Expand button picks an image, CSV grid, PDF or plain-text viewer from the
 * file extension. CSV files are paged 24 rows at a time through a shared start row and a grid that
 * is built once per file and refilled for each later page. Copies run on a background task behind
 * a non-modal notice that the next list refresh closes, and CleanUpResources closes the open PDF
 * stream before a delete or close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PelneRix.ManagerOfUSB;
using PelneRix.WebServer;
using PelneRix.CustomMessageDialog;
using PelneRix.CustomMessageDialog.ButtonClickStates;

namespace PelneRix.CustomFileExplorer
{
    /// <summary>
    /// Interaction logic for FileExplorer.xaml
    /// </summary>
    public partial class FileExplorer : UserControl
    {
        /// <summary>
        /// Layout modes of the preview area. SetPreviewState applies the layout, and
        /// ShowRowChangingButtons reads CurrentState to decide whether the CSV paging buttons can
        /// appear.
        /// </summary>
        enum PreviewState : byte
        {
            /// <summary>
            /// List view at full height with a zero-height preview row.
            /// </summary>
            Hidden,
            /// <summary>
            /// Preview row fixed at 360 pixels, with the list shrunk to 0.6 star.
            /// </summary>
            Medium,
            /// <summary>
            /// Preview takes the whole height and the list and tabs are collapsed; this is the only
            /// mode where the paging buttons can become visible.
            /// </summary>
            FullScreen
        }

        // private fields (because they  only need to be access from within this class)
        private YesAnNoDialogue displayMessageDlg;
        /// <summary>
        /// Owner for every dialog this control opens. The constructor falls back to the
        /// application's main window when no owner is given.
        /// </summary>
        private readonly Window ParentWindow;
        /// <summary>
        /// Starts empty so File.Exists is false and the device-side Delete, Rename and Expand
        /// actions do nothing until a file is selected.
        /// </summary>
        private string DeviceSelectedFileFullPath = "";
        /// <summary>
        /// Starts empty so the external Delete and Copy actions do nothing until a file is selected
        /// in the external list.
        /// </summary>
        private string ExternalSelectedFilePath = "";
        /// <summary>
        /// Backing list of the device-side list view. The selection handler maps SelectedIndex
        /// straight into this list, so it must stay in step with the ItemsSource.
        /// </summary>
        private List<FileInfo> LocalFileList;
        /// <summary>
        /// File previewed by Expand and renamed by Rename. Clearing the selection leaves this value
        /// in place.
        /// </summary>
        private FileInfo LocalFile = null;
        /// <summary>
        /// Header, separator and line counts of the CSV file being paged. It is created on each
        /// Expand of a .csv file and read by every paging button.
        /// </summary>
        private LocalTextFileInfo LocalTextFileInfo;
        /// <summary>
        /// Backing list of the external list view, indexed by its SelectedIndex.
        /// </summary>
        private List<FileInfo> ExternalFileList;
        /// <summary>
        /// Stream shown by the PDF viewer. It stays open while the viewer uses it and is closed by
        /// SetPdfViewer before it reopens a file, or by CleanUpResources.
        /// </summary>
        private FileStream PdfFile = null;
        /// <summary>
        /// Directory shown in the device list and the target of copies from the external side. It
        /// changes only when a tab's directory exists.
        /// </summary>
        private DirectoryInfo CurrentTab = null;
        /// <summary>
        /// Folder shown in the external list and the target of copies from the device side. It is
        /// set by a USB change or by the folder browser.
        /// </summary>
        private DirectoryInfo ExternalSelectedFolderPath = null;
        /// <summary>
        /// Must be assigned before SetPreviewState is called, because ShowRowChangingButtons checks
        /// this field rather than a parameter.
        /// </summary>
        private PreviewState CurrentState = PreviewState.Hidden;
        /// <summary>
        /// Zero-based index of the first file line on the current CSV page. It starts at
        /// HeaderCount so that a header line is skipped.
        /// </summary>
        private int RowToStartWith = 0;
        /// <summary>
        /// Page size of the CSV grid, and also the line count above which the Next and End buttons
        /// are offered.
        /// </summary>
        private const int RowsToShow = 24;
        /// <summary>
        /// When true, the next SetUIofCsvGrid call builds a new grid with header and rows. When
        /// false, it only rewrites the text of the cell labels already there.
        /// </summary>
        private bool NewFile = true;
        /// <summary>
        /// CSV grid kept between pages so that paging refills existing labels instead of rebuilding
        /// the layout.
        /// </summary>
        private Grid grid;
        /// <summary>
        /// Optional callback that receives read errors from the CSV loader. It is invoked with ?.,
        /// so null is allowed.
        /// </summary>
        private readonly Action<string> FunctionForLogging;
        /// <summary>
        /// Called by the close/home button after the preview resources are released.
        /// </summary>
        private Action ClosingButtonClicked;

        // public constructor
        public FileExplorer(Window ownerWindow, bool embedded, USB_Manager usbManager, Action<string> functionForLogging,
            List<FolderInformation> folderInformation, Action closingButtonClicked)
        {
            // A null owner falls back to the application's main window so the dialogs still have a
            // parent.
            ParentWindow = ownerWindow ??  Application.Current.MainWindow;
            ClosingButtonClicked = closingButtonClicked;

            FunctionForLogging = functionForLogging;

            // Must run before any named XAML element is used below.
            InitializeComponent();

            // An embedded explorer hides the folder search button; a standalone one hides the web
            // transfer info button instead.
            if (embedded)
            {
                SearchForFoldersButton.Visibility = Visibility.Collapsed;
            }else
            {
                WebTrInfoButton.Visibility = Visibility.Collapsed;
            }

            // Puts the preview area into the Hidden layout before any file is selected, so Expand
            // and Rename start collapsed because no selected path exists yet.
            SetPreviewState(CurrentState);
            
             // Builds the folder tabs and opens the first one, which fills the device list.
             SetUpTabs(folderInformation);
            
            // A caller-supplied USB manager is reused; otherwise this control creates its own.
            USB_Manager usb = usbManager;
            if (usb == null)
            {
                usb = new USB_Manager();
            }
            if (usb != null)
            {
                DirectoryInfo dir = null;
                // With no thumb drive present, UpdateExternalDrive receives null and shows the
                // "please insert" text.
                if (usb.ThumbDrivePath != null)
                {
                   dir = new DirectoryInfo(usb.ThumbDrivePath);
                }

                UpdateExternalDrive(dir);

                // Later insertions and removals update the external list through a handler that
                // queues the work onto the UI thread.
                usb.DeviceChanged += UpdateExDriveFromWorkerThread;
            }
            
        }

        // "setter" for the Explorer's UI's folder tab list
        private void SetUpTabs(List<FolderInformation> folderInformation)
        {
            // if there are available folders / directories
            if (folderInformation != null && folderInformation.Count > 0)
            {
                // FindResource throws if the "TabLooking" style cannot be found in the resource
                // lookup chain.
                Style style = (Style)FindResource("TabLooking");
                object firstTab = null;
                // for each available folder / directory
                for (int i = 0; i < folderInformation.Count; i++)
                {
                    // A wrapping TextBlock lets long translated folder names break over several
                    // lines inside the tab button.
                    TextBlock theText = new TextBlock()
                    {
                        TextWrapping = TextWrapping.Wrap,
                        Text = folderInformation[i].TranslatedName
                    };

                    // The tab keeps its DirectoryInfo in DataContext; FolderTabButton_Click reads
                    // it back from there when the tab is clicked.
                    Button button = new Button
                    {
                        Style = style,
                        Content = theText,
                        DataContext = folderInformation[i].DirectoryInformation,
                    };
                    button.Click += FolderTabButton_Click;
                    TabsButtonsPanel.Children.Add(button);

                    // Remembers the first tab so that it can be selected once all the tabs exist.
                    if (i == 0)
                    {
                        firstTab = button;
                    }
                }
                // Simulates a click on the first tab, with no event arguments, so it is
                // highlighted and its files are listed on start-up.
                FolderTabButton_Click(firstTab, null);
            }
        }

        // "setter"
        private void SetPdfViewer(string fullPath)
        {
            // Any failure to open the file, such as a missing path or the file being in use, is
            // shown in a message box instead of being thrown.
            try
            {  
                // Expanding the same file again after Reduce opens it anew, so the last stream is
                // closed first.
                PdfFile?.Close();
                // The stream stays open after this method returns because the viewer reads from
                // it; it is closed later by CleanUpResources or by the next call here.
                PdfFile = new FileStream(fullPath, FileMode.OpenOrCreate);
                pdfViewer.ItemSource = PdfFile;
                pdfViewer.Visibility = Visibility.Visible;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Issue opening PDF" + Environment.NewLine + e);
            }
        }

        // "setter"
        private void SetTextViewer(FileInfo fileInfo)
        {
            // A missing file or null argument leaves the text viewer unchanged and hidden.
            if (fileInfo != null && fileInfo.Exists)
            {
                // Reads the whole file into memory at once, so the text preview is not paged the
                // way the CSV grid is.
                string text = File.ReadAllText(fileInfo.FullName);

                PlanTextViewer.Visibility = Visibility.Visible;
                TextViewerTextBlock.Text = text;
            }
        }

        // "getter" - returns the requested range of the specified file's lines, each prefixed with its line number
        private string[] GetLimitedAmountOfFile(LocalTextFileInfo localTextFile, int startLine, int rowToGet, 
            char sep = default(char))
        {
            // Stays null unless reading throws; it is kept separate from the message so that an
            // exception with an empty message is still logged.
            string error = null;
            var toReturn = new List<string>();
            int endLine = startLine + rowToGet;
            // Offset added to the zero-based index to make the displayed number. With one header
            // line, index 1 is shown as 2, matching its one-based line in the file.
            int firstLine = localTextFile.HeaderCount == 1 ? 1 : 0;

            // A failed read is logged through FunctionForLogging, and any lines collected before
            // the failure are still returned.
            try
            {
                using (StreamReader sr = new StreamReader(localTextFile.FileInformation.FullName))
                {
                    // Lines before startLine are read and discarded, so later pages cost a read
                    // from the top of the file.
                    for (int i = 0; i < endLine; i++)
                    {
                        // A short file ends the loop early, and the result then holds fewer than
                        // rowToGet lines.
                        if (!sr.EndOfStream)
                        {
                            var s = sr.ReadLine() + Environment.NewLine;

                            if (i >= startLine)
                            {
                                // Each line is prefixed with its number and the separator, so
                                // after a split the number lands in column 0, under the
                                // line-number header.
                                toReturn.Add($"{firstLine + i}{sep}{s}");
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                } 
            }
            catch (Exception e)
            {
                // The message is logged after the reader has been disposed.
                error = e.Message ?? "";
            }

            if (error != null)
            {
                FunctionForLogging?.Invoke("Issue reading file: " + localTextFile.FileInformation.Name +
                                   Environment.NewLine +
                                   error);
            }

            // An array with fewer rows than requested marks the last page, and an empty array
            // means nothing was read.
            return toReturn.ToArray();
        }

        // "setter"
        private async void SetUIofCsvGrid(LocalTextFileInfo localTextFile, int startLine)
        {
            // Files without a header line show no grid at all.
            if (localTextFile != null && localTextFile.Header != null)
            {
                PreviewCsvScrollViewer.Visibility = Visibility.Visible;
                string[] data = null;
                // The file is read on a pool thread while the header row is built on the UI
                // thread; the result is handed back through the captured data variable.
                Task t = Task.Run(() =>
                {
                    data = GetLimitedAmountOfFile(localTextFile, startLine, RowsToShow, localTextFile.SepIs);
                });
                // The header row and column definitions are built only for a new file; later pages
                // keep them.
                if (NewFile)
                {
                    // Grid lines give the preview its cell borders.
                    grid = new Grid() { ShowGridLines = true };
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26, GridUnitType.Pixel) });
                    // The header is split with the file's own separator, and a line-number heading
                    // is put first to match the number prefixed to each data line.
                    List<string> headerArray = new List<string>(localTextFile.Header.Split(localTextFile.SepIs));
                    headerArray.Insert(0, Properties.Resources.SpreedSheetHeadersLineNumber);
                    for (int i = 0; i < headerArray.Count; i++)
                    {
                        // One auto-width column is added per header field, including empty fields,
                        // so the column count always equals the header field count plus one.
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                        string item = headerArray[i];
                        // Empty header fields get no label but still take up a column.
                        if (!string.IsNullOrEmpty(item))
                        {
                            var newLabel = new Label { Content = item, FontWeight = FontWeights.Bold };
                            Grid.SetRow(newLabel, grid.RowDefinitions.Count - 1);
                            Grid.SetColumn(newLabel, i);

                            grid.Children.Add(newLabel);
                        }
                    }
                }
                // Returns control to the UI thread; the grid is touched again only after the read
                // has finished.
                await t;
                if (data != null)
                {
                    // On a new file, one row of labels is created per line read, so the first page
                    // fixes how many rows later pages can show.
                    if (NewFile)
                    {
                        for (int i = 0; i < data.Length; i++)
                        {
                            // Each data row gets a fixed 26-pixel height, the same as the header
                            // row.
                            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26, GridUnitType.Pixel) });
                            string[] strings = data[i].Split(localTextFile.SepIs);
                            // Every column gets a label, empty or not, so later pages can fill
                            // cells that are empty on this one.
                            for (int j = 0; j < Math.Max(strings.Length, grid.ColumnDefinitions.Count); j++)
                            {
                                // Fields past the end of a short line become empty cells.
                                string item = j < strings.Length ? strings[j] : "";
                                {
                                    // The name encodes column and row, for example "Ct3tRt5" for
                                    // column 3 of data row 5. Later pages find each cell by
                                    // parsing this name.
                                    var newLabel = new Label { Content = item, Name = $"Ct{j}tRt{i}" };
                                    Grid.SetRow(newLabel, grid.RowDefinitions.Count - 1);
                                    Grid.SetColumn(newLabel, j);

                                    grid.Children.Add(newLabel);
                                }
                            }
                        }
                        // The finished grid is attached only once, so a first page that has no
                        // lines never replaces the viewer content.
                        PreviewCsvScrollViewer.Content = grid;
                    }
                    else
                    {
                        // Index 0 is the first child added, the line-number heading, which has no
                        // "Ct" name.
                        for (int i = 1; i < grid.Children.Count; i++)
                        {
                            UIElement theUIelement = grid.Children[i];
                            // Header labels have no name, so only data cells pass this check.
                            if (theUIelement is Label && (theUIelement as Label).Name.Contains("Ct"))
                            {
                                // Splitting on 't' turns "Ct3tRt5" into "C", "3", "R", "5"; index
                                // 1 is the column and index 3 is the row.
                                string[] containingRowAndColumn = (theUIelement as Label).Name.Split('t');
                                var colInt = int.Parse(containingRowAndColumn[1]);
                                var rowInt = int.Parse(containingRowAndColumn[3]);
                                string item = string.Empty;
                                // Rows or columns missing from the new page are blanked, so a
                                // short last page leaves no text from the previous page.
                                if (data.Length > rowInt)
                                {
                                    string[] theDataLine = data[rowInt].Split(localTextFile.SepIs);

                                    if (theDataLine.Length > colInt)
                                    {
                                        item = theDataLine[colInt];
                                    }
                                }
                                (theUIelement as Label).Content = item; 
                            }
                        }
                    }
                }

                // Set whether or not data came back, so paging within the same file always refills
                // rather than rebuilds.
                NewFile = false;

            }
        }

        // "cleaner" - resets numerous preview-able-file-type's resourced to null
        //   on the FileExplorer's context
        private void CleanUpResources()
        {
            // essential for csv grid preloaded data
            PreviewCsvScrollViewer.Content = null;
            // Collapsing the viewer and dropping its content means the next CSV expand builds a
            // fresh grid.
            PreviewCsvScrollViewer.Visibility = Visibility.Collapsed;

            // Clearing the image source, together with the OnLoad caching used when loading, means
            // no image file is kept open.
            PreviewImage.Source = null;

            // essential for pdf viewer
            pdfViewer.ItemSource = null;

            // Clears the text preview so the next file starts blank.
            TextViewerTextBlock.Text = null;
            PlanTextViewer.Visibility = Visibility.Collapsed;

            pdfViewer.Visibility = Visibility.Collapsed;
            // Closing the stream releases the file; a FileStream opened this way allows only
            // shared reads, so deleting or renaming the PDF would fail while it is open.
            if (PdfFile != null)
            {
                PdfFile.Close();
            }
        }

        // "setter"
        private void SetSourceOfImage(string FullPath)
        {
            // BeginInit and EndInit group the property settings so the image is decoded only once,
            // after all of them are set.
            var BmpImg = new BitmapImage();
            BmpImg.BeginInit();
            // The Uri constructor needs an absolute path; FullName from FileInfo is one.
            BmpImg.UriSource = new Uri(FullPath);
            // OnLoad reads the whole image at EndInit, so the file is not held open while it is
            // displayed.
            BmpImg.CacheOption = BitmapCacheOption.OnLoad;
            // Bypasses WPF's image cache so that a file replaced under the same path is read again
            // instead of showing the old picture.
            BmpImg.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            BmpImg.EndInit();
            PreviewImage.Source = BmpImg;
        }

        // "setter"
        private void SetSourceOfList(DirectoryInfo directoryInfo)
        {
            // A list refresh is how a finished copy closes its "please do not remove" notice.
            if (displayMessageDlg != null)
            {
                displayMessageDlg.Close();
            }
            // The list is emptied first, so a missing or null directory leaves it blank rather
            // than showing stale files.
            LocalListView.ItemsSource = null;
            if (directoryInfo != null && directoryInfo.Exists)
            {
                // LocalFileList and the ItemsSource are set to the same list so that SelectedIndex
                // can index into LocalFileList.
                LocalFileList = GetExternalStorageFiles(directoryInfo);
                LocalListView.ItemsSource = LocalFileList;
                // CurrentTab changes only for a directory that exists; otherwise the previous tab
                // remains the copy target.
                CurrentTab = directoryInfo;
            }
        }

        // "setter"
        private void SetSourceOfExternalList(DirectoryInfo directoryInfo)
        {
            // Closes the copy notice in the same way the device-side refresh does.
            if (displayMessageDlg != null)
            {
                displayMessageDlg.Close();
            }
            // The list is cleared before the existence check, so choosing no folder or a missing
            // one leaves it empty.
            ExternalListView.ItemsSource = null;
            if (directoryInfo != null && directoryInfo.Exists)
            {
                ExternalFileList = GetExternalStorageFiles(directoryInfo);
                ExternalListView.ItemsSource = ExternalFileList;
            }
        }

        // "getter" - returns the files held in the given directory
        private List<FileInfo> GetExternalStorageFiles(DirectoryInfo directoryInfo)
        {
            // Returns an empty list rather than null when the directory is null or missing, so
            // callers can bind the result directly.
            List<FileInfo> files = new List<FileInfo>();
            if (directoryInfo != null && directoryInfo.Exists)
            {
                // Lists only files directly in the directory; subfolders and their contents are
                // not included.
                foreach (string filePath in Directory.GetFiles(directoryInfo.FullName))
                {
                    files.Add(new FileInfo(filePath));
                }
            }
            return files;
        }

        // "Setter" 
       // layout of the preview page UI
        private void SetPreviewState(PreviewState previewState)
        {
            // Hidden values keep the element's layout space; Collapsed values remove it.
            switch (previewState)
            {
                case PreviewState.Hidden:
                    // The right-hand column gets 0.6 of a star share when nothing is previewed.
                    RightGrid.Width = new GridLength(0.6, GridUnitType.Star);
                    PreviewRow.Height = new GridLength(0);
                    ListVewGrid.Height = new GridLength(1, GridUnitType.Star);
                    LocalListView.Visibility = Visibility.Visible;
                    TabsButtonsPanel.Visibility = Visibility.Visible;
                    ReduceButton.Visibility = Visibility.Hidden;
                    // Expand and Rename are shown only if the recorded device path still points to
                    // an existing file.
                    ExpandButton.Visibility = File.Exists(DeviceSelectedFileFullPath) ? Visibility.Visible : Visibility.Collapsed;
                    RenameButton.Visibility = File.Exists(DeviceSelectedFileFullPath) ? Visibility.Visible : Visibility.Collapsed;
                    PreviousRowsButton.Visibility = Visibility.Collapsed;
                    NextRowsButton.Visibility = Visibility.Collapsed;
                    HomeRowsButton.Visibility = Visibility.Collapsed;
                    EndRowsButton.Visibility = Visibility.Collapsed;
                    // CurrentState is not FullScreen here, so this call collapses all four paging
                    // buttons.
                    ShowRowChangingButtons(false, false);
                    break;
                case PreviewState.Medium:
                    RightGrid.Width = new GridLength(1, GridUnitType.Star);
                    // The preview row gets a fixed 360 pixels while the list keeps a 0.6 star
                    // share.
                    PreviewRow.Height = new GridLength(360);
                    ListVewGrid.Height = new GridLength(0.6, GridUnitType.Star);
                    LocalListView.Visibility = Visibility.Visible;
                    TabsButtonsPanel.Visibility = Visibility.Visible;
                    ReduceButton.Visibility = Visibility.Visible;
                    ExpandButton.Visibility = File.Exists(DeviceSelectedFileFullPath) ? Visibility.Visible : Visibility.Collapsed;
                    RenameButton.Visibility = File.Exists(DeviceSelectedFileFullPath) ? Visibility.Visible : Visibility.Collapsed;
                    PreviousRowsButton.Visibility = Visibility.Collapsed;
                    NextRowsButton.Visibility = Visibility.Collapsed;
                    HomeRowsButton.Visibility = Visibility.Collapsed;
                    EndRowsButton.Visibility = Visibility.Collapsed;
                    break;
                case PreviewState.FullScreen:
                    // The right-hand column and the list row shrink to zero, so the preview fills
                    // the control.
                    RightGrid.Width = new GridLength(0);
                    PreviewRow.Height = new GridLength(1, GridUnitType.Star);
                    ListVewGrid.Height = new GridLength(0);
                    LocalListView.Visibility = Visibility.Collapsed;
                    TabsButtonsPanel.Visibility = Visibility.Collapsed;
                    ExpandButton.Visibility = Visibility.Hidden;
                    RenameButton.Visibility = Visibility.Collapsed;
                    ReduceButton.Visibility = Visibility.Visible;
                    // The paging buttons start Hidden rather than Collapsed, so showing some of
                    // them later does not move the layout.
                    PreviousRowsButton.Visibility = Visibility.Hidden;
                    NextRowsButton.Visibility = Visibility.Hidden;
                    HomeRowsButton.Visibility = Visibility.Hidden;
                    EndRowsButton.Visibility = Visibility.Hidden;
                    // With CurrentState already FullScreen this keeps all four paging buttons
                    // Hidden; Expand then shows them for CSV files.
                    ShowRowChangingButtons(false, false);
                    break;
                default:
                    break;
            }
        }

        // "setter"
        private void ShowRowChangingButtons(bool showPrevious, bool showNext)
        {
            // Outside full screen the arguments are ignored and every paging button is collapsed.
            if (CurrentState == PreviewState.FullScreen)
            {
                // Next and End go together and depend on whether more lines follow the current
                // page.
                if (showNext)
                {
                    NextRowsButton.Visibility = Visibility.Visible;
                    EndRowsButton.Visibility = Visibility.Visible;
                }
                else
                {
                    NextRowsButton.Visibility = Visibility.Hidden;
                    EndRowsButton.Visibility = Visibility.Hidden;
                }

                // Previous and Home go together and depend on whether the page starts after the
                // header.
                if (showPrevious)
                {
                    PreviousRowsButton.Visibility = Visibility.Visible;
                    HomeRowsButton.Visibility = Visibility.Visible;
                }
                else
                {
                    PreviousRowsButton.Visibility = Visibility.Hidden;
                    HomeRowsButton.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                PreviousRowsButton.Visibility = Visibility.Collapsed;
                HomeRowsButton.Visibility = Visibility.Collapsed;
                NextRowsButton.Visibility = Visibility.Collapsed;
                EndRowsButton.Visibility = Visibility.Collapsed;
            }
        }

        // binder / setter for the dragable USB storage device -> accompanying text
        //    ui element
        private void UpdateExDriveFromWorkerThread(string path)
        {
            // FYI - this method is interpreted as a C# delegate for the usb manager device changes
            Dispatcher.BeginInvoke((Action)(() =>
            {
                // A null path, which the constructor also passes when there is no drive, becomes a
                // null DirectoryInfo, and the "please insert" text is shown.
                DirectoryInfo dir = null;
                if (path != null)
                {
                    dir = new DirectoryInfo(path);
                }

                // Runs inside BeginInvoke, so the list and label are updated on the control's
                // dispatcher thread without blocking the caller.
                UpdateExternalDrive(dir);
            }));
        }

        // "setter"
        private void UpdateExternalDrive(DirectoryInfo directoryInfo)
        {
            // A path that no longer exists is treated the same as a removed drive.
            if (directoryInfo != null && directoryInfo.Exists)
            {
                // Sets the target folder for device-to-external copies as well as the list that is
                // shown.
                ExternalSelectedFolderPath = directoryInfo;
                ExternalLable.Text = directoryInfo.FullName;
                SetSourceOfExternalList(directoryInfo);
            }
            else
            {
                // On removal only the label and list are reset; ExternalSelectedFolderPath keeps
                // its last value, and the copy handler checks Exists before using it.
                ExternalLable.Text = Properties.Resources.CustomFileExplorer_PleaseInsert;
                ExternalListView.ItemsSource = null;
            }
        }

        // "setter" for - sets all tab buttons to gray colour / brush
        private void ResetTabs()
        {
            // Non-button children of the panel are skipped by the as-cast below.
            if (TabsButtonsPanel != null)
            {
                foreach (var item in TabsButtonsPanel.Children)
                {
                    Button button = item as Button;
                    if (button != null)
                    {
                        // Every tab is reset to gray so that only the clicked one is left white.
                        button.Background = System.Windows.Media.Brushes.Gray; // Starting as gray and then White
                    }
                }
            }
        }

        // ui - event handler for the folder tab buttons
        private void FolderTabButton_Click(object sender, RoutedEventArgs e)
        {
            // Ignores a call with no sender, and a sender that is not a button.
            if (sender != null)
            {
                Button button = sender as Button;
                if (button != null)
                {
                    // Resets all tabs before marking the clicked one, which leaves exactly one
                    // white tab.
                    ResetTabs();

                    // A DataContext that is not a DirectoryInfo gives null, and the device list is
                    // then cleared.
                    DirectoryInfo directoryClicked = button.DataContext as DirectoryInfo;

                    SetSourceOfList(directoryClicked);
                    button.Background = System.Windows.Media.Brushes.White; // Starting as gray and then White
                }
            }
        }

        // UI preview window 'maximizer' button method
        private void ExpandButton_Click(object sender, RoutedEventArgs e)
        {
            // CurrentState is assigned before SetPreviewState because the paging-button logic
            // reads the field.
            CurrentState = PreviewState.FullScreen;
            SetPreviewState(CurrentState);
            if (LocalFile != null && LocalFile.Exists)
            {
                // The .png check lowercases the extension while the .csv and .pdf checks compare
                // it as it is; for example, "DATA.CSV" goes to the text viewer.
                if (LocalFile.Extension.ToLower().Equals(".png"))
                {
                    SetSourceOfImage(LocalFile.FullName);
                }
                else
                {
                    if (LocalFile.Extension.Equals(".csv"))
                    {
                        // Forces a new grid for this file instead of refilling the previous file's
                        // labels.
                        NewFile = true;
                        LocalTextFileInfo = new LocalTextFileInfo(LocalFile);
                        // The first page starts after the header line, so with HeaderCount 1 it
                        // begins at file line index 1.
                        RowToStartWith = LocalTextFileInfo.HeaderCount;
                        // This call is async void and returns before the grid is filled; the
                        // paging buttons below are set from the line count alone.
                        SetUIofCsvGrid(LocalTextFileInfo, RowToStartWith);
                        // Previous and Home stay hidden on the first page; Next and End appear
                        // only when the file has more than 24 lines.
                        ShowRowChangingButtons(false, LocalTextFileInfo.NumberOfLines > RowsToShow);
                    }
                    else if (LocalFile.Extension.Equals(".pdf"))
                    {
                        SetPdfViewer(LocalFile.FullName);
                    }
                    else
                    {
                        // Any other extension is shown as plain text.
                        SetTextViewer(LocalFile);
                    }
                }
            }
        }

        // UI preview window 'minimizer' button method
        private void ReduceButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the layout changes; the loaded preview and any open PDF stream stay until the
            // next selection or cleanup.
            CurrentState = PreviewState.Hidden;
            SetPreviewState(CurrentState);
        }
        
        // ui window file delete button method
        private void DeleteFileButton_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing unless a device file is selected and still exists.
            if (File.Exists(DeviceSelectedFileFullPath))
            {
                FileInfo fileInfo = new FileInfo(DeviceSelectedFileFullPath);

                YesAnNoDialogue yesNo = new YesAnNoDialogue(
                ParentWindow,
                Properties.Resources.CustomFileExplorer_ThisWillDelete + " " + fileInfo.Name,
                Properties.Resources.CustomFileExplorer_Delete,
                Properties.Resources.CustomFileExplorer_Cancel, false, false);
                // ShowDialog blocks until the user answers, so IsYes is final when it is read.
                yesNo.ShowDialog();
                if (yesNo.IsYes)
                {
                    try
                    {
                        // Releases the preview first, because an open PDF stream on this file
                        // would make File.Delete fail.
                        CleanUpResources();
                        File.Delete(DeviceSelectedFileFullPath);
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show(
                            string.Format(
                                " Issue deleting File{0}{1}",
                                Environment.NewLine,
                                ex)
                        );
                    }

                    // The list is refreshed even when the delete failed, so it shows what is
                    // actually on disk.
                    SetSourceOfList(CurrentTab);
                }

            }
        }

        // ui window - lets the user browse for an external storage folder
        private void ExStorageButton_Click(object sender, RoutedEventArgs e)
        {
            // The WinForms folder browser is disposed by the using block once the choice has been
            // read.
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The label is updated only when a folder is chosen; on cancel it keeps the
                    // old text while the list is cleared.
                    ExternalSelectedFolderPath = new DirectoryInfo(dialog.SelectedPath);
                    ExternalLable.Text = ExternalSelectedFolderPath.FullName;
                }
                else
                {
                    // Cancelling removes the copy target, so device-to-external copies are blocked
                    // until a folder is chosen or a drive arrives.
                    ExternalSelectedFolderPath = null;
                }

                SetSourceOfExternalList(ExternalSelectedFolderPath);
            }

        }

        // ui window - copies the selected device file to the external storage folder
        private async void MoveDeviceTabButton_Click(object sender, RoutedEventArgs e)
        {
            // Copies only when a device file is selected and the external folder still exists.
            if (File.Exists(DeviceSelectedFileFullPath) && ExternalSelectedFolderPath != null && ExternalSelectedFolderPath.Exists)
            {
                try
                {
                    bool move = true;
                    FileInfo fileInfo = new FileInfo(DeviceSelectedFileFullPath);
                    // The copy keeps the file's name in the target folder.
                    string newFileFullpath = Path.Combine(ExternalSelectedFolderPath.FullName, fileInfo.Name);
                    // An existing file of the same name is overwritten only after the user agrees.
                    if (File.Exists(newFileFullpath))
                    {
                        YesAnNoDialogue yesNo = new YesAnNoDialogue(
                            ParentWindow,
                            Properties.Resources.CustomFileExplorer_ThereIsAlready,
                            Properties.Resources.CustomFileExplorer_Replace,
                            Properties.Resources.CustomFileExplorer_Cancel, false, false);
                        yesNo.ShowDialog();
                        move = yesNo.IsYes;
                    }

                    if (move)
                    {
                        // Non-modal notice shown during the copy; the list refresh that follows
                        // closes it.
                        displayMessageDlg = new YesAnNoDialogue(ParentWindow, Properties.Resources.CustomFileExplorer_PleaseNoRemove, "Ok", "", true, false);
                        displayMessageDlg.Show();
                        // The copy runs off the UI thread so a slow USB drive does not freeze the
                        // panel; the list is refreshed back on the UI thread once it is done.
                        await Task.Run(() =>
                        {
                            // Overwrite is true because any clash has already been confirmed; an
                            // exception here is rethrown at the await and caught below.
                            File.Copy(DeviceSelectedFileFullPath, newFileFullpath, true);
                        });
                        // Runs back on the UI thread after the await, then closes the notice and
                        // shows the new file.
                        SetSourceOfExternalList(ExternalSelectedFolderPath);
                    }

                }
                catch (Exception ex)
                {
                    // A failed copy only closes the dialog: the drive may be gone, and listing it
                    // would throw.
                    if (displayMessageDlg != null)
                    {
                        displayMessageDlg.Close();
                    }
                    System.Windows.MessageBox.Show(
                        string.Format(
                            "Issue copying File{0}{1}",
                            Environment.NewLine,
                            ex)
                        );
                }
            }
        }

        // ui window - copies the selected external file into the current device folder
        private async void ExFileMoveButton_Click(object sender, RoutedEventArgs e)
        {
            // Copies only when an external file is selected and the current device tab still
            // exists.
            if (File.Exists(ExternalSelectedFilePath) && CurrentTab != null && CurrentTab.Exists)
            {
                try
                {
                    bool move = true;
                    FileInfo fileInfo = new FileInfo(ExternalSelectedFilePath);
                    // The file keeps its name inside the current device folder.
                    string newFileFullpath = Path.Combine(CurrentTab.FullName, fileInfo.Name);
                    if (File.Exists(newFileFullpath))
                    {
                        YesAnNoDialogue yesNo = new YesAnNoDialogue(
                            ParentWindow,
                            Properties.Resources.CustomFileExplorer_ThereIsAlready,
                            Properties.Resources.CustomFileExplorer_Replace,
                            Properties.Resources.CustomFileExplorer_Cancel, false, false);
                        // The copy goes ahead only if the user chooses Replace.
                        yesNo.ShowDialog();
                        move = yesNo.IsYes;
                    }

                    if (move)
                    {
                        // Notice shown while the copy runs; SetSourceOfList closes it.
                        displayMessageDlg = new YesAnNoDialogue(ParentWindow, Properties.Resources.CustomFileExplorer_PleaseNoRemove, "Ok", "", true, false);
                        displayMessageDlg.Show();
                        // The copy runs off the UI thread; the list is refreshed back on the UI
                        // thread because it touches controls.
                        await Task.Run(() =>
                        {
                            // Overwrite is true because the clash has already been confirmed; a
                            // failure surfaces at the await and is handled by the catch.
                            File.Copy(ExternalSelectedFilePath, newFileFullpath, true);
                        });
                        // Refreshes the device list so the copied file appears.
                        SetSourceOfList(CurrentTab);
                    }

                }
                catch (Exception ex)
                {
                    // Closes the dialog and refreshes the list as a finished copy does.
                    SetSourceOfList(CurrentTab);
                    System.Windows.MessageBox.Show(
                        string.Format(
                            "Issue copying File{0}{1}",
                            Environment.NewLine,
                            ex)
                        );
                }
            }
        }

        // ui window - selection handlers of the device and external file lists
        private void LocalListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When nothing is selected the index is -1, so the first test fails and LocalFileList
            // is never read.
            var selectedIndex = LocalListView.SelectedIndex;
            if (selectedIndex >= 0 && selectedIndex < LocalFileList.Count)
            {
                // Both the FileInfo and its path are stored; Expand and Rename use the FileInfo,
                // while Delete and Copy use the path.
                LocalFile = LocalFileList[selectedIndex];
                DeviceSelectedFileFullPath = LocalFileList[selectedIndex].FullName;
                DeleteButton.Visibility = Visibility.Visible;
                LocMoveButton.Visibility = Visibility.Visible;
                ExpandButton.Visibility = Visibility.Visible;
                RenameButton.Visibility = Visibility.Visible;
                // Each new selection clears the previous preview; the new file is shown only after
                // Expand.
                CleanUpResources();
            }
            else
            {
                // Clearing the path disables the path-based actions; LocalFile keeps the previous
                // file.
                DeviceSelectedFileFullPath = "";
                DeleteButton.Visibility = Visibility.Hidden;
                LocMoveButton.Visibility = Visibility.Hidden;
                ExpandButton.Visibility = Visibility.Hidden;
                RenameButton.Visibility = Visibility.Hidden;
            }

        }

        /// <summary>
        /// Mirrors the device-side handler for the external list, tracking only the path.
        /// </summary>
        private void ExternalListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared external list gives -1, which fails the first bound check.
            var selectedIndex = ExternalListView.SelectedIndex;
            if (selectedIndex >= 0 && selectedIndex < ExternalFileList.Count)
            {
                ExternalSelectedFilePath = ExternalFileList[selectedIndex].FullName;

                ExMoveButton.Visibility = Visibility.Visible;
                ExDeleteButton.Visibility = Visibility.Visible;
            }
            else
            {
                ExternalSelectedFilePath = "";
                ExMoveButton.Visibility = Visibility.Hidden;
                ExDeleteButton.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Deletes the selected external file after confirmation; no preview cleanup is needed
        /// because previews only read device-side files.
        /// </summary>
        private void DeleteButtonEx_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing if the selected external file has already gone.
            if (File.Exists(ExternalSelectedFilePath))
            {
                FileInfo fileInfo = new FileInfo(ExternalSelectedFilePath);

                YesAnNoDialogue yesNo = new YesAnNoDialogue(
                ParentWindow,
                Properties.Resources.CustomFileExplorer_ThisWillDelete + " " + fileInfo.Name,
                Properties.Resources.CustomFileExplorer_Delete,
                Properties.Resources.CustomFileExplorer_Cancel, false, false);
                yesNo.ShowDialog();
                if (yesNo.IsYes)
                {
                    try
                    {
                        // A failure is reported and the list is still refreshed below.
                        File.Delete(ExternalSelectedFilePath);
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show(
                            string.Format(
                                " Issue deleting File{0}{1}",
                                Environment.NewLine,
                                ex)
                        );
                    }

                    // Refreshes from the stored external folder so the deleted file disappears
                    // from the list.
                    SetSourceOfExternalList(ExternalSelectedFolderPath);
                }

            }
        }

        // Buttons/ handler 
        private void NextRows_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing until a CSV file has been expanded.
            if (LocalTextFileInfo != null)
            {
                // Moves forward one page; for example, from start 1 to start 25.
                RowToStartWith += RowsToShow;
                SetUIofCsvGrid(LocalTextFileInfo, RowToStartWith);
                // With 60 lines, start 25 gives 49 < 60, so Next stays visible; from start 49, 73
                // < 60 is false and Next is hidden.
                ShowRowChangingButtons(true, (RowToStartWith + RowsToShow < LocalTextFileInfo.NumberOfLines));
            }
        }

        /// <summary>
        /// Moves back one page, never before the header.
        /// </summary>
        private void PreviousRows_Click(object sender, RoutedEventArgs e)
        {
            if (LocalTextFileInfo != null)
            {
                // Steps back one page from the current start.
                RowToStartWith -= RowsToShow;
                // Clamps to the first data line; for example, 25 - 24 = 1, which with one header
                // line stays at 1.
                if (RowToStartWith <= LocalTextFileInfo.HeaderCount)
                {
                    RowToStartWith = LocalTextFileInfo.HeaderCount;
                }
                SetUIofCsvGrid(LocalTextFileInfo, RowToStartWith);
                // Previous is shown only if the page still starts after the header; Next is always
                // shown, since a later page exists.
                ShowRowChangingButtons(RowToStartWith > LocalTextFileInfo.HeaderCount, true);
            }
        }

        /// <summary>
        /// Jumps back to the first data page.
        /// </summary>
        private void HomeRows_Click(object sender, RoutedEventArgs e)
        {
            if (LocalTextFileInfo != null)
            {
                RowToStartWith = LocalTextFileInfo.HeaderCount;
                // Refills the existing grid because NewFile is already false.
                SetUIofCsvGrid(LocalTextFileInfo, LocalTextFileInfo.HeaderCount);
                // Same button rule as on the first Expand.
                ShowRowChangingButtons(false, LocalTextFileInfo.NumberOfLines > RowsToShow);
            }
        }

        /// <summary>
        /// Jumps to the last page.
        /// </summary>
        private void EndRows_Click(object sender, RoutedEventArgs e)
        {
            if (LocalTextFileInfo != null)
            {
                // For example, 60 lines give 60 + 5 - 24 = 41 as the start of the last page.
                RowToStartWith = (LocalTextFileInfo.NumberOfLines + 5) - RowsToShow;
                // With 19 lines or fewer the start is zero or less, and the grid and buttons are
                // left as they were.
                if (RowToStartWith > 0)
                {
                    SetUIofCsvGrid(LocalTextFileInfo, RowToStartWith);
                    ShowRowChangingButtons(true, false);
                }
            }
        }

        // shows the web transfer address of the built-in web server
        private void WebTransferInfoButton_Click(object sender, RoutedEventArgs e)
        {

            // One-button dialog that shows the web server's static IP address under a localized
            // instruction.
            YesAnNoDialogue yesNo = new YesAnNoDialogue(ParentWindow, Properties.Resources.WebTransferInfo_typeThisInfo + Environment.NewLine + CustomHttpListener.IpAddress, "Ok", "", true, false);
            yesNo.ShowDialog();
        }
        
        // ui window - asks for a new name and renames the selected device file
        private void RenameButton_Click(object sender, RoutedEventArgs e)
        {
            // Offers the name without its extension, for example "log" for "log.csv"; the
            // extension is added back afterwards.
            string currentFileWithoutExtension = Path.ChangeExtension(LocalFile.Name, null);
            EntryBoxAndListOptions entryBox = new EntryBoxAndListOptions(true,

                 currentFileWithoutExtension + " " + Properties.Resources.CustomFileExplorer_RenamingMessage, currentFileWithoutExtension, false, null, null);
            // Blocks until the entry box is closed, so OkClicked and the text are final.
            entryBox.ShowDialog();
            if (entryBox.OkClicked)
            {
                // Rejects an empty name or one with characters Windows does not allow in file
                // names, such as '/' or ':'.
                if (!string.IsNullOrEmpty(entryBox.TheTextBoxResult) && entryBox.TheTextBoxResult.IndexOfAny(Path.GetInvalidFileNameChars()) == -1)
                {
                    try
                    {
                        // The original extension is appended, so renaming cannot change the file
                        // type.
                        string newFile = entryBox.TheTextBoxResult + LocalFile.Extension;
                        string pathWithNewName = Path.Combine(LocalFile.DirectoryName, newFile);
                        // MoveTo throws if a file with the new name already exists; the message is
                        // shown by the catch.
                        LocalFile.MoveTo(pathWithNewName);
                        // Refreshes the list so it shows the new name.
                        SetSourceOfList(CurrentTab);
                    }
                    catch (Exception f)
                    {
                        System.Windows.MessageBox.Show(f.Message);
                    }
                }
                else
                {
                    // An invalid name gets a one-button dialog, and no rename is attempted.
                    YesAnNoDialogue yesNo = new YesAnNoDialogue(ParentWindow, Properties.Resources.SaveFileNameMessage, "Ok", "", true, false);
                    yesNo.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Releases the preview and closes the PDF stream before handing control back to the owner.
        /// </summary>
        private void CloseOrHomeButton_Click(object sender, RoutedEventArgs e)
        {
            CleanUpResources();

            // The caller decides what closing means, such as hiding the control or going home.
            ClosingButtonClicked.Invoke();
        }
    }
}
