/*
 * Plain data classes for a phone script: branching conditions, call results and their selections,
 * skip panels, and database fields. condition_group nests recursively through sub_groups, so
 * conditions can be grouped to any depth. database_fields turns its newline-separated choices text
 * into a comma-separated display string, computed on each read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace PhoneScriptBuilder.DataModel
{
    public class branching_condition
    {
        public int branch_index { get; set; }
        public string variable_name { get; set; }
        public string variable_value { get; set; }
    }

    public class call_results
    {
        public int call_result_index { get; set; }
        public string abbreviation { get; set; } = "Abbr";
        public string description { get; set; } = "Description";
        public bool always_selectable { get; set; } = false;
    }

    public class call_result_items
    {
        public int result_index { get; set; }
        public bool result_selected { get; set; }
        public string result_abbreviation { get; set; }
    }

    public class call_skip_items
    {
        public int panel_index { get; set; }
        public string panel_title { get; set; }
        public string panel_text { get; set; }
    }

    public class condition_group
    {
        public int condition_group_index { get; set; }
        public string condition_type { get; set; } = "All";
        /// <summary>
        /// Both lists start empty rather than null, so callers can add conditions or nested groups
        /// straight away without null checks.
        /// </summary>
        public List<branching_condition> branching_conditions { get; set; } = new List<branching_condition>();
        public List<condition_group> sub_groups { get; set; } = new List<condition_group>();
    }

    public class database_fields
    {
        public int db_field_index { get; set; }
        public string db_field_abbreviation { get; set; } = "Var_Name";
        public string db_field_description { get; set; } = "Description";
        public string db_field_choices { get; set; }
        public string db_field_choices_display
        {
            get
            {
                // A null, empty or whitespace-only choices text displays as "+".
                string choicelist = "+";
                if (!String.IsNullOrWhiteSpace(this.db_field_choices))
                {
                    // "\r\n" is listed before "\r" and "\n", so a Windows line ending splits once
                    // instead of leaving an empty entry between its two characters.
                    List<string> _choicelist = new List<string>(db_field_choices.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None));
                    // Blank lines are dropped but kept entries are not trimmed, e.g.
                    // "Yes\r\n\r\nNo\n" gives "Yes", "", "No", "" and then "Yes, No".
                    _choicelist = _choicelist.Where(a => !String.IsNullOrWhiteSpace(a)).ToList();
                    choicelist = string.Join(", ", _choicelist);
                }
                return choicelist;
            }
        }
        public string selectedfieldvalue { get; set; }
        /// <summary>
        /// Every field is offered when a sample call asks for the database values.
        /// </summary>
        public bool use_for_sample_script { get; } = true;
    }
}
