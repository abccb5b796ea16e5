// Stand-in for Galralin's identity module: the users listed under "Users" in the host's configuration.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixtetor.Galralin.Application.Dtos;
using Ixtetor.Galralin.Users;
using Microsoft.Extensions.Configuration;

namespace Ixtetor.Galralin.Users
{
    public class UserData
    {
        public Guid Id { get; set; }
        public string UserName { get; set; }
        public string Name { get; set; }
        public string[] Permissions { get; set; }
    }
}

namespace Ixtetor.Galralin.Identity
{
    public class UserLookupSearchInputDto : PagedAndSortedResultRequestDto
    {
        public string Filter { get; set; }
    }
}

namespace Ixtetor.Galralin.Identity.Integration
{
    public interface IIdentityUserIntegrationService
    {
        Task<PagedResultDto<UserData>> SearchAsync(UserLookupSearchInputDto input);
        Task<UserData> FindByIdAsync(Guid id);
    }

    public class ConfigurationIdentityUserIntegrationService(IConfiguration configuration) : IIdentityUserIntegrationService
    {
        public List<UserData> Users { get; } = configuration.GetSection("Users").Get<List<UserData>>() ?? new();

        public Task<PagedResultDto<UserData>> SearchAsync(UserLookupSearchInputDto input)
        {
            var users = Users.Where(x => (x.UserName + " " + x.Name).Contains(input.Filter ?? "", StringComparison.OrdinalIgnoreCase)).ToList();
            return Task.FromResult(new PagedResultDto<UserData>
            {
                TotalCount = users.Count,
                Items = users.Skip(input.SkipCount).Take(input.MaxResultCount).ToList()
            });
        }

        public Task<UserData> FindByIdAsync(Guid id) => Task.FromResult(Users.FirstOrDefault(x => x.Id == id));
    }
}
