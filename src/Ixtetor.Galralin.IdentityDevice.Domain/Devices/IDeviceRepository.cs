using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixtetor.Galralin.Domain.Repositories;

namespace Ixtetor.Galralin.IdentityDevice.Devices;

public interface IDeviceRepository : IRepository<Device, Guid>
{
    Task<List<Device>> GetListAsync(
        string filterText = null, Guid? userId = null, string deviceId = null, string name = null, string os = null, string model = null,
        string type = null, bool? isActive = null, DateTime? fromDate = null, DateTime? toDate = null,
        string sorting = null, int maxResultCount = int.MaxValue, int skipCount = 0);

    Task<long> GetCountAsync(
        string filterText = null, Guid? userId = null, string deviceId = null, string name = null, string os = null, string model = null,
        string type = null, bool? isActive = null, DateTime? fromDate = null, DateTime? toDate = null);

    Task ActivateAsync(Guid id, bool isActive = true);
}
