/*
 * Application service contracts for devices, activations and settings; only the settings service
 * declares a member, an update taking a DeviceSettingDto.
 */
using System.Threading.Tasks;
using Ixtetor.Galralin.Application.Services;

namespace Ixtetor.Galralin.IdentityDevice.Devices;

public interface IDevicesAppService : IApplicationService
{
}

public interface IDeviceActivationsAppService : IApplicationService
{
}

public interface IDeviceSettingsAppService : IApplicationService
{
    Task updateAsync(DeviceSettingDto input);
}
