/*
 * Declares a class with no members and no behavior of its own.
 */
namespace Ixtetor.Galralin.IdentityDevice.Localization;

public class IdentityDeviceResource
{
}
