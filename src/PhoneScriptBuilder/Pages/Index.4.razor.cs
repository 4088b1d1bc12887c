/*
 * Runs a phone call script and maintains its definition. When a navigation button is pressed, the
 * current panel's answer is saved into SS.CallData and the chosen action runs: end the call, skip
 * to a panel, or branch. A branch is chosen by evaluating, with NCalc, the formula strings that
 * BuildStringFormula builds against the collected values. "All That Apply" answers are stored as
 * one entry per choice, named base_index and holding "True" or "False", and BuildStringFormula
 * rewrites conditions into that same form. The rest saves and loads PSBM as JSON through JS
 * interop, converts HTML to plain text, checks variable names against branch conditions and
 * duplicates, and keeps database fields and their originaldbfs snapshot numbered from 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.AspNetCore.Components;

using PhoneScriptBuilder.DataModel;
using PhoneScriptBuilder.DataModel.samplescriptmodel;
using BlazorInputFile;
using System.Text;
using HtmlAgilityPack;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using NCalc;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Web;

namespace PhoneScriptBuilder.Pages
{
    public partial class Index : ComponentBase
    {
        /// <summary>
        /// Order inside: a required answer is checked first and a missing one alerts and returns
        /// before anything is saved or navigated. The answer is then saved, and the navigation
        /// action runs last.
        /// </summary>
        async Task SampleScriptBtnClick(panel_navigation _navigation)
        {
            // A panel that collects no data, or has no variable name, saves nothing and goes
            // straight to navigation.
            if (SelectedScriptPanel.panel_data_collection && !string.IsNullOrWhiteSpace(SelectedScriptPanel.panel_variable_name))
            {
                if (SelectedScriptPanel.panel_data_required)
                {
                    // Only the exact field type text "All That Apply" takes the multi-select path;
                    // every other type is checked through the single CurrentAnswer string.
                    if (SelectedScriptPanel.panel_field_type == "All That Apply")
                    {
                        if (!SS.CurrentATAAnswer.Where(a => a.selected).Any())
                        {
                            await JS.InvokeVoidAsync("DataCollectionRequiredAlert");
                            return;
                        }
                    }
                    else
                    {
                        if (string.IsNullOrWhiteSpace(SS.CurrentAnswer))
                        {
                            await JS.InvokeVoidAsync("DataCollectionRequiredAlert");
                            return;
                        }
                    }
                }

                //Check if they entered the answer
                if (SelectedScriptPanel.panel_field_type == "All That Apply")
                {
                    //Save what was selected
                    foreach (var cmd in SS.CurrentATAAnswer)
                    {
                        //Check to see if a previous value is saved
                        var existingcda = SS.CallData.Where(a => a.variable_name == SelectedScriptPanel.panel_variable_name + "_" + cmd.index.ToString()).FirstOrDefault();
                        // Update-or-add keeps one entry per name, so revisiting a panel overwrites
                        // earlier answers. For variable "color", choice index 2 is stored as
                        // "color_2" with "True" or "False"; unselected choices are saved too, as
                        // "False".
                        if (existingcda != null)
                        {
                            //Update the values
                            existingcda.variable_value = cmd.selected.ToString();
                        }
                        else
                        {
                            //Add it to the list
                            SS.CallData.Add(new CallDataCollection { variable_name = SelectedScriptPanel.panel_variable_name + "_" + cmd.index.ToString(), variable_value = cmd.selected.ToString(), ATA=true, ATA_base_variable_name = SelectedScriptPanel.panel_variable_name, ATA_variable_text_value=cmd.label });
                        }
                    }
                }
                else
                {
                    // On an optional panel a blank answer is not stored, and any value saved on an
                    // earlier visit is kept unchanged.
                    if (!string.IsNullOrWhiteSpace(SS.CurrentAnswer))
                    {
                        //Check to see if a previous value is saved
                        var existingcda = SS.CallData.Where(a => a.variable_name == SelectedScriptPanel.panel_variable_name).FirstOrDefault();
                        if (existingcda != null)
                        {
                            //Update the values
                            existingcda.variable_value = SS.CurrentAnswer;
                        }
                        else
                        {
                            //Add it to the list
                            SS.CallData.Add(new CallDataCollection { variable_name = SelectedScriptPanel.panel_variable_name, variable_value = SS.CurrentAnswer });
                        }
                    }

                }
            }
            // Action names are matched as exact strings; any other value leaves the current panel
            // showing.
            switch (_navigation.navigation_action)
            {
                // The end-call list keeps only script_call_results whose call_result_index is
                // among the indexes ticked on this navigation, e.g. ticked indexes 1 and 3 show
                // just those two results.
                case "End Call":
                    //Show the end call window
                    EndCallResults = PSBM.script_call_results.Where(a => _navigation.navigation_selected_results.Where(b => b.result_selected).Select(c => c.result_index).ToList().Contains(a.call_result_index)).ToList();
                    EndCallresultsModalOpen = true;
                    StateHasChanged();
                    break;

                case "Skip":
                    // The index is read from SelectedScriptPanel before DisplayScriptPanel is
                    // called, so the back list records the panel being left.
                    SS.backlist.Add(SelectedScriptPanel.panel_index);
                    DisplayScriptPanel(_navigation.navigation_selected_panel.panel_index);
                    break;

                case "Branching":
                    //Evaluate the expression here
                    foreach (var nb in _navigation.navigation_branches)
                    {
                        // Branches are tried in list order and the first whose formula is true
                        // wins; if none is true the panel stays where it is.
                        // A branch with no conditions left in its formula is never taken.
                        var formula = BuildStringFormula(nb.branch_conditions);
                        if (formula == "")
                        {
                            continue;
                        }
                        // A fresh Expression is built per branch, so parameters from one branch
                        // never carry into the next.
                        Expression e = new Expression(formula);
                        // A variable that was never collected, such as an optional question left
                        // blank, is compared as an empty answer.
                        e.EvaluateParameter += (name, args) => { if (!e.Parameters.ContainsKey(name)) args.Result = ""; };

                        //Add variables
                        foreach(var cda in SS.CallData)
                        {
                            // Every collected value is passed as a parameter so the bracketed
                            // names in the formula resolve.
                            e.Parameters[cda.variable_name] = cda.variable_value;
                        }

                        // The cast assumes the formula yields a boolean.
                        bool result = (bool)e.Evaluate();
                        // Any evaluation exception, or a non-boolean result failing the cast,
                        // escapes from this async handler.
                        if (result)
                        {
                            // These actions mirror the navigation-level ones but use the branch's
                            // own ticked results or target panel; the return stops later branches
                            // from being evaluated.
                            if (nb.branch_action == "End Call")
                            {
                                EndCallResults = PSBM.script_call_results.Where(a => nb.branch_selected_results.Where(b => b.result_selected).Select(c => c.result_index).ToList().Contains(a.call_result_index)).ToList();
                                EndCallresultsModalOpen = true;
                                StateHasChanged();
                                return;
                            }
                            else if (nb.branch_action == "Skip")
                            {
                                SS.backlist.Add(SelectedScriptPanel.panel_index);
                                DisplayScriptPanel(nb.branch_selected_panel.panel_index);
                                return;
                            }
                        }
                    }
                    // Reached only when no branch ended the call or skipped, so the panel stays as
                    // it is.
                    break;
            }
        }

        private void MC_RadioSelection(string _SelectedValue)
        {
            // The chosen radio value is only held here; SampleScriptBtnClick later checks and
            // saves it.
            SS.CurrentAnswer = _SelectedValue;
        }

        private void StopCallBtn()
        {
            // Ignores any navigation and offers just the results flagged always_selectable.
            EndCallResults = PSBM.script_call_results.Where(a => a.always_selectable).ToList();
            EndCallresultsModalOpen = true;
            StateHasChanged();
        }

        private void CloseEndCallResultsModal()
        {
            EndCallresultsModalOpen = false;
            StateHasChanged();
        }

        //Will build a string based on
        public string BuildStringFormula(condition_group cg)
        {
            // Operators come from condition_type: "None" gives " != " joined by " and ", "Any"
            // gives " == " joined by " or ", and any other type gives " == " joined by " and ".
            // For example, Any with gender=M and age=30 yields "([gender] == 'M') or ([age] ==
            // '30')".
            string sformula = "";
            string stringoperator = " == ";
            if (cg.condition_type == "None") { stringoperator = " != "; }
            string groupoperator = " and ";
            if (cg.condition_type == "Any") { groupoperator = " or "; }

            // A sub group with nothing in its formula is left out, like a condition that drops out.
            var subformulas = cg.sub_groups.Select(scg => BuildStringFormula(scg)).Where(a => a != "").ToList();

            // With no conditions sformula stays empty, so the result is made only of sub groups or
            // is "".
            if (cg.branching_conditions.Any())
            {
                List<branching_condition> newbclist = new List<branching_condition>();

                foreach (var bc in cg.branching_conditions)
                {
                    // A variable belonging to a data-collecting "All That Apply" panel is matched
                    // against that panel's choice lines. For choices "Red\nGreen\nBlue" and value
                    // "Green", the condition becomes [color_2] == 'True'. A value matching no line
                    // adds no term.
                    if (PSBM.script_panels.Where(a => a.panel_data_collection && a.panel_field_type == "All That Apply").Select(a => a.panel_variable_name).ToList().Contains(bc.variable_name))
                    {
                        // The counter starts at 1 and advances only on non-blank lines, because
                        // blank lines are filtered out before the loop.
                        int i = 1;
                        foreach (var item in PSBM.script_panels.Where(a => a.panel_variable_name == bc.variable_name).Select(a => a.panel_data_choices).FirstOrDefault().Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None).Where(a => !string.IsNullOrWhiteSpace(a)).ToList())
                        {
                            if (item == bc.variable_value)
                            {
                                newbclist.Add(new branching_condition
                                {
                                    variable_name = bc.variable_name + "_" + i.ToString(),
                                    variable_value = "True",
                                });
                            }
                            i++;
                        }
                    }
                    else
                    {
                        // Plain answers and database field values keep their name and value as
                        // written in the condition.
                        newbclist.Add(bc);
                    }
                }
                // Values are wrapped in single quotes, so NCalc compares them as strings, and the
                // bracketed names are resolved from the Parameters filled in SampleScriptBtnClick.
                // Under "None" an expanded term reads ([color_2] != 'True'), meaning that choice
                // was not ticked.
                sformula = String.Join(groupoperator, newbclist.Select(a => "([" + a.variable_name + "]" + stringoperator + "'" + a.variable_value + "')").ToList());

                // The joiner is added only when terms come before it and sub groups follow, so
                // the formula never starts or ends with a dangling operator.
                if (newbclist.Any() && subformulas.Any())
                {
                    sformula += groupoperator;
                }
            }

            

            // Each sub group is wrapped in brackets and joined to the next with the group's own
            // operator.
            sformula += String.Join(groupoperator, subformulas.Select(a => "(" + a + ")"));

            // An empty string means "no usable conditions"; callers test for exactly "" to skip or
            // drop the group.
            return sformula;
        }

        private void FileNewBtn()
        {
            // Replaces the whole script model; the run state in SS is not reset here.
            PSBM = new PhoneScriptBuilderM();
            StateHasChanged();
        }

        /// <summary>
        /// The download is named from script_title plus ".CallScript", and the UTF-8 bytes are sent
        /// to JavaScript as a base64 string.
        /// </summary>
        private async Task FileSaveAsBtn()
        {
            // Create the JSON representation of the file
            string jsonToDisplay = Newtonsoft.Json.JsonConvert.SerializeObject(PSBM);
            // Convert the JSON content to a Byte[]
            byte[] byteArray = Encoding.UTF8.GetBytes(jsonToDisplay);
            // Invoke the JS interop method
            await JS.InvokeAsync<object>(
                "saveAsFile", PSBM.script_title + ".CallScript", Convert.ToBase64String(byteArray));
        }

        /// <summary>
        /// Reverses FileSaveAsBtn: the first chosen file is read fully into memory, decoded as
        /// UTF-8 and deserialized, replacing PSBM.
        /// </summary>
        private async Task LoadScriptBtn(IFileListEntry[] files)
        {
            var file = files.FirstOrDefault();
            // With no file chosen the current script is left untouched.
            if (file != null)
            {
                var ms = new MemoryStream();
                await file.Data.CopyToAsync(ms);
                string jsonString = System.Text.Encoding.UTF8.GetString(ms.ToArray());
                PSBM = JsonConvert.DeserializeObject<PhoneScriptBuilderM>(jsonString);
                StateHasChanged();
            }
        }

        private void FileExport()
        {
            // Opening only sets the flag; StateHasChanged makes the modal render.
            ExportScriptModalOpen = true;
            StateHasChanged();
        }

        private void CloseExportScriptModal()
        {
            ExportScriptModalOpen = false;
            StateHasChanged();
        }

        /// <summary>
        /// Example: "&lt;p&gt;Hi&lt;/p&gt;&lt;p&gt;a &amp;amp; b&lt;/p&gt;" becomes "Hi\na &amp;
        /// b". The first p has no previous sibling, so no newline is written before it; the second
        /// writes "\n", and its text is de-entitized.
        /// </summary>
        public static string ConvertToPlainText(string html)
        {
            var doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(html);

            var writer = new StringWriter();
            ConvertTo(doc.DocumentNode, writer);
            writer.Flush();

            return writer.ToString();
        }

        /// <summary>
        /// Works recursively with ConvertContentTo, which feeds each child back into this method,
        /// so the whole tree is walked depth first in document order.
        /// </summary>
        private static void ConvertTo(HtmlNode node, TextWriter outText)
        {
            string html;
            switch (node.NodeType)
            {
                case HtmlNodeType.Comment:
                    // don't output comments
                    break;

                case HtmlNodeType.Document:
                    ConvertContentTo(node, outText);
                    break;

                case HtmlNodeType.Text:
                    // script and style must not be output
                    string parentName = node.ParentNode.Name;
                    if ((parentName == "script") || (parentName == "style"))
                        break;

                    // get text
                    html = ((HtmlTextNode) node).Text;

                    // is it in fact a special closing node output as text?
                    if (HtmlNode.IsOverlappedClosingElement(html))
                        break;

                    // check the text is meaningful and not a bunch of whitespaces
                    if (html.Trim().Length > 0)
                    {
                        // Text is written as found, with inner spaces kept; only text nodes that
                        // are entirely whitespace are dropped.
                        outText.Write(HtmlEntity.DeEntitize(html));
                    }
                    break;

                // Tags themselves write nothing; only p and br add newlines. A whitespace text
                // node before a p still counts as its previous sibling.
                case HtmlNodeType.Element:
                    switch (node.Name)
                    {
                        // A paragraph after other content starts on a new line, as br does, and
                        // every element's children are still walked.
                        case "p":
                            if (node.PreviousSibling != null)
                            {
                                outText.Write("\n");
                            }
                            break;
                        case "br":
                            outText.Write("\n");
                            break;
                    }

                    if (node.HasChildNodes)
                    {
                        ConvertContentTo(node, outText);
                    }
                    break;
            }
        }

        /// <summary>
        /// Children are visited in document order, so the output text keeps the page's reading
        /// order.
        /// </summary>
        private static void ConvertContentTo(HtmlNode node, TextWriter outText)
        {
            foreach (HtmlNode subnode in node.ChildNodes)
            {
                ConvertTo(subnode, outText);
            }
        }

        private void VariableName_KeyUp(KeyboardEventArgs args)
        {
            // The alert call is not awaited, so the spaces are stripped at once whatever the alert
            // does.
            if (args.Code == "Space")
            {
                JS.InvokeAsync<object>("NoSpacesAllowedAlert");
            }
            // Every space is removed, not only the one just typed; a null name stays null.
            SelectedScriptPanel.panel_variable_name = SelectedScriptPanel.panel_variable_name?.Replace(" ", "");
        }

        /// <summary>
        /// originalvariablename holds the last accepted name. A rename is undone if any branch
        /// condition still uses the old name. The search covers conditions directly on each branch
        /// and those in its immediate sub groups. The duplicate check then runs whether or not a
        /// rename happened.
        /// </summary>
        private void ValidateDuplicates()
        {
            // With no baseline name the rename check is skipped, and the baseline is not set here.
            if (!string.IsNullOrWhiteSpace(originalvariablename))
            {
                if (originalvariablename != SelectedScriptPanel.panel_variable_name)
                {
                    foreach (var sp in PSBM.script_panels)
                    {
                        foreach (var pn in sp.panel_navigations)
                        {
                            foreach (var nb in pn.navigation_branches)
                            {
                                foreach (var bc in nb.branch_conditions.branching_conditions)
                                {
                                    if (bc.variable_name == originalvariablename)
                                    {
                                        // Restoring the old name and returning at once means the
                                        // first reference found is the only one reported.
                                        SelectedScriptPanel.panel_variable_name = originalvariablename;                                        
                                        JS.InvokeAsync<object>("CantchangevariableAlert", sp.panel_index.ToString(), pn.navigation_text);
                                        return;
                                    }
                                }

                                foreach (var bcg in nb.branch_conditions.sub_groups)
                                {
                                    foreach (var bc in bcg.branching_conditions)
                                    {
                                        if (bc.variable_name == originalvariablename)
                                        {
                                            SelectedScriptPanel.panel_variable_name = originalvariablename;
                                            JS.InvokeAsync<object>("CantchangevariableAlert", sp.panel_index.ToString(), pn.navigation_text);
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Only a rename that no condition blocked becomes the new baseline.
                    originalvariablename = SelectedScriptPanel.panel_variable_name;
                }
            }

            if (!string.IsNullOrWhiteSpace(SelectedScriptPanel.panel_variable_name))
            {
                // Compared with every other panel's name; panel 5 typing "age" while panel 3
                // already uses "age" clears both the name and the baseline.
                if (PSBM.script_panels.Where(a => a.panel_index != SelectedScriptPanel.panel_index).Select(a=>a.panel_variable_name).ToList().Contains(SelectedScriptPanel.panel_variable_name))
                {
                    JS.InvokeAsync<object>("NoDuplicatesAllowedAlert");
                    SelectedScriptPanel.panel_variable_name = null;
                    originalvariablename = null;
                }
            }


        }

        private void CloseDBFieldsPane()
        {
            DBFieldsOpen = false;
            StateHasChanged();
        }

        private void OpenDBFieldsPane()
        {
            // The snapshot takes new objects holding only index and abbreviation, so edits made in
            // the pane to PSBM.db_fields do not change it.
            originaldbfs = new List<database_fields>();
            PSBM.db_fields.ForEach((a) =>
            {
                originaldbfs.Add(new database_fields { db_field_index = a.db_field_index, db_field_abbreviation = a.db_field_abbreviation });
            });
            DBFieldsOpen = true;
            StateHasChanged();
        }

        /// <summary>
        /// Deletion is refused with an alert while any branch condition, directly or in an
        /// immediate sub group, names this field's abbreviation.
        /// </summary>
        private void DeleteDBField(int db_field_index)
        {
            var dbf = PSBM.db_fields.Where(a => a.db_field_index == db_field_index).FirstOrDefault();

            if (PSBM.script_panels.Any())
            {
                foreach (var sp in PSBM.script_panels)
                {
                    foreach (var pn in sp.panel_navigations)
                    {
                        foreach (var nb in pn.navigation_branches)
                        {
                            foreach (var bc in nb.branch_conditions.branching_conditions)
                            {
                                if (bc.variable_name == dbf.db_field_abbreviation)
                                {
                                    JS.InvokeAsync<object>("CantdeletevariableAlert", sp.panel_index.ToString(), pn.navigation_text);
                                    return;
                                }
                            }

                            foreach (var bcg in nb.branch_conditions.sub_groups)
                            {
                                foreach (var bc in bcg.branching_conditions)
                                {
                                    if (bc.variable_name == dbf.db_field_abbreviation)
                                    {
                                        JS.InvokeAsync<object>("CantdeletevariableAlert", sp.panel_index.ToString(), pn.navigation_text);
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }            

            //if we made it to this point, we can delete the item
            PSBM.db_fields.Remove(dbf);
            // The matching snapshot entry is removed by index so both lists keep the same members.
            originaldbfs.Remove(originaldbfs.Where(a => a.db_field_index == db_field_index).FirstOrDefault());
            //Resave them in nice order
            int z = 1;
            // Renumbering closes the gap: with indexes 1, 2, 3 and 2 deleted, the fields that were
            // 1 and 3 become 1 and 2.
            foreach (var bdf in PSBM.db_fields.OrderBy(a => a.db_field_index))
            {
                bdf.db_field_index = z;
                z++;
            }
            z = 1;
            // The snapshot is renumbered in the same order so its indexes stay paired with the
            // live fields.
            foreach (var bdf in originaldbfs.OrderBy(a => a.db_field_index))
            {
                bdf.db_field_index = z;
                z++;
            }
            StateHasChanged();
        }

        private void SetDBFieldChoices(int db_field_index)
        {
            // The field is looked up by index; the choices modal then edits that same object.
            SelectedDBF = PSBM.db_fields.Where(a => a.db_field_index == db_field_index).FirstOrDefault();
            DBFieldsChoicesModalOpen = true;
            StateHasChanged();
        }

        private void AddNewDBField()
        {
            database_fields dbf = new database_fields();

            if (PSBM.db_fields.Any())
            {
                // Max plus one keeps indexes unique even after deletions, e.g. indexes 1 and 2
                // give 3.
                dbf.db_field_index = PSBM.db_fields.Max(x => x.db_field_index) + 1;
            }
            else
            {
                dbf.db_field_index = 1;
            }

            // Appends "_" and the index to the abbreviation the new object starts with, so index 4
            // gives a name ending in "_4".
            dbf.db_field_abbreviation = dbf.db_field_abbreviation + "_" + dbf.db_field_index;
            PSBM.db_fields.Add(dbf);

            // The snapshot is rebuilt so it includes the new field.
            originaldbfs = new List<database_fields>();
            PSBM.db_fields.ForEach((a) =>
            {
                originaldbfs.Add(new database_fields { db_field_index = a.db_field_index, db_field_abbreviation = a.db_field_abbreviation });
            });

            StateHasChanged();
        }

        private void CloseDBFCModal()
        {
            DBFieldsChoicesModalOpen = false;
            StateHasChanged();
        }

        private void CloseCallChoicesModal()
        {
            //If a value has not been set, throw an alert
            if (PSBM.db_fields.Where(a => string.IsNullOrWhiteSpace(a.selectedfieldvalue)).Any())
            {
                JS.InvokeAsync<object>("MustChooseAllValuesAlert");
                return;
            }

            // Fields with a blank abbreviation are not stored. The rest are saved by abbreviation,
            // the same update-or-add way as answers, so branch formulas can test them as
            // parameters.
            foreach (var dbf in PSBM.db_fields.Where(a=>!string.IsNullOrWhiteSpace(a.db_field_abbreviation)).ToList())
            {
                //Check to see if a previous value is saved
                var existingcda = SS.CallData.Where(a => a.variable_name == dbf.db_field_abbreviation).FirstOrDefault();
                if (existingcda != null)
                {
                    //Update the values
                    existingcda.variable_value = dbf.selectedfieldvalue;
                }
                else
                {
                    //Add it to the list
                    SS.CallData.Add(new CallDataCollection { variable_name = dbf.db_field_abbreviation, variable_value = dbf.selectedfieldvalue });
                }
            }

            // The modal closes only after all values are stored in SS.CallData.
            SampleScriptFieldChoicesOpen = false;
            StateHasChanged();
        }
    }
}
