/*
 * Stored activation record for a user's device, with a reference id, a status string and a
 * creation time, queried through IDeviceActivationRepository.
 */
using System;

namespace Ixtetor.Galralin.IdentityDevice.Devices;

public class DeviceActivation
{
    public Guid Id { get; set; }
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
