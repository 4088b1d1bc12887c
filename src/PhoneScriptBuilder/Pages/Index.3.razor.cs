/*
 * Editing actions for a phone-script builder page, plus a sample run of the script. Navigation
 * entries hang off SelectedScriptPanel, branches off SelectedPanelNavigation, and condition rows
 * and sub-groups off SelectedBranch. OpenBranchingModal and OpenConditionsModal set those last
 * two, so they must run before the methods that edit branches or conditions. Each list keeps
 * 1-based indexes that are renumbered after a delete. The sample run keeps its state in SS, reads
 * panels from PSBM, and reuses SelectedScriptPanel as the panel being shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using NCalc;
using PhoneScriptBuilder.DataModel;
using PhoneScriptBuilder.DataModel.samplescriptmodel;
using Syncfusion.Blazor.RichTextEditor;

namespace PhoneScriptBuilder.Pages
{
    public partial class Index
    {
        #region Actions
        #region Add Nav
        /// <summary>
        /// Adds a navigation entry to the selected panel. The index is the highest existing index
        /// plus one, so indexes 1,2,3 give 4; an empty list gives 1.
        /// </summary>
        void AddNewNavigation()
        {
            panel_navigation pn = new panel_navigation();
            if (SelectedScriptPanel.panel_navigations.Any())
            {
                pn.navigation_index = SelectedScriptPanel.panel_navigations.Max(x => x.navigation_index) + 1;
            }
            else
            {
                pn.navigation_index = 1;
            }
            // Each navigation gets its own unselected copy of every call result in the script, so
            // ticking results on one entry leaves the others unchanged.
            pn.navigation_selected_results = PSBM.script_call_results.Select(a => new call_result_items()
            {
                result_index = a.call_result_index,
                result_abbreviation = a.abbreviation,
                result_selected = false
            }).ToList();
            // Skip targets are every panel except the one being edited, copied when the entry is
            // created. Panels added later won't appear in this list, and when no other panel
            // exists the property is left as the constructor set it.
            if (PSBM.script_panels.Where(a => a.panel_index != SelectedScriptPanel.panel_index).Any())
            {
                pn.navigation_skip_panels = PSBM.script_panels.Where(a => a.panel_index != SelectedScriptPanel.panel_index).Select(a => new panel_navigation_details()
                {
                    panel_index = a.panel_index,
                    panel_title = a.panel_display_title,
                    panel_text = a.panel_html
                }).ToList();
            }
            SelectedScriptPanel.panel_navigations.Add(pn);
            StateHasChanged();
        }
        #endregion
        #region Toggle Nav Type (skip/action)
        /// <summary>
        /// navigation_index must match an existing entry, because the lookup result is used without
        /// a check.
        /// </summary>
        void SetNavAction(int navigation_index, string actionvalue)
        {
            var nav = SelectedScriptPanel.panel_navigations.Where(a => a.navigation_index == navigation_index).FirstOrDefault();
            nav.navigation_action = actionvalue;
            StateHasChanged();
        }
        #endregion
        #region Delete Nav
        /// <summary>
        /// After the removal the rest are renumbered in their current order to keep indexes
        /// contiguous. For example, deleting 2 from 1,2,3 leaves 1,3, which become 1,2.
        /// </summary>
        void DeleteNavigation(int navigation_index)
        {
            var o = SelectedScriptPanel.panel_navigations.Where(a => a.navigation_index == navigation_index).FirstOrDefault();
            SelectedScriptPanel.panel_navigations.Remove(o);
            int ni = 1;
            foreach (var item in SelectedScriptPanel.panel_navigations.OrderBy(a => a.navigation_index))
            {
                item.navigation_index = ni;
                ni++;
            }
            StateHasChanged();
        }
        #endregion
        #region Add Skip To
        /// <summary>
        /// Stores the chosen skip target from this navigation's own skip list, so panel_index must
        /// be one of the panels copied when the entry was created.
        /// </summary>
        void SetNavSkip(int navigation_index, int panel_index)
        {
            var nav = SelectedScriptPanel.panel_navigations.Where(a => a.navigation_index == navigation_index).FirstOrDefault();
            nav.navigation_selected_panel = nav.navigation_skip_panels.Where(a => a.panel_index == panel_index).FirstOrDefault();
            StateHasChanged();
        }
        #endregion
        #region Init Submenu Actions
        /// <summary>
        /// The element ids are built by appending the navigation index, so for index 3 this passes
        /// navbtn3 and navsbmnu3, with navitemcnt as the container. The markup must use the same
        /// naming.
        /// </summary>
        private async Task MoveActionSubmenu(int nav_index)
        {
            await JS.InvokeVoidAsync("opensubmenu", "navbtn" + nav_index, "navsbmnu" + nav_index, "navitemcnt");
        }
        private async Task MoveCallResultsSubmenu(int nav_index)
        {
            await JS.InvokeVoidAsync("opensubmenu", "resultbtn" + nav_index, "resultssbmnu" + nav_index, "navitemcnt");
        }
        private async Task MovePanelSelectionSubmenu(int nav_index)
        {
            await JS.InvokeVoidAsync("opensubmenu", "selectbtn" + nav_index, "selectsbmnu" + nav_index, "navitemcnt");
        }
        #endregion
        #region Branching
        /// <summary>
        /// The branching variants call opensubmenuintable with ids suffixed by the condition index
        /// and branchingcnt as the container.
        /// </summary>
        private async Task MovebranchingActionSubmenu(int condition_index)
        {
            await JS.InvokeVoidAsync("opensubmenuintable", "condbtn" + condition_index, "condsbmnu" + condition_index, "branchingcnt");
        }
        private async Task MovecondCallResultsSubmenu(int condition_index)
        {
            await JS.InvokeVoidAsync("opensubmenuintable", "condresultbtn" + condition_index, "condresultssbmnu" + condition_index, "branchingcnt");
        }
        private async Task MoveCondPanelSelectionSubmenu(int condition_index)
        {
            await JS.InvokeVoidAsync("opensubmenuintable", "condselectbtn" + condition_index, "condselectsbmnu" + condition_index, "branchingcnt");
        }
        #endregion
        #region Branching Modal New
        private void CloseBranchingModal()
        {
            BranchingModalOpen = false;
            StateHasChanged();
        }
        /// <summary>
        /// Sets SelectedPanelNavigation, which every branch method below reads, so this must run
        /// first.
        /// </summary>
        private void OpenBranchingModal(int navigation_index)
        {
            SelectedPanelNavigation = SelectedScriptPanel.panel_navigations.Where(a => a.navigation_index == navigation_index).FirstOrDefault();
            BranchingModalOpen = true;
            StateHasChanged();
        }
        /// <summary>
        /// Branch indexes follow the same max-plus-one rule as navigations. Each new branch also
        /// gets its own unselected copy of the call results.
        /// </summary>
        void AddNewCondition()
        {
            navigation_branch pn = new navigation_branch();
            if (SelectedPanelNavigation.navigation_branches.Any())
            {
                pn.condition_index = SelectedPanelNavigation.navigation_branches.Max(x => x.condition_index) + 1;
            }
            else
            {
                pn.condition_index = 1;
            }
            pn.branch_selected_results = PSBM.script_call_results.Select(a => new call_result_items()
            {
                result_index = a.call_result_index,
                result_abbreviation = a.abbreviation,
                result_selected = false
            }).ToList();
            SelectedPanelNavigation.navigation_branches.Add(pn);
            StateHasChanged();
        }
        /// <summary>
        /// Renumbers the remaining branches 1..n in order after the removal.
        /// </summary>
        void DeleteCondition(int condition_index)
        {
            var o = SelectedPanelNavigation.navigation_branches.Where(a => a.condition_index == condition_index).FirstOrDefault();
            SelectedPanelNavigation.navigation_branches.Remove(o);
            int ni = 1;
            foreach (var item in SelectedPanelNavigation.navigation_branches.OrderBy(a => a.condition_index))
            {
                item.condition_index = ni;
                ni++;
            }
            StateHasChanged();
        }
        void SetConditionAction(int condition_index, string actionvalue)
        {
            var nav = SelectedPanelNavigation.navigation_branches.Where(a => a.condition_index == condition_index).FirstOrDefault();
            nav.branch_action = actionvalue;
            StateHasChanged();
        }
        /// <summary>
        /// A branch's skip target is looked up in the parent navigation's skip panels, because a
        /// branch carries no skip list of its own.
        /// </summary>
        void SetCondNavSkip(int condition_index, int panel_index)
        {
            var nav = SelectedPanelNavigation.navigation_branches.Where(a => a.condition_index == condition_index).FirstOrDefault();
            nav.branch_selected_panel = SelectedPanelNavigation.navigation_skip_panels.Where(a => a.panel_index == panel_index).FirstOrDefault();
            StateHasChanged();
        }
        /// <summary>
        /// Sets SelectedBranch, which the condition-row and sub-group methods below depend on.
        /// </summary>
        void OpenConditionsModal(int condition_index)
        {
            SelectedBranch = SelectedPanelNavigation.navigation_branches.Where(a => a.condition_index == condition_index).FirstOrDefault();
            ConditionModalOpen = true;
            StateHasChanged();
        }
        void CloseConditionsModal()
        {
            ConditionModalOpen = false;
            StateHasChanged();
        }
        /// <summary>
        /// Condition rows and sub-groups live in SelectedBranch.branch_conditions and use separate
        /// index sequences, each numbered max plus one.
        /// </summary>
        void AddMainBranchingCondition()
        {
            branching_condition pn = new branching_condition();
            if (SelectedBranch.branch_conditions.branching_conditions.Any())
            {
                pn.branch_index = SelectedBranch.branch_conditions.branching_conditions.Max(x => x.branch_index) + 1;
            }
            else
            {
                pn.branch_index = 1;
            }
            SelectedBranch.branch_conditions.branching_conditions.Add(pn);
            StateHasChanged();
        }
        /// <summary>
        /// Renumbers the remaining condition rows after removal, so branch_index stays 1..n.
        /// </summary>
        void RemoveCondition(int _branch_index)
        {
            var o = SelectedBranch.branch_conditions.branching_conditions.Where(a => a.branch_index == _branch_index).FirstOrDefault();
            SelectedBranch.branch_conditions.branching_conditions.Remove(o);
            int ni = 1;
            foreach (var item in SelectedBranch.branch_conditions.branching_conditions.OrderBy(a => a.branch_index))
            {
                item.branch_index = ni;
                ni++;
            }
            StateHasChanged();
        }
        void AddMainSubGroup()
        {
            condition_group pn = new condition_group();
            if (SelectedBranch.branch_conditions.sub_groups.Any())
            {
                pn.condition_group_index = SelectedBranch.branch_conditions.sub_groups.Max(x => x.condition_group_index) + 1;
            }
            else
            {
                pn.condition_group_index = 1;
            }
            SelectedBranch.branch_conditions.sub_groups.Add(pn);
            StateHasChanged();
        }
        /// <summary>
        /// Renumbers the remaining sub-groups after removal, keeping condition_group_index
        /// contiguous.
        /// </summary>
        void SubGroupRmvd(int _condition_group_index)
        {
            var o = SelectedBranch.branch_conditions.sub_groups.Where(a => a.condition_group_index == _condition_group_index).FirstOrDefault();
            SelectedBranch.branch_conditions.sub_groups.Remove(o);
            int ni = 1;
            foreach (var item in SelectedBranch.branch_conditions.sub_groups.OrderBy(a => a.condition_group_index))
            {
                item.condition_group_index = ni;
                ni++;
            }
            StateHasChanged();
        }
        #endregion
        #region Panels
        /// <summary>
        /// Wraps the abbreviation in the merge markers, so FN becomes !&lt;&lt;!FN!&gt;&gt;!, and
        /// inserts it as HTML at the editor's cursor.
        /// </summary>
        void InsertMergeField(string mf_abbrv)
        {
            RteObj.ExecuteCommand(CommandName.InsertHTML, "!<<!" + mf_abbrv + "!>>!");
        }
        #endregion
        #region Sample Script Modal
        /// <summary>
        /// Starts a fresh sample session each time, so earlier answers and back history are
        /// discarded. Nothing opens when the script has no panels.
        /// </summary>
        void OpenTestScript()
        {
            SS = new SampleScript();
            if (PSBM.script_panels.Any())
            {
                if(PSBM.db_fields.Any())
                {
                    SampleScriptFieldChoicesOpen = true;
                }
                // The run starts at panel_index 1, so a panel with that index must exist.
                DisplayScriptPanel(1);
                SampleScriptModalOpen = true;
                StateHasChanged();
            }
        }
        void CloseTestScriptModal()
        {
            SampleScriptModalOpen = false;
            StateHasChanged();
        }
        /// <summary>
        /// Loads a panel for the sample run and restores any answer already recorded in
        /// SS.CallData. Because it assigns SelectedScriptPanel, it also changes which panel the
        /// editing actions above work on.
        /// </summary>
        void DisplayScriptPanel(int panel_index)
        {
            SelectedScriptPanel = PSBM.script_panels.Where(a => a.panel_index == panel_index).FirstOrDefault();
            // Answers are cleared first, so a panel that collects no data shows none left over
            // from the previous panel.
            SS.CurrentAnswer = null;
            SS.CurrentATAAnswer = new List<checkmarkdata>();
            if (SelectedScriptPanel.panel_data_collection)
            {
                if (SelectedScriptPanel.panel_field_type == "All That Apply")
                {
                    int i = 1;
                    // Choices split on any line ending, drop blank lines and are numbered from 1.
                    // With variable color and choices "Red\nBlue", the boxes map to color_1 and
                    // color_2.
                    foreach (var item in SelectedScriptPanel.panel_data_choices.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None).Where(a => !string.IsNullOrWhiteSpace(a)).ToList())
                    {
                        if (SS.CallData.Where(a => a.variable_name == (SelectedScriptPanel.panel_variable_name + "_" + i)).Any())
                        {
                            // A box is ticked only when its stored value is exactly the string
                            // True.
                            SS.CurrentATAAnswer.Add(new checkmarkdata() { index = i, label = item, selected = SS.CallData.Where(a => a.variable_name == (SelectedScriptPanel.panel_variable_name + "_" + i)).Select(a => a.variable_value).FirstOrDefault() == "True" });
                        }
                        else
                        {
                            SS.CurrentATAAnswer.Add(new checkmarkdata() { index = i, label = item, selected = false });
                        }
                        i++;
                    }
                }
                else
                {
                    // Single-value fields store their answer under the variable name itself,
                    // without a suffix.
                    if (SS.CallData.Where(a => a.variable_name == SelectedScriptPanel.panel_variable_name).Any())
                    {
                        SS.CurrentAnswer = SS.CallData.Where(a => a.variable_name == SelectedScriptPanel.panel_variable_name).Select(a => a.variable_value).FirstOrDefault();
                    }
                }
            }
            StateHasChanged();
        }
        /// <summary>
        /// backlist acts as a stack of earlier panel indexes. Going back is ignored when it is
        /// empty.
        /// </summary>
        void GoBackScript()
        {
            if (SS.backlist.Any())
            {
                // Drops the answers recorded for the panel being left, so they are not restored
                // when it is visited again. This must happen before DisplayScriptPanel replaces
                // SelectedScriptPanel.
                if (SelectedScriptPanel.panel_data_collection && !string.IsNullOrWhiteSpace(SelectedScriptPanel.panel_variable_name) && SS.CallData.Any())
                {
                    if (SelectedScriptPanel.panel_field_type == "All That Apply")
                    {
                        // Removal uses the checkbox indexes, which match the _i suffixes written
                        // for this panel.
                        foreach (var cmd in SS.CurrentATAAnswer)
                        {
                            CallDataCollection cdc = SS.CallData.Where(a => a.variable_name == (SelectedScriptPanel.panel_variable_name + "_" + cmd.index)).FirstOrDefault();
                            SS.CallData.Remove(cdc);
                        }
                    }
                    else
                    {
                        CallDataCollection cdc = SS.CallData.Where(a => a.variable_name == (SelectedScriptPanel.panel_variable_name)).FirstOrDefault();
                        SS.CallData.Remove(cdc);
                    }
                }
                // Shows the most recent panel first, then pops it, because the index is read with
                // Last before RemoveAt.
                DisplayScriptPanel(SS.backlist.Last());
                SS.backlist.RemoveAt(SS.backlist.Count - 1);
            }
        }
        #endregion
        #endregion
    }
}
