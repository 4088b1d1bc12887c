using Bunit;
using Microsoft.Extensions.DependencyInjection;
using PhoneScriptBuilder.DataModel;
using Index = PhoneScriptBuilder.Pages.Index;
using Xunit;

namespace PhoneScriptBuilder.Tests
{
    public class JobTests : BunitContext
    {
        public JobTests()
        {
            Services.AddScoped<PhoneScriptBuilderM>();
            JSInterop.Mode = JSRuntimeMode.Loose;
        }

        [Fact]
        public void Start_AddsPanel()
        {
            var page = Render<Index>();
            page.Find("button.newpanelbutton").Click();
            Assert.Equal("1) Panel Title", page.Find(".scripttitle").TextContent);
        }
    }
}
