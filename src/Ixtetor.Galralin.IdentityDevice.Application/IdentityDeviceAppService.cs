/*
 * Abstract base for application services that sets the localization resource and the object-mapper
 * context to this module's own.
 */
using Ixtetor.Galralin.Application.Services;
using Ixtetor.Galralin.IdentityDevice.Localization;

namespace Ixtetor.Galralin.IdentityDevice;

public abstract class IdentityDeviceAppService : ApplicationService
{
    protected IdentityDeviceAppService()
    {
        LocalizationResource = typeof(IdentityDeviceResource);
        ObjectMapperContext = typeof(IdentityDeviceApplicationModule);
    }
}
