/*
 * Hosts the device module in ASP.NET Core: registers the module, a SQLite DbContext from the
 * Default connection string and both repositories, creates the schema if missing, then maps
 * conventional API routes.
 */
using Ixtetor.Galralin.IdentityDevice;
using Ixtetor.Galralin.IdentityDevice.Devices;
using Ixtetor.Galralin.IdentityDevice.EntityFrameworkCore;
using Ixtetor.Galralin.Modularity;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddGalralinModule<IdentityDeviceApplicationModule>();
builder.Services.AddDbContext<IdentityDeviceDbContext>(x => x.UseSqlite(builder.Configuration.GetConnectionString("Default")));
builder.Services.AddScoped<IDeviceRepository, EfCoreDeviceRepository>();
builder.Services.AddScoped<IDeviceActivationRepository, EfCoreDeviceActivationRepository>();

var app = builder.Build();
// The DbContext is scoped, so it is resolved inside a temporary scope; EnsureCreated builds tables
// from the model without migrations.
using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<IdentityDeviceDbContext>().Database.EnsureCreated();
}
app.MapControllerRoute("default", "api/app/{controller}/{action}/{id?}");
app.Run();
