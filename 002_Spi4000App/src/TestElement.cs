/*
 * Holds the settings and test records for one protection element of a breaker: long time, short
 * time, instantaneous, ground fault or another element type. Most settings are not kept in fields
 * but in TagMapRecord objects registered in the shared g.m_TagMap. The constructor renames those
 * records by element type and by primary or alternate column, and the properties read and write
 * them. Many getters return Visibility values, labels or star widths for WPF binding, computed
 * from this element's tags and from global state such as g.Data.BreakerInfo, the active screen and
 * the running test. Pickup current is the parsed pickup factor times a base current chosen by
 * pickup mode. Refresh re-notifies every bound property at once.
 */
using System;
using System.Collections.Generic;
using PelneRix;
using System.Windows;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Documents;
using Spi4000App.Properties;

namespace Spi4000App
{
    /// <summary>
    /// View model for one element. Instances read one another only through g.LongTimeElement,
    /// g.ActiveElementObj and the SetFrom and CopyCommon copies.
    /// </summary>
    public class TestElement : ViewModelBase
    {
        /// <summary>
        /// Set once in the constructor; it decides the tag names, which control parameters are set,
        /// and every IsX check below.
        /// </summary>
        public ELEMENTS ElementType;

        /// <summary>
        /// Reset and ResetForGeneric rebuild this with exactly two records, indexes 0 and 1. An
        /// element built with bAlternate has none until one of them runs.
        /// </summary>
        public ObservableCollection<TestRecord> Records = new ObservableCollection<TestRecord>();

        /// <summary>
        /// Created in the constructor rather than here because its name is built from ElementType,
        /// which field initializers cannot yet see.
        /// </summary>
        protected TagMapRecord m_PageBreakTag;

        /// <summary>
        /// The constructor fills in the ramp and timing values for long time, short time and ground
        /// fault. Instantaneous and other types keep whatever ControlParms starts with.
        /// </summary>
        public ControlParms controlParms = new ControlParms();

        /// <summary>
        /// Field initializers run before the constructor body, so every tag here starts under a
        /// generic name and is renamed by Set in the constructor's switch.
        /// </summary>
        protected TagMapRecord m_CommentsTag = new TagMapRecord("ElementComment", g.m_TagMap, true, true);

        protected TagMapRecord m_PickupFactorTag = new TagMapRecord("Pickup Factor", g.m_TagMap, true);
        protected TagMapRecord m_BandTag = new TagMapRecord("Delay", g.m_TagMap, true);
        protected TagMapRecord m_PickupTag = new TagMapRecord("Pickup", g.m_TagMap, true);
        /// <summary>
        /// Its reset text "amps" parses, after ToUpper in m_ePickupMode, to PICKUP_MODE.AMPS.
        /// </summary>
        protected TagMapRecord m_PickupModeTag = new TagMapRecord("PickupMode", g.m_TagMap, false, true) { m_ResetValue = "amps" };
        /// <summary>
        /// m_PickupFactor writes "0" or "1" here and treats "0" as the element being off.
        /// </summary>
        protected TagMapRecord m_ElemEnabledTag = new TagMapRecord("Enabled", g.m_TagMap, true) { m_MapToString = "Off|On" };
        /// <summary>
        /// m_I2t reads and writes the integer value of this tag. I2tOnStr renders 0 as off and 1 as
        /// "NA".
        /// </summary>
        protected TagMapRecord m_I2tTag = new TagMapRecord("I2t", g.m_TagMap, true) { m_ResetValue = "2", m_MapToString = "Out|NA|In" };

        /// <summary>
        /// CopyCommon copies these list contents item by item, but SetFrom assigns the list objects
        /// themselves, so after SetFrom two elements share one list.
        /// </summary>
        public List<String> m_BandList = new List<String>();
        public List<String> m_PickupFactorList = new List<String>();
        /// <summary>
        /// Reset and ResetForGeneric put these back to -10 and 10.
        /// </summary>
        public double MinPuTol = -10.0;
        public double MaxPuTol = 10.0;

        public double SensorMultiple = 1;

        /// <summary>
        /// This flag and the next are copied by CopyCommon and by nothing else in this class.
        /// </summary>
        public bool m_bAllowDelayEntry;
        public bool m_bAllowPickupEntry;
        /// <summary>
        /// When true, CommentsVisible stays Visible on the report screen even with no comment text.
        /// </summary>
        public bool m_bForceCommentsVisible;
        /// <summary>
        /// Selects between the accurate and fast pickup-mode captions in PickupModeText. The
        /// constructor starts it as true.
        /// </summary>
        public bool m_PickupModeIsPulse;

