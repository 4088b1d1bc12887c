/*
 * The root of a phone script. It holds a title and four lists that start empty, and ExportScriptM
 * reads its call results, merge fields and panels.
 */
using System.Collections.Generic;

namespace PhoneScriptBuilder.DataModel
{
    public class PhoneScriptBuilderM
    {
        public string script_title { get; set; } = "Untitled Script";
        public List<call_results> script_call_results { get; set; } = new List<call_results>();
        public List<merge_fields> script_merge_fields { get; set; } = new List<merge_fields>();
        public List<scriptpanel> script_panels { get; set; } = new List<scriptpanel>();
        public List<database_fields> db_fields { get; set; } = new List<database_fields>();

  
    }

}
