// Stand-in for Syncfusion's rich text editor (Syncfusion.Blazor.RichTextEditor), which is not served here:
// a text area that edits the panel's HTML, with the members that the page calls.
using System.Net;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.RichTextEditor
{
    public enum CommandName
    {
        InsertHTML
    }

    public class SfRichTextEditor : ComponentBase
    {
        [Parameter] public string Height { get; set; }
        [Parameter] public string Value { get; set; }
        [Parameter] public EventCallback<string> ValueChanged { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "textarea");
            builder.AddAttribute(1, "class", "rte-content");
            builder.AddAttribute(2, "style", "width: 100%; height: " + Height + ";");
            builder.AddAttribute(3, "value", Value);
            builder.AddAttribute(4, "onchange", EventCallback.Factory.CreateBinder<string>(this, SetValue, Value));
            builder.CloseElement();
            builder.AddContent(5, ChildContent);
        }

        private Task SetValue(string value)
        {
            Value = value;
            return ValueChanged.InvokeAsync(value);
        }

        /// <summary>
        /// InsertHTML appends the text, HTML-encoded and after a non-breaking space, to the editor's HTML.
        /// </summary>
        public Task ExecuteCommand(CommandName commandName, string value)
        {
            return SetValue(Value + "&nbsp;" + WebUtility.HtmlEncode(value));
        }
    }

    public class RichTextEditorToolbarSettings : ComponentBase
    {
        [Parameter] public object[] Items { get; set; }
    }
}
