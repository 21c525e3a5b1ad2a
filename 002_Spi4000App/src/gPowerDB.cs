using System;
using PelneRix;

namespace Spi4000App
{
    /// <summary>
    /// The PowerDB form interface (started by PowerDB with /Pdb or /AltPdb, or switched on in
    /// Settings): values go to the open form as tags, by default or alternate name. The COM side
    /// is PdbFormTagEditor. Without a link, or when PowerDB has gone, these members do nothing and
    /// the program carries on.
    /// </summary>
    public static partial class g
    {
        /// <summary>
        /// The link; the Settings screen drops it when it opens, and with live update on it is
        /// made again when next needed while PowerDB runs.
        /// </summary>
        public static PdbFormTagEditor m_PdbFormTagEditor;

        /// <summary>
        /// The tag map as last read from the PowerDB form; empty until the PowerDB interface
        /// reads one.
        /// </summary>
        public static string LastTagMapFromForm = "";

        /// <summary>
        /// Links to the running PowerDB and the form open in it; false when it cannot be reached.
        /// </summary>
        public static bool ConnectToPowerDB()
        {
            try
            {
                m_PdbFormTagEditor = new PdbFormTagEditor(COMHelper.getActiveObject(PdbFormTagEditor.ProgId));
            }
            catch (Exception ex)
            {
                Logger.Log("Could not connect to PowerDB", ex);
                m_PdbFormTagEditor = null;
            }
            return m_PdbFormTagEditor != null;
        }

        private static PdbFormTagEditor PdbLink()
        {
            if (m_PdbFormTagEditor == null && Settings.IsLivePowerDbUpdate && PdbFormTagEditor.IsPdbRunning())
            {
                ConnectToPowerDB();
            }
            return m_PdbFormTagEditor;
        }

        /// <summary>
        /// Takes up the form open in PowerDB: its tag map, then its values.
        /// </summary>
        public static void InitNewFormPowerDB()
        {
            PdbFormTagEditor pdb = PdbLink();
            if (pdb == null) return;
            try
            {
                pdb.m_FormGuid = pdb.ActiveFormGuid;
            }
            catch (Exception ex)
            {
                Logger.Log("PowerDB form not reached", ex);
                return;
            }
            ReadPowerDBTagMap(true);
            ReadFromPowerDB();
        }

        /// <summary>
        /// True when the form holds a tag map; it is then also the tag map in use.
        /// </summary>
        public static bool PowerDBFormHasTagMap()
        {
            ReadPowerDBTagMap(true);
            return PdbLink() != null && !string.IsNullOrWhiteSpace(LastTagMapFromForm);
        }

        /// <summary>
        /// Reads the form's values into the tag map; they are not sent back. As in ReadFile, the
        /// row counts read make the manual records and molded case breakers, and the form is read
        /// again into them.
        /// </summary>
        public static void ReadFromPowerDB()
        {
            PdbFormTagEditor pdb = PdbLink();
            if (pdb == null) return;
            try
            {
                pdb.ReadTags(m_TagMap, Settings.UseAlternateTags);
                if (MakeRowsRead())
                {
                    pdb.ReadTags(m_TagMap, Settings.UseAlternateTags);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Reading from PowerDB failed", ex);
            }
        }

        /// <summary>
        /// With live update on, sends the tags changed since the last send.
        /// </summary>
        public static void SetToPowerDB()
        {
            if (!Settings.IsLivePowerDbUpdate) return;
            PdbFormTagEditor pdb = PdbLink();
            if (pdb == null) return;
            try
            {
                pdb.WriteTags(m_TagMap, Settings.UseAlternateTags);
            }
            catch (Exception ex)
            {
                Logger.Log("Writing to PowerDB failed", ex);
            }
        }

        /// <summary>
        /// With live update on, takes up a form opened in PowerDB since the last look, as at the
        /// start, and shows it.
        /// </summary>
        public static void CheckForNewPowerDBForm()
        {
            if (!Settings.IsLivePowerDbUpdate) return;
            PdbFormTagEditor pdb = PdbLink();
            if (pdb == null) return;
            string guid;
            try
            {
                guid = pdb.ActiveFormGuid;
            }
            catch (Exception ex)
            {
                Logger.Log("PowerDB form not reached", ex);
                return;
            }
            if (guid == "" || guid == pdb.m_FormGuid) return;
            InitNewFormPowerDB();
            Data.BreakerInfo.UpdateCurveAfterRead(false);
            Main.Refresh();
        }

        /// <summary>
        /// Reads the form's tag map (its TagMap field, the text MakePdbVar makes) into
        /// LastTagMapFromForm. With bForce a map read also replaces the alternate names in use at
        /// once; otherwise the caller applies it.
        /// </summary>
        public static void ReadPowerDBTagMap(bool bForce)
        {
            PdbFormTagEditor pdb = PdbLink();
            if (pdb == null) return;
            try
            {
                LastTagMapFromForm = pdb.GetField(Settings.m_TagMapTag.m_DefaultName) ?? "";
            }
            catch (Exception ex)
            {
                Logger.Log("Reading the PowerDB tag map failed", ex);
                return;
            }
            if (bForce && !string.IsNullOrWhiteSpace(LastTagMapFromForm))
            {
                m_TagMap.ClearAlternateMap();
                m_TagMap.LoadFromPdbVar(LastTagMapFromForm, ',');
            }
        }
    }
}
