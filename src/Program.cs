/*
 * Hosts an ASP.NET Core server that runs as a Windows service or under systemd, exposing a health
 * check and a /web branch for static files with a fallback to web/index.html. An optional
 * appsettings.json can override the in-memory host list and, through its Network section, replace
 * the default listener on port 8082.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

using System.Net;
using System.Runtime.InteropServices;

var webApplicationOptions = new WebApplicationOptions
{
  ApplicationName = typeof(Program).Assembly.FullName,
  ContentRootPath = Path.GetDirectoryName(typeof(Program).Assembly.Location),
  Args = args,
};

var builder = WebApplication.CreateBuilder(webApplicationOptions);

// Added before appsettings.json, so an AllowedHosts value in that file wins over this one.
builder.Configuration.AddInMemoryCollection(new Dictionary<string, string>
{
  { "AllowedHosts", "localhost;127.0.0.1" },
});

builder.Configuration.AddJsonFile("appsettings.json", optional: true);

var kestrelSettings = builder.Configuration.GetSection("Network");

// NOTE: в файле передали параметры - настраиваем Kestrel по ним
if (kestrelSettings.GetChildren().Any())
{
  builder.WebHost.UseKestrel(options => options.Configure(kestrelSettings));
}
else
{
  // NOTE: listen on all IP addresses at port 8082
  builder.WebHost.UseKestrel(options => options.Listen(IPAddress.Any, 8082));
}

builder.Services.AddHealthChecks();

if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
  builder.Host.UseWindowsService();
else
  builder.Host.UseSystemd();

WebApplication app = builder.Build();

app.UseHealthChecks("/_health");

app.Map("/web", _ =>
{
  app.UseStaticFiles();

  app.UseRouting();
  app.UseEndpoints(endpoints => endpoints.MapFallbackToFile("web/index.html"));
});

// Blocks until the host is stopped.
app.Run();
