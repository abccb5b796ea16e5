using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixtetor.Galralin.Domain.Repositories;

namespace Ixtetor.Galralin.IdentityDevice.Devices;

public interface IDeviceActivationRepository : IRepository<DeviceActivation, Guid>
{
    Task<List<DeviceActivation>> GetListAsync(
        string filterText = null, Guid? userId = null, string deviceId = null, string deviceName = null, string deviceOs = null,
        string deviceModel = null, string deviceType = null, string refId = null, string status = null, DateTime? fromDate = null,
        DateTime? toDate = null, string sorting = null, int maxResultCount = int.MaxValue, int skipCount = 0);

    Task<long> GetCountAsync(
        string filterText = null, Guid? userId = null, string deviceId = null, string deviceName = null, string deviceOs = null,
        string deviceModel = null, string deviceType = null, string refId = null, string status = null, DateTime? fromDate = null,
        DateTime? toDate = null);
}
