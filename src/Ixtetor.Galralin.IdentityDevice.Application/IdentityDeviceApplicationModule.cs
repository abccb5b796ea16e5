/*
 * Module that declares its domain, contracts, DDD application and AutoMapper dependencies. It
 * registers AutoMapper as the object mapper for its own context and adds this assembly's profiles.
 */
using Microsoft.Extensions.DependencyInjection;
using Ixtetor.Galralin.AutoMapper;
using Ixtetor.Galralin.Application;
using Ixtetor.Galralin.Modularity;

namespace Ixtetor.Galralin.IdentityDevice;

[DependsOn(
    typeof(IdentityDeviceDomainModule),
    typeof(IdentityDeviceApplicationContractsModule),
    typeof(GalralinDddApplicationModule),
    typeof(GalralinAutoMapperModule)
    )]
public class IdentityDeviceApplicationModule : GalralinModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // Registers the object mapper under this module's type, which is the context
        // IdentityDeviceAppService selects.
        context.Services.AddAutoMapperObjectMapper<IdentityDeviceApplicationModule>();
        Configure<GalralinAutoMapperOptions>(options =>
        {
            // With validation on, each profile's mappings are checked against their destination
            // members. This is why unmapped members such as UserName are ignored explicitly.
            options.AddMaps<IdentityDeviceApplicationModule>(validate: true);
        });
    }
}
