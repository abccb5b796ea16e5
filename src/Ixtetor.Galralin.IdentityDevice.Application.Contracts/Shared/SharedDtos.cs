/*
 * Shared shapes: an id and display-name pair for lookups, a paged lookup request with a filter,
 * and a token result.
 */
using Ixtetor.Galralin.Application.Dtos;

namespace Ixtetor.Galralin.IdentityDevice.Shared;

public class LookupDto<TKey>
{
    public TKey Id { get; set; }
    public string DisplayName { get; set; }
}

public class LookupRequestDto : PagedResultRequestDto
{
    public string Filter { get; set; }
}

public class DownloadTokenResultDto
{
    public string Token { get; set; }
}