        /// <summary>
        /// bAlternate switches the tags to the "Alt" name prefix and column "2", and skips Reset,
        /// so an alternate element starts with an empty Records collection.
        /// </summary>
        public TestElement(ELEMENTS element, bool bAlternate = false)
        {
            ElementType = element;
            string elementName = element.ToString().ToLower();
            // For example, LONG_TIME gives "/Images/long_time.png".
            Image = "/Images/" + elementName + ".png";
            BaseName = g.ResourceStr(elementName);
            m_PickupModeIsPulse = true;

            if (!bAlternate)
            {
                // Reset runs before the switch below renames the tags, so its writes go to the
                // tags while they still carry their generic names.
                Reset();
            }

            // For an alternate long-time element these give thisCol "2" and otherCol "1", so the
            // pickup factor cell is "Text2_2" and its map string is
            // "SettingsMode==AS_TESTED?Text2_2:Text1_2".
            string thisCol = bAlternate ? "2" : "1";
            string otherCol = bAlternate ? "1" : "2";
            string prefix = bAlternate ? "Alt" : "";

            // With LONG_TIME the second name becomes "LONG_TIME__PageBreak". The name is built
            // from the enum name, not from the prefix, so the primary and alternate elements of
            // one type get the same name.
            m_PageBreakTag = new TagMapRecord("Test Element Page Break " + ElementType.ToString(), ElementType.ToString() + "__PageBreak", "", g.m_TagMap, true);

            switch (ElementType)
            {
                case ELEMENTS.LONG_TIME:
                    m_PickupFactorTag.Set(prefix + "Long Time Pickup", prefix + "AfLongPickupSetting", "Text" + thisCol + "_2");
                    m_BandTag.Set(prefix + "Long Time Delay", prefix + "AfLongDelay", "Text" + thisCol + "_3");
                    // Each map string is condition text that names this column's cell first and
                    // the other column's cell second.
                    m_PickupFactorTag.m_MapToString = "SettingsMode==AS_TESTED?Text" + thisCol + "_2:Text" + otherCol + "_2";
                    m_BandTag.m_MapToString = "SettingsMode==AS_TESTED?Text" + thisCol + "_3:Text" + otherCol + "_3";
                    m_PickupTag.Set(prefix + "Long Time Pickup", prefix + "LtPu", "");
                    m_PickupModeTag.Set(prefix + "Long Time Time Pickup Mode", prefix + "LtPuMode", "");
                    m_ElemEnabledTag.Set(prefix + "Long Time Enabled", prefix + "AfLongEnable", "");
                    m_I2tTag.Set(prefix + "I2t Enabled", prefix + "AfLtI2tEnable", "");
                    m_CommentsTag.Set(prefix + "Lt Comment", prefix + "LtComment", "");
                    // Long time sets only the ramp time and percent increment. It leaves
                    // fTimingPulseCycles as constructed.
                    controlParms.fRampPulseMs = 500;
                    controlParms.fPercentIncrement = 0.5;
                    break;

                case ELEMENTS.SHORT_TIME:
                    m_PickupFactorTag.Set(prefix + "Short Time Pickup", prefix + "AfShrtPickupSetting", "Text" + thisCol + "_4");
                    m_BandTag.Set(prefix + "Short Time Delay", prefix + "AfShrtDelay", "Text" + thisCol + "_5");
                    m_PickupTag.Set(prefix + "Short Time Pickup", prefix + "StPu", "Pole");
                    m_PickupModeTag.Set(prefix + "Short Time Pickup Mode", prefix + "StPuMode", "");
                    m_ElemEnabledTag.Set(prefix + "Short Time Enabled", prefix + "AfShrtEnable", "STPU");
                    m_I2tTag.Set(prefix + "I2t Enabled", prefix + "AfI2tEnable", "StDelay");
                    // The timing pulse is given as 500 ms and converted by
                    // PulseCyclesInfoAlternate. Ground fault below uses 1 s in the same way.
                    controlParms.fTimingPulseCycles = controlParms.PulseCyclesInfoAlternate.SetUnitAndConvert("ms", 500);
                    controlParms.fRampPulseMs = 50;
                    m_CommentsTag.Set(prefix + "St Comment", prefix + "StComment", "");
                    m_PickupFactorTag.m_MapToString = "SettingsMode==AS_TESTED?Text" + thisCol + "_4:Text" + otherCol + "_4";
                    m_BandTag.m_MapToString = "SettingsMode==AS_TESTED?Text" + thisCol + "_5:Text" + otherCol + "_5";
                    break;

                case ELEMENTS.INSTANT:
                    // Instantaneous never renames m_BandTag, so that tag keeps its generic "Delay"
                    // name. BandVisible always collapses the band for this type.
                    m_PickupFactorTag.Set(prefix + "Instantaneous Pickup", prefix + "AfInstPickupSetting", "Text" + thisCol + "_6");
                    m_PickupTag.Set(prefix + "Inst Pickup", prefix + "InstPu", "");
                    m_PickupModeTag.Set(prefix + "Inst Time Pickup Mode", prefix + "InstPuMode", "");
                    m_ElemEnabledTag.Set(prefix + "Inst Time Enabled", prefix + "AfInstEnable", "instant");
                    m_I2tTag.Set(prefix + "I2t Enabled", prefix + "AfInstI2tEnable", "");
                    m_CommentsTag.Set(prefix + "Inst Comment", prefix + "InstComment", "");
                    m_PickupFactorTag.m_MapToString = "SettingsMode==AS_TESTED?Text" + thisCol + "_6:Text" + otherCol + "_6";
                    break;

                case ELEMENTS.GROUND_FAULT:
                    m_PickupFactorTag.Set(prefix + "Ground Fault Pickup", prefix + "AfGrndPickupSetting", "Text" + thisCol + "_7");
                    m_BandTag.Set(prefix + "Ground Fault Delay", prefix + "AfGndDelay", "Text" + thisCol + "_8");
                    m_PickupTag.Set(prefix + "Ground Pickup", prefix + "GndPu", "");
                    m_PickupModeTag.Set(prefix + "Ground Time Pickup Mode", prefix + "GndPuMode", "");
                    m_ElemEnabledTag.Set(prefix + "Ground Time Enabled", prefix + "AfGrndEnable", "GFPU");
                    m_I2tTag.Set(prefix + "I2t Enabled", prefix + "AfGfI2tEnable", "GfDelay");
                    controlParms.fTimingPulseCycles = controlParms.PulseCyclesInfoAlternate.SetUnitAndConvert("s", 1);
                    controlParms.fRampPulseMs = 50;
                    m_CommentsTag.Set(prefix + "Ground Comment", prefix + "GfComment", "");
                    m_PickupFactorTag.m_MapToString = "SettingsMode==AS_TESTED?Text" + thisCol + "_7:Text" + otherCol + "_7";
                    m_BandTag.m_MapToString = "SettingsMode==AS_TESTED?Text" + thisCol + "_8:Text" + otherCol + "_8";
                    break;

                default:
                    // Only the pickup factor tag is taken out of the shared map. The other tags of
                    // an element of another type stay registered under their generic names.
                    g.m_TagMap.Remove(m_PickupFactorTag);
                    break;
            }
        }

