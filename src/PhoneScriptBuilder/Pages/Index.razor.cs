/*
 * Holds state for the Index Blazor component, declared as a partial class: eleven boolean flags
 * that all start false, a reference to a Syncfusion rich text editor, and two more fields,
 * originalvariablename and cancelchange, that start empty and false.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using Syncfusion.Blazor.RichTextEditor;
using System;
using System.Net.Http;
using PhoneScriptBuilder;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIO;

namespace PhoneScriptBuilder.Pages
{
    public partial class Index : ComponentBase
    {
        bool CallResultsOpen = false;
        bool MergeFieldsOpen = false;
        bool EditPanelOpen = false;
        bool BranchingModalOpen = false;
        bool ConditionModalOpen = false;
        bool SampleScriptModalOpen = false;
        bool EndCallresultsModalOpen = false;
        bool ExportScriptModalOpen = false;
        bool DBFieldsOpen = false;
        bool DBFieldsChoicesModalOpen = false;
        bool SampleScriptFieldChoicesOpen = false;
        /// <summary>
        /// This field has no initialiser, so it stays null until something assigns it, and any code
        /// that reads it must run after that.
        /// </summary>
        SfRichTextEditor RteObj;
        string originalvariablename = "";
        bool cancelchange = false;
    }
}
