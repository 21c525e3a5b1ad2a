/*
 * Holds the breaker under test: its identity, ratings, visibility flags, screen layout definitions
 * and trip curves. Most properties are thin views over TagMapRecord objects registered in the
 * shared g.m_TagMap, so reading or writing them reads or writes a tag's string or numeric value.
 * Curves exist in three forms: the raw lists, current-axis lists and multiple-axis lists.
 * CreateDerivedCurves builds the current-axis and multiple-axis forms from the raw lists using the
 * base current of the long-time or ground element, and GetMinPlotCurve and GetMaxPlotCurve choose
 * one form from the plot flags. The rating string setters parse a value with its unit, store it on
 * g.Data.BreakerInfo, and mostly reload the curve and refresh the screen. UpdateCurveAfterRead
 * decides after a read whether the curve comes from a script, the library or the generic data.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.ComponentModel;
using PelneRix;

namespace Spi4000App
{
    /// <summary>
    /// A view model over tag-backed breaker data. Because nearly all state lives in TagMapRecord
    /// objects, copying an instance (see Clone) shares that state unless a tag is replaced.
    /// </summary>
    public class BreakerInfoClass : ViewModelBase
    {
        /// <summary>
        /// The numeric values double as indexes into BreakerTypeStrings through BreakerTypeStr. The
        /// BreakerType property stores the member name as text and parses it back, so renaming a
        /// member breaks values already saved as text.
        /// </summary>
        public enum TypeEnum
        {
            AIR_FRAME = 0,
            MOLDED_CASE = 1,
            GENERIC = 2
        };

        /// <summary>
        /// The order must stay in step with TypeEnum: index 0 is air frame, 1 is molded case and 2
        /// is generic. A new enum member without a matching entry here makes BreakerTypeStr throw.
        /// </summary>
        public static List<string> BreakerTypeStrings = new List<string>() {
                Properties.Resources.TypeAirFrame ,
                Properties.Resources.TypeMoldedCase,
                Properties.Resources.TypeGeneric } ;

        public bool IsShortTimePuMultOfLt;
        public bool IsInstPuMultOfLt;
        public bool PlugRatingEnabled;
        public bool IsImportedCurve;
        /// <summary>
        /// IsCurveCurrent and IsGroundCurveCurrent say whether the raw phase and ground curve X
        /// values are in amps (true) or in multiples (false). CreateDerivedCurves and ConvertCurve
        /// use them to decide which direction to convert.
        /// </summary>
        public bool IsCurveCurrent;
        public bool IsGroundCurveCurrent;
        public bool IsFrameUsedAsMult;

        /// <summary>
        /// The inspection grid definition is newline-separated rows of pipe-separated fields. The
        /// fourth field, where filled, is a tag name that matches the second argument of one of the
        /// inspection TagMapRecords below, for example ArcChutesCondition and
        /// m_ArcChutesConditionTag. The last field holds label text or picker choices.
        /// GetVar(ConditionList) and GetVar(CleanLubeList) name lists that c_DefaultScript fills
        /// with tm.SetVar.
        /// </summary>
        public const string c_DefaultInspectionDef = "No|2.2|LABEL||1,1,1,1|GRAY20||CENTER|Description\n" +
                                                      "No|1|LABEL||1,1,1,1|GRAY20||CENTER|INSPECTED\n" +
                                                      "No|1|LABEL||1,1,1,1|GRAY20||CENTER|CONDITION\n" +
                                                      "No|1|LABEL||1,1,1,1|GRAY20||CENTER|CLEAN/LUBE\n" +
                                                      "No|.3|BLANK||1,1,1,1|GRAY20||CENTER|\n" +

                                                      "No|2.2|LABEL||1,1,1,1|GRAY20||CENTER|Description\n" +
                                                      "No|1|LABEL||1,1,1,1|GRAY20||CENTER|INSPECTED\n" +
                                                      "No|1|LABEL||1,1,1,1|GRAY20||CENTER|CONDITION\n" +
                                                      "No|1|LABEL||1,1,1,1|GRAY20||CENTER|CLEAN/LUBE\n" +

                                                      "YES|2.2|LABEL||1,1,1,1|GRAY20||LEFT|CUBICLE AND RACKING DEVICES\n" +
                                                      "No|1|CHECKBOX|CubicleRackDevInspected|1,1,1,1|||CENTER|\n" +
                                                      "No|1|PICKER|CubicleRackDevCondition|1,1,1,1|||CENTER|GetVar(ConditionList) \n" +
                                                      "No|1|PICKER|CubicleRackDevCleanLube|1,1,1,1|||CENTER|GetVar(CleanLubeList) \n" +
                                                      "No|.3|BLANK||1,1,1,1|||CENTER|\n" +

                                                      "NO|2.2|LABEL||1,1,1,1|GRAY20||LEFT|ARC CHUTES\n" +
                                                      "No|1|CHECKBOX|ArcChutesInspected|1,1,1,1|||CENTER|\n" +
                                                      "No|1|PICKER|ArcChutesCondition|1,1,1,1|||CENTER|GetVar(ConditionList) \n" +
                                                      "No|1|PICKER|ArcChutesCleanLube|1,1,1,1|||CENTER|GetVar(CleanLubeList) \n" +
                                                      "YES|2.2|LABEL||1,1,1,1|GRAY20||LEFT|CONTACT FINGERS\n" +
                                                      "No|1|CHECKBOX|ContactFingersInspected|1,1,1,1|||CENTER|\n" +
                                                      "No|1|PICKER|ContactFingersCondition|1,1,1,1|||CENTER|GetVar(ConditionList) \n" +
                                                      "No|1|PICKER|ContactFingersCleanLube|1,1,1,1|||CENTER|GetVar(CleanLubeList) \n" +
                                                      "No|.3|BLANK||1,1,1,1|||CENTER|\n" +

                                                      "NO|2.2|LABEL||1,1,1,1|GRAY20||LEFT|AUXILARY DEVICES\n" +
                                                      "No|1|CHECKBOX|AuxDevicesInspected|1,1,1,1|||CENTER|\n" +
                                                      "No|1|PICKER|AuxillaryDevicesCondition|1,1,1,1|||CENTER|GetVar(ConditionList) \n" +
                                                      "No|1|PICKER|AuxillaryDevicesCleanLube|1,1,1,1|||CENTER|GetVar(CleanLubeList) \n" +
                                                      "YES|2.2|LABEL||1,1,1,1|GRAY20||LEFT|LOADING AND ARCING CONTACTS\n" +
                                                      "No|1|CHECKBOX|LoadArcingContactsInspected|1,1,1,1|||CENTER|\n" +
                                                      "No|1|PICKER|LoadingArcingContactsCondition|1,1,1,1|||CENTER|GetVar(ConditionList) \n" +
                                                      "No|1|PICKER|LoadingArcingContactsCleanLube|1,1,1,1|||CENTER|GetVar(CleanLubeList) \n" +
                                                      "No|.3|BLANK||1,1,1,1|||CENTER|\n" +

                                                      "NO|2.2|LABEL||1,1,1,1|GRAY20||LEFT|GROUND CONDITION\n" +
                                                      "No|1|CHECKBOX|GroundConnectionInspected|1,1,1,1|||CENTER|\n" +
                                                      "No|1|PICKER|GroundConnectionCondition|1,1,1,1|||CENTER|GetVar(ConditionList) \n" +
                                                      "No|1|PICKER|GroundConnectionCleanLube|1,1,1,1|||CENTER|GetVar(CleanLubeList) \n" +

                                                      "YES|2.2|LABEL||1,1,1,1|GRAY20||LEFT|OVERCURRENT DEV. BATTERY\n" +
                                                      "No|1|CHECKBOX|OvercurrentDevBatteryInspected|1,1,1,1|||CENTER|\n" +
                                                      "No|1|PICKER|OvercurrentDevBatteryCondition|1,1,1,1|||CENTER|GetVar(ConditionList) \n" +
                                                      "No|1|PICKER|OvercurrentDevBatteryCleanLube|1,1,1,1|||CENTER|GetVar(CleanLubeList) \n" +
                                                      "No|.3|BLANK||1,1,1,1|||CENTER|\n" +

                                                      "NO|2.2|LABEL||1,1,0,1|GRAY20||RIGHT|LOAD CONDUCTOR NO:\n" +
                                                      "No|.7|TEXT|LoadConductorNumber|0,1,1,1|GRAY20||LEFT|\n" +
                                                      "NO|.7|LABEL||1,1,0,1|GRAY20||RIGHT|SIZE:\n" +
                                                      "No|.8|TEXT|LoadConductorSize|0,1,1,1|GRAY20||LEFT|\n" +
                                                      "No|.8|PICKER|Metal|1,1,1,1|GRAY20||CENTER|CU,AL\n" +
                                                      "YES|1|DIVIDER|||MAROON|||\n";


        /// <summary>
        /// The header layout uses the same row format, after a leading Spacing line. In the CorF
        /// picker the last field is a comma-separated choice list, °C and °F.
        /// </summary>
        public const string c_DefaultHeaderDef = "Spacing:4\n" +
                                                  "No|1|LABEL||||||Substation:\n" +
                                                  "No|5.5|TEXT|Substation|||||\n" +
                                                  "No|1|LABEL||||||Position:\n" +
                                                  "No|4|TEXT|Position|||||\n" +

                                                  "YES|1|LABEL||||||Location:\n" +
                                                  "No|5.5|TEXT|Location|||||\n" +

                                                  "No|2.5|BLANK||||||\n" +
                                                  "No|1|LABEL||||||Date:\n" +
                                                  "No|1.5|TEXT|DateString|||||\n" +

                                                  "YES|1|LABEL||||||Equipment:\n" +
                                                  "No|5.5|TEXT|Equipment|||||\n" +

                                                  "No|2.5|BLANK||||||\n" +
                                                  "No|1|LABEL||||||Tested By:\n" +
                                                  "No|1.5|TEXT|TestedBy|||||\n" +

                                                  "YES|1|LABEL||||||Asset ID:\n" +
                                                  "No|3|TEXT|AssetId|||||\n" +
                                                  "No|1.5|LABEL||||||Ambient Temp:\n" +
                                                  "No|.7|TEXT|AmbientTemp|||||\n" +
                                                  "No|.3|PICKER|CorF|0,0,0,1||BLUE||°C,°F\n" +
                                                  "No|1.5|LABEL||||||Humidity:\n" +
                                                  "No|1|TEXT|Humidity|||||\n" +
                                                  "NO|1|LABEL||||||Job #:\n" +
                                                  "No|1.5|TEXT|JobNum|||||\n" +
                                                  "YES|1|DIVIDER|||MAROON|||\n";

        /// <summary>
        /// The nameplate layout binds several fields to tags in this class. The Mounting picker
        /// offers BI and DO, which are the two texts the Mounting property maps to 0 and 1.
        /// ZoneIntlk and Targets are checkboxes whose tags the ZoneIntLck and Targets properties
        /// read as "1".
        /// </summary>
        public const string c_DefaultNameplateDef = "Spacing:6\n" +
                                                     "No|1|LABEL||||||Manufacturer:\n" +
                                                     "No|1.7|TEXT|CbMan|||||\n" +
                                                     "No|1|LABEL||||||SerialNo:\n" +
                                                     "No|1.7|TEXT|SerialNumber|||||\n" +
                                                     "No|1|LABEL||||||Frame Size:\n" +
                                                     "No|1|TEXT|FrameSize|||||\n" +

                                                     "YES|1|LABEL||||||Breaker Type:\n" +
                                                     "No|1.7|TEXT|BreakerType|||||\n" +
                                                     "No|1|LABEL||||||Sensor Taps:\n" +
                                                     "No|1.7|TEXT|SensorTaps|||||\n" +
                                                     "No|1|LABEL||||||Mounting:\n" +
                                                     "No|1.|PICKER|Mounting|0,0,0,1||||BI,DO\n" +

                                                     "YES|1|LABEL||||||Fuse Cat No:\n" +
                                                     "No|1.7|TEXT|FuseCatNumber|||||\n" +

                                                     "NO|1|LABEL||||||Cubicle Code:\n" +
                                                     "No|1.7|TEXT|CubicleCode|||||\n" +
                                                     "No|1|LABEL||||||Thermal Memory:\n" +
                                                     "No|1.|PICKER|Thermal|0,0,0,1||||On,Off\n" +

                                                     "YES|1|LABEL||||||Trip Unit Type:\n" +
                                                     "No|1.7|TEXT|CbTripUnit|||||\n" +
                                                     "NO|1|LABEL||||||Catalog No:\n" +
                                                     "No|1.7|TEXT|CatalogNumber|||||\n" +
                                                     "No|1|LABEL||||||Zone INTLK:\n" +
                                                     "No|1.|CHECKBOX|ZoneIntlk|||||\n" +

                                                     "YES|1|LABEL||||||Style No:\n" +
                                                     "No|4.4|TEXT|StyleNo|||||\n" +
                                                     "No|1|LABEL||||||Targets:\n" +
                                                     "No|1.|CHECKBOX|Targets|||||\n" +
                                                     "YES|2|DIVIDER|||MAROON|||\n";

        /// <summary>
        /// Builds the default form script. Its first sub fills the comma-separated ConditionList
        /// and CleanLubeList values that the inspection pickers read. The update sub is empty.
        /// </summary>
        public const string c_DefaultScript = "sub CustomHeaderOnChange \n" +
                                               "call tm.SetVar(\"ConditionList\",\"Acceptable,Excellent,Dirty,Good,N/A,N/T,New,Poor,Very Poor,See Comments,See Deficiencies\") \n" +
                                               "call tm.SetVar(\"CleanLubeList\",\"C,C/L,L,N/A,See Comments,See Deficiencies\" )\n" +
                                               "end sub \n" +
                                               "' remove underscore to have it execute on each update \n" +
                                               "sub CustomHeaderOn_Update \n" +
                                               "end sub \n";
        public string PlugRatingLbl { get; set; } = Properties.Resources.PlugRating;
        /// <summary>
        /// The settings mode tag stores a SettingModeEnum name. m_MapToString pairs each mode name
        /// with a button, and the reset value is AS_TESTED. m_SettingMode parses this text back
        /// into the enum.
        /// </summary>
        protected TagMapRecord m_SettingModeTag = new TagMapRecord("Settings Mode", "SettingsMode", "Button", g.m_TagMap) { m_WriteEmpty = true, m_ResetValue = "AS_TESTED", m_MapToString = "AS_TESTED=>Button4|AF_AL=>Button2|AFAL_AT=>Button1|AF_ALAT=>Button3" };
        /// <summary>
        /// The mapping depends on SettingsMode. In AS_TESTED it targets Text1_1, and otherwise
        /// Text2_1. m_AltSensorTag below has the reverse condition, so the two ratings always map
        /// to opposite targets.
        /// </summary>
        protected TagMapRecord m_SensorTag = new TagMapRecord("Sensor Rating", "SensorRating", "Text1_1", g.m_TagMap) { m_MapToString = "SettingsMode==AS_TESTED?Text1_1:Text2_1" };
        protected TagMapRecord m_AltSensorTag = new TagMapRecord("Alt Sensor Rating", "AltSensorRating", "Text2_1", g.m_TagMap) { m_MapToString = "SettingsMode==AS_TESTED?Text2_1:Text1_1" };
        protected TagMapRecord m_SensorTapsTag = new TagMapRecord("Sensor Taps", "", "", g.m_TagMap);
        protected TagMapRecord m_SerialNumTag = new TagMapRecord("Serial Number", "", "SerNo", g.m_TagMap);
        protected TagMapRecord m_BandLabelTag = new TagMapRecord("Band Label", "BandLabel", "", g.m_TagMap);
        protected TagMapRecord m_SettingsVisibleTag = new TagMapRecord("Settings are visible", "SettingsVisible", "", g.m_TagMap, false);
        protected TagMapRecord m_InsulationVisibleTag = new TagMapRecord("Insulation tests are visible", "InsulationVisible", "", g.m_TagMap, false);
        protected TagMapRecord m_NamePlateVisibleTag = new TagMapRecord("NamePlate tests are visible", "Nameplate__Visible", "", g.m_TagMap, false);
        protected TagMapRecord m_InspectionVisibleTag = new TagMapRecord("Inspection tests are visible", "Inspection__Visible", "", g.m_TagMap, false);
        /// <summary>
        /// These four point tags hold the serialised curve text that UpdateCurvePointsTag writes.
        /// </summary>
        protected TagMapRecord m_PhaseMinPointsTag = new TagMapRecord("Phase Min Points", "Phase__MinPoints", "", g.m_TagMap, false);
        protected TagMapRecord m_PhaseMaxPointsTag = new TagMapRecord("Phase Max Points", "Phase__MaxPoints", "", g.m_TagMap, false);
        protected TagMapRecord m_GroundMinPointsTag = new TagMapRecord("Ground Min Points", "Ground__MinPoints", "", g.m_TagMap, false);
        protected TagMapRecord m_GroundMaxPointsTag = new TagMapRecord("Ground Max Points", "Ground__MaxPoints", "", g.m_TagMap, false);
        protected TagMapRecord m_PhasePlotVisTag = new TagMapRecord("Phase Plot Visible", "PhasePlotVisible", "", g.m_TagMap, false);
        protected TagMapRecord m_GroundPlotVisTag = new TagMapRecord("Ground Plot Visible", "GroundPlotVisible", "", g.m_TagMap, false);
        /// <summary>
        /// m_Script reads and writes this tag. CheckForDefaultScriptDef and SetNameplateToDefault
        /// fill it with c_DefaultScript.
        /// </summary>
        protected TagMapRecord m_ScriptTag = new TagMapRecord("Custom Form Script", "CustomHeaderScript", "", g.m_TagMap,true);
        public string m_SelectedModel = "";
        protected TagMapRecord m_FuseCatNumTag = new TagMapRecord("Fuse Cat Number", "FuseCatNumber", "", g.m_TagMap);
        protected TagMapRecord m_BreakerTypeTag = new TagMapRecord("Breaker Type", "BreakerType", "Type",g.m_TagMap);
        protected TagMapRecord m_BreakerTypeEnumTag = new TagMapRecord("Breaker Type Enum", "BreakerTypeEnum", "TypeEnum", g.m_TagMap);
        protected TagMapRecord m_TripUnitTypeTag = new TagMapRecord("Trip Unit Type", "CbTripUnit", "TripType",g.m_TagMap);
        protected TagMapRecord m_HeaderDefTag = new TagMapRecord("Define Header Screen ", "Header__TableDef", "", g.m_TagMap);
        protected TagMapRecord m_NameplateDefTag = new TagMapRecord("Define Nameplate Screen ", "NamePlate__TableDef", "", g.m_TagMap);
        protected TagMapRecord m_InspectionDefTag = new TagMapRecord("Define Inspection Screen ", "Inspection__TableDef", "", g.m_TagMap);
        protected TagMapRecord m_ManufactTag = new TagMapRecord("Manufacturer", "CbMan", "Manuf", g.m_TagMap);
        protected TagMapRecord m_FamilyTag = new TagMapRecord("Family", "CbFamily", "CbFamily", g.m_TagMap);
        protected TagMapRecord m_ModelTag = new TagMapRecord("Model", "CbModel", "CbModel", g.m_TagMap);
        protected TagMapRecord m_CubicleCodeTag = new TagMapRecord("Cubicle Code", "", "", g.m_TagMap);
        protected TagMapRecord m_CatalogNumberTag = new TagMapRecord("Catalog Number", "", "", g.m_TagMap);
        protected TagMapRecord m_ThermalMemoryTag = new TagMapRecord("Thermal Memory", "Thermal", "", g.m_TagMap);
        protected TagMapRecord m_MountingTag = new TagMapRecord("Mounting", "", "", g.m_TagMap);
        protected TagMapRecord m_StyleNumTag = new TagMapRecord("StyleNo", "", "BreakerType",g.m_TagMap);
        protected TagMapRecord m_TestDateTag = new TagMapRecord("TestDate", "", "",g.m_TagMap, false) { m_WriteEmpty = false };
        protected TagMapRecord m_FrameSizeTag = new TagMapRecord("FrameSize", "", "Frame", g.m_TagMap);
        /// <summary>
        /// This tag has the same third argument, "Frame", as m_FrameSizeTag above. AltFrameSize
        /// reads and writes its numeric value.
        /// </summary>
        protected TagMapRecord m_AltFrameSizeTag = new TagMapRecord("AltFrameSize", "", "Frame", g.m_TagMap);
        protected TagMapRecord m_GroundSensorTag = new TagMapRecord("Ground Sensor Rating", "GroundSensor","" , g.m_TagMap);
        protected TagMapRecord m_AltGroundSensorTag = new TagMapRecord("Alt Ground Sensor Rating", "AltGroundSensor", "", g.m_TagMap);
        protected TagMapRecord m_OverRideGroundSensorTag = new TagMapRecord("OverRideGroundSensor", "", "OverRideGroundSensor", g.m_TagMap);
        protected TagMapRecord m_PlugRatingTag = new TagMapRecord("Plug Rating", "", "PlugRating", g.m_TagMap);
        protected TagMapRecord m_HasNeutralTag = new TagMapRecord("HasNeutral", "", "HasNeutral", g.m_TagMap);
        protected TagMapRecord m_OverRideNeutralTag = new TagMapRecord("OverRideNeutral", "", "OverRideNeutral", g.m_TagMap);
        protected TagMapRecord m_HasGroundTag = new TagMapRecord("HasGround", "", "HasGround", g.m_TagMap);
        protected TagMapRecord m_HasGroundSensorTag = new TagMapRecord("HasGroundSensor", "", "HasGroundSensor", g.m_TagMap);
        protected TagMapRecord m_OverRideHasGroundSensorTag = new TagMapRecord("OverRideHasGroundSensor", "", "OverRideHasGroundSensor", g.m_TagMap);
        protected TagMapRecord m_OverRideHasLtPickupTag = new TagMapRecord("OverRideHasLtPickup", "", "OverRideHasLtPickup", g.m_TagMap);
        /// <summary>
        /// The reset value "false" is the exact text m_bHasAsFoundAsLeft compares against.
        /// </summary>
        protected TagMapRecord m_HasAsFoundAsLeftTag = new TagMapRecord("HasAsFoundAsLeft", "", "HasAsFoundAsLeft", g.m_TagMap) { m_ResetValue = "false" };
        protected TagMapRecord m_TargetsTag = new TagMapRecord("Targets", "", "Targets", g.m_TagMap);
        protected TagMapRecord m_ZoneIntlTag = new TagMapRecord("Zone Interlock", "ZoneIntlk", "Zone", g.m_TagMap);
        /// <summary>
        /// The BreakerSource property stores a SourceEnum name in this tag. Blank or unparseable
        /// text reads back as GENERIC.
        /// </summary>
        protected TagMapRecord m_BreakerSrouceTag = new TagMapRecord("Breaker Source", "", "BreakerSource", g.m_TagMap);
        protected TagMapRecord m_CurveFileTag = new TagMapRecord("Curve File", "CurveFileName", "", g.m_TagMap) { m_WriteEmpty = true };
        protected TagMapRecord m_SensorOrFrameLblTag = new TagMapRecord("Sensor or Frampe Label", "SensorOrFrameLbl","", g.m_TagMap);
        /// <summary>
        /// The tap, plug and ground label tags reset to the localized Tap text. GroundTapOrPlugLbl
        /// does not read its tag and builds its text from resources instead.
        /// </summary>
        protected TagMapRecord m_TapOrPlugLblTag = new TagMapRecord("Top or  Plug Label", "TapOrPlugLbl", "", g.m_TagMap) { m_ResetValue = Properties.Resources.Tap };
        protected TagMapRecord m_GroundSensorOrFrameLblTag = new TagMapRecord("Ground Sensor Label", "GroundSensorLbl", "", g.m_TagMap) { m_ResetValue = Properties.Resources.Tap };
        protected TagMapRecord m_GroundTapOrPlugLblTag = new TagMapRecord("Ground Top or  Plug Label", "GroundTapOrPlugLbl", "", g.m_TagMap) { m_ResetValue = Properties.Resources.Tap };
        /// <summary>
        /// These option tags hold plain text. LtInTOptions resets to "none". The two I2t option
        /// tags below reset to the comma-separated "0,2".
        /// </summary>
        protected TagMapRecord m_LtInTOptionsTag = new TagMapRecord("LT InT Options", "LtInTOptions", "", g.m_TagMap) { m_ResetValue = "none" };
        protected TagMapRecord m_I2tOptionsTag = new TagMapRecord("I2t Options", "I2tOptions", "", g.m_TagMap) { m_ResetValue = "0,2" };
        protected TagMapRecord m_I2tGndOptionsTag = new TagMapRecord("I2t Ground Options", "I2tGndOptions", "", g.m_TagMap) { m_ResetValue = "0,2" };

        /// <summary>
        /// The inspection tags come in groups of three: inspected, condition and clean/lube. Their
        /// second arguments match the tag names in c_DefaultInspectionDef. The third arguments are
        /// used as they stand.
        /// </summary>
        protected TagMapRecord m_CubicleRackDevInspectedTag = new TagMapRecord("Cubicle and Racking Inspected", "CubicleRackDevInspected", "CubCondnspected", g.m_TagMap);
        protected TagMapRecord m_CubicleRackDevConditionTag = new TagMapRecord("Cubicle and Racking Condition", "CubicleRackDevCondition", "CubCondCondition", g.m_TagMap);
        protected TagMapRecord m_CubicleRackDevCleanLubeTag = new TagMapRecord("Cubicle and Racking Clean/Lube", "CubicleRackDevCleanLube", "CubCondLube", g.m_TagMap);
        protected TagMapRecord m_ContactFingersInspectedTag = new TagMapRecord("Contact Fingers Inspected", "ContactFingersInspected", "ContactInspected", g.m_TagMap);
        protected TagMapRecord m_ContactFingersConditionTag = new TagMapRecord("Contact Fingers Condition", "ContactFingersCondition", "ContactCondition", g.m_TagMap);
        protected TagMapRecord m_ContactFingersCleanLubeTag = new TagMapRecord("Contact Fingers Clean/Lube", "ContactFingersCleanLube", "ContactCleanLube", g.m_TagMap);
        protected TagMapRecord m_LoadArcingContactsInspectedTag = new TagMapRecord("Loading and Arcing Inspected", "LoadArcingContactsInspected", "ArcingInspected", g.m_TagMap);
        protected TagMapRecord m_LoadArcingContactsConditionTag = new TagMapRecord("Loading and Arcing Condition", "LoadingArcingContactsCondition", "ArcingContactCondition", g.m_TagMap);
        protected TagMapRecord m_LoadArcingContactsCleanLubeTag = new TagMapRecord("Loading and Arcing Clean/Lube", "LoadingArcingContactsCleanLube", "ArcingCleanLube", g.m_TagMap);
        /// <summary>
        /// Unlike the other inspection groups, the battery group has an empty third argument.
        /// </summary>
        protected TagMapRecord m_OvercurrentDevBatteryInspectedTag = new TagMapRecord("Overcurrent Dev. Battery Inspected", "OvercurrentDevBatteryInspected", "", g.m_TagMap);
        protected TagMapRecord m_OvercurrentDevBatteryConditionTag = new TagMapRecord("Overcurrent Dev. Battery Condition", "OvercurrentDevBatteryCondition", "", g.m_TagMap);
        protected TagMapRecord m_OvercurrentDevBatteryCleanLubeTag = new TagMapRecord("Overcurrent Dev. Battery Clean/Lube", "OvercurrentDevBatteryCleanLube", "", g.m_TagMap);
        protected TagMapRecord m_ArcChutesInspectedTag = new TagMapRecord("Arc Chutes Inspected", "ArcChutesInspected", "ArcChuteInspected", g.m_TagMap);
        protected TagMapRecord m_ArcChutesConditionTag = new TagMapRecord("Arc Chutes Condition", "ArcChutesCondition", "ArcChuteCondition", g.m_TagMap);
        protected TagMapRecord m_ArcChutesCleanLubeTag = new TagMapRecord("Arc Chutes Clean/Lube", "ArcChutesCleanLube", "ArcChuteCleanLube", g.m_TagMap);
        protected TagMapRecord m_AuxDevicesInspectedTag = new TagMapRecord("Auxilary Devices Inspected", "AuxDevicesInspected", "AuxDevicesInspected", g.m_TagMap);
        protected TagMapRecord m_AuxDevicesConditionTag = new TagMapRecord("Auxilary Devices Condition", "AuxillaryDevicesCondition", "AuxDevicesCondition", g.m_TagMap);
        protected TagMapRecord m_AuxDevicesCleanLubeTag = new TagMapRecord("Auxilary Devices Clean/Lube", "AuxillaryDevicesCleanLube", "AuxDevicesCleanLube", g.m_TagMap);
        protected TagMapRecord m_GroundConnectionInspectedTag = new TagMapRecord("Ground Connection Inspected", "GroundConnectionInspected", "GroundConnInspected", g.m_TagMap);
        protected TagMapRecord m_GroundConnectionConditionTag = new TagMapRecord("Ground Connection Condition", "GroundConnectionCondition", "GroundConnCondition", g.m_TagMap);
        protected TagMapRecord m_GroundConnectionCleanLubeTag = new TagMapRecord("Ground Connection Clean/Lube", "GroundConnectionCleanLube", "GroundConnCleanLube", g.m_TagMap);
        /// <summary>
        /// These three tags back the last row of the inspection layout: the load conductor number
        /// and size text fields and the CU/AL Metal picker.
        /// </summary>
        protected TagMapRecord m_LoadConductorNumberTag = new TagMapRecord("Load Conductor Number", "LoadConductorNumber", "", g.m_TagMap);
        protected TagMapRecord m_LoadConductorSizeTag = new TagMapRecord("Load Conductor Size", "LoadConductorSize", "", g.m_TagMap);
        protected TagMapRecord m_MetalTag = new TagMapRecord("Metal", "Metal", "", g.m_TagMap);

        
        public string TripUnit { get; set; } = "";

        /// <summary>
        /// These are plain fields, not tags, so they are not part of the tag map. MemberwiseClone
        /// copies them by value, except the reference-type members.
        /// </summary>
        public string SN = "";
        public bool AllowPickupEntry = true;
        public bool AllowDelayEntry = true;
        public bool IsPlotCurrent = true;
        public bool IsGroundPlotCurrent = true;
        /// <summary>
        /// This holds the default curve script text from resources. UpdateCurveAfterRead decides
        /// separately whether a script source is used, through BreakerSource and CurveFile.
        /// </summary>
        public string CurveScript = Properties.BaseScript.DefaultCurve;
        
        public string m_Notes = "";
        /// <summary>
        /// Starts as the NoCurve resource. Reset clears it to "", and CompareCurveIdentifiers
        /// compares it with another instance's value.
        /// </summary>
        public string CurveName { get; set; } = Properties.Resources.NoCurve;
        
        /// <summary>
        /// These are the raw curves. Their X unit is amps or multiples depending on IsCurveCurrent
        /// and IsGroundCurveCurrent, and Y is carried through every conversion unchanged.
        /// </summary>
        public List<CurvePoint> MinCurve = new List<CurvePoint>();
        public List<CurvePoint> MaxCurve = new List<CurvePoint>();
        public List<CurvePoint> MinGndCurve = new List<CurvePoint>();
        public List<CurvePoint> MaxGndCurve = new List<CurvePoint>();

        /// <summary>
        /// These are the current-axis forms. When the raw curve is already in amps,
        /// CreateDerivedCurves assigns the raw list itself here, so both fields refer to one list
        /// and clearing one clears the other.
        /// </summary>
        public List<CurvePoint> MinICurve = new List<CurvePoint>();
        public List<CurvePoint> MaxICurve = new List<CurvePoint>();
        public List<CurvePoint> MinIGndCurve = new List<CurvePoint>();
        public List<CurvePoint> MaxIGndCurve = new List<CurvePoint>();

        /// <summary>
        /// These are the multiple-axis forms. They alias the raw lists when the raw curve is
        /// already in multiples, and otherwise they are fresh lists made by ToMultCurve.
        /// </summary>
        public List<CurvePoint> MinMultCurve = new List<CurvePoint>();
        public List<CurvePoint> MaxMultCurve = new List<CurvePoint>();
        public List<CurvePoint> MinMultGndCurve = new List<CurvePoint>();
        public List<CurvePoint> MaxMultGndCurve = new List<CurvePoint>();

        /// <summary>
        /// The four reset values are assigned before the Clear calls, so they are already in place
        /// when the tags are cleared. This sets AIR_FRAME, whereas Reset sets GENERIC. Only the
        /// layout defaults are filled here; the script default is filled where the form script
        /// runs (NameplateControl.RunFormScript, through CheckForDefaultScriptDef).
        /// </summary>
        public BreakerInfoClass()
        {
            m_SensorTag.m_ResetValue = "1000.0";
            m_FrameSizeTag.m_ResetValue = "1000.0";
            m_GroundSensorTag.m_ResetValue = "1000.0";
            m_PlugRatingTag.m_ResetValue = "1000.0";
            BreakerType = TypeEnum.AIR_FRAME;
            m_SensorTag.Clear();
            m_FrameSizeTag.Clear();
            m_GroundSensorTag.Clear();
            m_PlugRatingTag.Clear();
            // The boolean and override tags have no reset value set in this constructor.
            // m_HasAsFoundAsLeftTag has "false" from its initializer.
            m_HasNeutralTag.Clear();
            m_OverRideNeutralTag.Clear();
            m_HasGroundTag.Clear();
            m_HasGroundSensorTag.Clear();
            m_OverRideGroundSensorTag.Clear();
            m_HasAsFoundAsLeftTag.Clear();

            CheckForDefaultNameplateDef();
        }

        /// <summary>
        /// Writes the four point tags in one pass. The phase tags are written from the current-axis
        /// lists, and the ground tags from the raw ground lists. The lists are read from
        /// g.BreakerInfo, while the tags written belong to this instance.
        /// </summary>
        public void UpdateCurvePointsTags()
        {
            UpdateCurvePointsTag(m_PhaseMinPointsTag, g.BreakerInfo.MinICurve);
            UpdateCurvePointsTag(m_PhaseMaxPointsTag, g.BreakerInfo.MaxICurve);
            UpdateCurvePointsTag(m_GroundMinPointsTag, g.BreakerInfo.MinGndCurve);
            UpdateCurvePointsTag(m_GroundMaxPointsTag, g.BreakerInfo.MaxGndCurve);
        }
        /// <summary>
        /// Serialises a trace as X:Y pairs with three decimals, joined by "|". For example, points
        /// (100, 0.5) and (200, 0.25) give "100.000:0.500|200.000:0.250". An empty trace writes "".
        /// ToString("F3") uses the current culture, so the decimal separator follows it.
        /// </summary>
        public void UpdateCurvePointsTag(TagMapRecord Var, List<CurvePoint> Trace)
        {
            var Str = "";
            var PointDelim = "";
            foreach (var p in Trace)
            {
                // PointDelim is empty for the first point and "|" afterwards, so there is no
                // leading or trailing separator.
                Str += PointDelim + p.X.ToString("F3") + ":" + p.Y.ToString("F3");
                PointDelim = "|";
            }
            Var.m_sValue = Str;
        }

        /// <summary>
        /// These flags are stored as the exact text "true" or "false". The comparison is
        /// case-sensitive, so "True" or an empty tag reads as false.
        /// </summary>
        public bool m_bGroundPlotVisible { get { return m_GroundPlotVisTag.m_sValue == "true"; } set { m_GroundPlotVisTag.m_sValue = value ? "true" : "false"; } }
        public bool m_bPhasePlotVisible { get { return m_PhasePlotVisTag.m_sValue == "true"; } set { m_PhasePlotVisTag.m_sValue = value ? "true" : "false"; } }
        public bool m_bSettingsVisible { get { return m_SettingsVisibleTag.m_sValue == "true"; } set { m_SettingsVisibleTag.m_sValue = value ? "true" : "false"; } }
        public bool m_bNameplateVisible { get { return m_NamePlateVisibleTag.m_sValue == "true"; } set { m_NamePlateVisibleTag.m_sValue = value ? "true" : "false"; } }
        public bool m_bInspectionVisible { get { return m_InspectionVisibleTag.m_sValue == "true"; } set { m_InspectionVisibleTag.m_sValue = value ? "true" : "false"; } }
        public bool m_bInsulationVisible { get { return m_InsulationVisibleTag.m_sValue == "true"; } set { m_InsulationVisibleTag.m_sValue = value ? "true" : "false"; } }
        



        public string BandLabel { get { return m_BandLabelTag.m_sValue; } set { m_BandLabelTag.m_sValue = value; } }

        /// <summary>
        /// This is backed by the first record of g.LongTimeElement rather than by a tag. Setting
        /// false collapses the row, and any visibility other than Visible, including Hidden, reads
        /// as false.
        /// </summary>
        public bool m_bHasLongTimePickupTest { get { return g.LongTimeElement.Records[0].RowVisible == Visibility.Visible; } set { g.LongTimeElement.Records[0].RowVisible = value ? Visibility.Visible : Visibility.Collapsed; } }        

       
        /// <summary>
        /// Restores the curve source after data is read. The checks are separate ifs, so a SCRIPT
        /// source that fails or has no file becomes GENERIC and then falls into the generic branch
        /// in the same call. For example, with SCRIPT and CurveFile "" the source is set to GENERIC
        /// and SetToGeneric runs.
        /// </summary>
        public void UpdateCurveAfterRead(bool bClear = true)
        {
            if (BreakerSource == SourceEnum.SCRIPT)
            {
                if (CurveFile != "")
                {
                    // Any exception from LoadCurve is swallowed here, and the source is downgraded
                    // so that the generic data is applied instead.
                    try { CurveHelper.LoadCurve(); }
                    catch
                    {
                        BreakerSource = SourceEnum.GENERIC;
                    }
                }
                else
                {
                    BreakerSource = SourceEnum.GENERIC;
                }
            }
            // A LIBRARY source with an empty Manufacturer loads nothing and leaves the current
            // curves as they are.
            if (BreakerSource == SourceEnum.LIBRARY && Manufacturer != "") CurveHelper.LoadCurve();
            if (BreakerSource == SourceEnum.GENERIC)
            {
                // bClear is passed through to SetToGeneric. The callers decide whether existing
                // data is wiped.
                g.Data.SetToGeneric(bClear, true);
                if (g.Settings.IsLivePowerDbUpdate == true)
                {
                    // The tag map is rebuilt from the last form's map only when live database
                    // updates are on and that text is not blank. The alternate map is cleared
                    // first so the load starts empty, and the stored text is split on commas.
                    if (!string.IsNullOrWhiteSpace(g.LastTagMapFromForm))
                    {
                        g.m_TagMap.ClearAlternateMap();
                        g.m_TagMap.LoadFromPdbVar(g.LastTagMapFromForm, ',');
                    }
                }
            }
        }

        public string TestDate { 
            get { return m_TestDateTag.m_sValue; } 
            set {m_TestDateTag.m_sValue = value;} 
        }
        /// <summary>
        /// Reads the numeric value of m_SensorTag. Which field that tag maps to flips with the
        /// settings mode, so the same property can follow Text1_1 or Text2_1.
        /// </summary>
        public double TapOrPlugRating
        {
            get { return m_SensorTag.m_dValue; }
            set { m_SensorTag.m_dValue = value; } 
        }
        public double AltTapOrPlugRating
        {
            get { return m_AltSensorTag.m_dValue; }
            set { m_AltSensorTag.m_dValue = value; }
        }

        public string SerialNum { 
            get { return m_SerialNumTag.m_sValue; } 
            set { m_SerialNumTag.m_sValue = value; }
        }
        public string SensorTaps { 
            get { return m_SensorTapsTag.m_sValue; } 
            set { m_SensorTapsTag.m_sValue = value; }
        }
        public string FuseCatNum { 
            get { return m_FuseCatNumTag.m_sValue; } 
            set { m_FuseCatNumTag.m_sValue = value; }
        }
        /// <summary>
        /// This is the free-text breaker type shown on the nameplate. It is separate from the
        /// BreakerType enum, which lives in m_BreakerTypeEnumTag.
        /// </summary>
        public string BreakerTypeHdrStr { 
            get { return m_BreakerTypeTag.m_sValue; } 
            set { m_BreakerTypeTag.m_sValue = value; }
        }
        public string TripUnitType { 
            get { return m_TripUnitTypeTag.m_sValue; } 
            set { m_TripUnitTypeTag.m_sValue = value; }
        }


        public bool m_bHasAsFoundAsLeft
        {
            get { return m_HasAsFoundAsLeftTag.m_sValue == "true"; }
            set { m_HasAsFoundAsLeftTag.m_sValue = value ? "true" : "false"; }
        }

        public bool m_bHasNeutral
        {
            get { return m_HasNeutralTag.m_sValue == "true"; }
            set { m_HasNeutralTag.m_sValue = value ? "true" : "false"; }
        }

        public bool m_bOverRideHasNeutral
        {
            get { return m_OverRideNeutralTag.m_sValue == "true"; }
            set { m_OverRideNeutralTag.m_sValue = value ? "true" : "false"; }
        }


        /// <summary>
        /// Reads the HasGroundSensor tag as a boolean, using the same exact "true" text rule as the
        /// other flags.
        /// </summary>
        public bool UseGroundSensor
        {
            get { return m_HasGroundSensorTag.m_sValue == "true"; }
            set { m_HasGroundSensorTag.m_sValue = value ? "true" : "false"; }
        }

        public bool m_bOverRideUseGroundSensor
        {
            get { return m_OverRideHasGroundSensorTag.m_sValue == "true"; }
            set { m_OverRideHasGroundSensorTag.m_sValue = value ? "true" : "false"; }
        }


        public bool m_bOverRideHasLtPickup
        {
            get { return m_OverRideHasLtPickupTag.m_sValue == "true"; }
            set { m_OverRideHasLtPickupTag.m_sValue = value ? "true" : "false"; }
        }

        /// <summary>
        /// Delegates to the long-time element, so the answer follows that element's current state
        /// and not a tag in this class.
        /// </summary>
        public bool IsPickupInAmps
        {
            get { return g.LongTimeElement.IsPickupInAmps(); }
        }

        /// <summary>
        /// Builds the name as Manufacturer, then Family, then Model, each non-empty part preceded
        /// by a space. Model is skipped when it equals Family, so "X", "F1", "F1" gives "X F1".
        /// With an empty Manufacturer the result starts with a space. The setter ignores its value,
        /// which keeps the property writable for binding without changing anything.
        /// </summary>
        public string Name
        {
            get {
                string Str = Manufacturer;
                AddToName(ref Str, Family);
                if (Model != Family)
                    AddToName(ref Str, Model);
                return Str;
            }

            set { }
        }


        public string Manufacturer { get { return m_ManufactTag.m_sValue; } set { m_ManufactTag.m_sValue = value; } }
        public string CubicleCode { get { return m_CubicleCodeTag.m_sValue; } set { m_CubicleCodeTag.m_sValue = value; } }
        public string CatalogNumber { get { return m_CatalogNumberTag.m_sValue; } set { m_CatalogNumberTag.m_sValue = value; } }

        /// <summary>
        /// Only text equal to the ON resource reads as 1. Any other text, including empty, reads as
        /// 0. Writing any value other than 1 stores the OFF resource.
        /// </summary>
        public int ThermalMemory { get { return ((m_ThermalMemoryTag.m_sValue == Properties.Resources.ON) ? 1 : 0); } set { m_ThermalMemoryTag.m_sValue = value == 1 ? Properties.Resources.ON : Properties.Resources.OFF; } }
        /// <summary>
        /// "BI" reads as 0. Any other text, including empty, reads as 1. Writing 0 stores "BI", and
        /// any other number stores "DO".
        /// </summary>
        public int Mounting { get { return ((m_MountingTag.m_sValue == "BI") ? 0 : 1); } set { m_MountingTag.m_sValue = (value==0) ? "BI" : "DO"; } }
        public string StyleNum { get { return m_StyleNumTag.m_sValue; } set { m_StyleNumTag.m_sValue = value; } }

        /// <summary>
        /// FrameSize and FrameSizeStr are the numeric and text views of one tag, so writing either
        /// one changes what the other returns.
        /// </summary>
        public double FrameSize { get { return m_FrameSizeTag.m_dValue; } set { m_FrameSizeTag.m_dValue = value; } }
        public string FrameSizeStr { get { return m_FrameSizeTag.m_sValue; } set { m_FrameSizeTag.m_sValue = value; } }

        public double AltFrameSize
        {
            get { return m_AltFrameSizeTag.m_dValue; }
            set { m_AltFrameSizeTag.m_dValue = value; }
        }
        /// <summary>
        /// This reads and writes m_FrameSizeTag, the same tag as FrameSize, not a ground-specific
        /// tag.
        /// </summary>
        public double GroundSensorOrFrameSize { get { return m_FrameSizeTag.m_dValue; } set { m_FrameSizeTag.m_dValue = value; } }
        public double GroundTapOrPlugRating
        {
            get { return m_GroundSensorTag.m_dValue; }
            set { m_GroundSensorTag.m_dValue = value; }
        }
        public double AltGroundTapOrPlugRating { get { return m_AltGroundSensorTag.m_dValue; } set { m_AltGroundSensorTag.m_dValue = value; } }
        public double PlugRating
        {
            get { return m_PlugRatingTag.m_dValue; }
            set { m_PlugRatingTag.m_dValue = value; }
        }

        /// <summary>
        /// The tag stores "1" or "0", and the property exposes "X" or "". Only the exact text "X"
        /// writes "1". Anything else, including "x" or "", writes "0".
        /// </summary>
        public string Targets
        {
            get { return m_TargetsTag.m_sValue == "1" ? "X" : ""; }
            set
            {
                m_TargetsTag.m_sValue = value == "X" ? "1" : "0";
            }
        }

        public string ZoneIntLck
        {
            get { return m_ZoneIntlTag.m_sValue == "1" ? "X" : ""; }
            set
            {
                m_ZoneIntlTag.m_sValue = value == "X" ? "1" : "0";
            }
        }

        /// <summary>
        /// Blank text and one-character text both fall back to AS_TESTED. Longer text goes to
        /// Enum.Parse, which is case-sensitive here. A parse failure is swallowed, which also
        /// leaves AS_TESTED. The setter stores the member name, so it reads back unchanged.
        /// </summary>
        public SettingModeEnum m_SettingMode
        {
            get {
                SettingModeEnum Mode = SettingModeEnum.AS_TESTED;
                if (!mg.IsNullOrWhiteSpace(m_SettingModeTag.m_sValue) && m_SettingModeTag.m_sValue.Length>1)
                {
                    try {
                        Mode = (SettingModeEnum)Enum.Parse(typeof(SettingModeEnum), m_SettingModeTag.m_sValue); 
                    }
                    catch {; }
                }
                return Mode; 
            }
            set { m_SettingModeTag.m_sValue = value.ToString(); }
        }

        public string CurveFile { get { return m_CurveFileTag.m_sValue; } set { m_CurveFileTag.m_sValue = value; } }

        /// <summary>
        /// Blank or unparseable text reads as GENERIC. This differs from BreakerType, which does
        /// not catch parse errors.
        /// </summary>
        public SourceEnum BreakerSource
        {
            get
            {
                SourceEnum Source = SourceEnum.GENERIC;
                if (!mg.IsNullOrWhiteSpace(m_BreakerSrouceTag.m_sValue))
                {
                    try { Source = (SourceEnum)Enum.Parse(typeof(SourceEnum), m_BreakerSrouceTag.m_sValue); }
                    catch {; }
                }
                return Source;
            }
            set { m_BreakerSrouceTag.m_sValue = value.ToString(); }
        }

        public string I2tOptions { get { return m_I2tOptionsTag.m_sValue; } set { m_I2tOptionsTag.m_sValue = value; } }
        public string LtInTOptions { get { return m_LtInTOptionsTag.m_sValue; } set { m_LtInTOptionsTag.m_sValue = value; } }
        public string GndI2tOptions { get { return m_I2tGndOptionsTag.m_sValue; } set { m_I2tGndOptionsTag.m_sValue = value; } }

        /// <summary>
        /// The getter rounds to whole amps, so 1250.4 shows as "1250 A". The setter stores the
        /// value on g.Data.BreakerInfo and refreshes the screen, but unlike the tap setters it does
        /// not reload the curve.
        /// </summary>
        public string PlugRatingStr
        {
            get { return PlugRating.ToString("F0") + " A"; }
            set { g.Data.BreakerInfo.PlugRating = g.ParseWithUnit(value); g.Main.GetScreen().Refresh(); }
        }

        /// <summary>
        /// Appends a space and then Str, but only for non-null, non-empty text. Whitespace-only
        /// text is still appended.
        /// </summary>
        public static void AddToName(ref string Name, string Str)
        {
            if (Str != null && Str.Length > 0)
            {
                Name += " ";
                Name += Str;
            }
        }
        /// <summary>
        /// Returns identity and curves to the generic state. Ratings, flags and BreakerSource are
        /// not touched.
        /// </summary>
        public void Reset()
        {
            BreakerType = TypeEnum.GENERIC;
            Manufacturer = Properties.Resources.GenericBreaker;          
            Model = "";
            Family = "";
            CurveName = "";
            TripUnit = "";
            MinCurve.Clear();
            MaxCurve.Clear();
            MinGndCurve.Clear();
            MaxGndCurve.Clear();
            // The raw lists are cleared first, so the derived lists come out empty.
            // CreateDerivedCurves still reads BaseCurrent from the global elements to do this.
            CreateDerivedCurves();
            AllowDelayEntry = true;
            AllowPickupEntry = true;
            // An empty CurveFile makes a later UpdateCurveAfterRead with a SCRIPT source fall back
            // to GENERIC.
            CurveFile = "";
        }


        /// <summary>
        /// Converts a curve from its stored unit to the plot unit. The stored unit comes from
        /// IsCurveCurrent or IsGroundCurveCurrent, and the plot unit from IsPlotCurrent or
        /// IsGroundPlotCurrent. When the two match, Src itself is returned and not a copy, so
        /// changing the result changes Src. Otherwise a new list is built. For example, a phase
        /// curve stored in multiples with IsPlotCurrent true goes through ToCurrentCurve.
        /// </summary>
        public List<CurvePoint> ConvertCurve(List<CurvePoint> Src, bool bGround)
        {
            List<CurvePoint> Dest = null;

            if (bGround)
            {
                if (IsGroundCurveCurrent)
                {
                    if (IsGroundPlotCurrent)
                        Dest = Src; //no change
                    else
                        Dest = ToMultCurve(Src, bGround);
                }
                else
                {
                    if (IsGroundPlotCurrent)
                        Dest = ToCurrentCurve(Src, bGround);
                    else
                        Dest = Src;  //no change
                }
            }
            else
            {
                if (IsCurveCurrent)
                {
                    if (IsPlotCurrent)
                        Dest = Src; //no change
                    else
                        Dest = ToMultCurve(Src, bGround);
                }
                else
                {
                    if (IsPlotCurrent)
                        Dest = ToCurrentCurve(Src, bGround);
                    else
                        Dest = Src; //no change
                }
            }
            return Dest;
        }

        /// <summary>
        /// The getter shows FrameSize in whole amps. The setter writes FrameSize on
        /// g.Data.BreakerInfo, reloads the curve and refreshes the whole main view, not only the
        /// current screen.
        /// </summary>
        public string SensorOrFrameStr
        {
            get { return FrameSize.ToString("F0") + " A"; }

            set { g.Data.BreakerInfo.FrameSize = g.ParseWithUnit(value); CurveHelper.LoadCurve(); g.Main.Refresh(); }
        }

        public string AltSensorOrFrameStr
        {
            get { return AltFrameSize.ToString("F0") + " A"; }

            set { g.Data.BreakerInfo.AltFrameSize = g.ParseWithUnit(value); CurveHelper.LoadCurve(); g.Main.Refresh(); }
        }
        /// <summary>
        /// This reads and writes FrameSize, as GroundSensorOrFrameSize does. It refreshes the
        /// screen without reloading the curve.
        /// </summary>
        public string GroundSensorOrFrameStr
        {
            get { return FrameSize.ToString("F0") + " A"; }

            set { g.Data.BreakerInfo.FrameSize = g.ParseWithUnit(value); g.Main.GetScreen().Refresh(); }
        }

        /// <summary>
        /// Multiplies each X by the base current and keeps Y. With a base of 800, the point (1.5,
        /// 10) becomes (1200, 10). It always returns a new list.
        /// </summary>
        protected List<CurvePoint> ToCurrentCurve(List<CurvePoint> SrcCurve, bool bGround = false)
        {
            double factor = BaseCurrent(bGround);
            List<CurvePoint> current = new List<CurvePoint>();
            foreach (CurvePoint p in SrcCurve) current.Add(new CurvePoint(p.X * factor, p.Y));
            return current;
        }
        /// <summary>
        /// Divides each X by the base current. When the base is exactly 1, the element's pickup
        /// current is used instead. For example, with base 1, pickup 600 and X 1200, the new X is
        /// 2. It always returns a new list.
        /// </summary>
        protected List<CurvePoint> ToMultCurve(List<CurvePoint> SrcCurve, bool bGround = false)
        {
            double factor = BaseCurrent(bGround);
            if (factor == 1)
            {
                factor = bGround ? g.GroundElement.PickupCurrent : g.LongTimeElement.PickupCurrent;
            }
            List<CurvePoint> multiples = new List<CurvePoint>();
            foreach (CurvePoint p in SrcCurve) multiples.Add(new CurvePoint(p.X / factor, p.Y));
            return multiples;
        }


        /// <summary>
        /// The setter parses text such as "800 A", stores it on g.Data.BreakerInfo, reloads the
        /// curve for the new rating and refreshes the screen. The alt and ground versions below
        /// work the same way on their own tags.
        /// </summary>
        public string TapOrPlugStr
        {
            get
            {
                return TapOrPlugRating.ToString("F0") + " A";
            }

            set
            {
                g.Data.BreakerInfo.TapOrPlugRating = g.ParseWithUnit(value);
                CurveHelper.LoadCurve();
                g.Main.GetScreen().Refresh();
            }
        }
        public string AltTapOrPlugStr
        {
            get
            {
                return AltTapOrPlugRating.ToString("F0") + " A";
            }

            set
            {
                g.Data.BreakerInfo.AltTapOrPlugRating = g.ParseWithUnit(value);
                CurveHelper.LoadCurve();
                g.Main.GetScreen().Refresh();
            }
        }
        public string GroundTapOrPlugStr
        {
            get
            {
                return GroundTapOrPlugRating.ToString("F0") + " A";
            }

            set
            {
                g.Data.BreakerInfo.GroundTapOrPlugRating = g.ParseWithUnit(value);
                CurveHelper.LoadCurve();
                g.Main.GetScreen().Refresh();
            }
        }
        public string AltGroundTapOrPlugStr
        {
            get { return AltGroundTapOrPlugRating.ToString("F0") + " A"; }

            set { g.Data.BreakerInfo.AltGroundTapOrPlugRating = g.ParseWithUnit(value); CurveHelper.LoadCurve(); g.Main.GetScreen().Refresh(); }
        }

        public string SensorOrFrameLbl { get { return m_SensorOrFrameLblTag.m_sValue; } set { m_SensorOrFrameLblTag.m_sValue = value; } }
        public string GroundSensorOrFrameLbl { get { return m_GroundSensorOrFrameLblTag.m_sValue; } set { m_GroundSensorOrFrameLblTag.m_sValue = value; } }
        public string TapOrPlugLbl { get { return m_TapOrPlugLblTag.m_sValue; } set { m_TapOrPlugLblTag.m_sValue = value; } }
        /// <summary>
        /// Always built from the Ground and Sensor resources, whatever the ground label tags hold.
        /// </summary>
        public string GroundTapOrPlugLbl { get { return Properties.Resources.Ground +" "+ Properties.Resources.Sensor; } }

        public string Family { get { return m_FamilyTag.m_sValue; } set { m_FamilyTag.m_sValue = value;} }
        public string Model { get { return m_ModelTag.m_sValue; } set { m_ModelTag.m_sValue = value; } }

        /// <summary>
        /// Rebuilds the current-axis and multiple-axis forms for phase and ground. The form that
        /// matches the stored unit is the raw list itself. The other form is a converted copy, so
        /// it goes stale if the raw list is edited later without calling this again.
        /// </summary>
        public void CreateDerivedCurves()
        {
            if (IsCurveCurrent)
            {
                MinICurve = MinCurve;
                MaxICurve = MaxCurve;
                MinMultCurve = ToMultCurve(MinCurve);
                MaxMultCurve = ToMultCurve(MaxCurve);
            }
            else
            {
                MinMultCurve = MinCurve;
                MaxMultCurve = MaxCurve;
                MinICurve = ToCurrentCurve(MinCurve);
                MaxICurve = ToCurrentCurve(MaxCurve);
            }

            if (IsGroundCurveCurrent)
            {
                MinIGndCurve = MinGndCurve;
                MaxIGndCurve = MaxGndCurve;
                MinMultGndCurve = ToMultCurve(MinGndCurve, true);
                MaxMultGndCurve = ToMultCurve(MaxGndCurve, true);
            }
            else
            {
                MinMultGndCurve = MinGndCurve;
                MaxMultGndCurve = MaxGndCurve;
                MinIGndCurve = ToCurrentCurve(MinGndCurve, true);
                MaxIGndCurve = ToCurrentCurve(MaxGndCurve, true);
            }
        }

        /// <summary>
        /// Chooses the current-axis or multiple-axis form from the plot flag. CreateDerivedCurves
        /// must already have run, or this returns the empty or stale lists.
        /// </summary>
        public List<CurvePoint> GetMinPlotCurve(bool bGround)
        {
            if (bGround)
            {
                return IsGroundPlotCurrent ? MinIGndCurve : MinMultGndCurve;
            }
            else
            {
                return IsPlotCurrent ? MinICurve : MinMultCurve;
            }
        }
        public List<CurvePoint> GetMaxPlotCurve(bool bGround)
        {
            if (bGround)
            {
                return IsGroundPlotCurrent ? MaxIGndCurve : MaxMultGndCurve;
            }
            else
            {
                return IsPlotCurrent ? MaxICurve : MaxMultCurve;
            }
        }

        /// <summary>
        /// A generic breaker gets Hidden, which keeps the layout space, rather than Collapsed. The
        /// setter ignores its value so the property can be bound two-way.
        /// </summary>
        public Visibility NotGeneric
        {
            get
            {
                return BreakerType == TypeEnum.GENERIC ? Visibility.Hidden : Visibility.Visible;
            }
            set { }

        }

        /// <summary>
        /// A blank tag reads as GENERIC. Non-blank text goes through Enum.Parse without a catch, so
        /// text that does not name a member throws here rather than falling back.
        /// </summary>
        public TypeEnum BreakerType { 
            get { 
                TypeEnum Type = TypeEnum.GENERIC;
                if(!String.IsNullOrWhiteSpace(m_BreakerTypeEnumTag.m_sValue))
                {
                    Type = (TypeEnum) Enum.Parse(typeof(TypeEnum), m_BreakerTypeEnumTag.m_sValue);
                }
                return Type;
            } 
            set {
                m_BreakerTypeEnumTag.m_sValue = value.ToString();} 
        }

        public string m_Script { get { return m_ScriptTag.m_sValue; } set { m_ScriptTag.m_sValue = value; } }

        /// <summary>
        /// The ground element supplies the base current for ground curves, and the long-time
        /// element for phase curves. Both come from globals, so the result follows their current
        /// settings.
        /// </summary>
        public double BaseCurrent(bool bGround = false)
        {
            return bGround ? g.GroundElement.BaseI : g.LongTimeElement.BaseI;
        }

        /// <summary>
        /// Indexes BreakerTypeStrings by the enum's numeric value. The setter ignores its value.
        /// </summary>
        public string BreakerTypeStr { get { return BreakerTypeStrings[(int)BreakerType]; } set { } }
        /// <summary>
        /// Air frame and generic both give "Circuit Breaker". Only molded case adds " MC".
        /// </summary>
        public string BreakerTypeFilter
        {
            get
            {
                string Type = "Circuit Breaker";
                if (BreakerType == TypeEnum.MOLDED_CASE)
                {
                    Type += " MC";
                }
                return Type;
            }
            set  { }
        }

        /// <summary>
        /// MemberwiseClone is shallow. Every tag except the manufacturer tag, and every curve list,
        /// is shared with the original, so writing through the clone's other properties changes the
        /// original too. Only the manufacturer gets a fresh TagMapRecord and a distinct string
        /// copy.
        /// </summary>
        public BreakerInfoClass Clone()
        {
            BreakerInfoClass Info = (BreakerInfoClass)MemberwiseClone();
            Info.m_ManufactTag = new TagMapRecord("Manufacturer", "CbMan", "Manuf", g.m_TagMap);
            Info.Manufacturer = String.Copy(Manufacturer);
            return Info;
        }
        

        /// <summary>
        /// Gets the default tolerances as the percentage difference between the first point of the
        /// min and max curves and the long-time pickup factor. With pickup 1.0, min X 0.9 and max X
        /// 1.1, the results are -10 and +10. The curves must hold at least one point, or the
        /// indexer throws. The form used, amps or multiples, follows IsPickupInAmps.
        /// </summary>
        internal void GetDefaultMinMaxTol(out double MinTol, out double MaxTol)
        {
            double Pickup = g.LongTimeElement.dPickupFactor;
            double Min;
            double Max;
            if (IsPickupInAmps)
            {
                Min = MinICurve[0].X;
                Max = MaxICurve[0].X;                
            }
            else
            {
                Min = MinMultCurve[0].X;
                Max = MaxMultCurve[0].X;                
            }
            MinTol = ((Min - Pickup) / Pickup) * 100;
            MaxTol = ((Max - Pickup) / Pickup) * 100;
        }
        /// <summary>
        /// Leaves each raw curve with a single (0, 0) point rather than empty, so code that reads
        /// the first point still finds one. Derived lists that alias the raw lists see this at
        /// once. Converted copies change only when CreateDerivedCurves runs.
        /// </summary>
        public void ClearCurves()
        {
            MinCurve.Clear();
            MinCurve.Add(new CurvePoint(0, 0));
            MaxCurve.Clear();
            MaxCurve.Add(new CurvePoint(0, 0));
            MinGndCurve.Clear();
            MinGndCurve.Add(new CurvePoint(0, 0));
            MaxGndCurve.Clear();
            MaxGndCurve.Add(new CurvePoint(0, 0));
        }


        /// <summary>
        /// Lists the six fields that CompareCurveIdentifiers checks, one per line with CRLF
        /// endings.
        /// </summary>
        public string GetCurveIdentifiers()
        {
            string strText = "";
            strText += "Type: " + BreakerTypeStr + "\r\n";
            strText += "Manufacturer: " + Manufacturer + "\r\n";
            strText += "Family: " + Family + "\r\n";
            strText += "Model: " + Model + "\r\n";
            strText += "Trip Unit: " + TripUnit + "\r\n";
            strText += "Curve Name: " + CurveName + "\r\n";
            return strText;
        }
        /// <summary>
        /// True only when all six identifiers match by ordinary case-sensitive string equality. The
        /// &amp;= form evaluates every comparison, not stopping at the first mismatch.
        /// </summary>
        public bool CompareCurveIdentifiers(BreakerInfoClass Src)
        {
            bool Ans = true;
            Ans &= BreakerTypeStr == Src.BreakerTypeStr;
            Ans &= Manufacturer == Src.Manufacturer;
            Ans &= Family == Src.Family;
            Ans &= Model == Src.Model;
            Ans &= TripUnit == Src.TripUnit;
            Ans &= CurveName == Src.CurveName;
            return Ans;
        }

        /// <summary>
        /// Fills each of the three layout tags with its default only when the tag is null or
        /// whitespace. Text that has been customised is left alone.
        /// </summary>
        internal void CheckForDefaultNameplateDef()
        {
            if(mg.IsNullOrWhiteSpace(m_NameplateDefTag.m_sValue))
            {
                m_NameplateDefTag.m_sValue = c_DefaultNameplateDef;
            }
            if (mg.IsNullOrWhiteSpace(m_InspectionDefTag.m_sValue))
            {
                m_InspectionDefTag.m_sValue = c_DefaultInspectionDef;
            }
            if (mg.IsNullOrWhiteSpace(m_HeaderDefTag.m_sValue))
            {
                m_HeaderDefTag.m_sValue = c_DefaultHeaderDef;
            }
        }

        /// <summary>
        /// Fills the script tag with c_DefaultScript only when it is blank, so an edited script is
        /// kept.
        /// </summary>
        internal void CheckForDefaultScriptDef()
        {
            if (mg.IsNullOrWhiteSpace(m_Script))
            {
                m_Script = c_DefaultScript;
            }
        }

        /// <summary>
        /// Unlike the two Check methods, this overwrites all three layouts and the script with no
        /// condition, discarding any customised text.
        /// </summary>
        public void SetNameplateToDefault()
        {
            m_NameplateDefTag.m_sValue = c_DefaultNameplateDef;
            m_InspectionDefTag.m_sValue = c_DefaultInspectionDef;
            m_HeaderDefTag.m_sValue = c_DefaultHeaderDef;
            m_Script = c_DefaultScript;
        }
    }
}