        /// <summary>
        /// Unlike SetFrom, this rebuilds the two lists with copies of te's strings, so later
        /// changes to either element's lists stay separate.
        /// </summary>
        public void CopyCommon(TestElement te)
        {
            m_bAllowDelayEntry = te.m_bAllowDelayEntry;
            m_bAllowPickupEntry = te.m_bAllowPickupEntry;
            
            m_PickupFactorList.Clear();
            foreach (string s in te.m_PickupFactorList)
            {
                m_PickupFactorList.Add(s);
            }

            m_BandList.Clear();
            foreach (string s in te.m_BandList)
            {
                m_BandList.Add(s);
            }
        }

        /// <summary>
        /// Collapsed when no record reports content. This includes an element with no records at
        /// all, because IsEmpty returns true for an empty collection.
        /// </summary>
        public Visibility IsVisible
        {
            get
            {
                if (IsEmpty())
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public string PickupModeText
        {
            get
            {
                return m_PickupModeIsPulse ? Resources.PickupModeAccurate : Resources.PickupModeFast;
            }
        }

        public Visibility IsOptionVisible
        {
            get
            {
                // Visible only while in the report and not while it is being printed.
                if (!g.InReport || mg.m_bPrintingReport)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }


        /// <summary>
        /// Stored in m_PageBreakTag, so the value lives in the shared tag map rather than in this
        /// object.
        /// </summary>
        public bool m_PageBreak
        {
            set
            {
                m_PageBreakTag.m_bValue = value;
            }

            get
            {
                return m_PageBreakTag.m_bValue;
            }
        }


        /// <summary>
        /// Any text Enum.Parse rejects is caught, and so is a blank tag; both fall back to
        /// X_TAP_PLUG. For example, "x_sensor_frame" is upper-cased and parses to X_SENSOR_FRAME.
        /// The setter stores the enum name, such as "AMPS".
        /// </summary>
        public PICKUP_MODE m_ePickupMode
        {
            get
            {
                PICKUP_MODE p = PICKUP_MODE.X_TAP_PLUG;

                if (!mg.IsNullOrWhiteSpace(m_PickupModeTag.m_sValue))
                {
                    try
                    {
                        p = (PICKUP_MODE)Enum.Parse(typeof(PICKUP_MODE), m_PickupModeTag.m_sValue.ToUpper());
                    }
                    catch
                    {

                    }
                }

                return p;
            }

            set
            {
                m_PickupModeTag.m_sValue = value.ToString();
            }
        }


        public string Comments
        { 
            set
            {
                m_CommentsTag.m_sValue = value;
            }

            get
            {
                return m_CommentsTag.m_sValue;
            }
        }


        /// <summary>
        /// Starts at true and only a non-empty record clears it, so an empty Records collection
        /// counts as empty.
        /// </summary>
        public bool IsEmpty()
        {
            bool retVal = true;

            foreach (TestRecord rec in Records)
            {
                if (!rec.IsEmpty())
                {
                    retVal = false;
                }
            }

            return retVal;
        }


        /// <summary>
        /// Only short-time and ground-fault elements show the pickup mode button.
        /// </summary>
        public Visibility PickupModeButtonVis
        {
            get
            {
                if (IsShortTime() || IsGround())
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }


        public Visibility AsLeftVisible
        {
            get
            {
                // Depends only on the breaker's as-found/as-left flag, the same for every element.
                if (!g.Data.BreakerInfo.m_bHasAsFoundAsLeft)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }


        /// <summary>
        /// The three values go through tag-backed properties. Because Src.m_PickupFactor returns
        /// "Off" when Src's enabled tag is "0", copying a disabled source sets this element's
        /// enabled tag to "0" as well. The lists are shared by reference, not copied.
        /// </summary>
        public void SetFrom (TestElement Src)
        {
            m_Band = Src.m_Band;
            m_I2t = Src.m_I2t;
            m_PickupFactor = Src.m_PickupFactor;
            m_BandList = Src.m_BandList;
            m_PickupFactorList = Src.m_PickupFactorList;
        }


        /// <summary>
        /// Forwards the phase to every record. The records do the clearing.
        /// </summary>
        public void ClearPhaseData(int Phase)
        {
            foreach (TestRecord tr in Records)
            {
                tr.ClearPhaseData(Phase);
            }
        }

        public Visibility BandVisible
        {
            get
            {
                Visibility retVal = Visibility.Visible;
                // A disabled element returns Resources.OFF here only when that resource equals
                // "Off" or the factor is "0", because PickupFactorStr maps those cases.
                if (PickupFactorStr == Resources.OFF)
                {
                    retVal = Visibility.Collapsed;
                }

                if (ElementType == ELEMENTS.INSTANT)
                {
                    retVal = Visibility.Collapsed;
                }
                return retVal;
            }

            set
            {
            }
        }

        public string IncButtonTip
        {
            get
            {
                // Both tooltips return the long-time text whatever this element's type is.
                return Resources.IncrementButtonTip_LTPickup;
            }
        }

        public string DecButtonTip
        {
            get
            {
                return Resources.DecrementButtonTip_LTPickup;
            }
        }

        /// <summary>
        /// Reads the global active element and test record rather than this element, so every
        /// element returns the same answer. It is true only while a test runs on the long-time
        /// element, the active record is not timing, and the mode is not continuous.
        /// </summary>
        private bool IncDecVis()
        {
            if (g.bIsRunning && g.ActiveElementObj.IsLongTime())
            {
                if (!g.ActiveTestRecord.IsTiming)
                {
                    if (g.activeTestMode != ActiveTestMode.CONTINUOUS)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public Visibility IncDecVisible
        {
            get
            {
                if (IncDecVis())
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The exact complement of IncDecVisible, for controls shown when the increment and
        /// decrement buttons are hidden.
        /// </summary>
        public Visibility NotIncDecVis
        {
            get
            {
                if (!IncDecVis())
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Each record clears its own tags before the collection is emptied. This keeps their tags
        /// from staying in the shared map after the records are dropped.
        /// </summary>
        public void RemoveRecords()
        {
            foreach (TestRecord Rec in Records)
            {
                Rec.ClearTags();
            }
            Records.Clear();
        }

        
        /// <summary>
        /// Same rebuild as Reset, and it also replaces both option lists with single defaults: band
        /// "1" and pickup factor g.OffStr.
        /// </summary>
        public void ResetForGeneric()
        {
            RemoveRecords();

            Comments = "";
            Records.Add(new TestRecord(false, 0, this));
            Records.Add(new TestRecord(true, 1, this));

            MinPuTol = -10;
            MaxPuTol = 10;
            m_Band = "";
            // Setting "" writes "1" to the enabled tag, because only the exact text "Off" writes
            // "0".
            m_PickupFactor = "";

            m_BandList.Clear();
            m_PickupFactorList.Clear();

            m_BandList.Add("1");
            m_PickupFactorList.Add(g.OffStr);                
        }

        /// <summary>
        /// Leaves the band and pickup factor lists and the I2t value as they are.
        /// </summary>
        public void Reset()
        {
            // Resets Computed Results to nothing.

            Comments = "";

            RemoveRecords();
            // The two records are created with false, 0 and true, 1, and each is given this
            // element as its owner.
            Records.Add(new TestRecord(false, 0, this));
            Records.Add(new TestRecord(true, 1, this));

            MinPuTol = -10;
            MaxPuTol = 10;
            m_Band = "";
            m_PickupFactor = "";
        }
        

        /// <summary>
        /// Returns Hidden, not Collapsed, so the element keeps its layout space. A blank mode tag
        /// parses to X_TAP_PLUG, which counts as not NONE here.
        /// </summary>
        public Visibility ElementVisible
        {
            get
            {
                if (m_ePickupMode != PICKUP_MODE.NONE && !m_PickupFactorList.Contains("none"))
                {
                    return Visibility.Visible;
                }

                return Visibility.Hidden;
            }

            set
            {
            }
        }


        public int m_I2t
        {
            get
            {
                return m_I2tTag.m_iValue;
            }
            set
            {
                m_I2tTag.m_iValue = value;
            }
        }

        /// <summary>
        /// Ground uses GndI2tOptions, long time LtInTOptions and every other element type
        /// I2tOptions.
        /// </summary>
        protected string I2tOptions()
        {
            if (IsGround())
            {
                return g.Data.BreakerInfo.GndI2tOptions;
            }
            else if (IsLongTime())
            {
                return g.Data.BreakerInfo.LtInTOptions;
            }

            return g.Data.BreakerInfo.I2tOptions;
        }

        /// <summary>
        /// Only the exact option text "0,2" counts as an on/off-only choice. Extra spaces or
        /// another order do not.
        /// </summary>
        protected bool IsI2tOnOffOnly()
        {
            if (IsGround())
            {
                return g.Data.BreakerInfo.GndI2tOptions == "0,2";
            }
            else if (IsLongTime())
            {
                return g.Data.BreakerInfo.LtInTOptions == "0,2";
            }

            return g.Data.BreakerInfo.I2tOptions == "0,2";
        }

        /// <summary>
        /// "2" for an on/off-only option list, otherwise "n".
        /// </summary>
        public string I2t_I4t
        {
            get
            {
                if (IsI2tOnOffOnly())
                {
                    return "2";
                }

                return "n";
            }
        }

        /// <summary>
        /// The order of checks matters. Options "none" give empty text whatever the value.
        /// Otherwise 0 gives OFF and 1 gives "NA". On/off-only gives ON. Any other value prints as
        /// a number, for example 4 with options "0,2,4" gives "4".
        /// </summary>
        public string I2tOnStr
        {
            get
            {
                if (I2tOptions() == "none")
                {
                    return "";
                }

                string retVal = "";

                if (m_I2t == 0)
                {
                    retVal = Resources.OFF;
                }
                else if (m_I2t == 1)
                {
                    retVal = "NA";
                }
                else if (IsI2tOnOffOnly())
                {
                    retVal = Resources.ON;
                }
                else
                {
                    retVal = m_I2t.ToString();
                }

                return retVal;
            }
            set
            {
            }
        }

        /// <summary>
        /// Follows HasI2t, so an instantaneous element or a disabled element is always collapsed.
        /// </summary>
        public Visibility IsI2tVis
        {
            get
            {
                if (!HasI2t())
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
            set
            {
            }
        }

        /// <summary>
        /// Visible only when g.IsGeneric() is true.
        /// </summary>
        public Visibility xLTorAVisible
        {
            get
            {
                if (!g.IsGeneric())
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public bool IsPickupInAmps()
        {
            return (m_ePickupMode == PICKUP_MODE.AMPS);
        }

        public string PickupBase
        {
            get
            {
                return Resources.PickupBase;
            }
        }


        public string PickupBaseStr
        {
            get
            {
                // Formatting is left to g.GetPuModeStr, which is also told whether this is a
                // ground element.
                return g.GetPuModeStr(m_ePickupMode, IsGround());
            }
            set
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Both the sensor and the tap are parsed on every read, whatever the mode. A mode outside
        /// the four cases, such as NONE, leaves 0, so PickupCurrent is then 0.
        /// </summary>
        public double BaseI
        {
            get
            {
                double baseI = 0;

                double dSensor = GetSensor();
                double dTap = GetTap();

                switch (m_ePickupMode)
                {
                    case PICKUP_MODE.AMPS:
                        baseI = 1;
                        break;

                    case PICKUP_MODE.X_SENSOR_FRAME:
                        baseI = dSensor;
                        break;

                    case PICKUP_MODE.X_TAP_PLUG:
                        baseI = dTap;
                        break;

                    case PICKUP_MODE.X_LTPU:
                        // For the long-time element, a multiple of long-time pickup would refer to
                        // itself. So this read shows a message, switches the mode to sensor/frame
                        // and returns the sensor value, as the reads after it do. Reading BaseI can
                        // therefore change m_ePickupMode.
                        if (IsLongTime())
                        {
                            mg.Message(Resources.LongTimeMultOfItsSelf, false);
                            m_ePickupMode = PICKUP_MODE.X_SENSOR_FRAME;
                            baseI = dSensor;
                        }
                        else
                        {
                            // Reading the long-time element's PickupCurrent also writes that
                            // element's pickup tag.
                            baseI = g.LongTimeElement.PickupCurrent;
                        }
                        break;
                }

                return baseI;
            }
        }

        /// <summary>
        /// A ground element uses the ground sensor string only when the breaker has UseGroundSensor
        /// set. The text is parsed with units by mg.DoubleTryParseUnits.
        /// </summary>
        private double GetSensor()
        {
            string sValue = g.Data.BreakerInfo.SensorOrFrameStr;

            if (IsGround() && g.Data.BreakerInfo.UseGroundSensor)
            {
                sValue = g.Data.BreakerInfo.GroundSensorOrFrameStr;
            }

            return mg.DoubleTryParseUnits(sValue);
        }

        /// <summary>
        /// Same ground rule as GetSensor, applied to the tap or plug string.
        /// </summary>
        private double GetTap()
        {
            string sValue = g.Data.BreakerInfo.TapOrPlugStr;

            if (IsGround() && g.Data.BreakerInfo.UseGroundSensor)
            {
                sValue = g.Data.BreakerInfo.GroundTapOrPlugStr;
            }

            return mg.DoubleTryParseUnits(sValue);
        }

        public double PickupCurrent
        {
            get
            {
                // BaseI is read once, for the tag and the result alike. Example: factor 1.5 in
                // X_SENSOR_FRAME with a sensor value of 800 gives 1200. In AMPS mode the factor is
                // the current itself.
                double dFactor = mg.DoubleTryParse(m_PickupFactor);
                double dPickup = dFactor * BaseI;

                // Every read stores the result in m_PickupTag, so reading this property is what
                // keeps that tag current.
                m_PickupTag.m_dValue = dPickup;

                return dPickup;
            }
        }


        /// <summary>
        /// Returns "" for any type other than the four named ones.
        /// </summary>
        public string GetTagPrefix()
        {
            string prefix = "";

            switch (ElementType)
            {
                case ELEMENTS.LONG_TIME:
                    prefix = "AlLong";
                    break;
                case ELEMENTS.SHORT_TIME:
                    prefix = "AlShort";
                    break;
                case ELEMENTS.INSTANT:
                    prefix = "AlInst";
                    break;
                case ELEMENTS.GROUND_FAULT:
                    prefix = "AlGrnd";
                    break;
            }

            return prefix;
        }


        public bool IsEnabled()
        {
            // The comparison ignores case, so "off", "OFF" and the "Off" returned when the enabled
            // tag is "0" all count as disabled.
            return m_ePickupMode != PICKUP_MODE.NONE && m_PickupFactor.ToLower() != "off";
        }


        /// <summary>
        /// MANUAL and any other type return false.
        /// </summary>
        public bool IsTestElement()
        {
            return IsLongTime() || IsShortTime() || IsGround() || IsInst();
        }

        public bool IsGround()
        {
            return (ElementType == ELEMENTS.GROUND_FAULT);
        }


        public bool IsManual()
        {
            return (ElementType == ELEMENTS.MANUAL);
        }


        public bool IsLongTime()
        {
            return (ElementType == ELEMENTS.LONG_TIME);
        }


        public bool IsInst()
        {
            return (ElementType == ELEMENTS.INSTANT);
        }


        public bool IsShortTime()
        {
            return (ElementType == ELEMENTS.SHORT_TIME);
        }


        /// <summary>
        /// Instantaneous, manual and other types always return false. The others need the factor
        /// not shown as OFF and their own option list not equal to "none".
        /// </summary>
        protected bool HasI2t()
        {
            bool bRetVal = false;

            if (PickupFactorStr != Resources.OFF)
            {
                if (IsShortTime())
                {
                    if (g.Data.BreakerInfo.I2tOptions != "none")
                    {
                        bRetVal = true;
                    }
                }
                else if (IsGround())
                {
                    if (g.Data.BreakerInfo.GndI2tOptions != "none")
                    {
                        bRetVal = true;
                    }
                }
                else if (IsLongTime())
                {
                    if (g.Data.BreakerInfo.LtInTOptions != "none")
                    {
                        bRetVal = true;
                    }
                }
            }      

            return bRetVal;
        }


        public void ValidateMultiple()
        {
            // Manual elements skip validation. Every other type asks each record to check and
            // correct its multiple.
            if (ElementType == ELEMENTS.MANUAL)
            {
                // Do nothing
            }
            else
            {
                foreach (TestRecord rec in Records)
                {
                    rec.ValidateAndFixMult();
                }
            }
        }


        public Visibility CommentsVisible
        {
            get
            {
                // Off the report screen it is always visible. On the report screen it needs
                // comment text or m_bForceCommentsVisible.
                if (g.ActiveScreen != SCREENS.REPORT || Comments != "" || m_bForceCommentsVisible)
                    return Visibility.Visible;

                return Visibility.Collapsed;
            }
            set
            {
            }
        }


        public string BaseName { get; set; }

        public string ElementName
        {
            get
            {
                string name =  BaseName + " " + Resources.Test;

                // A non-zero error code from the SPI interface appends its message to the caption.
                if (g.spiInterface.ErrorCode != 0)
                {
                    name += "     ERROR:" + g.spiInterface.ErrorMsg;
                }

                return name;
            }

            set
            {
                
            }
        }

        public string m_Band
        {
            get
            {
                return m_BandTag.m_sValue;
            }
            set
            {
                m_BandTag.m_sValue = value;
            }
        }

        public string ElementLblWidth
        {
            get
            {
                // Widths are returned as strings for binding: 120 without dual settings and 90
                // with them.
                if (!BreakerSettingsScreen.m_bDualSettings)
                    return "120";

                return "90";
            }
        }
        
        public Visibility DualSettingsVisible
        {
            get
            {
                if (!BreakerSettingsScreen.m_bDualSettings)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }


        public string ElementValueWidth
        {
            get
            {
                if (!BreakerSettingsScreen.m_bDualSettings)
                    return "128";

                return "82";
            }
        }


        public string PickupFactorLabel
        {
            get
            {
                string lbl = Resources.Pickup + ":";

                // A global label that ResourceStr does not resolve, returning null, is shown as
                // its raw text.
                if (g.PickupFactorLabel != "")
                {
                    lbl = g.ResourceStr(g.PickupFactorLabel);

                    if (lbl == null)
                    {
                        lbl = g.PickupFactorLabel;
                    }
                }
                return lbl;
            }
            set
            {
                
            }
        }


        public string BandLabel
        {
            get
            {
                string lbl = Resources.BandLbl;
                // An empty BandLabel in the breaker data keeps the default resource label.
                if (g.Data.BreakerInfo.BandLabel != "")
                {
                    lbl = g.Translate(g.Data.BreakerInfo.BandLabel);
                }
                return lbl;
            }
            set
            {
            }
        }

        public string TapOrPlugLbl
        {
            get
            {
                return g.Data.BreakerInfo.TapOrPlugLbl;
            }
            set
            {
                
            }
        }

        /// <summary>
        /// A ground element with UseGroundSensor shows the ground tap or plug label. All other
        /// cases show the phase label.
        /// </summary>
        public string PhaseGround_TapOrPlugLbl
        {
            get
            {
                if (IsGround() && g.Data.BreakerInfo.UseGroundSensor)
                {
                    return g.Data.BreakerInfo.GroundTapOrPlugLbl;
                }
                else
                {
                    return TapOrPlugLbl;
                }
            }
        }

        private bool UseGroundTapOrPlug()
        {
            return IsGround() && g.Data.BreakerInfo.UseGroundSensor;
        }

        /// <summary>
        /// The setter writes to the same field the getter reads, so editing a ground element with a
        /// ground sensor changes only the ground tap or plug string.
        /// </summary>
        public string TapOrPlugStr
        {
            get
            {
                if (UseGroundTapOrPlug())
                {
                    return g.Data.BreakerInfo.GroundTapOrPlugStr;
                }

                return g.Data.BreakerInfo.TapOrPlugStr;
            }
            set
            {
                if (UseGroundTapOrPlug())
                {
                    g.Data.BreakerInfo.GroundTapOrPlugStr = value;
                }
                else
                {
                    g.Data.BreakerInfo.TapOrPlugStr = value;
                }
            }
        }

        public string m_I2tColor
        {
            get
            {
                string sColor = "White";

                // Long time is always grayed, whatever its option list holds.
                if (ElementType == ELEMENTS.LONG_TIME || I2tOptions() == "none")
                {
                    sColor = "LightGray";
                }

                return sColor;
            }
        }


        /// <summary>
        /// The enabled tag overrides the stored factor on read. Only the exact text "Off" disables
        /// on write, so setting "off" stores "1" and reads back "off", although IsEnabled still
        /// treats it as disabled.
        /// </summary>
        public string m_PickupFactor
        {
            get
            {
                if (m_ElemEnabledTag.m_sValue == "0")
                    return "Off";

                return m_PickupFactorTag.m_sValue;
            }
            set
            {
                m_PickupFactorTag.m_sValue = value;
                m_ElemEnabledTag.m_sValue = (value == "Off") ? "0" : "1";
            }
        }

        /// <summary>
        /// A factor of "0" shows as OFF. Long numeric texts are shortened to two decimals. For
        /// example, "1.23456" has more than six characters; 123.456 + 0.1 truncates to 123, giving
        /// 1.23. The 0.1 keeps a value stored just below a hundredth, such as 1.15 * 100 =
        /// 114.9999..., from dropping to 1.14.
        /// </summary>
        public string PickupFactorStr
        {
            get
            {
                string sVal = m_PickupFactor;
                if (m_PickupFactor == "0")
                {
                    sVal = Resources.OFF;
                }

                double dPFVal = ((int)(dPickupFactor * 100 + 0.1)) / 100.0;

                if (m_PickupFactor.Length > 6 && dPFVal > 0 && mg.IsStringAllNumeric(sVal))
                {
                    sVal = dPFVal.ToString();
                }

                return sVal;
            }
            set
            {
            }
        }

        /// <summary>
        /// The setter stores value.ToString(), so assigning 1.5 writes "1.5" and sets the enabled
        /// tag to "1".
        /// </summary>
        public double dPickupFactor
        {

            get
            {
                return mg.DoubleTryParseUnits(m_PickupFactor);
            }

            set
            {
                m_PickupFactor = value.ToString();
            }
        }

        /// <summary>
        /// Always reads and writes the phase sensor or frame string, even for a ground element.
        /// </summary>
        public string FrameSize
        {
            get
            {
                return g.Data.BreakerInfo.SensorOrFrameStr;
            }

            set
            {
                g.Data.BreakerInfo.SensorOrFrameStr = value;
            }
        }

        /// <summary>
        /// Replaces each band entry in place with its translation. Calling it twice translates the
        /// already-translated text again.
        /// </summary>
        public void TranslateBandList()
        {
            for (int i = 0; i < m_BandList.Count(); i++)
            {
                m_BandList[i] = g.Translate(m_BandList[i]);
            }
        }

        /// <summary>
        /// Same ground-sensor rule as TapOrPlugStr, and the setter writes the field the getter
        /// reads.
        /// </summary>
        public string SensorOrFrameStr
        {
            get
            {
                string value = g.Data.BreakerInfo.SensorOrFrameStr;
                if (g.Data.BreakerInfo.UseGroundSensor && IsGround())
                {
                    value = g.Data.BreakerInfo.GroundSensorOrFrameStr;
                }
                return value;
            }
            set
            {
                if (g.Data.BreakerInfo.UseGroundSensor && IsGround())
                {
                    g.Data.BreakerInfo.GroundSensorOrFrameStr = value;
                }
                else
                {
                    g.Data.BreakerInfo.SensorOrFrameStr = value;
                }
            }
        }

        public string SensorOrFrameLbl
        {
            get
            {
                return g.Data.BreakerInfo.SensorOrFrameLbl;
            }
            set
            {

            }
        }


        public string CommentsHeight
        {
            get
            {
                // Half the comment line count, rounded down, as a star height. Five lines give
                // "2*". One line, or empty text that splits into one piece, gives 0 and falls back
                // to "1*".
                int height = NumCommentLines() / 2;

                if (height != 0)
                {
                    return height.ToString() + "*";
                }

                return "1*";
            }
            set
            {
 
            }
        }

        public string ResultsHeight
        {
            get
            {
                return "5*";

            }
            set
            {

            }
        }

        private int NumCommentLines()
        {
            return Comments.Split('\n').Count();
        }

        public void Refresh()
        {
            // Null is passed as the property name. Under the INotifyPropertyChanged convention,
            // that asks bound views to re-read every property.
            OnPropertyChanged(null);
        }

        public void RefreshCurve()
        {
            // The curve is reloaded globally before the main window refreshes, so the refresh
            // shows the new curve.
            CurveHelper.LoadCurve();
            g.Main.Refresh();
        }

        public string Image { get; set; }

        public string TimeStr
        {
            get
            {
                return g.spiInterface.TimeStr;
            }
        }

        public string MeasuredCurrentStr
        {
            get
            {
                // Formats the current reported by the main window, not a value stored on this
                // element.
                return g.FormatIEqual(g.Main.GetI());
            }
            set
            {
                // Do nothing
            }
        }

        public string InputVoltageStr
        {
            get
            {
                // "F1" keeps one decimal, so a reading of 120.26 shows as "120.3 V".
                return Resources.InputVoltage + " = " + g.spiInterface.InputVoltage.ToString("F1") + " V";
            }
            set
            {
                // Do nothing
            }
        }

        public Visibility InputVoltageVisible
        {
            get { return g.Settings.IsShowInputVoltage ? Visibility.Visible : Visibility.Collapsed; }
        }

        public string Temperatures
        {
            get
            {
                return Resources.TemperatureLbl + ": " + g.spiInterface.MaxTemperatureStr;
            }
        }

        /// <summary>
        /// Counts only records whose IsTiming is true.
        /// </summary>
        public int NumTimingPoints()
        {
            int nPoints = 0;

            foreach (TestRecord rec in Records)
            {
                if (rec.IsTiming)
                {
                    nPoints++;
                }
            }

            return nPoints;
        }


        /// <summary>
        /// An on/off-only list flips between 0 and 2. Any other list opens a Picker. With options
        /// "0,2,4" it shows OFF, "2" and "4"; picking OFF stores 0, and picking "4" stores 4.
        /// Closing the picker without a true result leaves m_I2t unchanged.
        /// </summary>
        public void ToggleI2t()
        {
            if (IsI2tOnOffOnly())
            {
                m_I2t = (m_I2t == 0) ? 2 : 0;
            }
            else
            {
                string list = g.Data.BreakerInfo.I2tOptions;
                
                if (IsGround())
                {
                    list = g.Data.BreakerInfo.GndI2tOptions;
                }
                else if (IsLongTime())
                {
                    list = g.Data.BreakerInfo.LtInTOptions;
                }

                // Split keeps the entries as written, so only a literal "0" in first place is
                // renamed to OFF.
                List<string> ll = list.Split(',').ToList();

                if (ll[0] == "0")
                {
                    ll[0] = Resources.OFF;
                }

                Picker p = new Picker(ll, 200);

                if (p.ShowDialog() == true)
                {
                    if (p.RetValStr == Resources.OFF)
                    {
                        m_I2t = 0;
                    }
                    else
                    {
                        m_I2t = mg.IntTryParse(p.RetValStr);
                    }
                }
            }
        }

    }
}
