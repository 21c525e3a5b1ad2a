// SettingsClass.cs

using System;
using System.Net;
using System.IO;
using System.Windows;
using System.Collections.Generic;

using PelneRix;
using Spi4000App.Properties;

namespace Spi4000App
{
    public class SettingsClass : ViewModelBase
    {
        //----------------------------------------------------------------------------------------------
        public enum TIMER_STOP_MODE
        {
            CURRENT,
            NO_CONTACT,
            NC_CONTACT,
            V_APPLIED,
            V_REMOVED
        };
        /// <summary>
        /// Entries must stay in the same order as TIMER_STOP_MODE. For example, StopMode V_APPLIED
        /// is 3, so TimerStopModeStr returns Resources.TimerStopVA.
        /// </summary>
        public static List<string> TimerModes = new List<string>
        {
            Resources.TimerStopCurrent,
            Resources.TimerStopNO,
            Resources.TimerStopNC,
            Resources.TimerStopVA,
            Resources.TimerStopVR
        };      // 250326
        public static List<string> VoltageModes = new List<string>
        {
            Resources.LineVoltageMode240,
            Resources.LineVoltageMode480
        };
        /// <summary>
        /// MeterRangeStr indexes these arrays with (int)MeterRange, so position 0, 1 and 2 here
        /// must line up with the MeterRanges values. Any value outside 0..2 would fall outside the
        /// three-entry arrays.
        /// </summary>
        public string[] ParallelRangeStrings = {"40kA", "4kA", "400A"}; 
        public string[] SeriesRangeStrings = {"20kA", "2kA", "200A"}; 
        /// <summary>
        /// Picks the label array from g.Settings.bSeriesModeEnabled rather than from this
        /// instance's own field. The same MeterRange at index 1 reads "4kA" in parallel mode and
        /// "2kA" in series mode.
        /// </summary>
        public string[] RangeStrings 
        { 
            get { return g.Settings.bSeriesModeEnabled ? SeriesRangeStrings : ParallelRangeStrings; }
        }
        //----------------------------------------------------------------------------------------------
        public enum PhaseLabelEnum
        {
            ABC, RST, Phase123
        }
        /// <summary>
        /// Has no backing field: the value lives in g.spiInterface.Use240VMode, and the setter also
        /// sets g.NUM_TAPS to 32 when true and 24 when false. Any assignment therefore changes the
        /// tap count too, including the ones RestoreDefault and RestoreFactory make.
        /// </summary>
        public bool bUse240VoltMode
        {
            get { return g.spiInterface.Use240VMode; }
            set { g.spiInterface.Use240VMode = value; g.NUM_TAPS = value ? 32 : 24; ; } 
        }
        
        /// <summary>
        /// Starts true, and both RestoreFactory and the RestoreDefault fallback also give true.
        /// </summary>
        public bool bUseDflOnTiming = true;
        public string PowerDbFormGuid = "";
        public double GlobalMaxCurrent;
        public bool LogCurvePointsToFile;
        public bool IsDegreesF = true; 
        /// <summary>
        /// Read-only text built by passing GlobalMaxCurrent to g.CurrentAndUnitStr.
        /// </summary>
        public string GlobalMaxCurrentStr { get { return g.CurrentAndUnitStr(GlobalMaxCurrent);}}
        public MeterRanges MeterRange = MeterRanges.A4000;
        /// <summary>
        /// TimerStopVoltageThreshold and TimerStopDebounceMs are not written to
        /// DefaultSettings.csv. Only these initializers and RestoreFactory set them in this class.
        /// </summary>
        public double TimerStopVoltageThreshold = 5.0;
        public double TimerStopDebounceMs = 8.0;
        public bool IsShowInputVoltage = true; 
        /// <summary>
        /// Starts at 70, which is also the factory value and the RestoreDefault fallback.
        /// FiringAngleStr accepts only 0 to 90.
        /// </summary>
        public double ScrFiringAngle = 70.0; 
        public SettingsClass.TIMER_STOP_MODE StopMode;
        /// <summary>
        /// The debounce setting is shown for every stop mode except CURRENT. The empty setter
        /// discards any assigned value.
        /// </summary>
        public Visibility DebounceVisible
        {
            get 
            { 
                return StopMode != TIMER_STOP_MODE.CURRENT ? Visibility.Visible : Visibility.Collapsed; 
            }
            set { }
        } // 250402 

