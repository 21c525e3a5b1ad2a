using System.IO;
using System.Linq;


namespace PelneRix.CustomFileExplorer
{
    /// <summary>
    /// What the file explorer needs to page through a text table (.csv): its first line, the
    /// separator found there, whether that line is a header and how many lines the file has.
    /// </summary>
    public class LocalTextFileInfo
    {
        private static readonly char[] s_Separators = { ',', ';', '\t', '|' };

        public FileInfo FileInformation;
        /// <summary>
        /// The first line; null for an empty file, which is then not shown.
        /// </summary>
        public string Header = null;
        /// <summary>
        /// 1 when the first line holds column names (any of its fields is not a number), else 0.
        /// </summary>
        public int HeaderCount = 0;
        /// <summary>
        /// The separator the first line uses most (',' when it has none).
        /// </summary>
        public char SepIs = ',';
        public int NumberOfLines = 0;

        public LocalTextFileInfo(FileInfo fileInfo)
        {
            FileInformation = fileInfo;
            foreach (string line in File.ReadLines(fileInfo.FullName))
            {
                if (NumberOfLines == 0)
                    Header = line;
                NumberOfLines++;
            }
            if (Header != null)
            {
                int most = 0;
                foreach (char c in s_Separators)
                {
                    int count = Header.Count(h => h == c);
                    if (count > most)
                    {
                        most = count;
                        SepIs = c;
                    }
                }
                HeaderCount = Header.Split(SepIs).Any(field => field.Trim() != "" && !double.TryParse(field, out _)) ? 1 : 0;
            }
        }
    }
}
