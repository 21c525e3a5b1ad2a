using System.IO;


namespace PelneRix.CustomFileExplorer
{
    /// <summary>
    /// One folder tab of the file explorer: the folder and the name its tab shows.
    /// </summary>
    public class FolderInformation
    {
        public string TranslatedName;
        public DirectoryInfo DirectoryInformation;

        /// <summary>
        /// The folder is created when it does not exist yet, so its tab can list and receive
        /// files.
        /// </summary>
        public FolderInformation(string folderPath, string translatedName)
        {
            TranslatedName = translatedName;
            DirectoryInformation = Directory.CreateDirectory(folderPath);
        }
    }
}
