/*
 * Describes one navigation option on a panel. It holds the option text, an action string, and the
 * target for that action: ticked call results for End Call, a selected panel for Skip, and
 * branches for Branching. The display properties turn these into short strings for summary lists.
 * panel_navigation_details keeps a panel's index, title and text for use as a target.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PhoneScriptBuilder.DataModel
{
    public class panel_navigation
    {
        public int navigation_index { get; set; }
        public string navigation_text { get; set; } = "Nav Text";
        public string navigation_result_skip { get; set; }

     
        /// <summary>
        /// "-" means no action has been chosen. scriptpanel.navigation_summary compares this value
        /// with "End Call", "Skip" and "Branching".
        /// </summary>
        public string navigation_action { get; set; } = "-";
        /// <summary>
        /// Joins the abbreviations of the selected results only. With A and C ticked out of A, B
        /// and C it gives "A, C", and "-" when nothing is ticked.
        /// </summary>
        public string navigation_selected_results_display
        {
            get
            {
                var output = "-";
                if (navigation_selected_results.Where(a => a.result_selected).Any())
                {
                    output = string.Join(", ", navigation_selected_results.Where(a => a.result_selected).Select(a => a.result_abbreviation));

                }

                return output;
            }
        }
        /// <summary>
        /// Gives "+" when there are no branches, otherwise the count, for example "2 Branches". One
        /// branch reads "1 Branches".
        /// </summary>
        public string navigation_branches_display
        {
            get
            {
                var output = "+";
                if(navigation_branches.Any())
                {
                    output = navigation_branches.Count().ToString() + " Branches";
                }
                
                return output;
            }
        }
        /// <summary>
        /// These lists start empty, so the display getters can enumerate them without a null check.
        /// </summary>
        public List<call_result_items> navigation_selected_results { get; set; } = new List<call_result_items>();
        public panel_navigation_details navigation_selected_panel { get; set; }
        public List<panel_navigation_details> navigation_skip_panels { get; set; } = new List<panel_navigation_details>();
        public List<navigation_branch> navigation_branches { get; set; } = new List<navigation_branch>();
     
  
    }

    public class panel_navigation_details
    {
        public int panel_index { get; set; }
        public string panel_title { get; set; }
        public string panel_text { get; set; }
    }

}
