/*
 * Shows the breaker's header, nameplate and inspection forms, bound to g.Data.BreakerInfo. The tag
 * map is handed to DynamicXamlControl before the XAML is loaded. Each Refresh rebinds the screen,
 * runs the form script to fill the picker lists, and redraws the three forms. The Edit button
 * offers five choices: edit one of three table definitions, edit the form script in a temporary
 * file, or restore the defaults. Every choice except the script edit ends in a Refresh.
 * FormScriptTags is the object the script uses to write its values into tags.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelneRix;

namespace Spi4000App {
    public partial class NameplateControl : BaseScreen {
        public NameplateControl () {
            // This runs before InitializeComponent, so the tag map is already set when the XAML
            // creates its controls.
            DynamicXamlControl.SetTagMap (g.m_TagMap);
            InitializeComponent ();
            Refresh ();
        }
        public override void Refresh()
        {
            // Update the field values
            this.DataContext = null;
            // Clearing DataContext first forces the bindings to re-read BreakerInfo, even when it
            // is the same object.
            this.DataContext = g.Data.BreakerInfo;
            // The script runs before the child forms refresh, so their pickers find the lists it
            // has just set.
            RunFormScript();
            Header.Refresh();
            Nameplate.Refresh();
            Inspection.Refresh();
            // The report shows the inspection form on its own, after the settings, and prints no
            // Edit button.
            Inspection.Visibility = g.InReport ? Visibility.Collapsed : Visibility.Visible;
            EditButton.Visibility = mg.m_bPrintingReport ? Visibility.Collapsed : Visibility.Visible;
        }
        /// <summary>
        /// Runs the form script's CustomHeaderOnChange, which sets the lists that the forms'
        /// pickers read through GetVar (ConditionList, CleanLubeList). A blank script is first
        /// given the default one. Where the script host is missing, or the script fails, the lists
        /// stay as they were.
        /// </summary>
        private void RunFormScript () {
            // The default is filled in before m_Script is read, so a blank script still produces
            // the lists.
            g.Data.BreakerInfo.CheckForDefaultScriptDef ();
            try {
                dynamic script = CurveHelper.GetScriptObject ();
                // The script reaches FormScriptTags under the name "tm". Its SetVar calls are how
                // the lists land in tags.
                script.AddObject ("tm", new FormScriptTags (), false);
                script.AddCode (g.Data.BreakerInfo.m_Script);
                script.Run ("CustomHeaderOnChange");
            } catch { }
        }
        private void ToggleCheckBox (object sender, MouseButtonEventArgs e) {
            // Toggles the text between nothing and capital X
            var item = (TextBox)sender;
            // Only the exact text "X" is cleared. Anything else, such as "" or "x", becomes "X".
            if (item.Text == "X")
                item.Text = "";
            else
                item.Text = "X";
        }
        private void OnEdit_Click (object sender, RoutedEventArgs e) {
            var picker = new Picker (new List<string>() {
                Properties.Resources.EditHeader, Properties.Resources.EditNameplate, Properties.Resources.EditInspection, Properties.Resources.EditScript,Properties.Resources.RestoreFactory
            },200);
            // Only a confirmed pick acts. A cancelled picker leaves everything unchanged.
            if (picker.ShowDialog () == true) {
                PdbTableEditor tableEditor = null;
                // Each of the three table choices pairs a table name with a default definition:
                // pipe-separated lines that PdbTableEditor takes.
                if (picker.RetValStr == Properties.Resources.EditHeader)
                    tableEditor = new PdbTableEditor (g.m_TagMap, "Header__TableDef",
@"Spacing:4
No|1|LABEL||||||Substation:
No|5.5|TEXT|Substation|||||
No|1|LABEL||||||Position:
No|4|TEXT|Position|||||
YES|1|LABEL||||||Location:
No|5.5|TEXT|Location|||||
No|2.5|BLANK||||||
No|1|LABEL||||||Date:
No|1.5|TEXT|DateString|||||
YES|1|LABEL||||||Equipment:
No|5.5|TEXT|Equipment|||||
No|2.5|BLANK||||||
No|1|LABEL||||||Tested By:
No|1.5|TEXT|TestedBy|||||
YES|1|LABEL||||||Asset ID:
No|3|TEXT|AssetId|||||
No|1.5|LABEL||||||Ambient Temp:
No|.7|TEXT|AmbientTemp|||||
No|.3|PICKER|CorF|0,0,0,1||BLUE||°C,°F
No|1.5|LABEL||||||Humidity:
No|1|TEXT|Humidity|||||
NO|1|LABEL||||||Job #:
No|1.5|TEXT|JobNum|||||
YES|1|DIVIDER|||MAROON|||
");
                if (picker.RetValStr == Properties.Resources.EditNameplate)
                    tableEditor = new PdbTableEditor (g.m_TagMap, "NamePlate__TableDef",
@"Spacing:6
No|1|LABEL||||||Manufacturer:
No|1.7|TEXT|CbMan|||||
No|1|LABEL||||||SerialNo:
No|1.7|TEXT|SerialNumber|||||
No|1|LABEL||||||Frame Size:
No|1|TEXT|FrameSize|||||
YES|1|LABEL||||||Breaker Type:
No|1.7|TEXT|BreakerType|||||
No|1|LABEL||||||Sensor Taps:
No|1.7|TEXT|SensorTaps|||||
No|1|LABEL||||||Mounting:
No|1.|PICKER|Mounting|0,0,0,1||||BI,DO
YES|1|LABEL||||||Fuse Cat No:
No|1.7|TEXT|FuseCatNumber|||||
NO|1|LABEL||||||Cubicle Code:
No|1.7|TEXT|CubicleCode|||||
No|1|LABEL||||||Thermal Memory:
No|1.|PICKER|Thermal|0,0,0,1||||On,Off
YES|1|LABEL||||||Trip Unit Type:
No|1.7|TEXT|CbTripUnit|||||
NO|1|LABEL||||||Catalog No:
No|1.7|TEXT|CatalogNumber|||||
No|1|LABEL||||||Zone INTLK:
No|1.|CHECKBOX|ZoneIntlk|||||
YES|1|LABEL||||||Style No:
No|4.4|TEXT|StyleNo|||||
No|1|LABEL||||||Targets:
No|1.|CHECKBOX|Targets|||||
YES|2|DIVIDER|||MAROON|||
");
                // Its CONDITION and CLEAN/LUBE pickers take their choices from
                // GetVar(ConditionList) and GetVar(CleanLubeList). These are the lists that
                // RunFormScript's script sets.
                if (picker.RetValStr == Properties.Resources.EditInspection)
                    tableEditor = new PdbTableEditor (g.m_TagMap, "Inspection__TableDef",
@"No|2.2|LABEL||1,1,1,1|GRAY20||CENTER|Description
No|1|LABEL||1,1,1,1|GRAY20||CENTER|INSPECTED
No|1|LABEL||1,1,1,1|GRAY20||CENTER|CONDITION
No|1|LABEL||1,1,1,1|GRAY20||CENTER|CLEAN/LUBE
No|.3|BLANK||1,1,1,1|GRAY20||CENTER|
No|2.2|LABEL||1,1,1,1|GRAY20||CENTER|Description
No|1|LABEL||1,1,1,1|GRAY20||CENTER|INSPECTED
No|1|LABEL||1,1,1,1|GRAY20||CENTER|CONDITION
No|1|LABEL||1,1,1,1|GRAY20||CENTER|CLEAN/LUBE
YES|2.2|LABEL||1,1,1,1|GRAY20||LEFT|CUBICLE AND RACKING DEVICES
No|1|CHECKBOX|CubicleRackDevInspected|1,1,1,1|||CENTER|
No|1|PICKER|CubicleRackDevCondition|1,1,1,1|||CENTER|GetVar(ConditionList) 
No|1|PICKER|CubicleRackDevCleanLube|1,1,1,1|||CENTER|GetVar(CleanLubeList) 
No|.3|BLANK||1,1,1,1|||CENTER|
NO|2.2|LABEL||1,1,1,1|GRAY20||LEFT|ARC CHUTES
No|1|CHECKBOX|ArcChutesInspected|1,1,1,1|||CENTER|
No|1|PICKER|ArcChutesCondition|1,1,1,1|||CENTER|GetVar(ConditionList) 
No|1|PICKER|ArcChutesCleanLube|1,1,1,1|||CENTER|GetVar(CleanLubeList) 
YES|2.2|LABEL||1,1,1,1|GRAY20||LEFT|CONTACT FINGERS
No|1|CHECKBOX|ContactFingersInspected|1,1,1,1|||CENTER|
No|1|PICKER|ContactFingersCondition|1,1,1,1|||CENTER|GetVar(ConditionList) 
No|1|PICKER|ContactFingersCleanLube|1,1,1,1|||CENTER|GetVar(CleanLubeList) 
No|.3|BLANK||1,1,1,1|||CENTER|
NO|2.2|LABEL||1,1,1,1|GRAY20||LEFT|AUXILARY DEVICES
No|1|CHECKBOX|AuxDevicesInspected|1,1,1,1|||CENTER|
No|1|PICKER|AuxillaryDevicesCondition|1,1,1,1|||CENTER|GetVar(ConditionList) 
No|1|PICKER|AuxillaryDevicesCleanLube|1,1,1,1|||CENTER|GetVar(CleanLubeList) 
YES|2.2|LABEL||1,1,1,1|GRAY20||LEFT|LOADING AND ARCING CONTACTS
No|1|CHECKBOX|LoadArcingContactsInspected|1,1,1,1|||CENTER|
No|1|PICKER|LoadingArcingContactsCondition|1,1,1,1|||CENTER|GetVar(ConditionList) 
No|1|PICKER|LoadingArcingContactsCleanLube|1,1,1,1|||CENTER|GetVar(CleanLubeList) 
No|.3|BLANK||1,1,1,1|||CENTER|
NO|2.2|LABEL||1,1,1,1|GRAY20||LEFT|GROUND CONDITION
No|1|CHECKBOX|GroundConnectionInspected|1,1,1,1|||CENTER|
No|1|PICKER|GroundConnectionCondition|1,1,1,1|||CENTER|GetVar(ConditionList) 
No|1|PICKER|GroundConnectionCleanLube|1,1,1,1|||CENTER|GetVar(CleanLubeList) 
YES|2.2|LABEL||1,1,1,1|GRAY20||LEFT|OVERCURRENT DEV. BATTERY
No|1|CHECKBOX|OvercurrentDevBatteryInspected|1,1,1,1|||CENTER|
No|1|PICKER|OvercurrentDevBatteryCondition|1,1,1,1|||CENTER|GetVar(ConditionList) 
No|1|PICKER|OvercurrentDevBatteryCleanLube|1,1,1,1|||CENTER|GetVar(CleanLubeList) 
No|.3|BLANK||1,1,1,1|||CENTER|
NO|2.2|LABEL||1,1,0,1|GRAY20||RIGHT|LOAD CONDUCTOR NO:
No|.7|TEXT|LoadConductorNumber|0,1,1,1|GRAY20||LEFT|
NO|.7|LABEL||1,1,0,1|GRAY20||RIGHT|SIZE:
No|.8|TEXT|LoadConductorSize|0,1,1,1|GRAY20||LEFT|
No|.8|PICKER|Metal|1,1,1,1|GRAY20||CENTER|CU,AL
YES|1|DIVIDER|||MAROON|||
");
                if (picker.RetValStr == Properties.Resources.EditScript) {
                    // The script goes through a file because XamlEditor edits a file by name.
                    var fileName = App.AppDataPath + @"\script.tmp";
                    try {
                        // If the write, the edit or the read back throws, the catch swallows it
                        // and m_Script keeps its old text. A failure after the read back leaves
                        // the new text in place.
                        File.WriteAllText (fileName, g.Data.BreakerInfo.m_Script);
                        var editor = new XamlEditor (fileName);
                        editor.ShowDialog ();
                        // Whatever the file holds when the editor closes becomes the script,
                        // whether or not it was changed.
                        g.Data.BreakerInfo.m_Script = File.ReadAllText (fileName);
                        g.SetToPowerDB ();
                    } catch { }
                }                if (picker.RetValStr == Properties.Resources.RestoreFactory) {
                    // The defaults are applied and then shown at once. tableEditor stays null
                    // here, so the block below is skipped.
                    g.Data.BreakerInfo.SetNameplateToDefault();
                    Refresh();
                }
                // Only the three table choices reach this point. The screen refreshes after the
                // modal editor closes, so changed definitions show.
                if (tableEditor != null) {
                    tableEditor.ShowDialog ();
                    Refresh ();
                }
            }
        }
    }

    /// <summary>
    /// The form script's "tm": SetVar keeps a value in a tag of that name, where the forms read it.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible (true)]
    public class FormScriptTags {
        /// <summary>
        /// Finds the tag with this name and sets its value. If none exists, it builds a new
        /// TagMapRecord with the name and g.m_TagMap and sets the value on that. A repeated call
        /// with the same name overwrites the earlier value when the tag is found.
        /// </summary>
        public void SetVar (string name, string value) {
            (g.m_TagMap.FindTag (name) ?? new TagMapRecord (name, g.m_TagMap)).m_sValue = value;
        }
    }
}
