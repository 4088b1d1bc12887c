/*
 * Turns a PhoneScriptBuilderM into one SQL Server T-SQL script. The script creates four tables in
 * DatabaseSchema, named from DatabaseScriptName with the suffixes _data, _results, _mergefields
 * and _script, and then inserts the call results, merge fields and panels into them.
 * ConvertScriptToSQL reads DatabaseName, DatabaseSchema and DatabaseScriptName, so set them before
 * the call. Format and OptionsDisabled only hold the chosen export type and are not used by the
 * conversion. Every text value is written as an N'...' literal with each single quote doubled.
 */
using Newtonsoft.Json;
using PhoneScriptBuilder.DataModel.samplescriptmodel;
using System;
using System.Linq;
using System.Text;

namespace PhoneScriptBuilder.DataModel
{
    public class ExportScriptM
    {
        /// <summary>
        /// Starts as "Word". Format below reads and writes it with no checks.
        /// </summary>
        private string _Format = "Word";
        public string DatabaseName { get; set; } = "";
        public string DatabaseSchema { get; set; } = "dbo";
        public string DatabaseScriptName { get; set; } = "";
        public string Format 
        {
            get
            {
                return _Format;
            }
            set
            {
                _Format = value;
            }
        }
        /// <summary>
        /// Returns true for every Format except "SQL". The "Excel" branch gives the same result as
        /// the default, so "Word" gives true, "Excel" gives true and "SQL" gives false.
        /// </summary>
        public bool OptionsDisabled
        {
            get
            {
                bool disabled = true;
                if (Format == "Excel")
                {
                    disabled = true;
                }
                else if (Format == "SQL")
                {
                    disabled = false;
                }
                return disabled;

            }
        }

