using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.FileProviders;
using PritaTec.Model;
using PritaTec.Web.Services;

var builder = WebApplication.CreateBuilder(args);
// Sirve _framework y _content (Radzen) también fuera de Development al ejecutar con dotnet run
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorPages();
builder.Services.AddServerSideBlazor();
builder.Services.AgregarServiciosPritaTec(builder.Configuration);

var app = builder.Build();

// El esquema y los datos semilla se crean desde el modelo si la base no existe
using (var context = app.Services.GetRequiredService<IDbContextFactory<PritaTecContext>>().CreateDbContext())
{
    context.Database.EnsureCreated();
}

app.UseStaticFiles();
// Librerías del navegador instaladas con npm (src/package.json), servidas desde node_modules
string node_modules = Path.Combine(app.Environment.ContentRootPath, "node_modules");
foreach (var (carpeta, ruta) in new[]
         {
             ("", "/lib"),
             ("bootstrap/dist/js", "/assetsMainSite/js/bootstrap"),
             ("d3/dist", "/assetsMainSite/js/vendor/visualization/d3"),
         })
{
    if (Directory.Exists(Path.Combine(node_modules, carpeta)))
    {
        app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.Combine(node_modules, carpeta)), RequestPath = ruta });
    }
}

app.UseRouting();

// IP del cliente tal como la ve el servidor; la usa getIpAddress en el navegador
app.MapGet("/api/ip", (HttpContext context) =>
{
    IPAddress ip = context.Connection.RemoteIpAddress;
    return (ip != null && ip.IsIPv4MappedToIPv6 ? ip.MapToIPv4() : ip)?.ToString();
});
app.MapBlazorHub();
app.MapFallbackToPage("/_Host");

app.Run();
