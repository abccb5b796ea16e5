/*
 * Domain service class with no members, registered as transient by IdentityDeviceDomainModule.
 */
namespace Ixtetor.Galralin.IdentityDevice.Devices;

public class IdentityDeviceActivationManager
{
}