        /// <summary>
        /// Builds the script in one StringBuilder, in a fixed order: table definitions, then
        /// results inserts, merge field inserts and panel inserts. Each section is closed by GO.
        /// The finished text is returned and nothing is executed.
        /// </summary>
        public string ConvertScriptToSQL(PhoneScriptBuilderM PSBM)
        {
            var output = "";

            var sb = new StringBuilder();

            {

                // GO is the batch separator used by SQL Server tools. It keeps USE, the SET
                // options and each CREATE TABLE in separate batches.
                sb.Append("USE [" + DatabaseName + "]"); sb.AppendLine();
                sb.Append("GO"); sb.AppendLine();
                sb.Append("SET ANSI_NULLS ON"); sb.AppendLine();
                sb.Append("GO"); sb.AppendLine();
                sb.Append("SET QUOTED_IDENTIFIER ON"); sb.AppendLine();
                sb.Append("GO"); sb.AppendLine();
                // The _data table holds one row per call. It always has the identity key
                // call_data_id and call_id, followed by the columns that come from the panels.
                sb.Append("CREATE TABLE [" + DatabaseSchema + "].[" + DatabaseScriptName + "_data] ("); sb.AppendLine();
                sb.Append("[call_data_id] [numeric](18, 0) IDENTITY(1,1) NOT NULL,"); sb.AppendLine();
                sb.Append("[call_id] [numeric](18, 0) NULL,"); sb.AppendLine();
                // A panel gets columns only when panel_data_collection is true and its variable
                // name is not blank. A collecting panel whose field type is neither of the ones
                // below adds no column. Every column line ends in a comma, which the CONSTRAINT
                // clause that follows relies on.
                foreach (var panel in PSBM.script_panels.Where(a=>a.panel_data_collection && String.IsNullOrWhiteSpace(a.panel_variable_name) == false).ToList())
                {
                    if (panel.panel_field_type == "Free Text" || panel.panel_field_type == "Multiple Choice")
                    {
                        // Free Text and Multiple Choice both store a single answer as text.
                        sb.Append("[" + panel.panel_variable_name + "] varchar(4000) NULL,"); sb.AppendLine();
                    }
                    else if (panel.panel_field_type == "All That Apply")
                    {
                        // All That Apply gets one bit column per line of panel_data_choices,
                        // numbered from 1. For example, variable "sym" with choices "Fever\nCough"
                        // gives sym_1 and sym_2.
                        var x = 1;
                        // StringSplitOptions.None keeps empty lines. So "Fever\nCough\n" yields
                        // three columns, and blank lines still take a number even though
                        // datacollection_summary hides them.
                        foreach (var choice in panel.panel_data_choices.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None))
                        {
                            sb.Append("[" + panel.panel_variable_name + "_" + x + "] bit NULL,"); sb.AppendLine();
                            x++;
                        }
                    }
                }
                // The primary key is the identity column call_data_id.
                sb.Append("CONSTRAINT [PK_" + DatabaseScriptName + "_data] PRIMARY KEY CLUSTERED"); sb.AppendLine();
                sb.Append("("); sb.AppendLine();
                sb.Append("[call_data_id] ASC"); sb.AppendLine();
                sb.Append(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]"); sb.AppendLine();
                sb.Append(") ON [PRIMARY]"); sb.AppendLine();
                sb.Append("GO"); sb.AppendLine();
                sb.Append("SET ANSI_NULLS ON"); sb.AppendLine();
                sb.Append("GO"); sb.AppendLine();
                sb.Append("SET QUOTED_IDENTIFIER ON"); sb.AppendLine();
                sb.Append("GO"); sb.AppendLine();
                // The _results table is keyed by result_id, which receives each call result's
                // call_result_index. Duplicate indexes make the later INSERT fail.
                sb.Append("CREATE TABLE [" + DatabaseSchema + "].[" + DatabaseScriptName + "_results] ("); sb.AppendLine();
                sb.Append("[result_id] [int] NOT NULL,"); sb.AppendLine();
                sb.Append("[result_abbr] [varchar](100) NOT NULL,"); sb.AppendLine();
                sb.Append("[result_desc] [varchar](1000) NOT NULL,"); sb.AppendLine();
                sb.Append("[result_always_selectable] [bit] NOT NULL,"); sb.AppendLine();
                sb.Append("CONSTRAINT [PK_" + DatabaseScriptName + "_results] PRIMARY KEY CLUSTERED"); sb.AppendLine();
                sb.Append("("); sb.AppendLine();
                sb.Append("[result_id] ASC"); sb.AppendLine();
                sb.Append(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]"); sb.AppendLine();
                sb.Append(") ON [PRIMARY]"); sb.AppendLine();
                sb.Append("GO"); sb.AppendLine();
                sb.Append("SET ANSI_NULLS ON"); sb.AppendLine();
                sb.Append("GO"); sb.AppendLine();
                sb.Append("SET QUOTED_IDENTIFIER ON"); sb.AppendLine();
                sb.Append("GO"); sb.AppendLine();
                // The _mergefields table is keyed by mergefield_id, which receives
                // merge_fields_index.
                sb.Append("CREATE TABLE [" + DatabaseSchema + "].[" + DatabaseScriptName + "_mergefields] ("); sb.AppendLine();
                sb.Append("[mergefield_id] [int] NOT NULL,"); sb.AppendLine();
                sb.Append("[mergefield_abbr] [varchar](100) NOT NULL,"); sb.AppendLine();
                sb.Append("[mergefield_desc] [varchar](1000) NOT NULL,"); sb.AppendLine();
                sb.Append("CONSTRAINT [PK_" + DatabaseScriptName + "_mergefields] PRIMARY KEY CLUSTERED"); sb.AppendLine();
                sb.Append("("); sb.AppendLine();
                sb.Append("[mergefield_id] ASC"); sb.AppendLine();
                sb.Append(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]"); sb.AppendLine();
                sb.Append(") ON [PRIMARY]"); sb.AppendLine();
                sb.Append("GO"); sb.AppendLine();
                sb.Append("SET ANSI_NULLS ON"); sb.AppendLine();
                sb.Append("GO"); sb.AppendLine();
                sb.Append("SET QUOTED_IDENTIFIER ON"); sb.AppendLine();
                sb.Append("GO"); sb.AppendLine();
                // The _script table holds one row per panel, keyed by panel_index, so panel
                // indexes must be distinct for the inserts to succeed.
                sb.Append("CREATE TABLE [" + DatabaseSchema + "].[" + DatabaseScriptName + "_script] ("); sb.AppendLine();
                sb.Append("[panel_index] [int] NOT NULL,"); sb.AppendLine();
                sb.Append("[panel_title] varchar(4000),"); sb.AppendLine();
                sb.Append("[panel_html] varchar(max),"); sb.AppendLine();
                sb.Append("[panel_data_collection] bit,"); sb.AppendLine();
                sb.Append("[panel_field_type] varchar(50),"); sb.AppendLine();
                sb.Append("[panel_variable_name] varchar(500),"); sb.AppendLine();
                sb.Append("[panel_data_required] bit,"); sb.AppendLine();
                sb.Append("[panel_data_choices] varchar(max),"); sb.AppendLine();
                sb.Append("[panel_json] varchar(max),"); sb.AppendLine();
                sb.Append("[navigation_json] varchar(max)," );
                sb.Append("CONSTRAINT [PK_" + DatabaseScriptName + "_script] PRIMARY KEY CLUSTERED"); sb.AppendLine();
                sb.Append("("); sb.AppendLine();
                sb.Append("[panel_index] ASC"); sb.AppendLine();
                sb.Append(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]"); sb.AppendLine();
                sb.Append(") ON [PRIMARY]"); sb.AppendLine();
                sb.Append("GO"); sb.AppendLine();


                // Each call result becomes one INSERT. The abbreviation and description are
                // escaped by doubling quotes, so O'Neil becomes N'O''Neil', and always_selectable
                // is written as 1 or 0.
                foreach (var rs in PSBM.script_call_results)
                {

                    sb.Append("INSERT INTO [" + DatabaseSchema + "].[" + DatabaseScriptName + "_results] ([result_id], [result_abbr], [result_desc], [result_always_selectable]) "); sb.AppendLine();
                    sb.Append("VALUES (" + rs.call_result_index + ", N'" + rs.abbreviation.Replace("'","''") + "', N'" + rs.description.Replace("'", "''") + "', " + (rs.always_selectable ? "1" : "0") + ")"); sb.AppendLine();

                }
                // A single GO follows all the result inserts, so they run as one batch.
                sb.Append("GO"); sb.AppendLine();

                foreach (var mf in PSBM.script_merge_fields)
                {

                    sb.Append("INSERT INTO [" + DatabaseSchema + "].[" + DatabaseScriptName + "_mergefields] ([mergefield_id], [mergefield_abbr], [mergefield_desc]) "); sb.AppendLine();
                    sb.Append("VALUES (" + mf.merge_fields_index + ", N'" + mf.abbreviation.Replace("'", "''") + "', N'" + mf.description.Replace("'", "''") + "')"); sb.AppendLine();

                }
                sb.Append("GO"); sb.AppendLine();

                // Every panel is inserted here, including those that collect no data. The loop
                // variable mf holds a scriptpanel.
                foreach (var mf in PSBM.script_panels)
                {

                    sb.Append("INSERT INTO [" + DatabaseSchema + "].[" + DatabaseScriptName + "_script] ([panel_index], [panel_title], [panel_html], [panel_data_collection], [panel_field_type], [panel_variable_name], [panel_data_required], [panel_data_choices], [panel_json], [navigation_json]) "); sb.AppendLine();
                    sb.Append("VALUES (" + mf.panel_index + ", N'" + mf.panel_title.Replace("'", "''") + "', N'" + mf.panel_html.Replace("'", "''") + "', " + (mf.panel_data_collection ? "1" : "0") + ", ");
                    
                    // A blank field type, variable name or choices value is stored as SQL NULL
                    // instead of an empty string.
                    sb.Append((String.IsNullOrWhiteSpace(mf.panel_field_type) ? "NULL" : "N'" + mf.panel_field_type.Replace("'", "''") + "'") + ", ");
                    sb.Append((String.IsNullOrWhiteSpace(mf.panel_variable_name) ? "NULL" : "N'" + mf.panel_variable_name.Replace("'", "''") + "'") + ", " + (mf.panel_data_required ? "1" : "0") + ", ");
                    sb.Append((String.IsNullOrWhiteSpace(mf.panel_data_choices) ? "NULL" : "N'" + mf.panel_data_choices.Replace("'", "''") + "'") + ", "); 
                    // Json.NET serializes the whole panel with its public properties, including
                    // the computed summaries and its navigations. navigation_json then stores the
                    // navigations again on their own.
                    var jsonData = JsonConvert.SerializeObject(mf);
                    sb.Append("N'" + jsonData.Replace("'", "''") + "', ");
                    var jsonNData = JsonConvert.SerializeObject(mf.panel_navigations);
                    sb.Append("N'" + jsonNData.Replace("'", "''") + "')");
                    sb.AppendLine();


                }
                sb.Append("GO"); sb.AppendLine();
                // output is assigned only here, after the last GO, and is returned unchanged.
                output = sb.ToString();


            }

            return output;

        }

    }


}
