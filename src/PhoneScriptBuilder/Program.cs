/*
 * Hosts the builder as a Blazor Server app with interactive Razor components rooted at App and one
 * PhoneScriptBuilderM per scope.
 */
using PhoneScriptBuilder.Components;
using PhoneScriptBuilder.DataModel;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddScoped<PhoneScriptBuilderM>();

var app = builder.Build();
app.MapStaticAssets();
app.UseAntiforgery();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();
