/*
 * Domain module registering the device managers with dependency injection.
 */
using Ixtetor.Galralin.IdentityDevice.Devices;
using Ixtetor.Galralin.Modularity;
using Microsoft.Extensions.DependencyInjection;

namespace Ixtetor.Galralin.IdentityDevice;

public class IdentityDeviceDomainModule : GalralinModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // Transient: each resolution builds a new manager around the repository the current scope
        // provides.
        context.Services.AddTransient<DeviceManager>();
        context.Services.AddTransient<IdentityDeviceActivationManager>();
    }
}
