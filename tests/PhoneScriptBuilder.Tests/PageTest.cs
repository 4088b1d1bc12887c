/*
 * Base fixture for the page tests: it renders the Index page once per test instance against a
 * scoped PhoneScriptBuilderM and loose JS interop, then offers helpers to click buttons, count or
 * decode recorded JS calls, and build script data. Collect, Navigate, Branch and AddResult edit
 * the model returned by Script directly instead of going through the UI. Navigate and Branch copy
 * the call results that exist at the moment they run, so tests add results before building
 * navigations.
 */
using AngleSharp.Dom;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using PhoneScriptBuilder.DataModel;
using Index = PhoneScriptBuilder.Pages.Index;

namespace PhoneScriptBuilder.Tests
{
    /// <summary>
    /// Renders Index with the services that Program.cs registers; JS calls are recorded by bUnit.
    /// </summary>
    public abstract class PageTest : BunitContext
    {
        protected readonly IRenderedComponent<Index> Page;

        protected PageTest()
        {
            // The model is registered and the JS mode is set before Render, because rendering the
            // page resolves the model and makes JS calls.
            Services.AddScoped<PhoneScriptBuilderM>();
            // Loose mode makes unplanned JS calls return default values instead of throwing, so
            // alerts and saveAsFile calls succeed and are only recorded in JSInterop.Invocations.
            JSInterop.Mode = JSRuntimeMode.Loose;
            Page = Render<Index>();
        }

        protected PhoneScriptBuilderM Script => Services.GetRequiredService<PhoneScriptBuilderM>();

        /// <summary>
        /// Clicks the button whose own text (its inline icon left out) is the given text.
        /// </summary>
        protected void Click(string text, int nth = 0)
        {
            // Joins the text of each child node except svg elements, then trims it, so a button
            // holding an icon and " Next" matches "Next". The nth argument picks among equal
            // matches, and ElementAt throws if there are fewer.
            Page.FindAll("button").Where(b => string.Concat(b.ChildNodes.Where(n => n.NodeName != "svg").Select(n => n.TextContent)).Trim() == text).ElementAt(nth).Click();
        }

        protected IElement Last(string selector) => Page.FindAll(selector).Last();

        /// <summary>
        /// Counts every matching call since the fixture was built, so the numbers add up across the
        /// steps of one test.
        /// </summary>
        protected int Alerts(string name) => JSInterop.Invocations.Count(i => i.Identifier == name);

        protected byte[] Download(string fileName)
        {
            // Uses the most recent saveAsFile call: its first argument must be the file name, and
            // its second is Base64 text that is decoded into the file's bytes.
            var call = JSInterop.Invocations.Last(i => i.Identifier == "saveAsFile");
            Assert.Equal(fileName, call.Arguments[0]);
            return Convert.FromBase64String((string)call.Arguments[1]);
        }

        /// <summary>
        /// Adds panels through the "+" button.
        /// </summary>
        protected void AddPanels(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Page.Find("button.newpanelbutton").Click();
            }
        }

        protected scriptpanel Collect(int panel_index, string field_type, string variable, string choices = null, bool required = false)
        {
            // Single throws unless exactly one panel has this index. All five data fields are
            // overwritten, so leaving choices out sets them to null.
            var panel = Script.script_panels.Single(a => a.panel_index == panel_index);
            panel.panel_data_collection = true;
            panel.panel_field_type = field_type;
            panel.panel_variable_name = variable;
            panel.panel_data_choices = choices;
            panel.panel_data_required = required;
            return panel;
        }

        protected panel_navigation Navigate(int panel_index, string text, string action, int skip_to = 0, params int[] results)
        {
            // The new navigation is numbered one past the panel's current count, giving 1, 2, 3 as
            // navigations are added in order.
            var nav = new panel_navigation { navigation_index = Script.script_panels.Single(a => a.panel_index == panel_index).panel_navigations.Count + 1, navigation_text = text, navigation_action = action };
            // A skip_to of 0 means no target panel.
            nav.navigation_selected_panel = skip_to == 0 ? null : new panel_navigation_details { panel_index = skip_to };
            // Gives one entry per call result, ticked only when its index is in results; with
            // three results and results {2}, only the second is ticked.
            nav.navigation_selected_results = ResultItems(results.Contains);
            Script.script_panels.Single(a => a.panel_index == panel_index).panel_navigations.Add(nav);
            return nav;
        }

        protected navigation_branch Branch(panel_navigation nav, string type, string action, int skip_to, params (string name, string value)[] conditions)
        {
            var branch = new navigation_branch { condition_index = nav.navigation_branches.Count + 1, branch_action = action, branch_conditions = Group(type, conditions) };
            branch.branch_selected_panel = skip_to == 0 ? null : new panel_navigation_details { panel_index = skip_to };
            // Every result is ticked when skip_to is 0 and none are ticked when the branch skips
            // to a panel.
            branch.branch_selected_results = ResultItems(a => skip_to == 0);
            nav.navigation_branches.Add(branch);
            return branch;
        }

        protected static condition_group Group(string type, params (string name, string value)[] conditions)
        {
            // Condition numbers start at 1 and follow the order of the tuples.
            return new condition_group { condition_type = type, branching_conditions = conditions.Select((c, i) => new branching_condition { branch_index = i + 1, variable_name = c.name, variable_value = c.value }).ToList() };
        }

        private List<call_result_items> ResultItems(Func<int, bool> selected)
        {
            return Script.script_call_results.Select(a => new call_result_items { result_index = a.call_result_index, result_abbreviation = a.abbreviation, result_selected = selected(a.call_result_index) }).ToList();
        }

        protected void AddResult(string abbreviation, string description, bool always_selectable = false)
        {
            // The new result is numbered one past the current count.
            Script.script_call_results.Add(new call_results { call_result_index = Script.script_call_results.Count + 1, abbreviation = abbreviation, description = description, always_selectable = always_selectable });
        }
    }
}
