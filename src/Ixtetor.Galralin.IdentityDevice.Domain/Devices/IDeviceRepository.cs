/*
 * Repository contract for devices: filtered listing and counting over one filter set, plus a
 * switch for a device's active flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixtetor.Galralin.Domain.Repositories;

namespace Ixtetor.Galralin.IdentityDevice.Devices;

public interface IDeviceRepository : IRepository<Device, Guid>
{
    /// <summary>
    /// Every parameter has a default, so DeviceManager passes only userId.
    /// </summary>
    Task<List<Device>> GetListAsync(
        string filterText = null, Guid? userId = null, string deviceId = null, string name = null, string os = null, string model = null,
        string type = null, bool? isActive = null, DateTime? fromDate = null, DateTime? toDate = null,
        string sorting = null, int maxResultCount = int.MaxValue, int skipCount = 0);

    Task<long> GetCountAsync(
        string filterText, Guid? userId, string deviceId, string name, string os, string model,
        string type, bool? isActive, DateTime? fromDate, DateTime? toDate);

    /// <summary>
    /// Called with only an id, sets the device active; pass false to deactivate.
    /// </summary>
    Task ActivateAsync(Guid id, bool isActive = true);
}
