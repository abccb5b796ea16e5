/*
 * Serves device records to administrators: paged listing, lookup, create, edit, delete, activation
 * and Excel export. Queries go to IDeviceRepository, while creation, updates and main-device
 * selection go through DeviceManager. Results are mapped to DTOs, and user names are resolved
 * through the identity integration service. Export works in two steps. GetDownloadTokenAsync
 * caches a 30-second token under the Devices policy. The anonymous GetListAsExcelFileAsync then
 * accepts that token in place of an authenticated call.
 */
using Ixtetor.Galralin.Authorization;
using Ixtetor.Galralin.Caching;
using MiniExcelLibs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Ixtetor.Galralin.Application.Dtos;
using Ixtetor.Galralin.Application.Services;
using Ixtetor.Galralin.Users;
using Ixtetor.Galralin.Content;
using Ixtetor.Galralin.IdentityDevice.Shared;
using Ixtetor.Galralin.Domain.Repositories;
using Ixtetor.Galralin.ObjectMapping;
using Ixtetor.Galralin.Identity;
using Ixtetor.Galralin.Identity.Integration;

namespace Ixtetor.Galralin.IdentityDevice.Devices;

[Authorize("GalralinIdentity.Devices")]
public class DevicesAppService : ApplicationService, IDevicesAppService
{
    /// <summary>
    /// Keyed by the token string itself; each entry holds that same token so the export can compare
    /// them.
    /// </summary>
    private readonly IDistributedCache<DeviceExcelDownloadTokenCacheItem, string> _excelDownloadTokenCache;
    private readonly IDeviceRepository _deviceRepository;
    private readonly DeviceManager _deviceManager;
    private readonly IIdentityUserIntegrationService _identityUserIntegrationService;

    public DevicesAppService(IDeviceRepository deviceRepository, DeviceManager deviceManager, IDistributedCache<DeviceExcelDownloadTokenCacheItem, string> excelDownloadTokenCache, IIdentityUserIntegrationService identityUserIntegrationService)
    {
        _excelDownloadTokenCache = excelDownloadTokenCache;
        _deviceRepository = deviceRepository;
        _deviceManager = deviceManager;
        _identityUserIntegrationService = identityUserIntegrationService;
    }

    /// <summary>
    /// Searches users newest-first and fills each LookupDto's DisplayName from Name. It uses
    /// UserName when Name is null, empty or whitespace; a user with Name "  " and UserName "jdoe"
    /// shows as "jdoe".
    /// </summary>
    public virtual async Task<PagedResultDto<LookupDto<Guid?>>> GetUserLookupAsync(LookupRequestDto input)
    {
        var userList = await _identityUserIntegrationService.SearchAsync(new UserLookupSearchInputDto
        {
            Filter = input.Filter,
            MaxResultCount = input.MaxResultCount,
            SkipCount = input.SkipCount,
            Sorting = "creationTime desc"
        }).ConfigureAwait(false);

        return new PagedResultDto<LookupDto<Guid?>>
        {
            TotalCount = userList.TotalCount,
            Items = userList.Items.Select(x => new LookupDto<Guid?>
            {
                Id = x.Id,
                DisplayName = string.IsNullOrWhiteSpace(x.Name) ? x.UserName : x.Name
            }).ToList()
        };
    }


    /// <summary>
    /// Runs two repository queries with identical filters: one for the total count, one for the
    /// requested page. TotalCount therefore covers the whole filtered set while Items holds at most
    /// MaxResultCount rows starting at SkipCount.
    /// </summary>
    public virtual async Task<PagedResultDto<DeviceDto>> GetListAsync(GetDevicesInput input)
    {
        var totalCount = await _deviceRepository.GetCountAsync(
            input.FilterText, input.UserId, input.DeviceId, input.Name, input.Os, input.Model,
            input.Type, input.IsActive, input.FromDate, input.ToDate).ConfigureAwait(false);

        var devices = await _deviceRepository.GetListAsync(
            input.FilterText, input.UserId, input.DeviceId, input.Name, input.Os, input.Model,
            input.Type, input.IsActive, input.FromDate, input.ToDate,
            input.Sorting, input.MaxResultCount, input.SkipCount).ConfigureAwait(false);

        var result = new PagedResultDto<DeviceDto>
        {
            TotalCount = totalCount,
            Items = ObjectMapper.Map<List<Device>, List<DeviceDto>>(devices)
        };

        // Fills in UserName after mapping, which costs one user lookup per device on the page.
        await MapDevicesUserAsync(result).ConfigureAwait(false);
       return result;
    }
    
     /// <summary>
     /// Same count-then-page queries as GetListAsync, but mapped to DeviceFullInfoDto and without
     /// resolving user names.
     /// </summary>
     public virtual async Task<PagedResultDto<DeviceFullInfoDto>> GetFullInfoListAsync(GetDevicesInput input)
    {
        var totalCount = await _deviceRepository.GetCountAsync(
            input.FilterText, input.UserId, input.DeviceId, input.Name, input.Os, input.Model,
            input.Type, input.IsActive, input.FromDate, input.ToDate).ConfigureAwait(false);

        var devices = await _deviceRepository.GetListAsync(
            input.FilterText, input.UserId, input.DeviceId, input.Name, input.Os, input.Model,
            input.Type, input.IsActive, input.FromDate, input.ToDate,
            input.Sorting, input.MaxResultCount, input.SkipCount).ConfigureAwait(false);

        return new PagedResultDto<DeviceFullInfoDto>
        {
            TotalCount = totalCount,
            Items = ObjectMapper.Map<List<Device>, List<DeviceFullInfoDto>>(devices)
        };
    }
    
