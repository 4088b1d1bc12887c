/*
 * One merge field, exported as a single _mergefields row with index, abbreviation and description.
 */
namespace PhoneScriptBuilder.DataModel
{
    public class merge_fields
    {
        public int merge_fields_index { get; set; }
        public string abbreviation { get; set; } = "Abbr";
        public string description { get; set; } = "Description";
    }

}
