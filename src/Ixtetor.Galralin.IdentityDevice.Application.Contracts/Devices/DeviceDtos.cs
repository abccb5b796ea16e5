/*
 * Data shapes for devices. DeviceExcelDto holds the shared readable fields; DeviceDto adds Id,
 * user name and concurrency stamp, while DeviceFullInfoDto adds Id, ApnToken and stamp. The create
 * and update shapes carry the arguments of DeviceManager.CreateAsync and UpdateAsync.
 * GetDevicesInput carries the filters of IDeviceRepository.GetListAsync, and
 * DeviceExcelDownloadDto extends it with a download token. DeviceSettingDto groups device,
 * activation, main-device and lockout settings.
 */
using System;
using Ixtetor.Galralin.Application.Dtos;

namespace Ixtetor.Galralin.IdentityDevice.Devices;

public class DeviceExcelDto
{
    public Guid UserId { get; set; }
    public string DeviceId { get; set; }
    public string Name { get; set; }
    public string Os { get; set; }
    public string Model { get; set; }
    public string Type { get; set; }
    public bool IsActive { get; set; }
    public bool IsMain { get; set; }
    public string OtherInfo { get; set; }
    public DateTime CreationTime { get; set; }
}

public class DeviceDto : DeviceExcelDto
{
    public Guid Id { get; set; }
    public string UserName { get; set; }
    /// <summary>
    /// The stamp a client read with the device; sent back through DeviceUpdateDto, it is the value
    /// the stored row must still hold for the update to succeed.
    /// </summary>
    public string ConcurrencyStamp { get; set; }
}

public class DeviceFullInfoDto : DeviceExcelDto
{
    public Guid Id { get; set; }
    public string ApnToken { get; set; }
    public string ConcurrencyStamp { get; set; }
}

/// <summary>
/// UserId and DeviceId are absent because DeviceManager.UpdateAsync never changes them; a null
/// ConcurrencyStamp makes the update compare against the stamp just loaded.
/// </summary>
public class DeviceUpdateDto
{
    public string Name { get; set; }
    public string Os { get; set; }
    public string Model { get; set; }
    public string Type { get; set; }
    public bool IsActive { get; set; }
    public string OtherInfo { get; set; }
    public string ConcurrencyStamp { get; set; }
}

public class DeviceCreateDto
{
    public Guid UserId { get; set; }
    public string DeviceId { get; set; }
    public string Name { get; set; }
    public string Os { get; set; }
    public string Model { get; set; }
    public string Type { get; set; }
    public bool IsActive { get; set; }
    public string OtherInfo { get; set; }
    public string ApnToken { get; set; }
}

public class GetDevicesInput : PagedAndSortedResultRequestDto
{
    public string FilterText { get; set; }
    public Guid? UserId { get; set; }
    public string DeviceId { get; set; }
    public string Name { get; set; }
    public string Os { get; set; }
    public string Model { get; set; }
    public string Type { get; set; }
    /// <summary>
    /// Null means no filter on IsActive; true or false keeps only devices with that value.
    /// </summary>
    public bool? IsActive { get; set; }
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
}

public class DeviceExcelDownloadDto : GetDevicesInput
{
    public string DownloadToken { get; set; }
}

public class DeviceSettingDto
{
    public int MaxDeviceCount { get; set; }
    public int MaxPairedUserCount { get; set; }
    public bool MyDeviceCanActivate { get; set; }
    public bool ActivationEnabled { get; set; }
    public bool ActivationDefaultActive { get; set; }
    public bool ActivationCanDeactivateOthers { get; set; }
    public bool ActivationCountingNotActive { get; set; }
    public string ActivationRequestCacheLifespan { get; set; }
    public string ActivationLifespan { get; set; }
    public bool MainDeviceEnabled { get; set; }
    public string MainDeviceRequestCacheLifespan { get; set; }
    public string MainDeviceLifespan { get; set; }
    public bool LockoutAllowedForNewDevices { get; set; }
    public int LockoutMaxFailedAccessAttempts { get; set; }
    public string LockoutDefaultLockoutTimeSpan { get; set; }
}
