/*
 * Stored device of a user: identity, descriptive fields, active and main flags, push token and
 * creation time.
 */
using System;

namespace Ixtetor.Galralin.IdentityDevice.Devices;

public class Device
{
    public Guid Id { get; set; }
    public Guid UserId { get; set; }
    public string DeviceId { get; set; }
    public string Name { get; set; }
    public string Os { get; set; }
    public string Model { get; set; }
    public string Type { get; set; }
    public bool IsActive { get; set; }
    public bool IsMain { get; set; }
    public string OtherInfo { get; set; }
    public string ApnToken { get; set; }
    /// <summary>
    /// Marked as a concurrency token and given a fresh value by IdentityDeviceDbContext on each
    /// asynchronous save of an added or modified device.
    /// </summary>
    public string ConcurrencyStamp { get; set; }
    public DateTime CreationTime { get; set; }
}