        /// <summary>
        /// The getter maps the enum to a label through RangeStrings. The setter scans the labels of
        /// the current mode and stores the matching index. For example, with series mode on, "2kA"
        /// gives MeterRange = (MeterRanges)1. Text that matches no label leaves MeterRange
        /// unchanged.
        /// </summary>
        public string MeterRangeStr    // 250507 
        {
            get { return RangeStrings[(int)MeterRange]; }
            set { 
                for (int i = 0; i < RangeStrings.Length; i++){ 
                    if (value == RangeStrings[i]) MeterRange = (MeterRanges)i; 				
				}
			}
        }
        public string HasNeutralPhaseStr
        {
            // This is the pattern used by the many *Str properties below: a resource label, ": ",
            // then the on/off text from mg.OnOffStr for a flag. Here the flag comes from
            // g.Data.BreakerInfo, not from this class. Their setters ignore input.
            get { return Resources.HasNeutralPhase + ": " + mg.OnOffStr(g.Data.BreakerInfo.m_bHasNeutral); }
            set {}
        }
        public string UseAsFoundAsLeftStr
        {
            get { return Resources.UseAsFoundAsLeft + ": " + mg.OnOffStr(g.Data.BreakerInfo.m_bHasAsFoundAsLeft); }
            set { }
        }
        public string AutoSaveStr
        {
            get { return Resources.AutoSave + ": " + mg.OnOffStr(IsAutoSave); }
            set {}
        }
        public string PowerDBLiveUpdateStr
        {
            get { return Resources.PowerDBLiveUpdate + ": " + mg.OnOffStr(IsLivePowerDbUpdate); }
            set {}
        }
        public string PowerDBUseAltStr
        {
            get { return Resources.PowerDBUseAltTags + ": " + mg.OnOffStr(UseAlternateTags); }
            set {  }
        }
        /// <summary>
        /// The flag is stored as text in m_UseAlternateTagsTag.m_sValue. Only the exact string
        /// "true" reads as true, so "True", an empty string or any other text reads false. The
        /// setter always writes lowercase "true" or "false". IsIncludeGraphInReport and
        /// IsCompressedReport below work the same way on their own tags.
        /// </summary>
        public bool UseAlternateTags
        {
            get
            {
                return m_UseAlternateTagsTag.m_sValue == "true";
            }
            set
            {
                m_UseAlternateTagsTag.m_sValue = (value ? "true" : "false");
            }
        }
        public bool IsIncludeGraphInReport
        {
            get
            {
                return m_IsIncludeGraphInReportTag.m_sValue == "true";
            }
            set
            {
                m_IsIncludeGraphInReportTag.m_sValue = (value ? "true" : "false");
            }
        }
        public string IncludeGraphInReportStr
        {
            get { return Resources.IncludeGraphInReport + ": " + mg.OnOffStr(IsIncludeGraphInReport); }
            set { }
        }

        public bool IsCompressedReport
        {
            get
            {
                return m_IsCompressedReportTag.m_sValue == "true";
            }
            set
            {
                m_IsCompressedReportTag.m_sValue = (value ? "true" : "false");
            }
        }
        public string CompressedReportStr
        {
            get { return Resources.CompressedReport + ": " + mg.OnOffStr(IsCompressedReport); }
            set { }
        }
        public string EnableDflStr  // 250319
        {
            get { return  Resources.EnableDfl + ": " + mg.OnOffStr(bUseDflOnTiming); }
            set { }
        }
        public string SeriesModeStr // 250421 
        { 
            get { return  Resources.SeriesMode + ": " + mg.OnOffStr(bSeriesModeEnabled); }
            set { }
        }    
        /// <summary>
        /// A plain field. RangeStrings reads the copy held by g.Settings, so setting it on another
        /// instance does not change the range labels.
        /// </summary>
        public bool bSeriesModeEnabled; 
        
        public bool IsDhcp { get; set; } = true;  
        public string IpBackground
        {
            // Returns a color name as text: light gray while DHCP is on, white for a static
            // address.
            get { return IsDhcp ? "LightGray" : "White"; }
            set { }		
        }
        /// <summary>
        /// Defaults to the loopback address. RestoreDefault and RestoreFactory both fall back to
        /// this same value.
        /// </summary>
        public IPAddress IpAddress = IPAddress.Parse("127.0.0.1");

        public string LineFreq
        {
            // "F0" rounds the frequency to a whole number. For example, 59.97 is shown as "60Hz"
            // after the label.
            get { return Resources.LineFreq + " " + g.spiInterface.LineFreq.ToString("F0") + "Hz"; }
            set { }
        }
        /// <summary>
        /// The unformatted frequency, read-only, taken straight from g.spiInterface.
        /// </summary>
        public double dLineFreq
        {
            get
            {
                return g.spiInterface.LineFreq;
            }
        }
        public string Temperature
        {
            get { return Resources.InternalTemperature + " " + g.spiInterface.MaxTemperature.ToString(); }
            set { }
        }
        public string SoftwareVersion
        {
            get { return Resources.SoftwareVersionNumberMessage + " " + g.Version; } // 250407
        }
        public string FirmwareVersion
        {
            get { return Resources.Firmware_Version + " " + g.spiInterface.FirmwareVersion; }
            set { }
        }
        public string DspVersion
        {
            get { return Resources.DspVersion + " " + g.spiInterface.DSPRev;} // 250414 
            set { }
        }
        public string SerialNumber
        {
            get { return Resources.SerialNum + " " + g.spiInterface.SerialNum; } // 250404 
            set { }
        }
        public string HardwareVersion
        {
            get { return Resources.HardwareVersion + " " + g.spiInterface.HWRev; }
            set { }
        }
        public string SCRVersion
        {
            get { return Resources.SCRVersion + " " + g.spiInterface.SCRRev; }
            set { }
        }
        public string CertDate
        {
            // In a .NET custom format the "/" is replaced by the current culture's date separator,
            // so the text can differ by locale.
            get { return Resources.CertDate + " " + g.spiInterface.CertDate.ToString("MM/dd/yyyy"); }
            set { }
        }
        public string BluetoothPw
        {
            get { return Resources.Bluetooth + " 00000000"; } 
            set { }
        }

