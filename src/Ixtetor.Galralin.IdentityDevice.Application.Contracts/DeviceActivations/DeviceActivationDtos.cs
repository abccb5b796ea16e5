/*
 * Data shapes for device activation records: a flat record of user, device details, reference,
 * status and creation time; a variant adding the record Id and user name; a paged, sorted filter
 * request; and that filter plus a download token. The filter fields match the parameters of
 * IDeviceActivationRepository's listing and counting.
 */
using System;
using Ixtetor.Galralin.Application.Dtos;

namespace Ixtetor.Galralin.IdentityDevice.Devices;

public class DeviceActivationExcelDto
{
    public Guid UserId { get; set; }
    public string DeviceId { get; set; }
    public string DeviceName { get; set; }
    public string DeviceOs { get; set; }
    public string DeviceModel { get; set; }
    public string DeviceType { get; set; }
    public string RefId { get; set; }
    public string Status { get; set; }
    public DateTime CreationTime { get; set; }
}

public class DeviceActivationDto : DeviceActivationExcelDto
{
    public Guid Id { get; set; }
    public string UserName { get; set; }
}

public class GetDeviceActivationsInput : PagedAndSortedResultRequestDto
{
    public string FilterText { get; set; }
    public Guid? UserId { get; set; }
    public string DeviceId { get; set; }
    public string DeviceName { get; set; }
    public string DeviceOs { get; set; }
    public string DeviceModel { get; set; }
    public string DeviceType { get; set; }
    public string RefId { get; set; }
    public string Status { get; set; }
    /// <summary>
    /// FromDate and ToDate become inclusive bounds on CreationTime in the repository; null leaves
    /// that side open.
    /// </summary>
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
}

public class DeviceActivationExcelDownloadDto : GetDeviceActivationsInput
{
    public string DownloadToken { get; set; }
}
