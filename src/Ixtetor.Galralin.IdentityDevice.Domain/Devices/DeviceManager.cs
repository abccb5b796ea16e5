/*
 * Domain operations on devices over IDeviceRepository: creating one stamped with local time,
 * updating editable fields under optimistic concurrency, and marking a user's main device.
 */
using System;
using System.Threading.Tasks;

namespace Ixtetor.Galralin.IdentityDevice.Devices;

public class DeviceManager(IDeviceRepository deviceRepository)
{
    /// <summary>
    /// IsMain stays false and no stamp is set here; the DbContext assigns one on save.
    /// </summary>
    public virtual Task<Device> CreateAsync(Guid userId, string deviceId, string name, string os, string model, string type, bool isActive, string otherInfo, string apnToken)
    {
        return deviceRepository.InsertAsync(new Device
        {
            UserId = userId, DeviceId = deviceId, Name = name, Os = os, Model = model, Type = type,
            IsActive = isActive, OtherInfo = otherInfo, ApnToken = apnToken, CreationTime = DateTime.Now
        });
    }

    public virtual async Task<Device> UpdateAsync(Guid id, string name, string os, string model, string type, bool isActive, string otherInfo, string concurrencyStamp)
    {
        var device = await deviceRepository.GetAsync(id);
        device.Name = name;
        device.Os = os;
        device.Model = model;
        device.Type = type;
        device.IsActive = isActive;
        device.OtherInfo = otherInfo;
        // Example: a client read stamp A and another save changed it to B; passing A makes the
        // save fail with a concurrency error instead of overwriting.
        device.ConcurrencyStamp = concurrencyStamp ?? device.ConcurrencyStamp;
        return await deviceRepository.UpdateAsync(device);
    }

    public virtual async Task SetMainAsync(Device device)
    {
        // Passing only userId uses the interface defaults, so all of the user's devices come back
        // unpaged.
        foreach (var userDevice in await deviceRepository.GetListAsync(userId: device.UserId))
        {
            userDevice.IsMain = userDevice.Id == device.Id;
        }
        await deviceRepository.UpdateAsync(device);
    }
}
