/*
 * Holds state for stepping through a sample call. It keeps the collected answers as variable name
 * and value pairs, the current text answer, a list of integers named backlist, and checkmark items
 * for the current All That Apply answer. Each checkmark item carries an index, a label and a
 * selected flag.
 */
using System.Collections.Generic;

namespace PhoneScriptBuilder.DataModel.samplescriptmodel
{
    public class SampleScript
    {
        public List<CallDataCollection> CallData { get; set; } = new List<CallDataCollection>();
        public string CurrentAnswer { get; set; }
        public List<int> backlist { get; set; } = new List<int>();
        public List<checkmarkdata> CurrentATAAnswer { get; set; } = new List<checkmarkdata>();
    }

    public class CallDataCollection
    {
        public string variable_name { get; set; }
        public string variable_value { get; set; }
        public bool ATA { get; set; }
        public string ATA_base_variable_name { get; set; }
        public string ATA_variable_text_value { get; set; }
    }
    public class checkmarkdata
    {
        public int index { get; set; }
        public string label { get; set; }
        public bool selected { get; set; }
    }
}
