/*
 * Repository contract for activation records that adds filtered listing and counting over one
 * filter set, so a page and its total agree.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixtetor.Galralin.Domain.Repositories;

namespace Ixtetor.Galralin.IdentityDevice.Devices;

public interface IDeviceActivationRepository : IRepository<DeviceActivation, Guid>
{
    /// <summary>
    /// Null filters are ignored, and the int.MaxValue default returns every row after skipCount.
    /// </summary>
    Task<List<DeviceActivation>> GetListAsync(
        string filterText, Guid? userId, string deviceId, string deviceName, string deviceOs,
        string deviceModel, string deviceType, string refId, string status, DateTime? fromDate = null,
        DateTime? toDate = null, string sorting = null, int maxResultCount = int.MaxValue, int skipCount = 0);

    Task<long> GetCountAsync(
        string filterText, Guid? userId, string deviceId, string deviceName, string deviceOs,
        string deviceModel, string deviceType, string refId, string status, DateTime? fromDate,
        DateTime? toDate);
}
