/*
 * Serves device activation records: a paged user lookup, a filtered and paged list whose user
 * names are filled in afterwards by one user lookup per row, a get by id, a delete, and an Excel
 * export. The export takes two calls. First an authorized caller gets a random token, which is
 * stored in the distributed cache for 30 seconds. Then the anonymous export endpoint accepts only
 * a token it finds in the cache with a matching stored value. Every method needs the
 * DeviceActivations permission unless its own attribute overrides it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using MiniExcelLibs;
using Ixtetor.Galralin.Application.Dtos;
using Ixtetor.Galralin.Application.Services;
using Ixtetor.Galralin.Authorization;
using Ixtetor.Galralin.Caching;
using Ixtetor.Galralin.Content;
using Ixtetor.Galralin.Domain.Repositories;
using Ixtetor.Galralin.Identity;
using Ixtetor.Galralin.Identity.Integration;
using Ixtetor.Galralin.IdentityDevice.Shared;
using Ixtetor.Galralin.ObjectMapping;
using Ixtetor.Galralin.Users;

namespace Ixtetor.Galralin.IdentityDevice.Devices;


/// <summary>
/// This policy applies to every method below, including GetDownloadTokenAsync. Only the export
/// endpoint opts out of it.
/// </summary>
[Authorize("GalralinIdentity.DeviceActivations")]
public class DeviceActivationsAppService : ApplicationService, IDeviceActivationsAppService
{
    /// <summary>
    /// Entries are keyed by the token string, and the cached item holds that same string.
    /// </summary>
    private readonly IDistributedCache<DeviceActivationExcelDownloadTokenCacheItem, string> _excelDownloadTokenCache;
    private readonly IDeviceActivationRepository _deviceActivationRepository;
    private readonly IdentityDeviceActivationManager _deviceActivationManager;
    private readonly IIdentityUserIntegrationService _identityUserIntegrationService;

    public DeviceActivationsAppService(
        IDeviceActivationRepository deviceActivationRepository,
        IdentityDeviceActivationManager deviceActivationManager,
        IDistributedCache<DeviceActivationExcelDownloadTokenCacheItem, string> excelDownloadTokenCache,
        IIdentityUserIntegrationService identityUserIntegrationService)
    {
        _excelDownloadTokenCache = excelDownloadTokenCache;
        _deviceActivationRepository = deviceActivationRepository;
        _deviceActivationManager = deviceActivationManager;
        _identityUserIntegrationService = identityUserIntegrationService;
    }
    /// <summary>
    /// Passes the filter and paging through but always sorts by newest creation time. TotalCount is
    /// the search total, not the size of this page. Each user's Name, not UserName, becomes the
    /// display name.
    /// </summary>
    public virtual async Task<PagedResultDto<LookupDto<Guid?>>> GetUserLookupAsync(LookupRequestDto input)
    {
        var userLookupData = await _identityUserIntegrationService.SearchAsync(new UserLookupSearchInputDto()
        {
            Filter = input.Filter,
            MaxResultCount = input.MaxResultCount,
            SkipCount = input.SkipCount,
            Sorting = "creationTime desc"
        }).ConfigureAwait(false);
        return new PagedResultDto<LookupDto<Guid?>>
        {
            TotalCount = userLookupData.TotalCount,
            Items = userLookupData.Items.Select(x => new LookupDto<Guid?>
            {
                Id = x.Id,
                DisplayName = x.Name
            }).ToList()
        };
    }
    /// <summary>
    /// The count query and the page query take the same filters. Only the page query gets sorting
    /// and paging, so TotalCount is the full filtered total.
    /// </summary>
    public virtual async Task<PagedResultDto<DeviceActivationDto>> GetListAsync(GetDeviceActivationsInput input)
    {
        var totalCount = await _deviceActivationRepository.GetCountAsync(
            input.FilterText, input.UserId, input.DeviceId, input.DeviceName, input.DeviceOs, input.DeviceModel, input.DeviceType, input.RefId, input.Status, input.FromDate, input.ToDate).ConfigureAwait(false);
        var deviceActivations = await _deviceActivationRepository.GetListAsync(
            input.FilterText, input.UserId, input.DeviceId, input.DeviceName, input.DeviceOs, input.DeviceModel, input.DeviceType, input.RefId, input.Status, input.FromDate, input.ToDate, input.Sorting, input.MaxResultCount, input.SkipCount
            ).ConfigureAwait(false);
        var deviceActivationDtos = new PagedResultDto<DeviceActivationDto>
        {
            TotalCount = totalCount,
            Items = ObjectMapper.Map<List<DeviceActivation>, List<DeviceActivationDto>>(deviceActivations)
        };
        // The mapping profile ignores UserName, so it is empty until this step fills it.
        await MapDeviceActivationsUserAsync(deviceActivationDtos).ConfigureAwait(false);
        return deviceActivationDtos;
    }

    /// <summary>
    /// Makes one FindByIdAsync call for each row on the page with a non-empty UserId, so a page of
    /// 20 such rows costs 20 calls. Rows whose user is not found keep an unset UserName.
    /// </summary>
    protected virtual async Task MapDeviceActivationsUserAsync(PagedResultDto<DeviceActivationDto> deviceActivations)
    {
        foreach (var deviceActivation in deviceActivations.Items)
        {
            if (deviceActivation.UserId != Guid.Empty)
            {
                var user = await _identityUserIntegrationService.FindByIdAsync(deviceActivation.UserId).ConfigureAwait(false);
                if (user != null)
                {
                    deviceActivation.UserName = user.UserName;
                }
            }
        }
    }

    /// <summary>
    /// UserName is not filled here, unlike in GetListAsync.
    /// </summary>
    public virtual async Task<DeviceActivationDto> GetAsync(Guid id)
    {
        return ObjectMapper.Map<DeviceActivation, DeviceActivationDto>(
            await _deviceActivationRepository.GetAsync(id).ConfigureAwait(false)
            );
    }
    [Authorize("GalralinIdentity.DeviceActivations.Delete")]
    public virtual async Task DeleteAsync(Guid id)
    {
        await _deviceActivationRepository.DeleteAsync(id).ConfigureAwait(false);
    }

    /// <summary>
    /// There is no permission check, so the token check below is the only gate on this export.
    /// </summary>
    [AllowAnonymous]
    public virtual async Task<IRemoteStreamContent> GetListAsExcelFileAsync(DeviceActivationExcelDownloadDto input)
    {
        var cacheItem = await _excelDownloadTokenCache.GetAsync(input.DownloadToken).ConfigureAwait(false);
        // The request is rejected when the token has expired (30 seconds after issue), was never
        // issued, or maps to a different value. The entry is not removed, so a valid token works
        // again until it expires.
        if (cacheItem == null || input.DownloadToken != cacheItem.Token)
        {
            throw new GalralinAuthorizationException("Invalid download token: " + input.DownloadToken);
        }

        // No date range, sorting or paging is passed, so the file holds every row that matches the
        // remaining filters.
        var deviceActivations = await _deviceActivationRepository.GetListAsync(
            input.FilterText,
            input.UserId,
            input.DeviceId,
            input.DeviceName,
            input.DeviceOs,
            input.DeviceModel,
            input.DeviceType,
            input.RefId,
            input.Status).ConfigureAwait(false);

        var memoryStream = new MemoryStream();
        // MiniExcel writes the mapped rows as an xlsx workbook, which leaves the stream position
        // at its end.
        await memoryStream.SaveAsAsync(ObjectMapper.Map<List<DeviceActivation>, List<DeviceActivationExcelDto>>(deviceActivations)).ConfigureAwait(false);
        // Rewinds the stream so the reader starts at the first byte. Without this, the returned
        // content would read as empty.
        memoryStream.Seek(0, SeekOrigin.Begin);

        // The stream is not disposed here. It is handed on inside the returned content.
        return new RemoteStreamContent(memoryStream, "DeviceActivations.xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
    }

    public async Task<DownloadTokenResultDto> GetDownloadTokenAsync()
    {
        // The "N" format gives 32 hex digits with no hyphens.
        var token = Guid.NewGuid().ToString("N");

        // The entry lasts 30 seconds from this call, which is the window for calling
        // GetListAsExcelFileAsync.
        await _excelDownloadTokenCache.SetAsync(
            token,
            new DeviceActivationExcelDownloadTokenCacheItem { Token = token },
            new Microsoft.Extensions.Caching.Distributed.DistributedCacheEntryOptions
            {
                AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(30)
            }
        ).ConfigureAwait(false);

        return new DownloadTokenResultDto
        {
            Token = token
        };
    }
}