    /// <summary>
    /// Devices with Guid.Empty as UserId are skipped. A user that is not found leaves UserName as
    /// mapped. Lookups run sequentially and are not shared, so a user owning several devices on the
    /// page is fetched once per device.
    /// </summary>
    protected virtual async Task MapDevicesUserAsync(PagedResultDto<DeviceDto> devices)
    {
        foreach (DeviceDto device in devices.Items)
        {
            if (device.UserId != Guid.Empty)
            {
                var user = await _identityUserIntegrationService.FindByIdAsync(device.UserId).ConfigureAwait(false);
                if (user != null)
                {
                    device.UserName = user.UserName;
                }
            }
        }
    }

    public virtual async Task<DeviceDto> GetAsync(Guid id)
    {
        var device = await _deviceRepository.GetAsync(id).ConfigureAwait(false);
        return ObjectMapper.Map<Device, DeviceDto>(device);
    }

    [Authorize("GalralinIdentity.Devices.Delete")]
    public virtual async Task DeleteAsync(Guid id)
    {
        await _deviceRepository.DeleteAsync(id).ConfigureAwait(false);
    }

    [Authorize("GalralinIdentity.Devices.Activation")]
    public virtual async Task ActivateAsync(Guid id)
    {
        await _deviceRepository.ActivateAsync(id).ConfigureAwait(false);
    }

    [Authorize("GalralinIdentity.Devices.Activation")]
    public virtual async Task DeactivateAsync(Guid id)
    {
        // The same repository call as ActivateAsync, with false to clear the active flag.
        await _deviceRepository.ActivateAsync(id, false).ConfigureAwait(false);
    }

    [Authorize("GalralinIdentity.Devices.Activation")]
    public virtual async Task SetMainAsync(Guid id)
    {
        // Loads the entity first because DeviceManager works on a Device, not an id.
        var device = await _deviceRepository.GetAsync(id).ConfigureAwait(false);
        await _deviceManager.SetMainAsync(device).ConfigureAwait(false);
    }

    [Authorize("GalralinIdentity.Devices.Create")]
    public virtual async Task<DeviceDto> CreateAsync(DeviceCreateDto input)
    {
        var device = await _deviceManager.CreateAsync(input.UserId, input.DeviceId, input.Name, input.Os, input.Model, input.Type, input.IsActive, input.OtherInfo, input.ApnToken).ConfigureAwait(false);
        return ObjectMapper.Map<Device, DeviceDto>(device);
    }

    [Authorize("GalralinIdentity.Devices.Edit")]
    public virtual async Task<DeviceDto> UpdateAsync(Guid id, DeviceUpdateDto input)
    {
        // Only the descriptive fields and IsActive are passed, together with the client's
        // ConcurrencyStamp; UserId and DeviceId cannot be changed through this method.
        var device = await _deviceManager.UpdateAsync(id, input.Name, input.Os, input.Model, input.Type, input.IsActive, input.OtherInfo, input.ConcurrencyStamp).ConfigureAwait(false);
        return ObjectMapper.Map<Device, DeviceDto>(device);
    }

    /// <summary>
    /// AllowAnonymous lifts the class-level policy, so the cached download token is the only check
    /// on this call.
    /// </summary>
    [AllowAnonymous]
    public virtual async Task<IRemoteStreamContent> GetListAsExcelFileAsync(DeviceExcelDownloadDto input)
    {
        var cacheItem = await _excelDownloadTokenCache.GetAsync(input.DownloadToken).ConfigureAwait(false);
        // A token that expired or was never issued yields a null cache item and is rejected. The
        // token is not removed here, so it stays usable until its 30 seconds run out.
        if (cacheItem == null || input.DownloadToken != cacheItem.Token)
        {
            throw new GalralinAuthorizationException("Invalid download token: " + input.DownloadToken);
        }

        // Uses int.MaxValue with skip 0 so the whole filtered list is exported rather than one
        // page.
        var devices = await _deviceRepository.GetListAsync(
            input.FilterText, input.UserId, input.DeviceId, input.Name, input.Os, input.Model,
            input.Type, input.IsActive, input.FromDate, input.ToDate, input.Sorting, int.MaxValue, 0).ConfigureAwait(false);

        var items = ObjectMapper.Map<List<Device>, List<DeviceExcelDto>>(devices);

        // The stream is handed to RemoteStreamContent and so is left open here.
        var memoryStream = new MemoryStream();

        await memoryStream.SaveAsAsync(items).ConfigureAwait(false);

        // Rewinds after writing; otherwise the reader would start at the end and send an empty
        // file.
        memoryStream.Seek(0, SeekOrigin.Begin);

        return new RemoteStreamContent(memoryStream, "Devices.xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
    }

    /// <summary>
    /// Has no method-level attribute, so it needs the class-level "GalralinIdentity.Devices"
    /// policy.
    /// </summary>
    public async Task<DownloadTokenResultDto> GetDownloadTokenAsync()
    {
        // The "N" format gives 32 hex digits with no hyphens.
        var token = Guid.NewGuid().ToString("N");
        // The entry uses absolute expiry 30 seconds after creation, regardless of how often it is
        // read.
        await _excelDownloadTokenCache.SetAsync(token, new DeviceExcelDownloadTokenCacheItem { Token = token }, new() { AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(30) }).ConfigureAwait(false);
        return new DownloadTokenResultDto
        {
            Token = token
        };
    }
}
