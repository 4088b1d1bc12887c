using Microsoft.AspNetCore.Components;
using PhoneScriptBuilder.DataModel;

namespace PhoneScriptBuilder.Components
{
    public partial class ConditionGroupComp
    {
        /// <summary>
        /// The group this component edits in place; the razor markup reads and changes its
        /// conditions and sub_groups directly, so the parent sees every edit.
        /// </summary>
        [Parameter]
        public condition_group cond_grp { get; set; }

        /// <summary>
        /// Raised with this group's condition_group_index; the parent removes the matching
        /// sub-group and renumbers the rest from 1.
        /// </summary>
        [Parameter]
        public EventCallback<int> SubGroupRemoved { get; set; }

        /// <summary>
        /// The page's current script, whose variables the conditions offer; handed down to nested
        /// groups, so it follows File > New and Open.
        /// </summary>
        [Parameter]
        public PhoneScriptBuilderM PSBM { get; set; }
    }
}
