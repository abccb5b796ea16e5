/*
 * Empty module type for the application contracts; it configures no services.
 */
using Ixtetor.Galralin.Modularity;

namespace Ixtetor.Galralin.IdentityDevice;

public class IdentityDeviceApplicationContractsModule : GalralinModule
{
}
