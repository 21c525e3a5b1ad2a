using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PelneRix
{
    /// <summary>
    /// The link to a running PowerDB and the form open in it: the form's fields are read and
    /// written by tag name. PowerDB's automation model is not known here, so the link is
    /// late-bound and assumes only this surface of the object PowerDB registers as ProgId:
    /// ActiveForm (the open form, null when none) and, on the form, GUID (tells one open form
    /// from another), GetFieldValue(name) and SetFieldValue(name, value). Which tags are sent and
    /// which read values are taken is decided by the static methods, which need no COM.
    /// </summary>
    public class PdbFormTagEditor
    {
        public const string ProgId = "PowerDB.Application";
        public const string ProcessName = "PowerDB";

        private readonly dynamic m_App;

        /// <summary>
        /// The GUID of the form the link works with; another GUID means a new form was opened.
        /// </summary>
        public string m_FormGuid = "";

        public PdbFormTagEditor(object app)
        {
            m_App = app;
            m_FormGuid = ActiveFormGuid;
        }

        public static bool IsPdbRunning()
        {
            return Process.GetProcessesByName(ProcessName).Length > 0;
        }

        /// <summary>
        /// "" when no form is open. This and the members below throw when PowerDB has gone.
        /// </summary>
        public string ActiveFormGuid
        {
            get
            {
                dynamic form = m_App.ActiveForm;
                return form == null ? "" : Convert.ToString(form.GUID);
            }
        }

        /// <summary>
        /// Null when no form is open or the form has no such field.
        /// </summary>
        public string GetField(string name)
        {
            object form = m_App.ActiveForm;
            return form == null ? null : FieldOf(form, name);
        }

        /// <summary>
        /// Writes the dirty tags to the open form (a tag the form has no field for is passed
        /// over) and marks the map clean.
        /// </summary>
        public void WriteTags(TagMapCollection map, bool bUseAltTags)
        {
            dynamic form = m_App.ActiveForm;
            if (form == null) return;
            foreach (KeyValuePair<string, string> tag in TagsToSend(map, bUseAltTags))
            {
                try
                {
                    form.SetFieldValue(tag.Key, tag.Value);
                }
                catch (Exception)
                {
                }
            }
            map.SetAllClean();
        }

        /// <summary>
        /// Reads the open form's fields into the map and marks it clean, so what was read is not
        /// sent back.
        /// </summary>
        public void ReadTags(TagMapCollection map, bool bUseAltTags)
        {
            object form = m_App.ActiveForm;
            if (form == null) return;
            TakeValues(map, bUseAltTags, name => FieldOf(form, name));
            map.SetAllClean();
        }

        private static string FieldOf(object form, string name)
        {
            try
            {
                return Convert.ToString(((dynamic)form).GetFieldValue(name));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The name (default or alternate label, as Name gives it) and value of each dirty record
        /// that is written: write-enabled, and not empty unless it may write empty.
        /// </summary>
        public static List<KeyValuePair<string, string>> TagsToSend(TagMapCollection map, bool bUseAltTags)
        {
            TagMapRecord.bUseAltTags = bUseAltTags;
            return map.Where(r => r.m_bDirty && r.m_WriteEnabled && (r.m_WriteEmpty || r.m_sValue != ""))
                .Select(r => new KeyValuePair<string, string>(r.Name, r.m_sValue)).ToList();
        }

        /// <summary>
        /// Gives each read-enabled record the value getValue returns for its name; null (no such
        /// field) leaves it, and so does an empty value unless it may read empty.
        /// </summary>
        public static void TakeValues(TagMapCollection map, bool bUseAltTags, Func<string, string> getValue)
        {
            TagMapRecord.bUseAltTags = bUseAltTags;
            foreach (TagMapRecord record in map.Where(r => r.m_ReadEnabled).ToList())
            {
                string value = getValue(record.Name);
                if (value != null && (record.m_ReadEmpty || value != ""))
                {
                    record.m_sValue = value;
                }
            }
        }
    }
}
