/*
 * Serializable holder for a single token string, shaped like the activation download token item.
 */
using System;

namespace Ixtetor.Galralin.IdentityDevice.Devices;

[Serializable]
public class DeviceExcelDownloadTokenCacheItem
{
    public string Token { get; set; }
}
