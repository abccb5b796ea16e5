/*
 * Reads and writes the global device settings: activation, main-device, lockout and count limits.
 * GetAsync assembles them into one DeviceSettingDto. A key with no stored value falls back to a
 * default given in the code. updateAsync writes every field of the same DTO back as a global
 * string value. The keys in both methods must match one for one, or a saved value will never be
 * read back.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Ixtetor.Galralin.Application.Services;
using Ixtetor.Galralin.Settings;
using Ixtetor.Galralin.SettingManagement;

namespace Ixtetor.Galralin.IdentityDevice.Devices;

/// <summary>
/// Every method requires the "GalralinIdentity.Settings" policy; writing also needs the stricter
/// policy on updateAsync.
/// </summary>
[Authorize("GalralinIdentity.Settings")]
public class DeviceSettingsAppService : ApplicationService, IDeviceSettingsAppService
{
    /// <summary>
    /// Used only for writing; reads go through the inherited SettingProvider.
    /// </summary>
    private readonly ISettingManager _settingManager;

    public DeviceSettingsAppService(ISettingManager settingManager)
    {
        _settingManager = settingManager;
    }


    /// <summary>
    /// Each setting is read with its own awaited call, one after another. Typed reads (int, bool)
    /// take their default from the second argument. The lifespan fields are read as raw strings and
    /// default to the TimeSpan text form; for example TimeSpan.FromMinutes(2).ToString() gives
    /// "00:02:00".
    /// </summary>
    public virtual async Task<DeviceSettingDto> GetAsync()
    {
        return new DeviceSettingDto()
        {
            MaxDeviceCount = await SettingProvider.GetAsync("IdentityDevice.MaxDeviceCount", 20).ConfigureAwait(false),
            MaxPairedUserCount = await SettingProvider.GetAsync("IdentityDevice.MaxPairedUserCount", 5).ConfigureAwait(false),
            MyDeviceCanActivate = await SettingProvider.GetAsync("IdentityDevice.MyDevice.CanActivate", false).ConfigureAwait(false),

            ActivationEnabled = await SettingProvider.GetAsync("IdentityDevice.Activation.Enabled", true).ConfigureAwait(false),
            ActivationDefaultActive = await SettingProvider.GetAsync("IdentityDevice.Activation.DefaultActive", false).ConfigureAwait(false),
            ActivationCanDeactivateOthers = await SettingProvider.GetAsync("IdentityDevice.Activation.CanDeactivateOthers", false).ConfigureAwait(false),
            ActivationCountingNotActive = await SettingProvider.GetAsync("IdentityDevice.Activation.CountingNotActive", false).ConfigureAwait(false),
            ActivationRequestCacheLifespan = await SettingProvider.GetOrNullAsync("IdentityDevice.Activation.RequestCacheLifespan").ConfigureAwait(false) ?? TimeSpan.FromMinutes(2).ToString(),
            ActivationLifespan = await SettingProvider.GetOrNullAsync("IdentityDevice.Activation.Lifespan").ConfigureAwait(false) ?? TimeSpan.FromMinutes(5).ToString(),

            MainDeviceEnabled = await SettingProvider.GetAsync("IdentityDevice.MainDevice.Enabled", true).ConfigureAwait(false),
            MainDeviceRequestCacheLifespan = await SettingProvider.GetOrNullAsync("IdentityDevice.MainDevice.RequestCacheLifespan").ConfigureAwait(false) ?? TimeSpan.FromMinutes(2).ToString(),
            MainDeviceLifespan = await SettingProvider.GetOrNullAsync("IdentityDevice.MainDevice.Lifespan").ConfigureAwait(false) ?? TimeSpan.FromMinutes(5).ToString(),

            LockoutAllowedForNewDevices = await SettingProvider.GetAsync("IdentityDevice.Lockout.AllowedForNewDevices", true).ConfigureAwait(false),
            LockoutMaxFailedAccessAttempts = await SettingProvider.GetAsync("IdentityDevice.Lockout.MaxFailedAccessAttempts", 5).ConfigureAwait(false),
            LockoutDefaultLockoutTimeSpan = await SettingProvider.GetOrNullAsync("IdentityDevice.Lockout.DefaultLockoutTimeSpan").ConfigureAwait(false) ?? TimeSpan.FromMinutes(5).ToString(),

        };
    }


    /// <summary>
    /// Method-level policy is applied on top of the class-level "GalralinIdentity.Settings" policy,
    /// so callers need both.
    /// </summary>
    [Authorize("GalralinIdentity.Settings.Edit")]
    public virtual async Task updateAsync(DeviceSettingDto input)
    {
        // Numbers and booleans are stored through ToString(), so true becomes "True" and 20
        // becomes "20"; the typed reads in GetAsync parse these forms back.
        await _settingManager.SetGlobalAsync("IdentityDevice.MaxDeviceCount", input.MaxDeviceCount.ToString()).ConfigureAwait(false);
        await _settingManager.SetGlobalAsync("IdentityDevice.MaxPairedUserCount", input.MaxPairedUserCount.ToString()).ConfigureAwait(false);
        await _settingManager.SetGlobalAsync("IdentityDevice.MyDevice.CanActivate", input.MyDeviceCanActivate.ToString()).ConfigureAwait(false);

        await _settingManager.SetGlobalAsync("IdentityDevice.Activation.Enabled", input.ActivationEnabled.ToString()).ConfigureAwait(false);
        await _settingManager.SetGlobalAsync("IdentityDevice.Activation.DefaultActive", input.ActivationDefaultActive.ToString()).ConfigureAwait(false);
        await _settingManager.SetGlobalAsync("IdentityDevice.Activation.CanDeactivateOthers", input.ActivationCanDeactivateOthers.ToString()).ConfigureAwait(false);
        await _settingManager.SetGlobalAsync("IdentityDevice.Activation.CountingNotActive", input.ActivationCountingNotActive.ToString()).ConfigureAwait(false);
        // Lifespan values are stored as given, with no parsing or range check here, so their
        // format is whatever the client sent.
        await _settingManager.SetGlobalAsync("IdentityDevice.Activation.RequestCacheLifespan", input.ActivationRequestCacheLifespan).ConfigureAwait(false);
        await _settingManager.SetGlobalAsync("IdentityDevice.Activation.Lifespan", input.ActivationLifespan).ConfigureAwait(false);

        await _settingManager.SetGlobalAsync("IdentityDevice.MainDevice.Enabled", input.MainDeviceEnabled.ToString()).ConfigureAwait(false);
        await _settingManager.SetGlobalAsync("IdentityDevice.MainDevice.RequestCacheLifespan", input.MainDeviceRequestCacheLifespan).ConfigureAwait(false);
        await _settingManager.SetGlobalAsync("IdentityDevice.MainDevice.Lifespan", input.MainDeviceLifespan).ConfigureAwait(false);

        await _settingManager.SetGlobalAsync("IdentityDevice.Lockout.AllowedForNewDevices", input.LockoutAllowedForNewDevices.ToString()).ConfigureAwait(false);
        await _settingManager.SetGlobalAsync("IdentityDevice.Lockout.MaxFailedAccessAttempts", input.LockoutMaxFailedAccessAttempts.ToString()).ConfigureAwait(false);
        await _settingManager.SetGlobalAsync("IdentityDevice.Lockout.DefaultLockoutTimeSpan", input.LockoutDefaultLockoutTimeSpan).ConfigureAwait(false);
    }
}
