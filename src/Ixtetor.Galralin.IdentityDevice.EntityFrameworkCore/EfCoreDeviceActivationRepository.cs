/*
 * Entity Framework Core repository for activation records. ApplyFilter builds one query from the
 * optional filters, and listing and counting both start from it, so a page and its total use
 * identical conditions. Listing adds a dynamic sort string parsed by System.Linq.Dynamic.Core,
 * then skip and take for paging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Ixtetor.Galralin.Domain.Repositories;
using Ixtetor.Galralin.IdentityDevice.Devices;
using Microsoft.EntityFrameworkCore;

namespace Ixtetor.Galralin.IdentityDevice.EntityFrameworkCore;

public class EfCoreDeviceActivationRepository(IdentityDeviceDbContext dbContext)
    : EfCoreRepository<IdentityDeviceDbContext, DeviceActivation, Guid>(dbContext), IDeviceActivationRepository
{
    /// <summary>
    /// Default order is CreationTime descending. Example: skipCount 20 and maxResultCount 10 return
    /// the 21st to 30th rows of that order.
    /// </summary>
    public virtual Task<List<DeviceActivation>> GetListAsync(string filterText, Guid? userId, string deviceId, string deviceName, string deviceOs,
        string deviceModel, string deviceType, string refId, string status, DateTime? fromDate, DateTime? toDate, string sorting, int maxResultCount, int skipCount) =>
        ApplyFilter(filterText, userId, deviceId, deviceName, deviceOs, deviceModel, deviceType, refId, status, fromDate, toDate)
            .OrderBy(string.IsNullOrWhiteSpace(sorting) ? "CreationTime desc" : sorting).Skip(skipCount).Take(maxResultCount).ToListAsync();

    public virtual Task<long> GetCountAsync(string filterText, Guid? userId, string deviceId, string deviceName, string deviceOs,
        string deviceModel, string deviceType, string refId, string status, DateTime? fromDate, DateTime? toDate) =>
        ApplyFilter(filterText, userId, deviceId, deviceName, deviceOs, deviceModel, deviceType, refId, status, fromDate, toDate).LongCountAsync();

    protected virtual IQueryable<DeviceActivation> ApplyFilter(string filterText, Guid? userId, string deviceId, string deviceName, string deviceOs,
        string deviceModel, string deviceType, string refId, string status, DateTime? fromDate, DateTime? toDate)
    {
        // Each null argument drops its condition. FilterText matches when any of the seven text
        // columns contains it; DeviceId, RefId and Status must match exactly, other text fields by
        // substring, and both dates are inclusive, so a record created exactly at ToDate is kept.
        return DbSet.Where(x =>
            (filterText == null || x.DeviceId.Contains(filterText) || x.DeviceName.Contains(filterText) || x.DeviceOs.Contains(filterText)
                || x.DeviceModel.Contains(filterText) || x.DeviceType.Contains(filterText) || x.RefId.Contains(filterText) || x.Status.Contains(filterText))
            && (userId == null || x.UserId == userId) && (deviceId == null || x.DeviceId == deviceId)
            && (deviceName == null || x.DeviceName.Contains(deviceName)) && (deviceOs == null || x.DeviceOs.Contains(deviceOs))
            && (deviceModel == null || x.DeviceModel.Contains(deviceModel)) && (deviceType == null || x.DeviceType.Contains(deviceType))
            && (refId == null || x.RefId == refId) && (status == null || x.Status == status)
            && (fromDate == null || x.CreationTime >= fromDate) && (toDate == null || x.CreationTime <= toDate));
    }
}
