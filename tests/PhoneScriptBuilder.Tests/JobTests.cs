/*
 * Drives the phone script page through bUnit as a user would, one test per job, and checks both
 * the rendered markup and the PhoneScriptBuilderM model that Script exposes. Elements are found by
 * CSS class and id and then clicked, changed, typed into or blurred, so those selectors are part
 * of what the tests pin down. Helpers such as AddPanels, Collect, Navigate and Branch set up
 * state, and Alerts and Download are used to count named alerts and to fetch downloaded files by
 * name. Downloaded files are checked by parsing them, JSON with Newtonsoft.Json and Word files
 * with the OpenXml SDK.
 */
using Bunit;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.AspNetCore.Components.Web;
using Newtonsoft.Json;
using PhoneScriptBuilder.DataModel;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace PhoneScriptBuilder.Tests
{
    /// <summary>
    /// One short test for each job of the page, used as a user would.
    /// </summary>
    public class JobTests : PageTest
    {
        /// <summary>
        /// In bUnit, Find throws when nothing matches, so the two bare Find calls assert that the
        /// play button and the new-panel button are rendered. The title input must start as
        /// Untitled Script, and the header must hold all four menu buttons.
        /// </summary>
        [Fact]
        public void Start_ShowsHeaderAndNewPanelButton()
        {
            Assert.Equal("Untitled Script", Page.Find(".script_title_input").GetAttribute("value"));
            foreach (var text in new[] { "File", "Results", "Merge Fields", "Database Fields" })
            {
                Assert.Contains(Page.FindAll(".navheader button"), b => b.TextContent.Trim() == text);
            }
            Page.Find(".playscript_btn");
            Page.Find("button.newpanelbutton");
        }

        /// <summary>
        /// Changing the title input must write straight into Script.script_title, with no separate
        /// save step in between.
        /// </summary>
        [Fact]
        public void ScriptTitle_SetsTitle()
        {
            Page.Find(".script_title_input").Change("Survey");
            Assert.Equal("Survey", Script.script_title);
        }

        /// <summary>
        /// Panel 1 gets a Skip navigation to another panel, and its summary must show the
        /// navigation text, '-' for a panel that collects nothing, and the default script text.
        /// After the second of three panels is deleted, the remaining titles must be renumbered 1)
        /// and 2), and the link stored on panel 1 must report panel_index 2.
        /// </summary>
        [Fact]
        public void Panels_AddShowAndDeleteRenumbersKeepingLinks()
        {
            AddPanels(3);
            Page.FindAll(".clickablescriptportion")[0].Click();
            Click("+ New Navigation");
            Page.FindAll("#navsbmnu1 button")[1].Click();
            Page.FindAll("#selectsbmnu1 button")[1].Click();
            Last(".closepaneleditorbtn").Click();
            Assert.Contains("Nav Text - Skip: Panel Title", Page.FindAll(".navigationtext")[0].InnerHtml);
            Assert.Equal("-", Page.FindAll(".datacollectiontext")[0].TextContent);
            Assert.Contains("Panel script.", Page.FindAll(".scripttext")[0].TextContent);

            Page.FindAll(".trashpanelbutton")[1].Click();

            Assert.Equal(new[] { "1) Panel Title", "2) Panel Title" }, Page.FindAll(".scripttitle").Select(a => a.TextContent));
            Assert.Equal(2, Script.script_panels[0].panel_navigations[0].navigation_selected_panel.panel_index);
        }

        /// <summary>
        /// Sets every editor field in one pass. Typing 'answer one' and releasing Space raises
        /// NoSpacesAllowedAlert exactly once, and the stored name ends as 'answerone'. The choices
        /// text 'Yes\n\n \nNo' is stored as 'Yes\nNo', so empty and blank-only lines are dropped
        /// and the order is kept. The summary joins the kept choices with ', ' after '(Required)
        /// Multiple Choice - '.
        /// </summary>
        [Fact]
        public void EditPanel_SetsFieldsAndShowsSummary()
        {
            AddPanels(1);
            Page.Find(".clickablescriptportion").Click();
            Page.Find(".panel-editor input.panel-edit-title").Change("Greeting");
            Page.Find("textarea.rte-content").Change("<p>Hello</p>");
            Page.Find(".customcheckbox input").Change(true);
            Page.Find(".fieldtypeinputs select").Change("Multiple Choice");
            Page.Find(".variablenameinput").Input("answer one");
            Page.Find(".variablenameinput").KeyUp(new KeyboardEventArgs { Code = "Space" });
            Page.Find(".variablenameinput").Blur();
            Page.Find(".customcheckbox-alt input").Change(true);
            Page.Find(".choices-edit-text").Change("Yes\n\n \nNo");
            Last(".closepaneleditorbtn").Click();

            var panel = Script.script_panels[0];
            Assert.Equal(("Greeting", "<p>Hello</p>", "answerone", true, "Yes\nNo"), (panel.panel_title, panel.panel_html, panel.panel_variable_name, panel.panel_data_required, panel.panel_data_choices));
            Assert.Equal(1, Alerts("NoSpacesAllowedAlert"));
            Assert.Equal("(Required) Multiple Choice - Yes, No", Page.Find(".datacollectiontext").TextContent);
        }

        /// <summary>
        /// A new merge field keeps its default abbreviation, Abbr, and the merge submenu button
        /// inserts its token into the open panel. SfRichTextEditor's InsertHTML, as shown,
        /// HTML-encodes the text and appends it after '&amp;nbsp;'. The model therefore ends with
        /// '&lt;/p&gt;&amp;nbsp;!&amp;lt;&amp;lt;!Abbr!&amp;gt;&amp;gt;!', and the text area must
        /// show the same value, so model and editor stay in step.
        /// </summary>
        [Fact]
        public void MergeField_InsertsTokenInPanelText()
        {
            Click("Merge Fields");
            Click("+ New Merge Field");
            Last(".closepaneleditorbtn").Click();
            AddPanels(1);
            Page.Find(".clickablescriptportion").Click();
            Page.Find(".merge-submenu button").Click();
            Assert.EndsWith("</p>&nbsp;!&lt;&lt;!Abbr!&gt;&gt;!", Script.script_panels[0].panel_html);
            Assert.EndsWith("!&lt;&lt;!Abbr!&gt;&gt;!", Page.Find("textarea.rte-content").GetAttribute("value"));
        }

        /// <summary>
        /// Panel 1 gets two navigations. The first is labelled Finish, its first submenu button
        /// opens the results list, and DONE is ticked there. The second takes the third button,
        /// Branching, and its branch editor opens and closes. Hovering the nav button must call
        /// opensubmenu with the button id, the submenu id and the container id. Deleting the first
        /// navigation must renumber the other to index 1 while it keeps Branching.
        /// </summary>
        [Fact]
        public void Navigations_AddSetActionsAndDeleteRenumbers()
        {
            AddResult("DONE", "Completed");
            AddPanels(2);
            Page.FindAll(".clickablescriptportion")[0].Click();
            Click("+ New Navigation");
            Click("+ New Navigation");
            Page.FindAll(".navlabel")[0].Change("Finish");
            Page.Find("#navbtn1").MouseOver();
            Assert.Equal(new object[] { "navbtn1", "navsbmnu1", "navitemcnt" }, JSInterop.VerifyInvoke("opensubmenu").Arguments);
            Page.FindAll("#navsbmnu1 button")[0].Click();
            Page.Find("#resultssbmnu1 input").Change(true);
            Page.FindAll("#navsbmnu2 button")[2].Click();
            Page.Find(".branching-btn").Click();
            Assert.Equal("Branches", Page.Find(".branch-edit-title").TextContent);
            Last(".closebranchingbtn").Click();

            Assert.Equal("DONE", Page.Find("#resultbtn1").TextContent);
            Page.FindAll(".navitem .result-remove-btn")[0].Click();

            var nav = Assert.Single(Script.script_panels[0].panel_navigations);
            Assert.Equal((1, "Branching"), (nav.navigation_index, nav.navigation_action));
        }

        /// <summary>
        /// A Branching navigation gets two conditions. The first takes the first action and ticks
        /// DONE in its results list, and the second takes the second action and picks panel 2. Both
        /// still read 'Click to edit' because neither has a condition written. Deleting the first
        /// must renumber the survivor to condition_index 1, with Skip to panel 2 kept.
        /// </summary>
        [Fact]
        public void Branches_AddSetActionsAndDelete()
        {
            AddResult("DONE", "Completed");
            AddPanels(2);
            Page.FindAll(".clickablescriptportion")[0].Click();
            Click("+ New Navigation");
            Page.FindAll("#navsbmnu1 button")[2].Click();
            Page.Find(".branching-btn").Click();
            Click("+ New Condition");
            Click("+ New Condition");
            Page.FindAll("#condsbmnu1 button")[0].Click();
            Page.Find("#condresultssbmnu1 input").Change(true);
            Page.FindAll("#condsbmnu2 button")[1].Click();
            Page.Find("#condselectsbmnu2 button").Click();
            Assert.Equal(new[] { "Click to edit", "Click to edit" }, Page.FindAll(".branching-condition-btn").Select(a => a.TextContent));
            Assert.Equal("DONE", Page.Find("#condresultbtn1").TextContent);
            Assert.Equal("2) Panel Title", Page.Find("#condselectbtn2").TextContent);

            Page.FindAll(".branching-remove-btn")[0].Click();

            var branch = Assert.Single(Script.script_panels[0].panel_navigations[0].navigation_branches);
            Assert.Equal((1, "Skip", 2), (branch.condition_index, branch.branch_action, branch.branch_selected_panel.panel_index));
        }

        /// <summary>
        /// Builds one branch's condition tree. Match type Any joins top-level rows with OR, and a
        /// sub-group set to None shows its row negated, as 'fruit != Apple' inside its own
        /// parentheses. The variable list here offers the collected variable fruit and then the
        /// database field Region, and each value list comes from that source's choices, so Region
        /// gives North and South. The Region row and a second sub-group are removed again, so only
        /// 'fruit = Pear' and the negated group reach the summary.
        /// </summary>
        [Fact]
        public void Conditions_MatchTypeConditionsAndSubGroups()
        {
            AddPanels(2);
            Collect(2, "Multiple Choice", "fruit", "Apple\nPear");
            Script.db_fields.Add(new database_fields { db_field_index = 1, db_field_abbreviation = "Region", db_field_choices = "North\nSouth" });
            Branch(Navigate(1, "Next", "Branching"), "All", "-", 0);
            Page.FindAll(".clickablescriptportion")[0].Click();
            Page.Find(".branching-btn").Click();
            Page.Find(".branching-condition-btn").Click();

            Page.Find(".condition-edit-title select").Change("Any");
            Page.FindAll(".condition-edit-title .condition-btn")[0].Click();
            Page.FindAll(".condition-edit-title .condition-btn")[0].Click();
            Assert.Equal(new[] { "--Select Variable--", "fruit", "Region" }, Page.FindAll(".conditionlist li")[0].QuerySelectorAll("select")[0].QuerySelectorAll("option").Select(a => a.TextContent));
            Page.FindAll(".conditionlist li")[0].QuerySelectorAll("select")[0].Change("fruit");
            Page.FindAll(".conditionlist li")[0].QuerySelectorAll("select")[1].Change("Pear");
            Page.FindAll(".conditionlist li")[1].QuerySelectorAll("select")[0].Change("Region");
            Assert.Equal(new[] { "--Select Value--", "North", "South" }, Page.FindAll(".conditionlist li")[1].QuerySelectorAll("select")[1].QuerySelectorAll("option").Select(a => a.TextContent));
            Page.FindAll(".conditionlist li")[1].QuerySelectorAll("select")[1].Change("South");
            Page.FindAll(".conditionlist .condition-btn")[1].Click();

            Page.FindAll(".condition-edit-title .condition-btn")[1].Click();
            Page.Find(".newconditionnest-title select").Change("None");
            Page.FindAll(".newconditionnest-title .condition-btn")[0].Click();
            Page.Find(".conditionadditionsublist .conditionitems select").Change("fruit");
            Page.FindAll(".conditionadditionsublist .conditionitems select")[1].Change("Apple");
            Page.FindAll(".newconditionnest-title .condition-btn")[1].Click();
            Assert.Equal(2, Page.FindAll(".conditionadditionsublist").Count);
            Page.FindAll(".newconditionnest-title .condition-btn")[5].Click();
            Assert.Single(Page.FindAll(".conditionadditionsublist"));
            Last(".closebranchingbtn").Click();

            Assert.Equal("(fruit = Pear) OR ((fruit != Apple))", Page.Find(".branching-condition-btn").TextContent);
        }

        /// <summary>
        /// Three results are added, and the third becomes C, Callback, always selectable, before
        /// panel 1 gets an End Call navigation. Deleting the first result and adding another must
        /// renumber the indexes to 1, 2, 3. The navigation's result list must be rebuilt to the
        /// same three entries, Abbr, C, Abbr, while its display text is just C.
        /// </summary>
        [Fact]
        public void CallResults_AddEditDeleteAndRefreshLists()
        {
            AddPanels(1);
            Click("Results");
            Click("+ New Result");
            Click("+ New Result");
            Click("+ New Result");
            Page.FindAll(".results-data-row")[2].QuerySelectorAll("input")[0].Change("C");
            Page.FindAll(".results-data-row")[2].QuerySelectorAll("input")[1].Change("Callback");
            Page.FindAll(".results-data-row")[2].QuerySelectorAll("input")[2].Change(true);
            Last(".closepaneleditorbtn").Click();
            var nav = Navigate(1, "Bye", "End Call", 0, 3);

            Click("Results");
            Page.FindAll(".result-remove-btn")[0].Click();
            Click("+ New Result");
            Last(".closepaneleditorbtn").Click();

            Assert.Equal(new[] { (1, "Abbr"), (2, "C"), (3, "Abbr") }, Script.script_call_results.Select(a => (a.call_result_index, a.abbreviation)));
            Assert.True(Script.script_call_results[1].always_selectable);
            Assert.Equal(new[] { "Abbr", "C", "Abbr" }, nav.navigation_selected_results.Select(a => a.result_abbreviation));
            Assert.Equal("C", nav.navigation_selected_results_display);
        }

        /// <summary>
        /// The panel HTML is set directly, with tokens for Abbr and Name, each after its own
        /// '&amp;nbsp;'. Renaming Name to FullName must rewrite its token. Deleting Abbr must
        /// remove its token together with one '&amp;nbsp;', so
        /// '&lt;p&gt;Hi&lt;/p&gt;&amp;nbsp;!&amp;lt;&amp;lt;!Abbr!&amp;gt;&amp;gt;!&amp;nbsp;!&amp;lt;&amp;lt;!Name!&amp;gt;&amp;gt;!'
        /// becomes '&lt;p&gt;Hi&lt;/p&gt;&amp;nbsp;!&amp;lt;&amp;lt;!FullName!&amp;gt;&amp;gt;!'.
        /// The surviving field must be renumbered to 1.
        /// </summary>
        [Fact]
        public void MergeFields_RenameRewritesAndDeleteRemovesTokens()
        {
            AddPanels(1);
            Click("Merge Fields");
            Click("+ New Merge Field");
            Click("+ New Merge Field");
            Page.FindAll(".results-data-row")[1].QuerySelectorAll("input")[0].Change("Name");
            Page.FindAll(".results-data-row")[1].QuerySelectorAll("input")[1].Change("Caller's name");
            Last(".closepaneleditorbtn").Click();
            Script.script_panels[0].panel_html = "<p>Hi</p>&nbsp;!&lt;&lt;!Abbr!&gt;&gt;!&nbsp;!&lt;&lt;!Name!&gt;&gt;!";

            Click("Merge Fields");
            Page.FindAll(".results-data-row")[1].QuerySelectorAll("input")[0].Change("FullName");
            Page.FindAll(".result-remove-btn")[0].Click();
            Last(".closepaneleditorbtn").Click();

            Assert.Equal("<p>Hi</p>&nbsp;!&lt;&lt;!FullName!&gt;&gt;!", Script.script_panels[0].panel_html);
            Assert.Equal((1, "FullName", "Caller's name"), (Script.script_merge_fields.Single().merge_fields_index, Script.script_merge_fields[0].abbreviation, Script.script_merge_fields[0].description));
        }

        /// <summary>
        /// New database fields get numbered default names, Var_Name_1 and Var_Name_2. Typing 'Zip
        /// Code', releasing a key other than Space and leaving the box still stores 'ZipCode'. The
        /// choices '10001\n\n10002' lose the empty line and show on the choices button as '10001,
        /// 10002'. Deleting the first field renumbers the other to 1.
        /// </summary>
        [Fact]
        public void DatabaseFields_AddEditChoicesAndDelete()
        {
            Click("Database Fields");
            Click("+ New Field");
            Click("+ New Field");
            Assert.Equal(new[] { "Var_Name_1", "Var_Name_2" }, Script.db_fields.Select(a => a.db_field_abbreviation));
            var name = Page.FindAll(".modal-dbfields .results-data-row")[1].QuerySelectorAll("input")[0];
            name.Input("Zip Code");
            Page.FindAll(".modal-dbfields .results-data-row")[1].QuerySelectorAll("input")[0].KeyUp(new KeyboardEventArgs { Code = "KeyE" });
            Page.FindAll(".modal-dbfields .results-data-row")[1].QuerySelectorAll("input")[0].Blur();
            Page.FindAll(".modal-dbfields .results-data-row")[1].QuerySelectorAll("input")[1].Change("Postal code");
            Page.FindAll(".choices-btn")[1].Click();
            Page.Find(".dbf-choices-edit-text").Change("10001\n\n10002");
            Last(".closecallendbtn").Click();
            Assert.Equal("10001, 10002", Page.FindAll(".choices-btn")[1].TextContent);

            Page.FindAll(".modal-dbfields .result-remove-btn")[0].Click();

            var field = Assert.Single(Script.db_fields);
            Assert.Equal((1, "ZipCode", "Postal code"), (field.db_field_index, field.db_field_abbreviation, field.db_field_description));
        }

        /// <summary>
        /// Plays a sample call. Closing the value chooser before Region has a value raises
        /// MustChooseAllValuesAlert once, and once South is chosen the call opens on panel 1. Next
        /// on the required free-text panel with no answer raises DataCollectionRequiredAlert, and
        /// with 'Ann' entered the call reaches panel 2. Panel 2 has three branches: one with no
        /// conditions to panel 3, one for buy = No to panel 3, and one for buy = Yes with Region =
        /// South that ends the call. Answering Yes ends on the close-call view showing SALE, so the
        /// last branch is the one taken.
        /// </summary>
        [Fact]
        public void SampleCall_ChoosesValuesAnswersAndFollowsBranches()
        {
            AddResult("SALE", "Sold");
            AddPanels(3);
            Collect(1, "Free Text", "name", null, true);
            Collect(2, "Multiple Choice", "buy", "Yes\nNo");
            Script.db_fields.Add(new database_fields { db_field_index = 1, db_field_abbreviation = "Region", db_field_choices = "North\nSouth" });
            Navigate(1, "Next", "Skip", 2);
            var nav = Navigate(2, "Next", "Branching");
            Branch(nav, "All", "Skip", 3);
            Branch(nav, "All", "Skip", 3, ("buy", "No"));
            Branch(nav, "All", "End Call", 0, ("buy", "Yes"), ("Region", "South"));

            Page.Find(".playscript_btn").Click();
            Last(".closecallendbtn").Click();
            Assert.Equal(1, Alerts("MustChooseAllValuesAlert"));
            Page.Find(".fieldvarnameitems select").Change("South");
            Last(".closecallendbtn").Click();
            Assert.Equal("1) Panel Title", Page.Find(".modal-testscript .panel-edit-title").TextContent);

            Click("Next");
            Assert.Equal(1, Alerts("DataCollectionRequiredAlert"));
            Page.Find(".callscript-input").Change("Ann");
            Click("Next");
            Click("Next");
            Assert.Equal("2) Panel Title", Page.Find(".modal-testscript .panel-edit-title").TextContent);
            Page.FindAll(".samplescript_mc input")[0].Change("Yes");
            Click("Next");

            Assert.Equal("SALE", Page.Find(".closecall-editor .result_inputtext").TextContent);
        }

        /// <summary>
        /// New must clear every panel and set the title back to Untitled Script.
        /// </summary>
        [Fact]
        public void FileNew_EmptiesScript()
        {
            AddPanels(2);
            Click("New");
            Assert.Empty(Page.FindAll(".scriptpanelitem"));
            Assert.Equal("Untitled Script", Page.Find(".script_title_input").GetAttribute("value"));
        }

        /// <summary>
        /// Save As must download the model as JSON named after the title plus '.CallScript', here
        /// Survey.CallScript. Read as UTF-8, that JSON must deserialize back with the title and
        /// both panels.
        /// </summary>
        [Fact]
        public void FileSaveAs_DownloadsScriptAsJson()
        {
            AddPanels(2);
            Page.Find(".script_title_input").Change("Survey");
            Click("Save As");
            var saved = JsonConvert.DeserializeObject<PhoneScriptBuilderM>(System.Text.Encoding.UTF8.GetString(Download("Survey.CallScript")));
            Assert.Equal(("Survey", 2), (saved.script_title, saved.script_panels.Count));
        }

        /// <summary>
        /// A script serialized with Newtonsoft.Json is uploaded through the framework InputFile
        /// that BlazorInputFile.InputFile renders, as shown. The page must replace its script, so
        /// the title input reads Loaded and the single panel is listed as '1) Opening'.
        /// </summary>
        [Fact]
        public void FileOpen_ReplacesScript()
        {
            var script = new PhoneScriptBuilderM { script_title = "Loaded" };
            script.script_panels.Add(new scriptpanel { panel_index = 1, panel_title = "Opening" });
            Page.FindComponent<Microsoft.AspNetCore.Components.Forms.InputFile>().UploadFiles(InputFileContent.CreateFromText(JsonConvert.SerializeObject(script), "Loaded.CallScript"));
            Assert.Equal("Loaded", Page.Find(".script_title_input").GetAttribute("value"));
            Assert.Equal("1) Opening", Page.Find(".scripttitle").TextContent);
        }

        /// <summary>
        /// Exports a two-panel script to Word and reads the .docx back with the OpenXml SDK. The
        /// first table holds only the title. In the second, panel 1's two navigations take two
        /// rows, and the second row's first cell carries a Continue vertical merge under step 1. A
        /// Skip reads 'To 2', and End Call shows the result abbreviation SALE. Panel 2's choices
        /// 'Yes\nNo' read 'YesNo' because the line break is written as a Break element that
        /// InnerText leaves out, and that row's script text is blanked before comparing.
        /// </summary>
        [Fact]
        public void ExportWord_DownloadsDocxWithTitleStepsAndResults()
        {
            AddResult("SALE", "Sold");
            AddPanels(2);
            Collect(2, "Multiple Choice", "buy", "Yes\nNo");
            Navigate(1, "Next", "Skip", 2);
            Navigate(1, "Done", "End Call", 0, 1);
            Click("Export");
            Page.Find(".export-btn").Click();

            using var document = WordprocessingDocument.Open(new MemoryStream(Download("Untitled Script.docx")), false);
            var body = document.MainDocumentPart.Document.Body;
            var tables = body.Elements<W.Table>().ToList();
            Assert.Equal("Untitled Script", tables[0].InnerText);
            var rows = tables[1].Elements<W.TableRow>().Select(r => r.Elements<W.TableCell>().Select(c => c.InnerText).ToList()).ToList();
            Assert.Equal(new[] { "STEP", "SCRIPT TEXT", "BUTTON", "NEXT STEP", "VARIABLE", "OPTIONS" }, rows[0]);
            Assert.Equal(new[] { "1", "Panel script. This is what will be read to the patients. This may include questions or information.", "Next", "To 2", "", "" }, rows[1]);
            Assert.Equal(new[] { "", "", "Done", "SALE", "", "" }, rows[2]);
            Assert.Equal(new[] { "2", "", "", "", "buy", "YesNo" }, rows[3].Select((t, i) => i == 1 ? "" : t));
            Assert.Equal(W.MergedCellValues.Continue, tables[1].Elements<W.TableRow>().ElementAt(2).Elements<W.TableCell>().First().TableCellProperties.VerticalMerge.Val.Value);
            // Outside the tables, the body's paragraphs must be an empty one, a 'Call Results'
            // heading and one line per result, as 'SALE = Sold'.
            Assert.Equal(new[] { "", "Call Results", "SALE = Sold" }, body.Elements<W.Paragraph>().Select(p => p.InnerText));
        }

        /// <summary>
        /// The export inputs stay disabled until SQL is chosen as the format. With database Calls
        /// and name Survey, the download must be Survey.sql, start with 'USE [Calls]', create all
        /// four Survey-prefixed tables and insert rows into Survey_script.
        /// </summary>
        [Fact]
        public void ExportSql_EnablesOptionsAndDownloadsScript()
        {
            AddPanels(1);
            Click("Export");
            Assert.True(Page.FindAll(".export-input").All(a => a.HasAttribute("disabled")));
            Page.Find(".modal-saveas select").Change("SQL");
            Assert.DoesNotContain(Page.FindAll(".export-input"), a => a.HasAttribute("disabled"));
            Page.FindAll(".export-input")[0].Change("Calls");
            Page.FindAll(".export-input")[2].Change("Survey");
            Page.Find(".export-btn").Click();

            var sql = System.Text.Encoding.UTF8.GetString(Download("Survey.sql"));
            Assert.StartsWith("USE [Calls]", sql);
            foreach (var table in new[] { "_data", "_results", "_mergefields", "_script" })
            {
                Assert.Contains("CREATE TABLE [dbo].[Survey" + table + "]", sql);
            }
            Assert.Contains("INSERT INTO [dbo].[Survey_script]", sql);
        }
    }
}