        /// <summary>
        /// Builds an empty record for each of the 19 setting names so that ReadFromCsv has
        /// somewhere to place the values. These names must stay in step with the ones SaveAsDefault
        /// writes. A name spelled differently in the two lists is never matched, and RestoreDefault
        /// then uses its fallback.
        /// </summary>
        private TagMapCollection MakeSettingMapCollection() // 250422 Created method to clean up RestoreDefault
        {
            var tmpCollection = new TagMapCollection();
            
            new TagMapRecord("TouchMode", tmpCollection);
            new TagMapRecord("InputVoltage", tmpCollection);
            new TagMapRecord("PhaseLabelMode", tmpCollection);
            new TagMapRecord("AutoSave", tmpCollection);
            new TagMapRecord("LivePowerDBUpdate", tmpCollection);
            new TagMapRecord("UseAltTags", tmpCollection);
            new TagMapRecord("PowerDBFormGUID", tmpCollection);
            new TagMapRecord("HasAsAfAl", tmpCollection);
            new TagMapRecord("HasNeutral", tmpCollection);
            new TagMapRecord("IncludeGraph", tmpCollection);
            new TagMapRecord("CompressReport", tmpCollection);
            new TagMapRecord("Use240VoltMode", tmpCollection);
            new TagMapRecord("UseDflOnTiming", tmpCollection);
            new TagMapRecord("SeriesMode", tmpCollection);
            new TagMapRecord("IsTimeCycles", tmpCollection);
            new TagMapRecord("StopMode", tmpCollection);
            new TagMapRecord("FiringAngle", tmpCollection);
            new TagMapRecord("IsDHCP", tmpCollection);
            new TagMapRecord("IPAddress", tmpCollection);
            return tmpCollection;
        }
        /// <summary>
        /// Returns the record found by FindTag, or null. The null lets RestoreDefault use ?. and ??
        /// to fall back per setting.
        /// </summary>
        private TagMapRecord AttemptToFindTagObj(TagMapCollection tmpCollection, string TagName) // 250422 Created method to clean up RestoreDefault
        {
            var tmpTagObj = tmpCollection.FindTag(TagName, false);
            if (tmpTagObj != null)
                return tmpTagObj;
            return null;
        }
        /// <summary>
        /// Reads DefaultSettings.csv under App.AppDataPath only when the file exists. Each setting
        /// takes the stored value, or a fallback when its record is not found. Settings that are
        /// not in the file, such as the stop threshold, debounce and IsDegreesF, are left as they
        /// are. The three table definitions and the nameplate check run whether or not the file
        /// exists.
        /// </summary>
        public void RestoreDefault() 
        {
            var tmpCollection = MakeSettingMapCollection();
            var iniFilePath = App.AppDataPath + "\\DefaultSettings.csv";
            if (File.Exists(iniFilePath))
            {
                tmpCollection.ReadFromCsv(iniFilePath);
                // All values are written through g.Settings and g.Data.BreakerInfo, not through
                // this instance's fields.
                g.Settings.TouchMode = AttemptToFindTagObj(tmpCollection, "TouchMode")?.m_bValue ?? false;
                g.Settings.IsShowInputVoltage = AttemptToFindTagObj(tmpCollection, "InputVoltage")?.m_bValue ?? true;
                // Enums are stored as ints. A missing record gives 0, which is ABC here and
                // CURRENT for StopMode.
                g.Settings.PhaseLabelMode = (SettingsClass.PhaseLabelEnum)(AttemptToFindTagObj(tmpCollection, "PhaseLabelMode")?.m_iValue ?? 0);
                g.Settings.IsAutoSave = AttemptToFindTagObj(tmpCollection, "AutoSave")?.m_bValue ?? false;
                g.Settings.IsLivePowerDbUpdate = AttemptToFindTagObj(tmpCollection, "LivePowerDBUpdate")?.m_bValue ?? false;
                g.Settings.UseAlternateTags = AttemptToFindTagObj(tmpCollection, "UseAltTags")?.m_bValue ?? false;
                // When the record is missing the fallback is an empty string, while RestoreFactory
                // sets a fixed value.
                g.Settings.PowerDbFormGuid = AttemptToFindTagObj(tmpCollection, "PowerDBFormGUID")?.m_sValue ?? "";
                g.Data.BreakerInfo.m_bHasAsFoundAsLeft = AttemptToFindTagObj(tmpCollection, "HasAsAfAl")?.m_bValue ?? false;
                g.Data.BreakerInfo.m_bHasNeutral = AttemptToFindTagObj(tmpCollection, "HasNeutral")?.m_bValue ?? false;
                g.Settings.IsIncludeGraphInReport = AttemptToFindTagObj(tmpCollection, "IncludeGraph")?.m_bValue ?? false;
                g.Settings.IsCompressedReport = AttemptToFindTagObj(tmpCollection, "CompressReport")?.m_bValue ?? false;
                // Going through the property also updates g.spiInterface and g.NUM_TAPS.
                g.Settings.bUse240VoltMode = AttemptToFindTagObj(tmpCollection, "Use240VoltMode")?.m_bValue ?? false;
                g.Settings.bUseDflOnTiming = AttemptToFindTagObj(tmpCollection, "UseDflOnTiming")?.m_bValue ?? true;
                g.Settings.bSeriesModeEnabled = AttemptToFindTagObj(tmpCollection, "SeriesMode")?.m_bValue ?? false;
                g.Settings.IsTimeCycles = AttemptToFindTagObj(tmpCollection, "IsTimeCycles")?.m_bValue ?? false;
                g.Settings.StopMode = (SettingsClass.TIMER_STOP_MODE)(AttemptToFindTagObj(tmpCollection, "StopMode")?.m_iValue ?? 0);
                g.Settings.ScrFiringAngle = AttemptToFindTagObj(tmpCollection, "FiringAngle")?.m_dValue ?? 70.0;
                g.Settings.IsDhcp = AttemptToFindTagObj(tmpCollection, "IsDHCP")?.m_bValue ?? true;
                // A missing record falls back to the loopback text. Text that IPAddress.Parse
                // rejects throws, and the catch below replaces it with loopback, so IpAddress is
                // always left holding a valid address.
                try  
                {
                    g.Settings.IpAddress = IPAddress.Parse(AttemptToFindTagObj(tmpCollection, "IPAddress")?.m_sValue ?? "127.0.0.1");
                }
                catch (Exception)  
                {
                    g.Settings.IpAddress = IPAddress.Parse("127.0.0.1");
                }
            }
            // Loads the saved default layouts under the same three names that SaveAsDefault
            // writes.
            PdbTableEditor.LoadDefault("Header__TableDef");
            PdbTableEditor.LoadDefault("NamePlate__TableDef");
            PdbTableEditor.LoadDefault("Inspection__TableDef");
            g.Data.BreakerInfo.CheckForDefaultNameplateDef();            // 250520
        }
        /// <summary>
        /// Sets fixed values only. It neither reads nor writes DefaultSettings.csv and does not
        /// reload table definitions. Unlike RestoreDefault, it also resets the voltage threshold,
        /// the debounce time and IsDegreesF.
        /// </summary>
        public void RestoreFactory() 
        {
            g.Settings.TouchMode = false;
            g.Settings.IsShowInputVoltage = true; 
            g.Settings.PhaseLabelMode = SettingsClass.PhaseLabelEnum.ABC;
            g.Settings.IsAutoSave = false;
            g.Settings.IsLivePowerDbUpdate = false;
            g.Settings.UseAlternateTags = false;
            g.Settings.PowerDbFormGuid = "ABCQAUKY3GGHJPMONLRZ";
            g.Data.BreakerInfo.m_bHasAsFoundAsLeft = false;
            g.Data.BreakerInfo.m_bHasNeutral = false;
            g.Settings.IsIncludeGraphInReport = false;
            g.Settings.IsCompressedReport = false;
            // Assigning through the property also sets g.NUM_TAPS to 24.
            g.Settings.bUse240VoltMode = false;
            g.Settings.bUseDflOnTiming = true; 
            g.Settings.bSeriesModeEnabled = false; 
            g.Settings.IsTimeCycles = false;
            g.Settings.StopMode = SettingsClass.TIMER_STOP_MODE.CURRENT;
            g.Settings.ScrFiringAngle = 70.0;
            g.Settings.IsDhcp = true;
            g.Settings.IpAddress = IPAddress.Parse("127.0.0.1");
            g.Settings.TimerStopVoltageThreshold = 5.0;
            g.Settings.TimerStopDebounceMs = 8.0;
            g.Settings.IsDegreesF = true; 
        }
        /// <summary>
        /// Builds a fresh collection with the same 19 names that MakeSettingMapCollection uses, and
        /// copies the current values from g.Settings and g.Data.BreakerInfo into it. It then writes
        /// the collection to the path RestoreDefault reads. Enums are stored as ints and the IP
        /// address as its text form, which RestoreDefault parses back.
        /// </summary>
        public void SaveAsDefault() // 250422 Modified to clean up RestoreDefault method
        {
            var tmpCollection = new TagMapCollection();
            var TouchModeTag = new TagMapRecord("TouchMode", tmpCollection);
            var InputVoltageTag = new TagMapRecord("InputVoltage", tmpCollection);
            var PhaseLabelModeTag = new TagMapRecord("PhaseLabelMode", tmpCollection);
            var AutoSaveTag = new TagMapRecord("AutoSave", tmpCollection);
            var LivePowerDBUpdateTag = new TagMapRecord("LivePowerDBUpdate", tmpCollection);
            var UseAltTagsTag = new TagMapRecord("UseAltTags", tmpCollection);
            var PowerDBFormGUIDTag = new TagMapRecord("PowerDBFormGUID", tmpCollection);
            var HasAsAfAlTag = new TagMapRecord("HasAsAfAl", tmpCollection);
            var HasNeutralTag = new TagMapRecord("HasNeutral", tmpCollection);
            var IncludeGraphTag = new TagMapRecord("IncludeGraph", tmpCollection);
            var CompressReportTag = new TagMapRecord("CompressReport", tmpCollection);
            var Use240VoltModeTag = new TagMapRecord("Use240VoltMode", tmpCollection);
            var UseDflOnTimingTag = new TagMapRecord("UseDflOnTiming", tmpCollection);
            var SeriesModeTag = new TagMapRecord("SeriesMode", tmpCollection);
            var IsTimeCyclesTag = new TagMapRecord("IsTimeCycles", tmpCollection);
            var StopModeTag = new TagMapRecord("StopMode", tmpCollection);
            var FiringAngleTag = new TagMapRecord("FiringAngle", tmpCollection);
            var IsDHCPTag = new TagMapRecord("IsDHCP", tmpCollection);
            var IPAddressTag = new TagMapRecord("IPAddress", tmpCollection);
            // Each value goes into the typed slot (m_bValue, m_iValue, m_dValue or m_sValue) that
            // RestoreDefault reads for the same name. Changing the slot on one side only would
            // make that setting fall back on restore.
            TouchModeTag.m_bValue = g.Settings.TouchMode;
            InputVoltageTag.m_bValue = g.Settings.IsShowInputVoltage;
            PhaseLabelModeTag.m_iValue = (int)g.Settings.PhaseLabelMode;
            AutoSaveTag.m_bValue = g.Settings.IsAutoSave;
            LivePowerDBUpdateTag.m_bValue = g.Settings.IsLivePowerDbUpdate;
            UseAltTagsTag.m_bValue = g.Settings.UseAlternateTags;
            PowerDBFormGUIDTag.m_sValue = g.Settings.PowerDbFormGuid;
            HasAsAfAlTag.m_bValue = g.Data.BreakerInfo.m_bHasAsFoundAsLeft;
            HasNeutralTag.m_bValue = g.Data.BreakerInfo.m_bHasNeutral;
            IncludeGraphTag.m_bValue = g.Settings.IsIncludeGraphInReport;
            CompressReportTag.m_bValue = g.Settings.IsCompressedReport;
            Use240VoltModeTag.m_bValue = g.Settings.bUse240VoltMode;
            UseDflOnTimingTag.m_bValue = g.Settings.bUseDflOnTiming;
            SeriesModeTag.m_bValue = g.Settings.bSeriesModeEnabled;
            IsTimeCyclesTag.m_bValue = g.Settings.IsTimeCycles;
            StopModeTag.m_iValue = (int)g.Settings.StopMode;
            FiringAngleTag.m_dValue = g.Settings.ScrFiringAngle;
            IsDHCPTag.m_bValue = g.Settings.IsDhcp;
            IPAddressTag.m_sValue = g.Settings.IpAddress.ToString();
            var iniFilePath = App.AppDataPath + "\\DefaultSettings.csv";
            tmpCollection.SaveToCsv(iniFilePath);

            g.Data.BreakerInfo.CheckForDefaultNameplateDef();            // 250520
            // 251016 Need to restore file sequence for resources
            PdbTableEditor HeaderTableEd = new PdbTableEditor(g.m_TagMap, "Header__TableDef", "Spacing:4\nNo|1|LABEL||||||Substation:\nNo|5.5|TEXT|Substation|||||\nNo|1|LABEL||||||Position:\nNo|4|TEXT|Position|||||\nYES|1|LABEL||||||Location:\nNo|5.5|TEXT|Location|||||\nNo|2.5|BLANK||||||\nNo|1|LABEL||||||Date:\nNo|1.5|TEXT|DateString|||||\nYES|1|LABEL||||||Equipment:\nNo|5.5|TEXT|Equipment|||||\nNo|2.5|BLANK||||||\nNo|1|LABEL||||||Tested By:\nNo|1.5|TEXT|TestedBy|||||\nYES|1|LABEL||||||Asset ID:\nNo|3|TEXT|AssetId|||||\nNo|1.5|LABEL||||||Ambient Temp:\nNo|.7|TEXT|AmbientTemp|||||\nNo|.3|PICKER|CorF|0,0,0,1||BLUE||°C,°F\nNo|1.5|LABEL||||||Humidity:\nNo|1|TEXT|Humidity|||||\nNO|1|LABEL||||||Job #:\nNo|1.5|TEXT|JobNum|||||\nYES|1|DIVIDER|||MAROON|||\n");
            // Each editor is built on g.m_TagMap from a pipe-delimited inline definition, under
            // the same name that RestoreDefault passes to PdbTableEditor.LoadDefault.
            PdbTableEditor NameplateTableEd = new PdbTableEditor(g.m_TagMap, "NamePlate__TableDef", "Spacing:6\nNo|1|LABEL||||||Manufacturer:\nNo|1.7|TEXT|CbMan|||||\nNo|1|LABEL||||||SerialNo:\nNo|1.7|TEXT|SerialNumber|||||\nNo|1|LABEL||||||Frame Size:\nNo|1|TEXT|FrameSize|||||\nYES|1|LABEL||||||Breaker Type:\nNo|1.7|TEXT|BreakerType|||||\nNo|1|LABEL||||||Sensor Taps:\nNo|1.7|TEXT|SensorTaps|||||\nNo|1|LABEL||||||Mounting:\nNo|1.|PICKER|Mounting|0,0,0,1||||BI,DO\nYES|1|LABEL||||||Fuse Cat No:\nNo|1.7|TEXT|FuseCatNumber|||||\nNO|1|LABEL||||||Cubicle Code:\nNo|1.7|TEXT|CubicleCode|||||\nNo|1|LABEL||||||Thermal Memory:\nNo|1.|PICKER|Thermal|0,0,0,1||||On,Off\nYES|1|LABEL||||||Trip Unit Type:\nNo|1.7|TEXT|CbTripUnit|||||\nNO|1|LABEL||||||Catalog No:\nNo|1.7|TEXT|CatalogNumber|||||\nNo|1|LABEL||||||Zone INTLK:\nNo|1.|CHECKBOX|ZoneIntlk|||||\nYES|1|LABEL||||||Style No:\nNo|4.4|TEXT|StyleNo|||||\nNo|1|LABEL||||||Targets:\nNo|1.|CHECKBOX|Targets|||||\nYES|2|DIVIDER|||MAROON|||\n");
            PdbTableEditor InspectionTableEd = new PdbTableEditor(g.m_TagMap, "Inspection__TableDef", "No|2.2|LABEL||1,1,1,1|GRAY20||CENTER|Description\nNo|1|LABEL||1,1,1,1|GRAY20||CENTER|INSPECTED\nNo|1|LABEL||1,1,1,1|GRAY20||CENTER|CONDITION\nNo|1|LABEL||1,1,1,1|GRAY20||CENTER|CLEAN/LUBE\nNo|.3|BLANK||1,1,1,1|GRAY20||CENTER|\nNo|2.2|LABEL||1,1,1,1|GRAY20||CENTER|Description\nNo|1|LABEL||1,1,1,1|GRAY20||CENTER|INSPECTED\nNo|1|LABEL||1,1,1,1|GRAY20||CENTER|CONDITION\nNo|1|LABEL||1,1,1,1|GRAY20||CENTER|CLEAN/LUBE\nYES|2.2|LABEL||1,1,1,1|GRAY20||LEFT|CUBICLE AND RACKING DEVICES\nNo|1|CHECKBOX|CubicleRackDevInspected|1,1,1,1|||CENTER|\nNo|1|PICKER|CubicleRackDevCondition|1,1,1,1|||CENTER|GetVar(ConditionList) \nNo|1|PICKER|CubicleRackDevCleanLube|1,1,1,1|||CENTER|GetVar(CleanLubeList) \nNo|.3|BLANK||1,1,1,1|||CENTER|\nNO|2.2|LABEL||1,1,1,1|GRAY20||LEFT|ARC CHUTES\nNo|1|CHECKBOX|ArcChutesInspected|1,1,1,1|||CENTER|\nNo|1|PICKER|ArcChutesCondition|1,1,1,1|||CENTER|GetVar(ConditionList) \nNo|1|PICKER|ArcChutesCleanLube|1,1,1,1|||CENTER|GetVar(CleanLubeList) \nYES|2.2|LABEL||1,1,1,1|GRAY20||LEFT|CONTACT FINGERS\nNo|1|CHECKBOX|ContactFingersInspected|1,1,1,1|||CENTER|\nNo|1|PICKER|ContactFingersCondition|1,1,1,1|||CENTER|GetVar(ConditionList) \nNo|1|PICKER|ContactFingersCleanLube|1,1,1,1|||CENTER|GetVar(CleanLubeList) \nNo|.3|BLANK||1,1,1,1|||CENTER|\nNO|2.2|LABEL||1,1,1,1|GRAY20||LEFT|AUXILARY DEVICES\nNo|1|CHECKBOX|AuxDevicesInspected|1,1,1,1|||CENTER|\nNo|1|PICKER|AuxillaryDevicesCondition|1,1,1,1|||CENTER|GetVar(ConditionList) \nNo|1|PICKER|AuxillaryDevicesCleanLube|1,1,1,1|||CENTER|GetVar(CleanLubeList) \nYES|2.2|LABEL||1,1,1,1|GRAY20||LEFT|LOADING AND ARCING CONTACTS\nNo|1|CHECKBOX|LoadArcingContactsInspected|1,1,1,1|||CENTER|\nNo|1|PICKER|LoadingArcingContactsCondition|1,1,1,1|||CENTER|GetVar(ConditionList) \nNo|1|PICKER|LoadingArcingContactsCleanLube|1,1,1,1|||CENTER|GetVar(CleanLubeList) \nNo|.3|BLANK||1,1,1,1|||CENTER|\nNO|2.2|LABEL||1,1,1,1|GRAY20||LEFT|GROUND CONDITION\nNo|1|CHECKBOX|GroundConnectionInspected|1,1,1,1|||CENTER|\nNo|1|PICKER|GroundConnectionCondition|1,1,1,1|||CENTER|GetVar(ConditionList) \nNo|1|PICKER|GroundConnectionCleanLube|1,1,1,1|||CENTER|GetVar(CleanLubeList) \nYES|2.2|LABEL||1,1,1,1|GRAY20||LEFT|OVERCURRENT DEV. BATTERY\nNo|1|CHECKBOX|OvercurrentDevBatteryInspected|1,1,1,1|||CENTER|\nNo|1|PICKER|OvercurrentDevBatteryCondition|1,1,1,1|||CENTER|GetVar(ConditionList) \nNo|1|PICKER|OvercurrentDevBatteryCleanLube|1,1,1,1|||CENTER|GetVar(CleanLubeList) \nNo|.3|BLANK||1,1,1,1|||CENTER|\nNO|2.2|LABEL||1,1,0,1|GRAY20||RIGHT|LOAD CONDUCTOR NO:\nNo|.7|TEXT|LoadConductorNumber|0,1,1,1|GRAY20||LEFT|\nNO|.7|LABEL||1,1,0,1|GRAY20||RIGHT|SIZE:\nNo|.8|TEXT|LoadConductorSize|0,1,1,1|GRAY20||LEFT|\nNo|.8|PICKER|Metal|1,1,1,1|GRAY20||CENTER|CU,AL\nYES|1|DIVIDER|||MAROON|||\n");
            // SaveDefault is called on all three editors after they have been built. This saves
            // the inline layouts as the defaults that RestoreDefault later loads.
            HeaderTableEd.SaveDefault();
            NameplateTableEd.SaveDefault();
            InspectionTableEd.SaveDefault();
        }
        /// <summary>
        /// Narrower than DebounceVisible: the threshold is shown only for the two voltage stop
        /// modes, V_APPLIED and V_REMOVED.
        /// </summary>
        public Visibility VoltageThresholdVisible // 250506 
        { 
            get 
            {
                 return StopMode == TIMER_STOP_MODE.V_APPLIED || StopMode == TIMER_STOP_MODE.V_REMOVED ? Visibility.Visible : Visibility.Collapsed; 
            }
            set { }
        } 

