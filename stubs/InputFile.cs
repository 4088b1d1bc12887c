// Stand-in for BlazorInputFile, which is not served here: built on the framework's InputFile, it hands
// the chosen files to OnChange as entries whose Data reads the file.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace BlazorInputFile
{
    public interface IFileListEntry
    {
        /// <summary>
        /// Only Data is given here, while BlazorInputFile's entries also carry the file's Name,
        /// Size, Type and LastModified.
        /// </summary>
        Stream Data { get; }
    }

    public class InputFile : ComponentBase
    {
        [Parameter] public EventCallback<IFileListEntry[]> OnChange { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> AdditionalAttributes { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Microsoft.AspNetCore.Components.Forms.InputFile>(0);
            builder.AddAttribute(1, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, Changed));
            builder.AddAttribute(2, "AdditionalAttributes", AdditionalAttributes);
            builder.CloseComponent();
        }

        private Task Changed(InputFileChangeEventArgs e)
        {
            return OnChange.InvokeAsync(e.GetMultipleFiles().Select(f => (IFileListEntry)new FileListEntry(f)).ToArray());
        }

        private class FileListEntry : IFileListEntry
        {
            public FileListEntry(IBrowserFile file)
            {
                Data = file.OpenReadStream(50 * 1024 * 1024);
            }

            public Stream Data { get; }
        }
    }
}
