/*
 * Partial Blazor page code that holds the injected script model and JS runtime, the rich text
 * editor toolbar layout, export settings, and a reference copy of database fields. It also carries
 * the rules for renaming database field variables, and small per-row handler classes that tie
 * markup events to model objects. Simple setters write straight into the selected panel, branch,
 * export model or row object. Row actions go back to page methods, keyed by the row's index. A
 * database field rename is written live into PSBM.db_fields as the user types. On blur it is
 * checked against originaldbfs, then either reverted with a browser alert or accepted into
 * originaldbfs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HtmlAgilityPack;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using Syncfusion.Blazor.RichTextEditor;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using PhoneScriptBuilder;
using PhoneScriptBuilder.DataModel;
using PhoneScriptBuilder.DataModel.samplescriptmodel;


namespace PhoneScriptBuilder.Pages{
    public partial class Index : ComponentBase
    {
        /// <summary>
        /// Used to show named browser alerts during validation; the returned tasks are not awaited,
        /// so validation carries on while the alert is raised.
        /// </summary>
        [Inject] private IJSRuntime JS { get; set; }
        /// <summary>
        /// Shared script model (db_fields, script_panels, script_title) that the setters and
        /// validation read and modify in place.
        /// </summary>
        [Inject] private PhoneScriptBuilderM PSBM { get; set; }
        /// <summary>
        /// Toolbar items in display order: strings name built-in editor tools and "|" adds a
        /// separator. The ToolsCollection entry adds a custom button whose template selector is
        /// "#custom".
        /// </summary>
        private object[] Tools = new object[]
        {
        "Bold", "Italic", "Underline", "StrikeThrough", "FontName", "FontSize", "FontColor", "BackgroundColor", "LowerCase", "UpperCase",
        "SuperScript", "SubScript", "|", "Formats", "Alignments", "OrderedList", "UnorderedList", "Outdent", "Indent", "|", "CreateTable",
        "CreateLink", "Image", new ToolsCollection() { tooltipText = "Insert MergeField", template = "#custom" }, "|", "ClearFormat", "SourceCode", "|", "Undo", "Redo"
        };
        public List<call_results> EndCallResults = new List<call_results>();
        /// <summary>
        /// Filled field by field by the SetExport* setters below.
        /// </summary>
        public PhoneScriptBuilder.DataModel.ExportScriptM ExpM { get; set; } = new ExportScriptM();
        private List<merge_fields> originalmfs = new List<merge_fields>();
        /// <summary>
        /// Holds the last accepted abbreviation for each database field index;
        /// DBF_ValidateDuplicates compares edits against it and updates it only when a rename
        /// passes every check.
        /// </summary>
        private List<database_fields> originaldbfs = new List<database_fields>();
        /// <summary>
        /// Shape of the custom toolbar entry in Tools; the lower-case property names are kept as
        /// they stand.
        /// </summary>
        public class ToolsCollection
        {
            public string tooltipText { get; set; }
            public string template { get; set; }
        }


        #region DBFTab Methods
        /// <summary>
        /// Runs on blur of a database field name and does nothing when the live abbreviation still
        /// equals the accepted one (x1). Each rejected case restores x1 into the live
        /// PSBM.db_fields entry, raises one alert and stops at the first failing check. Only a
        /// rename that passes all checks is copied into originaldbfs.
        /// </summary>
        private void DBF_ValidateDuplicates(database_fields dbf)
        {
            string x1 = (from a in originaldbfs where a.db_field_index == dbf.db_field_index select a.db_field_abbreviation).FirstOrDefault();
            if (x1 != dbf.db_field_abbreviation)
            {
                // A blank or whitespace-only name is refused; for example, clearing "AGE" puts
                // "AGE" back and shows the blank-name alert.
                if (string.IsNullOrWhiteSpace(dbf.db_field_abbreviation))
                {
                    database_fields a = (from x in PSBM.db_fields where x.db_field_index == dbf.db_field_index select x).FirstOrDefault();
                    a.db_field_abbreviation = x1;
                    JS.InvokeAsync<object>("Variablecantbeblank");
                }
                else
                {
                    // The new name may not equal another field's abbreviation; the comparison is
                    // exact and case-sensitive, so "Age" and "age" count as different.
                    foreach (database_fields x in (from a in PSBM.db_fields where a.db_field_index != dbf.db_field_index select a).ToList())
                        if (x.db_field_abbreviation == dbf.db_field_abbreviation)
                        {
                            database_fields a = (from x4 in PSBM.db_fields where x4.db_field_index == dbf.db_field_index select x4).FirstOrDefault();
                            a.db_field_abbreviation = x1;
                            JS.InvokeAsync<object>("NoDuplicatesAllowedAlert");
                            return;
                        }
                    // Panel variable names share the same namespace as database field names, so a
                    // clash with any panel's panel_variable_name is also refused.
                    if ((from a in PSBM.script_panels select a).Any())
                    {
                        if ((from a in PSBM.script_panels select a.panel_variable_name).ToList().Contains(dbf.db_field_abbreviation))
                        {
                            database_fields a = (from x in PSBM.db_fields where x.db_field_index == dbf.db_field_index select x).FirstOrDefault();
                            a.db_field_abbreviation = x1;
                            JS.InvokeAsync<object>("NoDuplicatesAllowedAlert");
                            return;
                        }
                    }
                    // The old name x1, not the new one, is searched in every branching condition,
                    // both top-level and inside sub-groups. A rename is blocked while any branch
                    // still refers to the field, and the alert is given the panel index and
                    // navigation text so the user can find it.
                    if ((from a in PSBM.script_panels select a).Any())
                    {
                        foreach (scriptpanel sp in PSBM.script_panels)
                            foreach (panel_navigation b in sp.panel_navigations)
                                foreach (navigation_branch c in b.navigation_branches)
                                {
                                    foreach (branching_condition d in c.branch_conditions.branching_conditions)
                                        if (d.variable_name == x1)
                                        {
                                            database_fields x = (from a in PSBM.db_fields where a.db_field_index == dbf.db_field_index select a).FirstOrDefault();
                                            x.db_field_abbreviation = x1;
                                            JS.InvokeAsync<object>("CantchangevariableAlert", sp.panel_index.ToString(), b.navigation_text);
                                            return;
                                        }
                                    foreach (condition_group g in c.branch_conditions.sub_groups)
                                        foreach (branching_condition h in g.branching_conditions)
                                            if (h.variable_name == x1)
                                            {
                                                database_fields x = (from a in PSBM.db_fields where a.db_field_index == dbf.db_field_index select a).FirstOrDefault();
                                                x.db_field_abbreviation = x1;
                                                JS.InvokeAsync<object>("CantchangevariableAlert", sp.panel_index.ToString(), b.navigation_text);
                                                return;
                                            }
                                }
                    }
                    (from a in originaldbfs where a.db_field_index == dbf.db_field_index select a).FirstOrDefault().db_field_abbreviation = dbf.db_field_abbreviation;
                }
            }
        }
        /// <summary>
        /// Called on each key release while a field name is typed. Space shows an alert, and every
        /// space is then removed from the live value whatever key was pressed, so pasted spaces go
        /// too: "first name" becomes "firstname".
        /// </summary>
        private void DBF_VariableName_KeyUp(KeyboardEventArgs args, database_fields dbf)
        {
            if (args.Code == "Space")
            {
                JS.InvokeAsync<object>("NoSpacesAllowedAlert");
            }
            database_fields x = (from a in PSBM.db_fields where a.db_field_index == dbf.db_field_index select a).FirstOrDefault();
            x.db_field_abbreviation = x.db_field_abbreviation.Replace(" ", "");
        }
        #endregion

        #region ImportScriptTab Methods
        /// <summary>
        /// Binding setter for the script title on the model.
        /// </summary>
        private void SetScriptTitle(string __value) {
                PSBM.script_title = __value;
        }

        #endregion

        #region ScriptPanelTab Methods
        /// <summary>
        /// Binding setters that write into SelectedScriptPanel; a panel must be selected before
        /// these run or they throw.
        /// </summary>
        private void SetPanelTitle(string __value) {
                                SelectedScriptPanel.panel_title = __value;
        }

        private void SetPanelHtml(string __value) {
                                        SelectedScriptPanel.panel_html = __value;
        }

        /// <summary>
        /// Renders the editor's toolbar settings child with Items set to Tools. The sequence
        /// numbers 343 and 344 must stay fixed so Blazor's render-tree diffing can match the frames
        /// across renders.
        /// </summary>
        private void BuildToolbarSettings(RenderTreeBuilder __builder2) {
            __builder2.OpenComponent<RichTextEditorToolbarSettings>(343);
            __builder2.AddAttribute(344, "Items", Tools);
            __builder2.CloseComponent();
        }

        /// <summary>
        /// Stores the editor component reference; the cast throws if the component is not an
        /// SfRichTextEditor.
        /// </summary>
        private void SetRteReference(object __value) {
            RteObj = (SfRichTextEditor)__value;
        }

        private void SetPanelDataCollection(bool __value) {
            SelectedScriptPanel.panel_data_collection = __value;
        }

        private void SetPanelFieldType(string __value) {
                                    SelectedScriptPanel.panel_field_type = __value;
        }

        private void SetPanelVariableName(string __value) {
            SelectedScriptPanel.panel_variable_name = __value;
        }

        private void SetPanelDataRequired(bool __value) {
                                SelectedScriptPanel.panel_data_required = __value;
        }

        private void SetPanelDataChoices(string __value) {
                                        SelectedScriptPanel.panel_data_choices = __value;
        }
        #endregion

        #region Branching, SampleScript, Export and DBF Setters
        /// <summary>
        /// Writes the condition type of the branch currently held in SelectedBranch.
        /// </summary>
        private void SetBranchConditionType(string __value) {
            SelectedBranch.branch_conditions.condition_type = __value;
        }

        private void SetCurrentAnswer(string __value) {
            SS.CurrentAnswer = __value;
        }

        /// <summary>
        /// Setters for the export options kept in ExpM.
        /// </summary>
        private void SetExportFormat(string __value) {
            ExpM.Format = __value;
        }

        private void SetExportDatabaseName(string __value) {
            ExpM.DatabaseName = __value;
        }

        private void SetExportDatabaseSchema(string __value) {
            ExpM.DatabaseSchema = __value;
        }

        private void SetExportDatabaseScriptName(string __value) {
            ExpM.DatabaseScriptName = __value;
        }

        /// <summary>
        /// Writes the choices text of the field currently held in SelectedDBF.
        /// </summary>
        private void SetSelectedDBFChoices(string __value) {
            SelectedDBF.db_field_choices = __value;
        }
        #endregion

        #region ScriptPanels

        /// <summary>
        /// Bundles one panel row with the page so the row's edit and delete buttons call page
        /// methods with that panel's panel_index.
        /// </summary>
        private class PanelRowHandlers
        {
            public scriptpanel SP;
            public Index Page;


            internal void EditPanel() {
                                            Page.OpenEditPanel(SP.panel_index);
            }


            internal void DeletePanel() {
                                            Page.DeletePanel(SP.panel_index);
            }
        }
        #endregion

        #region CallResultsTab
        /// <summary>
        /// Per-row binding for a call result: field setters write straight into the row object, and
        /// delete goes through the page by call_result_index.
        /// </summary>
        private class CallResultRowHandlers
        {
            public call_results CR;
            public Index Page;


            internal void SetAbbreviation(string __value) {
                                            CR.abbreviation = __value;
            }

            internal void SetDescription(string __value) {
                                            CR.description = __value;
            }

            internal void SetAlwaysSelectable(bool __value) {
                                            CR.always_selectable = __value;
            }


            internal void Delete() {
                                        Page.DeleteCallResult(CR.call_result_index);
            }
        }
        #endregion

        #region MFTab
        /// <summary>
        /// Per-row binding for a merge field: text edits go to the row object, and delete goes
        /// through the page by merge_fields_index.
        /// </summary>
        private class MergeFieldRowHandlers
        {
            public merge_fields MF;
            public Index Page;


            internal void SetAbbreviation(string __value) {
                                            MF.abbreviation = __value;
            }

            internal void SetDescription(string __value) {
                                            MF.description = __value;
            }


            internal void Delete() {
                                        Page.DeleteMergeField(MF.merge_fields_index);
            }
        }

        /// <summary>
        /// Inserts the row's merge field into the editor by passing its abbreviation to the page.
        /// </summary>
        private class MergeFieldInsertHandler
        {
            public merge_fields mf;
            public Index Page;


            internal void Insert() {
                                        Page.InsertMergeField(mf.abbreviation);
            }
        }
        #endregion

        #region Row Handlers
        /// <summary>
        /// Per-row binding for a panel navigation. Action setters pass the fixed action strings
        /// "End Call", "Skip" and "Branching", and the submenu methods return the page's Task so
        /// the caller can await the move.
        /// </summary>
        private class NavigationRowHandlers
    {
        public panel_navigation PN;
        public Index Page;


            internal void SetNavigationText(string __value) {
                                        PN.navigation_text = __value;
            }


            internal Task ShowActionSubmenu() {
                    return Page.MoveActionSubmenu(PN.navigation_index);
                }


            internal void SetEndCallAction() {
                    Page.SetNavAction(PN.navigation_index, "End Call");
                }


            internal void SetSkipAction() {
                    Page.SetNavAction(PN.navigation_index, "Skip");
                }


            internal void SetBranchingAction() {
                    Page.SetNavAction(PN.navigation_index, "Branching");
                }


            internal Task ShowCallResultsSubmenu() {
                    return Page.MoveCallResultsSubmenu(PN.navigation_index);
                }


            internal Task ShowPanelSelectionSubmenu() {
                    return Page.MovePanelSelectionSubmenu(PN.navigation_index);
                }


            internal void OpenBranching() {
                    Page.OpenBranchingModal(PN.navigation_index);
                }


            internal void Delete() {
                    Page.DeleteNavigation(PN.navigation_index);
                }
    }

        /// <summary>
        /// Toggles result_selected on one call result item of a navigation; it needs no page
        /// reference because it changes only that item.
        /// </summary>
        private class NavigationCallResultHandler
    {
        public call_result_items cri;


            internal void SetSelected(bool __value) {
                    cri.result_selected = __value;
                }
    }

        /// <summary>
        /// Reaches the page through its parent navigation handler and passes both the navigation
        /// index and the chosen target panel's index.
        /// </summary>
        private class NavigationSkipHandler
    {
        public panel_navigation_details pnd;
        public NavigationRowHandlers Navigation;


            internal void SetSkip() {
                    Navigation.Page.SetNavSkip(Navigation.PN.navigation_index, pnd.panel_index);
                }
    }

        /// <summary>
        /// Same pattern as NavigationRowHandlers, but every call is keyed by the branch's
        /// condition_index and goes to the condition-level page methods.
        /// </summary>
        private class BranchRowHandlers
    {
        public navigation_branch NB;
        public Index Page;


            internal void OpenConditions() {
                    Page.OpenConditionsModal(NB.condition_index);
                }


            internal Task ShowActionSubmenu() {
                    return Page.MovebranchingActionSubmenu(NB.condition_index);
                }


            internal void SetEndCallAction() {
                    Page.SetConditionAction(NB.condition_index, "End Call");
                }


            internal void SetSkipAction() {
                    Page.SetConditionAction(NB.condition_index, "Skip");
                }


            internal Task ShowCallResultsSubmenu() {
                    return Page.MovecondCallResultsSubmenu(NB.condition_index);
                }


            internal Task ShowPanelSelectionSubmenu() {
                    return Page.MoveCondPanelSelectionSubmenu(NB.condition_index);
                }


            internal void Delete() {
                    Page.DeleteCondition(NB.condition_index);
                }
    }

        /// <summary>
        /// Toggles result_selected on one call result item of a branch.
        /// </summary>
        private class BranchCallResultHandler
    {
        public call_result_items cri;


            internal void SetSelected(bool __value) {
                    cri.result_selected = __value;
                }
    }

        /// <summary>
        /// Sends the branch's condition_index and the chosen target panel index to the page.
        /// </summary>
        private class BranchSkipHandler
    {
        public panel_navigation_details pnd;
        public BranchRowHandlers Branch;


            internal void SetSkip() {
                    Branch.Page.SetCondNavSkip(Branch.NB.condition_index, pnd.panel_index);
                }
    }

        /// <summary>
        /// Binds one branching condition row. The Matches methods test whether a panel variable
        /// name or a database field abbreviation equals the condition's variable_name, using exact
        /// case-sensitive comparison. Each pair of methods is identical.
        /// </summary>
        private class ConditionRowHandlers
    {
        public branching_condition bc;
        public Index Page;


            internal void SetVariableName(string __value) {
                    bc.variable_name = __value;
                }

            internal void SetVariableValue(string __value) {
                    bc.variable_value = __value;
                }


            internal bool MatchesPanel(scriptpanel a) {
                    return a.panel_variable_name == bc.variable_name;
                }

            internal bool MatchesPanelVariable(scriptpanel a) {
                    return a.panel_variable_name == bc.variable_name;
                }

            internal bool MatchesDBField(database_fields a) {
                    return a.db_field_abbreviation == bc.variable_name;
                }

            internal bool MatchesDBFieldAbbreviation(database_fields a) {
                    return a.db_field_abbreviation == bc.variable_name;
                }


            /// <summary>
            /// Removal is keyed by the condition's branch_index.
            /// </summary>
            internal void Remove() {
                    Page.RemoveCondition(bc.branch_index);
                }
    }

        /// <summary>
        /// Removes a whole condition sub-group through the page by condition_group_index.
        /// </summary>
        private class ConditionGroupHandlers
    {
        public condition_group cg;
        public Index Page;


            internal void Remove() {
                    Page.SubGroupRmvd(cg.condition_group_index);
                }
    }

        /// <summary>
        /// A radio choice goes through the page so that single-choice selection is handled there;
        /// checkbox choices below write their own selected flag directly.
        /// </summary>
        private class ChoiceRadioHandler
    {
        public string choice;
        public Index Page;


            internal void Select() {
                    Page.MC_RadioSelection(choice);
                }
    }

        private class ChoiceCheckHandler
    {
        public checkmarkdata choice;


            internal void SetSelected(bool __value) {
                    choice.selected = __value;
                }
    }

        /// <summary>
        /// Passes the whole navigation, not just an index, to the sample script button click on the
        /// page.
        /// </summary>
        private class SampleScriptButtonHandler
    {
        public panel_navigation pn;
        public Index Page;


            internal Task Click() {
                    return Page.SampleScriptBtnClick(pn);
                }
    }

        /// <summary>
        /// Binds one database field row. Key-up strips spaces as the user types, and blur runs the
        /// rename checks that either accept the new name or restore the previous one.
        /// </summary>
        private class DBFieldRowHandlers
    {
        public database_fields DB;
        public Index Page;

            internal void OnKeyUp(KeyboardEventArgs e) {
                        Page.DBF_VariableName_KeyUp(e, DB);
                    }

            internal void OnBlur() {
                                Page.DBF_ValidateDuplicates(DB);
                                            }

            /// <summary>
            /// Writes the live abbreviation only; it is not accepted until OnBlur's validation
            /// copies it into originaldbfs.
            /// </summary>
            internal void SetAbbreviation(string __value) {
                            DB.db_field_abbreviation = __value;
            }

            internal void SetDescription(string __value) {
                        DB.db_field_description = __value;
            }

            /// <summary>
            /// Asks the page to edit the choices of the field with this row's db_field_index.
            /// </summary>
            internal void SetChoices() {
                            Page.SetDBFieldChoices(DB.db_field_index);
            }

            internal void Delete() {
                        Page.DeleteDBField(DB.db_field_index);
            }
        }

        /// <summary>
        /// Stores the value picked for a database field in its selectedfieldvalue.
        /// </summary>
        private class DBFieldValueHandler
        {
            public database_fields df;


            internal void SetSelectedValue(string __value) {
                        df.selectedfieldvalue = __value;
            }
        }

        #endregion
    }
}