        public bool TouchMode // 250515 Created new control toggle
        {
            // The value is kept in mg.m_bTouchMode, not in this class.
            get { return mg.m_bTouchMode; } 
            set{ mg.m_bTouchMode = value; }
        }
        
        public string PhaseLabelStr
        {
            // Converts the enum through g.Str.
            get { return g.Str(PhaseLabelMode); } 
        }
        public string TouchModeStr // 250515 Created new control toggle
        {
            get { return Resources.TouchMode + (" " + (TouchMode ? Resources.ON : Resources.OFF)); }
            set { }
        }
        public string VoltageThresholdStr
        {
            // "F1" gives one decimal place. For example, the default 5.0 is shown as "5.0".
            get { return TimerStopVoltageThreshold.ToString("F1"); }
            set { }
        }
        public string FiringAngleStr
        {
            // Uses default double formatting, so 70.0 shows as "70".
            get { return ScrFiringAngle.ToString(); } 
            set 
            { 
                // The old value is kept because g.ValidateValue receives ScrFiringAngle by ref and
                // can change it before the user confirms.
                double dOldVal = ScrFiringAngle;
                // The check runs against the range 0 to 90 with "F1" formatting. When it returns
                // false, nothing further happens here.
                if (g.ValidateValue(value, 0, 90, ref ScrFiringAngle, "F1"))
                {
                    if (g.Message(Resources.FireAngleChangeMsg, true))
                    {
                        // The (int) cast drops any fraction. For example, 45.7 sends 45 to the
                        // device, while the field keeps 45.7.
                        g.spiInterface.SetScrFiringAngle((int)ScrFiringAngle);
                    }
                    else
                        ScrFiringAngle = dOldVal;
                }
            }
        }
        public string LineVoltageModeStr // 250319
        {
            // Any state other than 240 V mode shows the 480 V label.
            get { return !g.Settings.bUse240VoltMode ? Resources.LineVoltageMode480 : Resources.LineVoltageMode240; }
            set {}
        }
        public string IPStr
        {
            get { return IpAddress.ToString(); }
            set { }
        }
        public string WebServerIpMessage { get; set; }

