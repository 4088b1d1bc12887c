using System.Collections.Generic;
using System.Linq;

namespace PhoneScriptBuilder.DataModel
{
    /// <summary>
    /// One conditional route inside a Branching navigation, with its own action, results and target
    /// panel.
    /// </summary>
    public class navigation_branch
    {
        public int condition_index { get; set; }
  
        public condition_group branch_conditions { get; set; } = new condition_group();
        public string condition_description
        {
            get
            {
                return GetConditionsDesc(branch_conditions);
            }
        }

        public string branch_result_skip { get; set; }
        public string branch_action { get; set; } = "-";
        public List<call_result_items> branch_selected_results { get; set; } = new List<call_result_items>();

        public string branch_selected_results_display
        {
            get
            {
                var output = "-";
                if (branch_selected_results.Where(a => a.result_selected).Any())
                {
                    output = string.Join(", ", branch_selected_results.Where(a => a.result_selected).Select(a => a.result_abbreviation));

                }

                return output;
            }
        }

        public panel_navigation_details branch_selected_panel { get; set; }

        /// <summary>
        /// The Word export's "result to panel" line for this branch: its condition, then the target
        /// panel of a Skip or the ticked results of an End Call.
        /// </summary>
        public string navigation_branch_result => condition_description;
        public string navigation_branch_panel => branch_action == "Skip" ? branch_selected_panel?.panel_index.ToString() : branch_selected_results_display;

        /// <summary>
        /// Builds readable text for a condition group, recursing into sub groups. "None" turns each
        /// test into !=, and "Any" joins with OR while every other type joins with AND. Example:
        /// Any with a=1 and b=2 gives "(a = 1) OR (b = 2)". An empty group with no sub groups shows
        /// "Click to edit".
        /// </summary>
        public string GetConditionsDesc(condition_group cg)
        {
            var senteceConnectorText = cg.sub_groups.Any() ? "" : "Click to edit";
            var groupOperator = cg.condition_type == "Any" ? " OR " : " AND ";

            if (cg.branching_conditions.Any())
            {
                var stringoperator = cg.condition_type == "None" ? " != " : " = ";
                senteceConnectorText = string.Join(groupOperator, cg.branching_conditions.Select(a => "(" + a.variable_name + stringoperator + a.variable_value + ")").ToList());

                if (cg.sub_groups.Any())
                {
                    senteceConnectorText += groupOperator;
                }
            }

            // Each sub group is wrapped in brackets and joined to the next with the group's own
            // operator; an empty one with no sub groups of its own reads "Click to edit".
            senteceConnectorText += string.Join(groupOperator, cg.sub_groups.Select(cg2 => "(" + GetConditionsDesc(cg2) + ")"));

            return senteceConnectorText;
        }
    }

}
