/*
 * Holds one tag's value together with its default and alternate names, read/write flags and a
 * decimal count, and adds itself to a TagMapCollection when constructed. Every typed view (string,
 * bool, int, double, object) writes through one private setter, which stores the value and raises
 * m_bDirty only when it differs from the current one. ToString and Parse turn the settings into a
 * separator-joined line and back. Name picks the default, alternate or conditional name from the
 * static bUseAltTags switch and appends any parent suffix.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;


namespace PelneRix
{
    public class TagMapRecord
    {
        /// <summary>
        /// Stored as the string "true" or "false", so setting it replaces a numeric value with a
        /// string; it reads true only for an exact, case-sensitive "true".
        /// </summary>
        public bool m_bValue
        {
            get
            {
                if (m_sValue == "true") return true;
                else return false;
            }
            set
            {
                if (value == true) m_sValue = "true";
                else m_sValue = "false";
            }
        }







        public static bool bUseAltTags = false;
        public TagMapParent m_Parent = null;
        public int? m_NumDecimals = null;

        /// <summary>
        /// Searched by GetConditionalTag to find the tag whose value decides a conditional name.
        /// </summary>
        public static ObservableCollection<TagMapRecord> s_tagMap = new ObservableCollection<TagMapRecord>();


        public string m_Description { get; set; }
        public string m_DefaultName { get; set; }
        public string m_AlternateName { get; set; }
        public bool m_NameplateData { get; set; }

        public string m_Unit = "";
        public bool m_WriteEmpty { get; set; } = true;
        public bool m_ReadEmpty { get; set; } = true;
        public bool m_ReadEnabled { get; set; } = true;
        public bool m_WriteEnabled { get; set; } = true;


        /// <summary>
        /// Goes through the value setter, so the record turns dirty only if m_ResetValue differs
        /// from the current value.
        /// </summary>
        public void Clear()
        {
            m_sValue = m_ResetValue;
        }

        public string m_ResetValue = "";

        public object m_Var;
        public List<String> m_MapToStringList = new List<String>();

        /// <summary>
        /// Flag order is nameplate, read enabled, read empty, write enabled, write empty, each "X"
        /// or "0"; a null decimal count writes an empty field. For example "Speed"/"SPD" with only
        /// the two read flags set and 2 decimals starts "Speed,SPD,0,X,X,0,0,2,".
        /// </summary>
        public string ToString(string seperator = ",")
        {
            string n = $"{this.m_DefaultName}{seperator}{this.m_AlternateName}{seperator}" +
                    $"{(this.m_NameplateData ? "X" : "0")}{seperator}{(this.m_ReadEnabled ? "X" : "0")}{seperator}" +
                    $"{(this.m_ReadEmpty ? "X" : "0")}{seperator}{(this.m_WriteEnabled ? "X" : "0")}{seperator}" +
                    $"{(this.m_WriteEmpty ? "X" : "0")}{seperator}{m_NumDecimals}{seperator}{this.m_MapToString}";

            return n + ";";
        }


        /// <summary>
        /// Field 0, the default name, is not read back. Lines with fewer than two fields change
        /// nothing. Seven fields are needed for the flags, eight for decimals and nine for the map.
        /// Otherwise decimals and the map list are reset first, so a shorter line clears them.
        /// </summary>
        public void Parse(string Line, char seperator = ',')
        {
            string[] pieces = Line.Split(seperator);
            if (pieces.Length >= 2)
            {
                int ptr = 1;  // skip defaultna
                m_AlternateName = pieces[ptr++];

                if (pieces.Length >= 7)
                {
                    this.m_NameplateData = pieces[ptr++] == "X" ? true : false;
                    this.m_ReadEnabled = pieces[ptr++] == "X" ? true : false;
                    this.m_ReadEmpty = pieces[ptr++] == "X" ? true : false;
                    this.m_WriteEnabled = pieces[ptr++] == "X" ? true : false;
                    this.m_WriteEmpty = pieces[ptr++] == "X" ? true : false;
                }

                m_NumDecimals = null;
                if (pieces.Length >= 8)
                {
                    m_NumDecimalsStr = pieces[ptr++];
                }

                m_MapToStringList = new List<string>();
                // A blank map field leaves the list empty rather than holding the single empty
                // entry the '|' split would give.
                if (pieces.Length >= 9)
                {
                    string MapTos = pieces[ptr++];
                    if (!String.IsNullOrWhiteSpace(MapTos))
                        m_MapToString = MapTos;
                }
            }
        }

        /// <summary>
        /// Only the first entry decides whether the list holds "key=&gt;value" pairs.
        /// </summary>
        public bool IsMapStringToString()
        {
            if (m_MapToStringList.Count > 0)
            {
                if (m_MapToStringList[0].Contains("=>"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// With ["0=&gt;Off","1=&gt;On"], "1" gives "On". A key with no match falls back to the
        /// last entry's value, here "On" again. An empty list gives "".
        /// </summary>
        public string LookupStringToString(string str)
        {
            string StringOut = "";

            foreach (var item in m_MapToStringList)
            {
                string? [] entries = item.Split(new string[] { "=>" }, StringSplitOptions.None);
                if (entries?[0] == str)
                {
                    StringOut = entries[1]!;
                    break;
                }
                else StringOut = entries![1]!;
            }
            return StringOut;
        } public string ReverseLookupStringToString(string str)
        {
            // Matches on the value side and returns the key: "Off" gives "0", and an unmatched
            // value gives the last key, "1".
            string StringOut = "";

            foreach (var item in m_MapToStringList)
            {
                string? [] entries = item.Split(new string[] { "=>" }, StringSplitOptions.None);
                if (entries![1] == str)
                {
                    StringOut = entries[0]!;
                    break;
                }
                else StringOut = entries![0]!;
            }
            return StringOut;
        }

        /// <summary>
        /// Both names keep everything up to their last underscore and take the new suffix: "Temp_1"
        /// with "2" becomes "Temp_2". A name without an underscore, or with one only at index 0, is
        /// unchanged.
        /// </summary>
        public void Renum(string Sufix)
        {
            int ndx = m_DefaultName.LastIndexOf('_');
            if (ndx > 0) m_DefaultName = m_DefaultName.Substring(0, ndx + 1) + Sufix;

            ndx = m_AlternateName.LastIndexOf('_');
            if (ndx > 0) m_AlternateName = m_AlternateName.Substring(0, ndx + 1) + Sufix;
        }
        
        /// <summary>
        /// The first map entry reads "Tag==Value?NameIfEqual:NameIfNot". With
        /// "Mode==1?PumpA:PumpB", the s_tagMap record whose default name is "Mode" is checked:
        /// string value "1" gives "PumpA", anything else "PumpB".
        /// </summary>
        public string GetConditionalTag()
        {
            string AltTag = m_AlternateName;

            // A missing "==", "?" or ":" or a missing record is swallowed, and the plain alternate
            // name is returned.
            try
            {
                string[] pieces = m_MapToStringList[0].Split(new string[] { "==" }, StringSplitOptions.None);
                string ConditionalTag = pieces[0];
                pieces = pieces[1].Split(new char[] { '?' });
                string ConditionalValue = pieces[0];
                pieces = pieces[1].Split(new char[] { ':' });
                if( s_tagMap.FirstOrDefault(objTag => objTag.m_DefaultName == ConditionalTag)!.m_sValue == ConditionalValue )
                {
                    AltTag = pieces[0];
                }
                else AltTag = pieces[1];
            }
            catch { }
            return AltTag;
        }

        /// <summary>
        /// The alternate name applies only when bUseAltTags is on and it is non-empty, and only
        /// then is a conditional map consulted.
        /// </summary>
        public string Name
        {
            get
            {
                bool UseAltTag = false;
                if (bUseAltTags && m_AlternateName != "") UseAltTag = true;

                string tag = UseAltTag ? m_AlternateName : m_DefaultName;

                if (UseAltTag && IsConditionalMap() ) tag = GetConditionalTag();

                if (m_Parent != null) tag += m_Parent.m_Suffix;
                return tag;
            }
        }

        public string m_NumDecimalsStr
        {
            get
            {
                return $"{m_NumDecimals}";
            }
            set
            {
                // Empty text clears the count, so doubles are read untrimmed.
                if (value == "") m_NumDecimals = null;
                else
                    m_NumDecimals = mg.IntTryParse(value);
            }
        }


        public string m_MapToString
        {
            get
            {
                return mg.ToCsvString(m_MapToStringList, "|");
            }
            set
            {
                m_MapToStringList = value.Split('|').ToList();
            }
        }




        /// <summary>
        /// Decides from the first entry only; "==" marks the form GetConditionalTag parses.
        /// </summary>
        public bool IsConditionalMap()
        {
            if (m_MapToStringList.Count > 0)
            {
                if (m_MapToStringList[0].Contains("=="))
                    return true;
            }
            return false;
        }
               
         

        /// <summary>
        /// WriteEmpty is assigned after the chained constructor, so it overrides that constructor's
        /// rule that nameplate records never write empty values.
        /// </summary>
        public TagMapRecord(string Description, TagMapCollection Map, bool isNameplate = false, bool WriteEmpty = true, TagMapParent parent = null)
           : this(Description, Description, "", Map, isNameplate, parent)
        {
            m_WriteEmpty = WriteEmpty;
        }
        public TagMapRecord(string Description, string defaultName, string alternate, TagMapCollection Map, bool isNameplate = false, TagMapParent parent = null)
        {
            this.m_NameplateData = isNameplate;
            this.m_Description = Description;

            // "Motor Speed" with no default name gives "MotorSpeed".
            if (defaultName == "")
            {
                defaultName = Description.Replace(" ", "");
            }
            this.m_DefaultName = defaultName;
            this.m_AlternateName = alternate;
            this.m_Parent = parent;
            // A record with a parent copies the alternate name of an existing record in Map with
            // the same default name. The lookup runs before this record is added.
            if(m_Parent is not null)
            {
                var record = Map.FindTag(m_DefaultName, true);
                if(record != null)
                {
                    m_AlternateName = record.m_AlternateName; 
                }
            }

            Map.Add(this);
            if (isNameplate) this.m_WriteEmpty = false;

            if (Description == "") m_Description = defaultName;
        }

        public void Set(string Description, string Default, string Alternate)
        {
            this.m_Description = Description;
            this.m_DefaultName = Default;
            this.m_AlternateName = Alternate;
        }

        private Object __Value = "";
        /// <summary>
        /// Starts true, so a new record counts as changed.
        /// </summary>
        public bool m_bDirty = true;
        private Object _Value
        {
            get
            {
                // Trimming happens on read, so the stored double keeps full precision.
                if (this.__Value is double && this.m_NumDecimals != null)
                {
                    return mg.TrimToNumDecimals((double)(this.__Value), this.m_NumDecimals.Value);
                }
                else return this.__Value;
            }
            set
            {
                // The comparison uses the trimmed value, so a double that differs only past the
                // trimmed digits can leave the record clean.
                if (!IsEqual(value))
                {
                    this.__Value = value;
                    m_bDirty = true;
                }
            }
        }
        public object Value
        {
            get
            {
                return this._Value;
            }
            set
            {
                this._Value = value;
            }
        }


        /// <summary>
        /// Values are equal only when both have the same runtime type and that type is double,
        /// string or int. So int 5 and double 5.0 differ, and any other type always differs, is
        /// stored and marks the record dirty. A null OtherValue makes GetType throw.
        /// </summary>
        public bool IsEqual(object OtherValue)
        {
            bool ret = false;


            Type type1 = this._Value.GetType();
            Type type2 = OtherValue.GetType();

            if (type1 == type2)
            {
                if (type1.Equals(typeof(double)))
                {
                    ret = (double)this._Value == (double)OtherValue;
                }
                else if (type1.Equals(typeof(string)))
                {
                    ret = (string)this._Value == (string)OtherValue;
                }
                else if (type1.Equals(typeof(int)))
                {
                    ret = (int)this._Value == (int)OtherValue;
                }
            }
            return ret;
        }

        public string m_sValue
        {
            get
            {
                string ret = "";
                // Doubles are formatted with the current culture.
                if (this._Value is double D)
                {
                    ret = D.ToString();
                }
                else ret = Convert.ToString(this._Value)!;
                return ret;
            }
            set
            {
                this._Value = value;
            }
        }
        public object m_oValue
        {
            get
            {
                return _Value;
            }
            set
            {
                this._Value = value;
            }
        }
        /// <summary>
        /// An unparsable string gives 0. A stored double is rounded to the nearest int.
        /// </summary>
        public int m_iValue
        {
            // Convert.ToInt32 rounds halves to even, so 2.5 gives 2 and 3.5 gives 4. An
            // out-of-range or unconvertible value is caught and gives 0.
            get
            {
                int ret = 0;
                try
                {
                    if (this._Value.GetType().Equals(typeof(string)))
                    {
                        string str = (string)this._Value;
                        if (str != "")
                            int.TryParse((string)this._Value, out ret);
                    }
                    else ret = Convert.ToInt32(this._Value);
                }
                catch
                {

                }
                return ret;
            }
            set
            {
                this._Value = value;
            }

        }
        /// <summary>
        /// A stored int reads as the same number. String parsing follows the current culture.
        /// </summary>
        public double m_dValue
        {
            // An unconvertible type or an empty string also gives 0.
            get
            {
                double ret = 0;
                try
                {
                    if (this._Value.GetType().Equals(typeof(string)))
                    {
                        string str = (string)this._Value;
                        if(str != "" )
                            double.TryParse((string)this._Value, out ret);
                    }
                    else ret = Convert.ToDouble(this._Value);
                }
                catch
                {

                }
                return ret;
            }
            set
            {
                this._Value = value;
            }

        }

    }
}
