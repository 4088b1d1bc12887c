/*
 * Edits an in-memory phone script held in PSBM: its panels, call results and merge fields, each
 * with a 1-based index that other data refers to. Adding an item gives it the highest index plus
 * one. Deleting an item removes it, drops or clears whatever pointed at it, then renumbers the
 * rest so the indices stay contiguous and the references follow. Navigations and branches keep
 * their own copies of panel details and call-result checkboxes, and the open and close pane
 * methods rebuild these from the live lists by index. OpenMergeFieldsPane must run before
 * CloseMergeFieldsPane or DeleteMergeField, because both read the snapshot it takes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using PhoneScriptBuilder.DataModel;
using PhoneScriptBuilder.DataModel.samplescriptmodel;

namespace PhoneScriptBuilder.Pages
{

    public partial class Index
    {
        /// <summary>
        /// The panel being edited, set by OpenEditPanel to the live object from PSBM.script_panels,
        /// so edits made through it change the script directly.
        /// </summary>
        public scriptpanel SelectedScriptPanel { get; set; }
        public panel_navigation SelectedPanelNavigation { get; set; }
        public navigation_branch SelectedBranch { get; set; }
        public SampleScript SS { get; set; }
        public database_fields SelectedDBF { get; set; }

        /// <summary>
        /// Removes a panel, clears every navigation and branch link that pointed at it, then
        /// renumbers the remaining panels so indices run 1..n without gaps, and the links with them.
        /// </summary>
        private void DeletePanel(int panel_index)
        {
            var PanelToDelete = PSBM.script_panels.Where(a => a.panel_index == panel_index).FirstOrDefault();
            PSBM.script_panels.Remove(PanelToDelete);
            foreach (var panel in PSBM.script_panels)
            {
                foreach (var nav in panel.panel_navigations)
                {
                    // The null-conditional skips navigations that have no target panel.
                    if (nav.navigation_selected_panel?.panel_index == panel_index)
                    {
                        nav.navigation_selected_panel = null;
                    }
                    foreach (var branch in nav.navigation_branches)
                    {
                        if (branch.branch_selected_panel?.panel_index == panel_index)
                        {
                            branch.branch_selected_panel = null;
                        }
                    }
                }
            }

            // Renumbering in existing index order keeps the relative order. For example, panels
            // 1,2,3,4 with 2 deleted become 1,2,3, and a link to 4 becomes a link to 3.
            var i = 1;
            // Maps each surviving panel's old index to its new one. The links need this map
            // because they are separate panel_navigation_details objects, built in CloseEditPane,
            // and are not renumbered along with the panels.
            var newindexes = new Dictionary<int, int>();
            foreach (var panel in PSBM.script_panels.OrderBy(a => a.panel_index))
            {
                newindexes[panel.panel_index] = i;
                panel.panel_index = i;
                i++;
            }
            // Collects every branch target and navigation target across all panels, skipping null
            // ones. Links to the deleted panel were nulled above, so each remaining link must hold
            // an index present in the map, or the lookup throws.
            foreach (var link in PSBM.script_panels.SelectMany(a => a.panel_navigations).SelectMany(a => a.navigation_branches.Select(b => b.branch_selected_panel).Append(a.navigation_selected_panel)).Where(a => a != null))
            {
                link.panel_index = newindexes[link.panel_index];
            }
            StateHasChanged();
        }

        private void AddNewPanel()
        {
            var sp = new scriptpanel();
            if (PSBM.script_panels.Any())
            {
                // Max plus one never reuses a gap: with panels 1, 2 and 5, the new panel gets 6.
                // An empty list starts at 1.
                sp.panel_index = PSBM.script_panels.Select(x => x.panel_index).Max() + 1;
            }
            else
            {
                sp.panel_index = 1;
            }
            PSBM.script_panels.Add(sp);
            StateHasChanged();
        }

        private void AddNewCallResult()
        {
            var cr = new call_results();
            if (PSBM.script_call_results.Any())
            {
                // Uses the same numbering as panels, so with results 1 to 3 the new one gets 4.
                cr.call_result_index = PSBM.script_call_results.Select(x => x.call_result_index).Max() + 1;
            }
            else
            {
                cr.call_result_index = 1;
            }
            PSBM.script_call_results.Add(cr);
            StateHasChanged();
        }

        private void DeleteCallResult(int call_result_index)
        {
            var resulttodelete = PSBM.script_call_results.Where(a => a.call_result_index == call_result_index).FirstOrDefault();
            PSBM.script_call_results.Remove(resulttodelete);
            foreach (var panel in PSBM.script_panels)
            {
                foreach (var nav in panel.panel_navigations)
                {

                    // Removes the first checkbox item for the deleted result from each navigation,
                    // and from each of its branches below. This must happen before renumbering,
                    // because an item still holding the deleted index would have no entry in the
                    // map.
                    var itemtodelete = nav.navigation_selected_results.Where(a => a.result_index == resulttodelete.call_result_index).FirstOrDefault();
                    nav.navigation_selected_results.Remove(itemtodelete);
                    foreach (var branch in nav.navigation_branches)
                    {
                        var itemtodelete2 = branch.branch_selected_results.Where(a => a.result_index == resulttodelete.call_result_index).FirstOrDefault();
                        branch.branch_selected_results.Remove(itemtodelete2);
                    }
                }
            }

            // Call results are renumbered the same way as panels, so indices stay contiguous from
            // 1, and the navigations' and branches' items follow their results.
            var i = 1;
            var newindexes = new Dictionary<int, int>();
            foreach (var cr in PSBM.script_call_results.OrderBy(a => a.call_result_index))
            {
                newindexes[cr.call_result_index] = i;
                cr.call_result_index = i;
                i++;
            }
            // Gathers every branch item and every navigation item, then moves each one to its
            // result's new index. With results 1, 2 and 3, deleting 2 turns an item for 3 into an
            // item for 2.
            foreach (var item in PSBM.script_panels.SelectMany(a => a.panel_navigations).SelectMany(a => a.navigation_branches.SelectMany(b => b.branch_selected_results).Concat(a.navigation_selected_results)))
            {
                item.result_index = newindexes[item.result_index];
            }
            StateHasChanged();
        }

        private void OpenCallResultsPane()
        {
            // Only sets the flag; the checkbox lists are brought into line with the results when
            // the pane closes.
            CallResultsOpen = true;
            StateHasChanged();
        }

        private void CloseCallResultsPane()
        {
            foreach (var panel in PSBM.script_panels)
            {
                foreach (var nav in panel.panel_navigations)
                {
                    // Rebuilds each checkbox list from the current call results, in list order,
                    // and carries over the checked state by index. Abbreviations are refreshed and
                    // items for removed results disappear. For example, with 1 and 3 checked and
                    // result 4 newly added, the list becomes 1 to 4 with only 1 and 3 checked.
                    var selectedresults = nav.navigation_selected_results.Where(a => a.result_selected == true).Select(a => a.result_index).ToList();
                    nav.navigation_selected_results = PSBM.script_call_results.Select(a => new call_result_items { result_index = a.call_result_index, result_abbreviation = a.abbreviation, result_selected = false }).ToList();
                    var a = nav.navigation_selected_results.Where(a => selectedresults.Contains(a.result_index)).ToList();
                    a.ForEach(a => a.result_selected = true);
                    foreach (var branch in nav.navigation_branches)
                    {
                        var selectedconditionresults = branch.branch_selected_results.Where(a => a.result_selected == true).Select(a => a.result_index).ToList();
                        branch.branch_selected_results = PSBM.script_call_results.Select(a => new call_result_items { result_index = a.call_result_index, result_abbreviation = a.abbreviation, result_selected = false }).ToList();
                        var b = branch.branch_selected_results.Where(a => selectedconditionresults.Contains(a.result_index)).ToList();
                        b.ForEach(a => a.result_selected = true);
                    }
                }
            }
            CallResultsOpen = false;
            StateHasChanged();
        }

        private void CloseMergeFieldsPane()
        {
            // Compares each snapshot entry from OpenMergeFieldsPane against the live field with
            // the same index. Fields added after the pane opened have no snapshot entry and are
            // not checked here.
            foreach (var mfs in originalmfs)
            {
                // Reads the live field's current, possibly edited, abbreviation. A live field must
                // exist for every snapshot index, because .abbreviation is read directly;
                // DeleteMergeField keeps the two lists paired.
                var originalabbreviation = PSBM.script_merge_fields.Where(a => a.merge_fields_index == mfs.merge_fields_index).FirstOrDefault().abbreviation;
                if (mfs.abbreviation != originalabbreviation)
                {
                    foreach (var panel in PSBM.script_panels)
                    {
                        // Tokens are matched in their HTML-encoded form, including the leading
                        // &nbsp;. If the abbreviation "Name" was changed to "FullName", each
                        // "Name" token becomes a "FullName" token.
                        panel.panel_html = panel.panel_html.Replace("&nbsp;!&lt;&lt;!" + mfs.abbreviation + "!&gt;&gt;!", "&nbsp;!&lt;&lt;!" + originalabbreviation + "!&gt;&gt;!");
                    }
                }
            }
            MergeFieldsOpen = false;
            StateHasChanged();
        }
        private void OpenMergeFieldsPane()
        {
            // Copies only index and abbreviation into new objects, so later edits to the live
            // fields leave the snapshot as it was.
            originalmfs = new List<merge_fields>();
            PSBM.script_merge_fields.ForEach(a => originalmfs.Add(new merge_fields { abbreviation = a.abbreviation, merge_fields_index = a.merge_fields_index }));
            MergeFieldsOpen = true;
            StateHasChanged();
        }
        private void AddNewMergeField()
        {
            var mf = new merge_fields();
            if (PSBM.script_merge_fields.Any())
            {
                // Uses the same max-plus-one numbering; a field added while the pane is open has
                // no snapshot entry.
                mf.merge_fields_index = PSBM.script_merge_fields.Select(x => x.merge_fields_index).Max() + 1;
            }
            else
            {
                mf.merge_fields_index = 1;
            }
            PSBM.script_merge_fields.Add(mf);
            StateHasChanged();
        }
        private void DeleteMergeField(int merge_field_index)
        {
            var itemtodelete = PSBM.script_merge_fields.Where(a => a.merge_fields_index == merge_field_index).FirstOrDefault();
            PSBM.script_merge_fields.Remove(itemtodelete);
            // Finds and removes the snapshot entry with the same index, so the snapshot stays
            // paired with the live list. It is null when the field was added after the pane
            // opened; the token removal below then uses the field's live abbreviation.
            var originalmf = originalmfs.Where(a => a.merge_fields_index == merge_field_index).FirstOrDefault();
            originalmfs.Remove(originalmf);
            foreach (var panel in PSBM.script_panels)
            {
                // Removes every token for the deleted field from the panel text, using the same
                // encoded form as the rename. The tokens still hold the abbreviation the field had
                // when the pane opened, even if it was renamed since.
                panel.panel_html = panel.panel_html.Replace("&nbsp;!&lt;&lt;!" + (originalmf ?? itemtodelete).abbreviation + "!&gt;&gt;!", "");
            }


            // Renumbers the live fields and then the snapshot in the same order, so entries keep
            // matching by index. For example, with fields 1, 2 and 3 and 2 deleted, old 3 becomes
            // 2 in both lists. New fields always sit above the snapshot's indices, so the pairing
            // holds.
            var i = 1;
            foreach (var cr in PSBM.script_merge_fields.OrderBy(a => a.merge_fields_index))
            {
                cr.merge_fields_index = i;
                i++;
            }
            i = 1;
            foreach (var cr in originalmfs.OrderBy(a => a.merge_fields_index))
            {
                cr.merge_fields_index = i;
                i++;
            }

            StateHasChanged();
        }
        private void CloseEditPane()
        {
            foreach (var panel in PSBM.script_panels)
            {
                foreach (var pn in panel.panel_navigations)
                {
                    // Replaces each link with a fresh copy of the panel that now has that index,
                    // taking its title and HTML. When no panel matches, FirstOrDefault yields null
                    // and the link is cleared.
                    if (pn.navigation_selected_panel != null)
                    {
                        pn.navigation_selected_panel = PSBM.script_panels.Where(a => a.panel_index == pn.navigation_selected_panel.panel_index).Select(a => new panel_navigation_details { panel_index = a.panel_index, panel_title = a.panel_title, panel_text = a.panel_html }).FirstOrDefault();
                    }
                    foreach (var nb in pn.navigation_branches)
                    {
                        if (nb.branch_selected_panel != null)
                        {
                            nb.branch_selected_panel = PSBM.script_panels.Where(a => a.panel_index == nb.branch_selected_panel.panel_index).Select(a => new panel_navigation_details { panel_index = a.panel_index, panel_title = a.panel_title, panel_text = a.panel_html }).FirstOrDefault();
                        }
                    }
                }
                // Normalises the panel's choices to one per line. The text is split on any
                // line-ending style, whitespace-only lines are dropped, and the rest are joined
                // with "\n". For example, "Yes\r\n\r\nNo" becomes "Yes\nNo". When every line is
                // blank, the text is left as it was.
                if (!string.IsNullOrWhiteSpace(panel.panel_data_choices))
                {
                    var choicesarray = panel.panel_data_choices.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None).Where(a => !string.IsNullOrWhiteSpace(a)).ToList();
                    if (choicesarray.Any())
                    {
                        panel.panel_data_choices = string.Join("\n", choicesarray);
                    }
                }
            }
            EditPanelOpen = false;
            StateHasChanged();
        }
        private void OpenEditPanel(int panel_index)
        {
            // The panel must exist, because the next line reads from it.
            SelectedScriptPanel = PSBM.script_panels.Where(a => a.panel_index == panel_index).FirstOrDefault();
            // Keeps the variable name the panel had when editing began.
            originalvariablename = SelectedScriptPanel.panel_variable_name;
            foreach (var pn in SelectedScriptPanel.panel_navigations)
            {
                // Rebuilds this panel's navigation and branch checkboxes from the current call
                // results, keeping checked state by index, as CloseCallResultsPane does for all
                // panels.
                var selectedresults = pn.navigation_selected_results.Where(a => a.result_selected == true).Select(a => a.result_index).ToList();
                pn.navigation_selected_results = PSBM.script_call_results.Select(a => new call_result_items { result_index = a.call_result_index, result_abbreviation = a.abbreviation, result_selected = false }).ToList();
                var a = pn.navigation_selected_results.Where(a => selectedresults.Contains(a.result_index)).ToList();
                a.ForEach(a => a.result_selected = true);

                // Offers every other panel as a skip target, showing panel_display_title rather
                // than panel_title, which CloseEditPane copies into links.
                pn.navigation_skip_panels = PSBM.script_panels.Where(a => a.panel_index != SelectedScriptPanel.panel_index).Select(a => new panel_navigation_details { panel_index = a.panel_index, panel_title = a.panel_display_title, panel_text = a.panel_html }).ToList();
                foreach (var nb in pn.navigation_branches)
                {
                    var selectedconditionresults = nb.branch_selected_results.Where(a => a.result_selected == true).Select(a => a.result_index).ToList();
                    nb.branch_selected_results = PSBM.script_call_results.Select(a => new call_result_items { result_index = a.call_result_index, result_abbreviation = a.abbreviation, result_selected = false }).ToList();
                    var b = nb.branch_selected_results.Where(a => selectedconditionresults.Contains(a.result_index)).ToList();
                    b.ForEach(a => a.result_selected = true);
                }
            }
            EditPanelOpen = true;
            StateHasChanged();
        }
    }
}