        public void SetIpAddressForWebServer(string ipAddress) 
        {
            // Stores the text as given, with no parsing or checking.
            WebServerIpMessage = ipAddress;
        }
        public string EthernetModeStr // 250319
        {
            get { return IsDhcp ? Resources.Dhcp : Resources.StaticIP; }
            set { }
        }
        public string TimerUnitStr
        {
            // Shows cycles when IsTimeCycles is true and seconds otherwise. The flag is saved and
            // restored with the other defaults.
            get { return Resources.TimeUnit + (" " +(IsTimeCycles ? Resources.Cycles : Resources.Seconds)) ; }
            set { }
        }
        public bool IsTimeCycles = false; 

        public string ShowInputVoltageStr
        {
            get { return Resources.ShowInputVoltage + (" " + (IsShowInputVoltage ? Resources.ON : Resources.OFF) ); }
            set { }
        }
        public string DebounceStr
        {
            get { return TimerStopDebounceMs.ToString("F1"); }
            set { }
        }
        public string TimerStopModeStr
        {
            // Indexes TimerModes by the enum value, which relies on the matching order noted at
            // TIMER_STOP_MODE.
            get { return TimerModes[(int)StopMode]; }
            set { }
        }
        public string HardwareTestPassword // 251020
        {
            // Always returns "0", whatever was assigned.
            get { return "0"; }
            set
            {
                // The input is trimmed, then compared with two fixed codes. One code calls
                // g.OnHardwareTesting, the other sets g.m_bMultipleMoldedCaseEnabled. Any other
                // text does nothing.
                if (value.Trim() == "1321")
                {
                    g.OnHardwareTesting();
                }
                if (value.Trim() == "1322")
                {
                    g.m_bMultipleMoldedCaseEnabled = true;
                }
            }
        }
        /// <summary>
        /// Offers three startup choices in a Picker and returns false only when the dialog is not
        /// confirmed (ShowDialog returns false or null). A confirmed choice that matches none of
        /// the three resource strings does nothing and still returns true.
        /// </summary>
        public bool DisplayPowerDBStartupOptions()
        {
            List<string> list = new List<string>();
            list.Add(Resources.PdbInitAll);
            list.Add(Resources.PdbInitFromPdb);
            list.Add(Resources.PdbInitNone);

            bool bResult = true;
            Picker picker = new Picker(list, 600.0);
            if (picker.ShowDialog() == true)
            {
                if (picker.RetValStr == Resources.PdbInitAll)
                {
                    // In this order: live update is turned on, a connection is made, and every tag
                    // in g.m_TagMap is marked dirty before g.SetToPowerDB runs.
                    g.Settings.IsLivePowerDbUpdate = true; // 250406 
                    g.ConnectToPowerDB();
                    g.m_TagMap.SetAllDirty(); // 250403 Enabled all tags 
                    g.SetToPowerDB();
                }
                if (picker.RetValStr == Resources.PdbInitNone)
                {
                    // Marks every tag in g.m_TagMap clean.
                    g.m_TagMap.SetAllClean(); // 250403 Disaable all tags 
                }
                if (picker.RetValStr == Resources.PdbInitFromPdb)
                {
                    g.ReadFromPowerDB();
                }
            }
            else
            {
                bResult = false; 
            }
            return bResult;
        }
        /// <summary>
        /// Plain fields. They are persisted only through SaveAsDefault and RestoreDefault.
        /// IsLivePowerDbUpdate is also set by the first startup choice in
        /// DisplayPowerDBStartupOptions.
        /// </summary>
        public bool IsAutoSave = false;
        public SettingsClass.PhaseLabelEnum PhaseLabelMode;
        public bool IsLivePowerDbUpdate;

        /// <summary>
        /// Backing store for UseAlternateTags. It is created on g.m_TagMap during construction with
        /// m_ReadEnabled set to false. This record is separate from the "UseAltTags" record that
        /// the default-settings CSV uses.
        /// </summary>
        public TagMapRecord m_UseAlternateTagsTag = new TagMapRecord("Use Alternate Tags", "UseAltTags", "", g.m_TagMap, true, null)
        {
            m_ReadEnabled = false
        };
        /// <summary>
        /// Backing stores for IsIncludeGraphInReport and IsCompressedReport. Their values are held
        /// as "true"/"false" text in m_sValue.
        /// </summary>
        public TagMapRecord m_IsIncludeGraphInReportTag = new TagMapRecord("Include Graph In Report", "IncludeGraph", "", g.m_TagMap, true, null);
        public TagMapRecord m_IsCompressedReportTag = new TagMapRecord("Compressed Report", "CompressedReport", "", g.m_TagMap, true, null);
        public TagMapRecord m_TagMapTag = new TagMapRecord("Tag Map", "TagMap", "", g.m_TagMap, true, null);
    }
}
