/*
 * Serializable holder for the one token string kept in the activation export token cache.
 */
using System;

namespace Ixtetor.Galralin.IdentityDevice.Devices;

[Serializable]
public class DeviceActivationExcelDownloadTokenCacheItem
{
    public string Token { get; set; }
}
