using PelneRix;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Spi4000App
{
    /// <summary>
    /// The file a picker record points to, with the family and model read from its header.
    /// </summary>
    public class CurveFileInfo
    {
        public string m_FilePath = "";
        public string m_Manufacturer = "";
        public string m_Family = "";
        public string m_Model = "";
        public string m_Type = "SolidState";
    }

    /// <summary>
    /// The curve scripts (*.vb) of a folder, one picker record each. A script's header is its
    /// leading comment lines of the form "' Name: value" with the names Manufacturer, Family,
    /// Model and Type (SolidState or MoldedCase). A missing model is the file name, a missing type
    /// SolidState.
    /// </summary>
    public class CurveFileList
    {
        public List<ThreeColumnPickerRecord> m_PickList = new List<ThreeColumnPickerRecord>();

        public CurveFileList(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }
            foreach (string path in Directory.GetFiles(folder, "*.vb").OrderBy(f => f))
            {
                CurveFileInfo fi = ReadHeader(path);
                m_PickList.Add(new ThreeColumnPickerRecord
                {
                    m_Ndx = m_PickList.Count,
                    m_Col1 = fi.m_Manufacturer,
                    m_Col2 = fi.m_Family,
                    m_Col3 = fi.m_Model,
                    m_Extra = fi.m_Type,
                    m_Combined = (fi.m_Manufacturer + " " + fi.m_Family + " " + fi.m_Model).ToLower(),
                    m_Obj = fi
                });
            }
        }

        public static CurveFileInfo ReadHeader(string path)
        {
            CurveFileInfo fi = new CurveFileInfo { m_FilePath = path, m_Model = Path.GetFileNameWithoutExtension(path) };
            foreach (string line in ReadSrcLines(path))
            {
                string s = line.Trim();
                if (s == "")
                {
                    continue;
                }
                // The header ends at the first line that is not a comment.
                if (!s.StartsWith("'"))
                {
                    break;
                }
                int colon = s.IndexOf(':');
                if (colon < 0)
                {
                    continue;
                }
                string name = s.Substring(1, colon - 1).Trim().ToLower();
                string value = s.Substring(colon + 1).Trim();
                switch (name)
                {
                    case "manufacturer": fi.m_Manufacturer = value; break;
                    case "family": fi.m_Family = value; break;
                    case "model": fi.m_Model = value; break;
                    case "type": fi.m_Type = value; break;
                }
            }
            return fi;
        }

        public static List<string> ReadSrcLines(string path)
        {
            return File.ReadAllLines(path).ToList();
        }
    }
}
