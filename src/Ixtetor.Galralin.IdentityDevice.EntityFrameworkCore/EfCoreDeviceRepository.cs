/*
 * Entity Framework Core repository for devices: one filter query shared by paged listing and
 * counting, a dynamic sort string defaulting to newest first, and an update of a single device's
 * active flag.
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

public class EfCoreDeviceRepository(IdentityDeviceDbContext dbContext)
    : EfCoreRepository<IdentityDeviceDbContext, Device, Guid>(dbContext), IDeviceRepository
{
    /// <summary>
    /// Example: sorting null, skipCount 0 and maxResultCount 5 give the five most recently created
    /// devices.
    /// </summary>
    public virtual Task<List<Device>> GetListAsync(string filterText, Guid? userId, string deviceId, string name, string os, string model,
        string type, bool? isActive, DateTime? fromDate, DateTime? toDate, string sorting, int maxResultCount, int skipCount) =>
        ApplyFilter(filterText, userId, deviceId, name, os, model, type, isActive, fromDate, toDate)
            .OrderBy(string.IsNullOrWhiteSpace(sorting) ? "CreationTime desc" : sorting).Skip(skipCount).Take(maxResultCount).ToListAsync();

    public virtual Task<long> GetCountAsync(string filterText, Guid? userId, string deviceId, string name, string os, string model,
        string type, bool? isActive, DateTime? fromDate, DateTime? toDate) =>
        ApplyFilter(filterText, userId, deviceId, name, os, model, type, isActive, fromDate, toDate).LongCountAsync();

    /// <summary>
    /// Loads, sets the flag and updates; the stamp loaded with the device is the one checked on
    /// save, so only a write between load and save conflicts.
    /// </summary>
    public virtual async Task ActivateAsync(Guid id, bool isActive)
    {
        var device = await GetAsync(id);
        device.IsActive = isActive;
        await UpdateAsync(device);
    }

    protected virtual IQueryable<Device> ApplyFilter(string filterText, Guid? userId, string deviceId, string name, string os, string model,
        string type, bool? isActive, DateTime? fromDate, DateTime? toDate)
    {
        // Null arguments drop their condition. FilterText matches DeviceId, Name, Os, Model, Type
        // or OtherInfo by substring; DeviceId alone is matched exactly, IsActive by equality, and
        // both dates are inclusive bounds on CreationTime.
        return DbSet.Where(x =>
            (filterText == null || x.DeviceId.Contains(filterText) || x.Name.Contains(filterText) || x.Os.Contains(filterText)
                || x.Model.Contains(filterText) || x.Type.Contains(filterText) || x.OtherInfo.Contains(filterText))
            && (userId == null || x.UserId == userId) && (deviceId == null || x.DeviceId == deviceId)
            && (name == null || x.Name.Contains(name)) && (os == null || x.Os.Contains(os))
            && (model == null || x.Model.Contains(model)) && (type == null || x.Type.Contains(type))
            && (isActive == null || x.IsActive == isActive)
            && (fromDate == null || x.CreationTime >= fromDate) && (toDate == null || x.CreationTime <= toDate));
    }
}
