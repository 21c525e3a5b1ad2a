using System;
using System.IO;
using System.Linq;

namespace PelneRix.WebServer
{
    /// <summary>
    /// One folder offered by the built-in web server. A download-only folder (the logs) takes no
    /// uploads; otherwise an upload must have one of the space-separated extensions, or any
    /// extension when none are given.
    /// </summary>
    public class WebserverItem
    {
        public string Name { get; }
        public string FolderPath { get; }
        public string Description { get; }
        public bool DownloadOnly { get; }
        public string[] Extensions { get; }

        public WebserverItem(string name, string folderPath, string description, bool downloadOnly, string extensions = null)
        {
            Name = name;
            FolderPath = folderPath;
            Description = description;
            DownloadOnly = downloadOnly;
            Extensions = (extensions ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        }

        public bool TakesUpload(string fileName)
        {
            if (DownloadOnly) return false;
            return Extensions.Length == 0 || Extensions.Contains(Path.GetExtension(fileName), StringComparer.OrdinalIgnoreCase);
        }
    }
}
