/*
 * Describes one script panel: the text to read, the optional data collection settings, and its
 * navigation options. The computed properties build the summary strings shown in lists. Assigning
 * panel_data_collection also sets panel_data_collection_disabled to the opposite value. Panel
 * index 3 titled "Intro" displays as "3) Intro".
 */
using PhoneScriptBuilder.DataModel.samplescriptmodel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PhoneScriptBuilder.DataModel
{
    public class scriptpanel
    {
        private bool _panel_data_collection;

        public int panel_index { get; set; }

        public string panel_display_title
        {
            get
            {
                return panel_index + ") " + panel_title;
            }
        }
        public string panel_title { get; set; } = "Panel Title";
        public string panel_html { get; set; } = "<p>Panel script. This is what will be read to the patients. This may include questions or information.</p>";
        /// <summary>
        /// Each assignment sets panel_data_collection_disabled to the inverse. The flag's initial
        /// value of true matches the default of false for collection.
        /// </summary>
        public bool panel_data_collection
        {
            get
            {
                return _panel_data_collection;
            }
            set
            {
                _panel_data_collection = value;
                if (_panel_data_collection)
                {
                    panel_data_collection_disabled = false;
                }
                else
                {
                    panel_data_collection_disabled = true;
                }
            }
        }
        public string panel_field_type { get; set; }
        public string panel_variable_name { get; set; }
        public bool panel_data_required { get; set; }
        public string panel_data_choices { get; set; }
        public bool panel_data_collection_disabled { get; set; } = true;
        /// <summary>
        /// The "(Required) " prefix is added even when collection is off. Required Multiple Choice
        /// with "Yes\n\nNo" gives "(Required) Multiple Choice - Yes, No". An unknown or null field
        /// type with collection on adds nothing after the prefix.
        /// </summary>
        public string datacollection_summary
        {
            get
            {
                var output = "";
                if(panel_data_required)
                {
                    output += "(Required) ";
                }
                if (panel_data_collection == false || panel_field_type == "-")
                {
                    output += "-";
                }
                else if (panel_field_type == "Free Text")
                {
                    output += "Free Text";
                }

                else if (panel_field_type == "Multiple Choice" || panel_field_type == "All That Apply")
                {
                    if (panel_data_choices != null)
                    {
                        // Splits on all three line ending forms. Blank and whitespace-only lines
                        // are then dropped, unlike the export's column numbering.
                        var panelDataList = new List<string>(panel_data_choices.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None));
                        panelDataList = new List<string>(panelDataList.Where(a => !string.IsNullOrWhiteSpace(a)).ToList());
                        output += panel_field_type + " - " + string.Join(", ", panelDataList);
                    }
                    else
                    {
                        output += panel_field_type + " - ";
                    }
                }

                return output;
            }
        }

        public string navigation_summary
        {
            get
            {
                var output = "";

                if (panel_navigations.Any())
                {

                    // Gives one line per navigation, joined with HTML breaks. After the colon
                    // comes the ticked results for End Call, the target panel title for Skip
                    // (empty when unset), the branch count for Branching, and " -" otherwise, for
                    // example "Next - Skip: Closing".
                    output = string.Join("<br />", panel_navigations.Select(a => a.navigation_text + " - " + a.navigation_action + ": " + (a.navigation_action == "End Call" ? a.navigation_selected_results_display : a.navigation_action == "Skip" ? (a.navigation_selected_panel?.panel_title) : a.navigation_action == "Branching" ? (a.navigation_branches_display) : " -")).ToList());
                }
                else
                {
                    output = "-";
                }

                return output;
            }
        }

        public List<panel_navigation> panel_navigations { get; set; } = new List<panel_navigation>();
        public List<call_result_items> currentcallresults { get; set; } = new List<call_result_items>();



    }



}
