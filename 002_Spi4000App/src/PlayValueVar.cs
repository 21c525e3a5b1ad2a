/*
 * Wraps one measured value, a trip time or a current, in a TagMapRecord and adds what the views
 * bind to: a formatted string, a red or black color from the pass/fail mark, the row height, and
 * visibility switches for the entry image and the text. The units string decides the formatting:
 * "A" makes it a current, anything else a time. The mark itself is set from outside, by
 * MultiMoldedCaseRecord.UpdatePassFail.
 */
using System.Windows;
using PelneRix;
using Spi4000App.Properties;
using System.Windows.Controls;

namespace Spi4000App
{
    public class PlayValueVar
    {
        public PFE m_Pfe { get; set; } = PFE.Blank;
        string m_Units = "";
        string m_Decimals = "";
        protected TagMapRecord m_PlayValueTag;

        public PlayValueVar(string Description, string tag, string units, int Decimals, TagMapParent tmpParent = null)
        {
            // A standard numeric format string, e.g. 3 decimals gives "F3"; the same count is also
            // passed to the tag as m_NumDecimals.
            this.m_Decimals = "F" + Decimals.ToString();
            this.m_Units = units;
            this.m_PlayValueTag = new TagMapRecord(Description, tag, "", g.m_TagMap, false, null);
            // The parent is set only when one is given, so a null argument leaves the record's own
            // default.
            if(tmpParent != null)
            {
                this.m_PlayValueTag.m_Parent = tmpParent;
            }

            m_PlayValueTag.m_NumDecimals = Decimals;
        }

        public bool IsPickup()//needed to get amps and units correct
        {
            // Case-sensitive exact match, so only "A" counts; "s" and any other unit are formatted
            // as time.
            if (this.m_Units == @"A")
            {
                return true;
            }

            return false;
        }

        public string Color
        {
            get
            {
                // Only Fail is red; Pass and Blank stay black.
                if (this.m_Pfe == PFE.Fail)
                {
                    return "Red";
                }
                else
                {
                    return "Black";
                }
            }
        }

        public void Renum(string Suffix)
        {
            this.m_PlayValueTag.Renum(Suffix);
        }

        public double value
        {
            get
            {
                return m_PlayValueTag.m_dValue;
            }
            set
            {
                this.m_PlayValueTag.m_dValue = value;
            }
        }

        public void Clear()
        {
            this.m_PlayValueTag.Clear();
        }

        public string str
        {
            get
            {

                // A blank or whitespace tag text gives "" instead of a formatted 0, and
                // UpdatePassFail leaves such a value ungraded.
                if (mg.IsNullOrWhiteSpace(m_PlayValueTag.m_sValue))
                {
                    return "";
                }
                else
                {
                    if (IsPickup())
                    {
                        return g.CurrentAndUnitStr(m_PlayValueTag.m_dValue);
                    }
                    else
                    {
                        return g.TimeAndUnit(m_PlayValueTag.m_dValue);
                    }
                }

            }
        }

        public string RowHeight
        {
            get
            {
                return MultiMoldedCaseRecord.RowHeight;
            }
        }

        public Visibility ImageVisible
        {
            get
            {

                // On screen an empty value shows the image in place of text; in a report the image
                // never shows, so an empty value shows nothing.
                if (this.m_PlayValueTag.m_sValue != "" || g.InReport)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }

            }
        }

        public Visibility TextVisible
        {
            get
            {

                if (this.m_PlayValueTag.m_sValue != "")
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }

            }
        }
    } // end of PlayValueVar class
} // end of Spi4000 namespace
