/*
 * Checks how branching conditions are turned into formulas and descriptions, how a script is
 * exported as SQL, and how HTML is reduced to plain text. It also checks that deleting or renaming
 * panels, call results and database fields keeps links correct or refuses the change, and that the
 * sample call player follows branches, Back and Stop Call. Each test builds a script with the
 * PageTest helpers or with clicks in the rendered page. It then checks the model, the markup, or
 * the JS alerts that bUnit recorded.
 */
using Bunit;
using Microsoft.AspNetCore.Components.Web;
using PhoneScriptBuilder.DataModel;
using Index = PhoneScriptBuilder.Pages.Index;

namespace PhoneScriptBuilder.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests : PageTest
    {
        [Fact]
        public void BranchingFormula_MatchTypesChoicesAndSubGroups()
        {
            AddPanels(1);
            // The blank line between the choices is not counted, so Blue becomes colour_2 in the
            // formula below.
            Collect(1, "All That Apply", "colour", "Red\n\nBlue");
            var all = Group("All", ("a", "x"), ("colour", "Blue"));
            all.sub_groups.Add(Group("Any", ("b", "y"), ("c", "z")));
            all.sub_groups.Add(Group("None", ("d", "w")));
            var onlysubgroups = Group("Any");
            onlysubgroups.sub_groups.AddRange(new[] { Group("All", ("a", "x")), Group("All", ("b", "y")) });

            // All joins with "and". A choice of an All That Apply field becomes a check on its
            // numbered column against 'True'. Each sub-group is wrapped in its own parentheses,
            // and None turns == into != inside its group.
            Assert.Equal("([a] == 'x') and ([colour_2] == 'True') and (([b] == 'y') or ([c] == 'z')) and (([d] != 'w'))", Page.Instance.BuildStringFormula(all));
            // A group with no direct conditions still joins its sub-groups with its own operator,
            // here "or".
            Assert.Equal("(([a] == 'x')) or (([b] == 'y'))", Page.Instance.BuildStringFormula(onlysubgroups));
            var dropped = Group("All", ("colour", "Green"));
            dropped.sub_groups.AddRange(new[] { Group("Any", ("a", "x")), Group("None") });
            // Green is not one of colour's choices, so its condition is dropped, and the empty
            // None sub-group adds nothing; only the Any sub-group is left.
            Assert.Equal("(([a] == 'x'))", Page.Instance.BuildStringFormula(dropped));
        }

        [Fact]
        public void ConditionDescription_JoinsConditionsAndSubGroups()
        {
            var any = Group("Any", ("a", "1"), ("b", "2"));
            any.sub_groups.AddRange(new[] { Group("None", ("c", "3")), Group("All") });
            var branch = new navigation_branch { branch_conditions = any };

            // Any joins with OR, a None sub-group negates with !=, and an empty sub-group shows
            // the "Click to edit" placeholder.
            Assert.Equal("(a = 1) OR (b = 2) OR ((c != 3)) OR (Click to edit)", branch.condition_description);
            Assert.Equal("Click to edit", new navigation_branch().condition_description);
            var onlysubgroup = Group("All");
            onlysubgroup.sub_groups.Add(Group("All", ("Reason", "Pain")));
            // A group holding only a sub-group still wraps that sub-group in a second pair of
            // parentheses.
            Assert.Equal("((Reason = Pain))", new navigation_branch { branch_conditions = onlysubgroup }.condition_description);
        }

        [Fact]
        public void SqlExport_ColumnsByFieldTypeNullsAndQuotes()
        {
            var script = new PhoneScriptBuilderM();
            script.script_panels.Add(new scriptpanel { panel_index = 1, panel_title = "Caller's name", panel_data_collection = true, panel_field_type = "Free Text", panel_variable_name = "name" });
            script.script_panels.Add(new scriptpanel { panel_index = 2, panel_data_collection = true, panel_field_type = "All That Apply", panel_variable_name = "colour", panel_data_choices = "Red\nBlue" });
            script.script_panels.Add(new scriptpanel { panel_index = 3, panel_data_collection = true, panel_field_type = "Multiple Choice", panel_variable_name = "buy", panel_data_choices = "Yes\nNo" });
            script.script_panels.Add(new scriptpanel { panel_index = 4, panel_data_collection = false, panel_variable_name = "unused" });
            script.script_call_results.Add(new call_results { call_result_index = 1, abbreviation = "NA", description = "Didn't answer" });

            // The export works on a model built here and does not use the rendered page.
            var sql = new ExportScriptM { DatabaseScriptName = "S" }.ConvertScriptToSQL(script);

            // Newlines are normalised so the check holds on any platform. Free text and multiple
            // choice become varchar(4000) NULL columns, and each All That Apply choice becomes its
            // own numbered bit column.
            Assert.Contains("[name] varchar(4000) NULL,\r\n[colour_1] bit NULL,\r\n[colour_2] bit NULL,\r\n[buy] varchar(4000) NULL,\r\nCONSTRAINT", sql.Replace(Environment.NewLine, "\r\n"));
            // Only the first CREATE TABLE section is checked; panel 4 does not collect data, so it
            // gets no column there.
            Assert.DoesNotContain("[unused]", sql.Split("CREATE TABLE")[1]);
            Assert.Contains("[panel_data_choices] varchar(max),", sql);
            // Text values get the N prefix and their single quotes are doubled.
            Assert.Contains("VALUES (1, N'NA', N'Didn''t answer', 0)", sql);
            Assert.Contains("VALUES (1, N'Caller''s name', ", sql);
            // A panel with no choices writes NULL for them.
            Assert.Contains("1, N'Free Text', N'name', 0, NULL, N'{", sql);
            // Panel 4 still writes its variable name, with NULL for the field type it lacks.
            Assert.Contains(", 0, NULL, N'unused', 0, NULL, N'{", sql);
            // Choices are written with their newline kept inside the literal.
            Assert.Contains(", 1, N'Multiple Choice', N'buy', 0, N'Yes\nNo', N'{", sql);
        }

        [Fact]
        public void PlainText_DropsMarkupCommentsAndScripts()
        {
            // Tags, the comment and the script and style contents are removed, the entity is
            // decoded, trailing whitespace is trimmed, and a blank line separates the two
            // paragraphs.
            Assert.Equal("Hello World\n\nA & B", Index.ConvertToPlainText("<p>Hello <b>World</b></p><!-- note --><br><script>x()</script><style>p{}</style><p>A &amp; B</p>\n "));
        }

        [Fact]
        public void DeletePanel_ClearsLinksToItAndRenumbersBranchLinks()
        {
            AddPanels(4);
            Navigate(4, "Back", "Skip", 2);
            Page.FindAll(".clickablescriptportion")[0].Click();
            Click("+ New Navigation");
            Page.FindAll("#navsbmnu1 button")[1].Click();
            Page.FindAll("#selectsbmnu1 button")[2].Click();
            Page.FindAll("#navsbmnu1 button")[2].Click();
            Page.Find(".branching-btn").Click();
            Click("+ New Condition");
            Click("+ New Condition");
            Page.FindAll("#condsbmnu1 button")[1].Click();
            Page.FindAll("#condselectbtn1 + ul button")[2].Click();
            Page.FindAll("#condsbmnu2 button")[1].Click();
            Page.FindAll("#condselectbtn2 + ul button")[0].Click();
            Last(".closebranchingbtn").Click();
            Last(".closepaneleditorbtn").Click();

            // Deletes panel 2. The assertions show that links to higher panels move down by one
            // and that links to panel 2 itself become null.
            Page.FindAll(".trashpanelbutton")[1].Click();

            var nav = Script.script_panels[0].panel_navigations[0];
            Assert.Equal(3, nav.navigation_selected_panel.panel_index);
            Assert.Equal(new[] { 3, 0 }, nav.navigation_branches.Select(a => a.branch_selected_panel?.panel_index ?? 0));
            // Panel 4, now third, had a Back navigation to panel 2, so it loses its target.
            Assert.Null(Script.script_panels[2].panel_navigations[0].navigation_selected_panel);
        }

        [Fact]
        public void DeleteCallResult_BranchTicksStayOnTheirResults()
        {
            AddResult("A", "a");
            AddResult("B", "b");
            AddResult("C", "c");
            AddPanels(2);
            var branch = Branch(Navigate(1, "Next", "Branching"), "All", "End Call", 0);
            // Unticks result B; A and C stay ticked because the branch has no target panel.
            branch.branch_selected_results[1].result_selected = false;

            Click("Results");
            // Removes result A, the first row.
            Page.FindAll(".result-remove-btn")[0].Click();
            Last(".closepaneleditorbtn").Click();

            Assert.Equal("C", branch.branch_selected_results_display);
            // B keeps its unticked state and C its tick, while both are renumbered to 1 and 2.
            Assert.Equal(new[] { 1, 2 }, branch.branch_selected_results.Select(a => a.result_index));
        }

        [Fact]
        public void PanelVariable_RenameInUseAndDuplicateRefused()
        {
            AddPanels(3);
            Collect(1, "Free Text", "q");
            Collect(2, "Free Text", "other");
            var branch = Branch(Navigate(2, "Next", "Branching"), "All", "-", 0);
            // q is used only inside a sub-group, which still counts as being in use.
            branch.branch_conditions.sub_groups.Add(Group("All", ("q", "x")));

            Page.FindAll(".clickablescriptportion")[0].Click();
            Page.Find(".variablenameinput").Input("q2");
            Page.Find(".variablenameinput").Blur();
            Assert.Equal("q", Script.script_panels[0].panel_variable_name);
            // The alert receives the panel index and the navigation text where the variable is
            // used, and the old name is kept.
            Assert.Equal(new object[] { "2", "Next" }, JSInterop.VerifyInvoke("CantchangevariableAlert").Arguments);
            Last(".closepaneleditorbtn").Click();

            Page.FindAll(".clickablescriptportion")[2].Click();
            Page.Find(".customcheckbox input").Change(true);
            Page.Find(".variablenameinput").Input("other");
            Page.Find(".variablenameinput").Blur();
            // other already belongs to panel 2, so the name is refused and stays null.
            Assert.Null(Script.script_panels[2].panel_variable_name);
            Assert.Equal(1, Alerts("NoDuplicatesAllowedAlert"));
            Page.Find(".variablenameinput").KeyUp(Key.Tab);
            Assert.Null(Script.script_panels[2].panel_variable_name);
        }

        [Fact]
        public void DatabaseField_BadNamesAndDeleteInUseRefused()
        {
            AddPanels(1);
            Collect(1, "Free Text", "q");
            Branch(Navigate(1, "Next", "Branching"), "All", "-", 0, ("Var_Name_1", "x"));
            Click("Database Fields");
            Click("+ New Field");
            Click("+ New Field");
            // Typing only sets the input; the blur commits the new name.
            void Rename(int row, string name)
            {
                Page.FindAll(".modal-dbfields .results-data-row")[row].QuerySelector("input").Input(name);
                Page.FindAll(".modal-dbfields .results-data-row")[row].QuerySelector("input").Blur();
            }

            // Refused because the name is blank.
            Rename(1, " ");
            Rename(1, "Var_Name_1");
            // Refused as a duplicate because q is a panel variable, just as Var_Name_1 is a field
            // name.
            Rename(1, "q");
            // Row 0 holds Var_Name_1, which the branch uses, so the rename is refused.
            Rename(0, "Renamed");
            Page.FindAll(".modal-dbfields .result-remove-btn")[0].Click();

            Assert.Equal(new[] { "Var_Name_1", "Var_Name_2" }, Script.db_fields.Select(a => a.db_field_abbreviation));
            // One blank, two duplicate and one in-use alert match the four refused renames above.
            Assert.Equal((1, 2, 1), (Alerts("Variablecantbeblank"), Alerts("NoDuplicatesAllowedAlert"), Alerts("CantchangevariableAlert")));
            Assert.Equal(new object[] { "1", "Next" }, JSInterop.VerifyInvoke("CantdeletevariableAlert").Arguments);
        }

        [Fact]
        public void SampleCall_BranchingOnTickedChoicesAndDatabaseValueSubGroups()
        {
            AddResult("A", "a");
            AddPanels(2);
            Collect(1, "All That Apply", "colour", "Red\n\nBlue", true);
            Script.db_fields.Add(new database_fields { db_field_index = 1, db_field_abbreviation = "Region", db_field_choices = "North\nSouth" });
            var nav = Navigate(1, "Next", "Branching");
            Branch(nav, "All", "End Call", 0, ("colour", "Red"));
            var branch = Branch(nav, "All", "Skip", 2);
            // The second branch is taken only when Blue is ticked and Region is South.
            branch.branch_conditions.sub_groups.AddRange(new[] { Group("All", ("colour", "Blue")), Group("Any", ("Region", "South")) });

            Page.Find(".playscript_btn").Click();
            // Chooses South as the database value for the call.
            Page.Find(".fieldvarnameitems select").Change("South");
            Last(".closecallendbtn").Click();
            Click("Next");
            // colour is required, so moving on with nothing ticked raises an alert and stays on
            // panel 1.
            Assert.Equal(1, Alerts("DataCollectionRequiredAlert"));
            // The second box is Blue, because the blank choice line gets no box.
            Page.FindAll(".samplescript_mc input")[1].Change(true);
            Click("Next");

            // The Red branch fails and the sub-group branch matches, so the call moves to panel 2.
            Assert.Equal("2) Panel Title", Page.Find(".modal-testscript .panel-edit-title").TextContent);
            Assert.Equal(new[] { ("colour_1", "False"), ("colour_2", "True") }, Page.Instance.SS.CallData.Where(a => a.ATA).Select(a => (a.variable_name, a.variable_value)));
        }

        [Fact]
        public void SampleCall_BackDropsAnswersOfPanelLeftAndStopCallOffersAlwaysSelectable()
        {
            AddResult("A", "a", true);
            AddResult("B", "b");
            AddPanels(3);
            Collect(2, "Free Text", "note");
            Navigate(1, "Next", "Skip", 2);
            Navigate(2, "Next", "Skip", 3);
            Page.Find(".playscript_btn").Click();
            Click("Next");
            Page.Find(".callscript-input").Change("called back");
            Click("Next");

            Click("Back");
            // Going back to panel 2 shows the answer given there.
            Assert.Equal("called back", Page.Find(".callscript-input").GetAttribute("value"));
            Click("Back");
            Assert.Equal("1) Panel Title", Page.Find(".modal-testscript .panel-edit-title").TextContent);
            // Leaving panel 2 through Back removes its answer from the call data.
            Assert.Empty(Page.Instance.SS.CallData);
            Click("Stop Call");
            // Only A is always selectable, so it is the only result offered, shown with its
            // description.
            Assert.Equal(new[] { "A", "a" }, Page.FindAll(".closecall-editor .result_inputtext").Select(a => a.TextContent));
        }

        [Fact]
        public void SubGroup_AfterFileNewOffersNewScriptsVariables()
        {
            AddPanels(1);
            Collect(1, "Free Text", "old");
            // Starts a new script, so the variable old from the previous script should no longer
            // be offered.
            Click("New");
            AddPanels(2);
            Page.FindAll(".clickablescriptportion")[1].Click();
            Page.Find(".customcheckbox input").Change(true);
            Page.Find(".variablenameinput").Input("fresh");
            Last(".closepaneleditorbtn").Click();
            Page.FindAll(".clickablescriptportion")[0].Click();
            Click("+ New Navigation");
            Page.FindAll("#navsbmnu1 button")[2].Click();
            Page.Find(".branching-btn").Click();
            Click("+ New Condition");
            Page.Find(".branching-condition-btn").Click();
            Page.FindAll(".condition-edit-title .condition-btn")[1].Click();
            Page.FindAll(".newconditionnest-title .condition-btn")[1].Click();
            Page.FindAll(".newconditionnest-title .condition-btn")[3].Click();

            // The nested sub-group's variable list holds only the placeholder and the new script's
            // variable.
            Assert.Equal(new[] { "--Select Variable--", "fresh" }, Page.Find(".conditionadditionsublist .conditionadditionsublist .conditionitems select").QuerySelectorAll("option").Select(a => a.TextContent));
        }
    }
}
