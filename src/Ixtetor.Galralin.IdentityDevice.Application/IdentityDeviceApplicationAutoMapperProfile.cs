/*
 * AutoMapper profile that maps Device and DeviceActivation entities to their full, list and Excel
 * DTOs.
 */
using AutoMapper;
using Ixtetor.Galralin.AutoMapper;
using Ixtetor.Galralin.IdentityDevice.Devices;

namespace Ixtetor.Galralin.IdentityDevice;

public class IdentityDeviceApplicationAutoMapperProfile : Profile
{
    public IdentityDeviceApplicationAutoMapperProfile()
    {
        CreateMap<Device, DeviceFullInfoDto>();
        // UserName is ignored explicitly so it is left unset by mapping and not reported by
        // configuration validation.
        CreateMap<Device, DeviceDto>()
        .Ignore(x => x.UserName);
        CreateMap<Device, DeviceExcelDto>();

        // Device Activation
        CreateMap<DeviceActivation, DeviceActivationDto>()
            .Ignore(x => x.UserName);
        CreateMap<DeviceActivation, DeviceActivationExcelDto>();
    }
}
