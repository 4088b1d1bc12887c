/*
 * Exports the script held in PSBM as a downloadable file, in the form chosen by ExpM.Format. For
 * "Word" it builds a landscape document in memory: a title table, a six-column step table in which
 * each panel takes one row per navigation, and a list of call results, saved as .docx. For "SQL"
 * it takes the text returned by ExpM.ConvertScriptToSQL and encodes it as UTF-8. Both paths pass a
 * file name and the Base64 bytes to saveAsFile through JS.InvokeAsync. Any other format value
 * writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using PhoneScriptBuilder.DataModel;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using HtmlAgilityPack;

namespace PhoneScriptBuilder.Pages
{
    public partial class Index: ComponentBase
    {
        /// <summary>
        /// Format strings are compared exactly, case included, so a value such as "word" or "Sql"
        /// matches neither branch and the method completes without any download.
        /// </summary>
        public async Task DownloadScript()
        {
            if (ExpM.Format == "Word")
            {
                using (var document = new Syncfusion.DocIO.DLS.WordDocument())
                {
                    //Adding a new section to the document.
                    Syncfusion.DocIO.DLS.IWSection section = document.AddSection();
                    section.PageSetup.Margins.All = 37;
                    section.PageSetup.Orientation = Syncfusion.DocIO.DLS.PageOrientation.Landscape;

                    //Adding a new Table to the Word document and specifying the header and body rows.
                    Syncfusion.DocIO.DLS.IWTable table = section.AddTable();
                    // The title sits in its own single-cell table. Its width of 760 equals the sum
                    // of the six step columns (30+280+100+150+100+100), so both tables have the
                    // same total width.
                    table.ResetCells(1, 1);
                    Syncfusion.DocIO.DLS.IWTextRange txtRange = ((Syncfusion.DocIO.DLS.WTextBody)table[0, 0]).AddParagraph().AppendText(PSBM.script_title);
                    table[0, 0].Width = 760;
                    table.TableFormat.Paddings.All = 5;
                    txtRange.CharacterFormat.FontName = "Arial";
                    txtRange.CharacterFormat.FontSize = 8;
                    txtRange.CharacterFormat.Bold = true;

                    // Reassigning table only changes the local reference; the title table stays in
                    // the section. From here on, table is the step table, and its row 0 is the
                    // header.
                    table = section.AddTable();
                    // This creates one header row of six cells. Data rows are appended per panel
                    // in the loop below, so data row indexes start at 1.
                    table.ResetCells(1, 6);
                    //set width
                    txtRange = ((Syncfusion.DocIO.DLS.WTextBody)table[0, 0]).AddParagraph().AppendText("STEP");
                    table[0, 0].Width = 30;
                    ((Syncfusion.DocIO.DLS.WTextBody)table[0, 0]).LastParagraph.ParagraphFormat.HorizontalAlignment = Syncfusion.DocIO.DLS.HorizontalAlignment.Center;
                    table.TableFormat.Paddings.All = 3;
                    txtRange.CharacterFormat.FontName = "Arial";
                    txtRange.CharacterFormat.FontSize = 8;
                    txtRange.CharacterFormat.Bold = true;

                    txtRange = ((Syncfusion.DocIO.DLS.WTextBody)table[0, 1]).AddParagraph().AppendText("SCRIPT TEXT");
                    table[0, 1].Width = 280;
                    ((Syncfusion.DocIO.DLS.WTextBody)table[0, 1]).LastParagraph.ParagraphFormat.HorizontalAlignment = Syncfusion.DocIO.DLS.HorizontalAlignment.Center;
                    table.TableFormat.Paddings.All = 3;
                    txtRange.CharacterFormat.FontName = "Arial";
                    txtRange.CharacterFormat.FontSize = 8;
                    txtRange.CharacterFormat.Bold = true;

                    txtRange = ((Syncfusion.DocIO.DLS.WTextBody)table[0, 2]).AddParagraph().AppendText("BUTTON");
                    table[0, 2].Width = 100;
                    ((Syncfusion.DocIO.DLS.WTextBody)table[0, 2]).LastParagraph.ParagraphFormat.HorizontalAlignment = Syncfusion.DocIO.DLS.HorizontalAlignment.Center;
                    table.TableFormat.Paddings.All = 3;
                    txtRange.CharacterFormat.FontName = "Arial";
                    txtRange.CharacterFormat.FontSize = 8;
                    txtRange.CharacterFormat.Bold = true;

                    txtRange = ((Syncfusion.DocIO.DLS.WTextBody)table[0, 3]).AddParagraph().AppendText("NEXT STEP");
                    table[0, 3].Width = 150;
                    ((Syncfusion.DocIO.DLS.WTextBody)table[0, 3]).LastParagraph.ParagraphFormat.HorizontalAlignment = Syncfusion.DocIO.DLS.HorizontalAlignment.Center;
                    table.TableFormat.Paddings.All = 3;
                    txtRange.CharacterFormat.FontName = "Arial";
                    txtRange.CharacterFormat.FontSize = 8;
                    txtRange.CharacterFormat.Bold = true;

                    txtRange = ((Syncfusion.DocIO.DLS.WTextBody)table[0, 4]).AddParagraph().AppendText("VARIABLE");
                    table[0, 4].Width = 100;
                    ((Syncfusion.DocIO.DLS.WTextBody)table[0, 4]).LastParagraph.ParagraphFormat.HorizontalAlignment = Syncfusion.DocIO.DLS.HorizontalAlignment.Center;
                    table.TableFormat.Paddings.All = 3;
                    txtRange.CharacterFormat.FontName = "Arial";
                    txtRange.CharacterFormat.FontSize = 8;
                    txtRange.CharacterFormat.Bold = true;

                    txtRange = ((Syncfusion.DocIO.DLS.WTextBody)table[0, 5]).AddParagraph().AppendText("OPTIONS");
                    table[0, 5].Width = 100;
                    ((Syncfusion.DocIO.DLS.WTextBody)table[0, 5]).LastParagraph.ParagraphFormat.HorizontalAlignment = Syncfusion.DocIO.DLS.HorizontalAlignment.Center;
                    table.TableFormat.Paddings.All = 3;
                    txtRange.CharacterFormat.FontName = "Arial";
                    txtRange.CharacterFormat.FontSize = 8;
                    txtRange.CharacterFormat.Bold = true;

                    // current_row is the index of the first table row that belongs to the panel
                    // being written. It starts at 1 because row 0 is the header.
                    int current_row = 1;
                    foreach (scriptpanel sp_scriptpanel in PSBM.script_panels)
                    {
                        // nr is the number of rows the panel takes: one per navigation, or one
                        // when it has none, so every panel gets at least one row. For example, a
                        // panel with 3 navigations at current_row 1 uses rows 1 to 3, and the next
                        // panel starts at row 4.
                        int nr = 1;
                        if (sp_scriptpanel.panel_navigations.Any())
                        {
                            nr = sp_scriptpanel.panel_navigations.Count();
                        }
                        // AddRow appends at the end of the table, and earlier panels have already
                        // filled every previous row. So the nr new rows are exactly current_row
                        // through current_row + nr - 1.
                        for (int i = 1; i <= nr; i++)
                        {
                            table.AddRow();
                        }

                        // The step number goes in the panel's first row. The vertical merge below
                        // joins column 0 over all nr rows, so the number shows once beside every
                        // button. With nr of 1, the merge spans a single row.
                        txtRange = ((Syncfusion.DocIO.DLS.WTextBody)table[current_row, 0]).AddParagraph().AppendText(sp_scriptpanel.panel_index.ToString());
                        table[current_row, 0].Width = 30;
                        ((Syncfusion.DocIO.DLS.WTextBody)table[current_row, 0]).LastParagraph.ParagraphFormat.HorizontalAlignment = Syncfusion.DocIO.DLS.HorizontalAlignment.Center;
                        table[current_row, 0].CellFormat.VerticalAlignment = Syncfusion.DocIO.DLS.VerticalAlignment.Middle;
                        table.TableFormat.Paddings.All = 3;
                        txtRange.CharacterFormat.FontName = "Arial";
                        txtRange.CharacterFormat.FontSize = 8;
                        table.ApplyVerticalMerge(0, current_row, (current_row + (nr - 1)));

                        // ConvertToPlainText turns the panel's stored panel_html into the string
                        // written to the script text cell. That cell is merged over the panel's
                        // rows, the same way as the step number.
                        string clean_text = ConvertToPlainText(sp_scriptpanel.panel_html);

                        txtRange = ((Syncfusion.DocIO.DLS.WTextBody)table[current_row, 1]).AddParagraph().AppendText(clean_text);
                        table[current_row, 1].Width = 280;
                        table[current_row, 1].CellFormat.VerticalAlignment = Syncfusion.DocIO.DLS.VerticalAlignment.Middle;
                        table.TableFormat.Paddings.All = 3;
                        txtRange.CharacterFormat.FontName = "Arial";
                        txtRange.CharacterFormat.FontSize = 8;
                        table.ApplyVerticalMerge(1, current_row, (current_row + (nr - 1)));

                        // The button and next-step columns are not merged. Navigation nn goes in
                        // row current_row + nn, which stays inside the panel's rows because nn
                        // counts up to at most nr - 1.
                        if (sp_scriptpanel.panel_navigations.Any()) {
                            int nn = 0;
                            foreach (panel_navigation sp_panelnavigation in sp_scriptpanel.panel_navigations) { 
                                
                                txtRange = ((Syncfusion.DocIO.DLS.WTextBody)table[current_row + nn, 2]).AddParagraph().AppendText(sp_panelnavigation.navigation_text);
                                table[current_row + nn, 2].Width = 100;
                                table[current_row + nn, 2].CellFormat.VerticalAlignment = Syncfusion.DocIO.DLS.VerticalAlignment.Middle;
                                table.TableFormat.Paddings.All = 3;
                                txtRange.CharacterFormat.FontName = "Arial";
                                txtRange.CharacterFormat.FontSize = 8;
                                nn += 1;
                            }
                        }
                        else
                        {
                            // With no navigations, the panel's single row still gets an empty cell
                            // with the same width, alignment and font as the other button cells.
                            txtRange = ((Syncfusion.DocIO.DLS.WTextBody)table[current_row, 2]).AddParagraph().AppendText("");
                            table[current_row, 2].Width = 100;
                            table[current_row, 2].CellFormat.VerticalAlignment = Syncfusion.DocIO.DLS.VerticalAlignment.Middle;
                            table.TableFormat.Paddings.All = 3;
                            txtRange.CharacterFormat.FontName = "Arial";
                            txtRange.CharacterFormat.FontSize = 8;
                        }

                        if (sp_scriptpanel.panel_navigations.Any())
                        {
                            int nn = 0;
                            foreach (panel_navigation sp_panelnavigation in sp_scriptpanel.panel_navigations)
                            {
                                // The next-step text depends on navigation_action. Any action
                                // other than the three names compared here (exact match) leaves
                                // the cell empty.
                                string selectednext = "";
                                if (sp_panelnavigation.navigation_action == "End Call")
                                {
                                    selectednext = sp_panelnavigation.navigation_selected_results_display;
                                }
                                else if (sp_panelnavigation.navigation_action == "Skip")
                                {
                                    // Because of the null-conditional, a Skip with no selected
                                    // panel yields just "To " with nothing after it.
                                    selectednext = "To " + sp_panelnavigation.navigation_selected_panel?.panel_index;
                                }
                                else if (sp_panelnavigation.navigation_action == "Branching")
                                {
                                    // Each branch becomes "<result> to <panel>" on its own line.
                                    // For example, a navigation with two branches fills its cell
                                    // with two such lines separated by \n.
                                    selectednext = string.Join("\n", sp_panelnavigation.navigation_branches.Select(aspnb => aspnb.navigation_branch_result + " to " + aspnb.navigation_branch_panel).ToList());
                                }

                                txtRange = ((Syncfusion.DocIO.DLS.WTextBody)table[current_row + nn, 3]).AddParagraph().AppendText(selectednext);
                                table[current_row + nn, 3].Width = 150;
                                table[current_row + nn, 3].CellFormat.VerticalAlignment = Syncfusion.DocIO.DLS.VerticalAlignment.Middle;
                                table.TableFormat.Paddings.All = 3;
                                txtRange.CharacterFormat.FontName = "Arial";
                                txtRange.CharacterFormat.FontSize = 8;
                                nn += 1;
                            }
                        }
                        else
                        {
                            // As in the button column, a panel without navigations gets one empty,
                            // formatted next-step cell.
                            txtRange = ((Syncfusion.DocIO.DLS.WTextBody)table[current_row, 3]).AddParagraph().AppendText("");
                            table[current_row, 3].Width = 150;
                            table[current_row, 3].CellFormat.VerticalAlignment = Syncfusion.DocIO.DLS.VerticalAlignment.Middle;
                            table.TableFormat.Paddings.All = 3;
                            txtRange.CharacterFormat.FontName = "Arial";
                            txtRange.CharacterFormat.FontSize = 8;
                        }

                        // The variable name is written once and merged across the panel's rows. A
                        // null or whitespace name becomes an empty cell.
                        txtRange = ((Syncfusion.DocIO.DLS.WTextBody)table[current_row, 4]).AddParagraph().AppendText(string.IsNullOrWhiteSpace(sp_scriptpanel.panel_variable_name) ? "" : sp_scriptpanel.panel_variable_name);
                        table[current_row, 4].Width = 100;
                        table[current_row, 4].CellFormat.VerticalAlignment = Syncfusion.DocIO.DLS.VerticalAlignment.Middle;
                        table.TableFormat.Paddings.All = 3;
                        txtRange.CharacterFormat.FontName = "Arial";
                        txtRange.CharacterFormat.FontSize = 8;
                        table.ApplyVerticalMerge(4, current_row, (current_row + (nr - 1)));

                        // Options are filled only for data-collection panels. "Free Text" is
                        // written literally, and the two choice types list their choices. Any
                        // other field type, or null choices, leaves the cell empty.
                        string optionstext = "";
                        if (sp_scriptpanel.panel_data_collection)
                        {
                            if (sp_scriptpanel.panel_field_type == "Free Text")
                            {
                                optionstext = "Free Text";
                            }
                            else if (sp_scriptpanel.panel_field_type == "Multiple Choice" || sp_scriptpanel.panel_field_type == "All That Apply")
                            {
                                if (sp_scriptpanel.panel_data_choices != null)
                                {
                                    // Choices are split on CRLF, CR or LF, with blank or
                                    // whitespace-only lines dropped, then rejoined with \n. For
                                    // example, "Red\r\n\r\nBlue" becomes "Red\nBlue".
                                    List<string> lines = sp_scriptpanel.panel_data_choices
                                        .Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None)
                                        .Where(a => !string.IsNullOrWhiteSpace(a)).ToList();
                                    optionstext = string.Join("\n", lines);
                                }
                            }
                        }

                        txtRange = ((Syncfusion.DocIO.DLS.WTextBody)table[current_row, 5]).AddParagraph().AppendText(optionstext);
                        table[current_row, 5].Width = 100;
                        table[current_row, 5].CellFormat.VerticalAlignment = Syncfusion.DocIO.DLS.VerticalAlignment.Middle;
                        table.TableFormat.Paddings.All = 3;
                        txtRange.CharacterFormat.FontName = "Arial";
                        txtRange.CharacterFormat.FontSize = 8;
                        table.ApplyVerticalMerge(5, current_row, (current_row + (nr - 1)));

                        // Advancing by nr keeps current_row on the first row that the next panel
                        // will append.
                        current_row = current_row + nr;
                    }

                    // An empty paragraph separates the step table from the Call Results heading.
                    section.AddParagraph();
                    txtRange = section.AddParagraph().AppendText("Call Results");
                    txtRange.CharacterFormat.FontName = "Arial";
                    txtRange.CharacterFormat.FontSize = 8;
                    txtRange.CharacterFormat.Bold = true;

                    foreach (call_results sp_endresult in PSBM.script_call_results)
                    {
                        string call_result_line = "";
                        // Each result becomes one paragraph of the form "abbreviation =
                        // description". A null or blank part becomes empty, so a result with
                        // neither part prints " = ".
                        call_result_line = (string.IsNullOrWhiteSpace(sp_endresult.abbreviation) ? "" : sp_endresult.abbreviation) + " = " + (string.IsNullOrWhiteSpace(sp_endresult.description) ? "" : sp_endresult.description);
                        txtRange = section.AddParagraph().AppendText(call_result_line);
                        txtRange.CharacterFormat.FontName = "Arial";
                        txtRange.CharacterFormat.FontSize = 8;
                    }
                    // The document is saved into memory as Docx and the whole file is sent as
                    // Base64 in one call. The file name is the script title plus .docx, with the
                    // title used exactly as it stands.
                    using (var stream = new MemoryStream())
                    {
                        document.Save(stream, Syncfusion.DocIO.FormatType.Docx);
                        byte[] bytesInStream = stream.ToArray();

                        await JS.InvokeAsync<object>(
                          "saveAsFile",
                          PSBM.script_title + ".docx",
                          Convert.ToBase64String(bytesInStream));
                    }
                }
            }
            else if (ExpM.Format == "SQL")
            {
                // The SQL text comes whole from ExpM.ConvertScriptToSQL. It is encoded as UTF-8
                // before Base64 and named from ExpM.DatabaseScriptName plus .sql.
                string test_copy_to_var = ExpM.ConvertScriptToSQL(PSBM);

                byte[] bytesInStream = Encoding.UTF8.GetBytes(test_copy_to_var);

                await JS.InvokeAsync<object>(
                  "saveAsFile",
                  ExpM.DatabaseScriptName + ".sql",
                  Convert.ToBase64String(bytesInStream));
            }
        }
    }
}
