// Stand-in for Galralin's application layer: services, DTOs, AutoMapper, cache, file content, settings.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using AutoMapper;
using Ixtetor.Galralin.AspNetCore;
using Ixtetor.Galralin.Caching;
using Ixtetor.Galralin.Identity.Integration;
using Ixtetor.Galralin.Modularity;
using Ixtetor.Galralin.ObjectMapping;
using Ixtetor.Galralin.SettingManagement;
using Ixtetor.Galralin.Settings;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Ixtetor.Galralin.Application
{
    public class GalralinDddApplicationModule : GalralinModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            var services = context.Services;
            services.AddDistributedMemoryCache();
            services.AddSingleton(typeof(IDistributedCache<,>), typeof(DistributedCache<,>));
            services.AddSingleton<SettingStore>();
            services.AddSingleton<ISettingProvider>(x => x.GetService<SettingStore>());
            services.AddSingleton<ISettingManager>(x => x.GetService<SettingStore>());
            services.AddSingleton<IIdentityUserIntegrationService, ConfigurationIdentityUserIntegrationService>();
            services.AddControllers(x =>
            {
                x.Conventions.Add(new ApplicationServiceConvention());
                x.Filters.Add<GalralinHttpFilter>();
            });
            services.AddAuthentication("X-User").AddScheme<AuthenticationSchemeOptions, UserHeaderAuthenticationHandler>("X-User", null);
            services.AddSingleton<IAuthorizationPolicyProvider, PermissionPolicyProvider>();
        }
    }
}

namespace Ixtetor.Galralin.Application.Services
{
    public interface IApplicationService
    {
    }

    [Controller]
    public abstract class ApplicationService : IApplicationService
    {
        [ControllerContext]
        public ControllerContext ControllerContext { get; set; }
        protected Type LocalizationResource { get; set; }
        protected Type ObjectMapperContext { get; set; }
        protected IObjectMapper ObjectMapper => ControllerContext.HttpContext.RequestServices.GetRequiredService<IObjectMapper>();
        protected ISettingProvider SettingProvider => ControllerContext.HttpContext.RequestServices.GetRequiredService<ISettingProvider>();
    }
}

namespace Ixtetor.Galralin.Application.Dtos
{
    public class ListResultDto<T>
    {
        public IReadOnlyList<T> Items { get; set; }
    }

    public class PagedResultDto<T> : ListResultDto<T>
    {
        public long TotalCount { get; set; }
    }

    public class PagedResultRequestDto
    {
        public int MaxResultCount { get; set; } = 10;
        public int SkipCount { get; set; }
    }

    public class PagedAndSortedResultRequestDto : PagedResultRequestDto
    {
        public string Sorting { get; set; }
    }
}

namespace Ixtetor.Galralin.ObjectMapping
{
    public interface IObjectMapper
    {
        TDestination Map<TSource, TDestination>(TSource source);
    }
}

namespace Ixtetor.Galralin.AutoMapper
{
    public class GalralinAutoMapperModule : GalralinModule
    {
    }

    public class GalralinAutoMapperOptions
    {
        private readonly List<Assembly> _assemblies = new();
        private bool _validate;

        public void AddMaps<TModule>(bool validate = false)
        {
            _assemblies.Add(typeof(TModule).Assembly);
            _validate |= validate;
        }

        public IMapper CreateMapper()
        {
            var configuration = new MapperConfiguration(x => x.AddMaps(_assemblies));
            if (_validate)
            {
                configuration.AssertConfigurationIsValid();
            }
            return configuration.CreateMapper();
        }
    }

    public class AutoMapperObjectMapper(IOptions<GalralinAutoMapperOptions> options) : IObjectMapper
    {
        private readonly IMapper _mapper = options.Value.CreateMapper();

        public TDestination Map<TSource, TDestination>(TSource source) => _mapper.Map<TSource, TDestination>(source);
    }

    public static class GalralinAutoMapperExtensions
    {
        public static void AddAutoMapperObjectMapper<TContext>(this IServiceCollection services)
        {
            services.AddSingleton<IObjectMapper, AutoMapperObjectMapper>();
        }

        public static IMappingExpression<TSource, TDestination> Ignore<TSource, TDestination, TMember>(
            this IMappingExpression<TSource, TDestination> mapping, Expression<Func<TDestination, TMember>> member)
        {
            return mapping.ForMember(member, x => x.Ignore());
        }
    }
}

namespace Ixtetor.Galralin.Authorization
{
    public class GalralinAuthorizationException(string message) : Exception(message);
}

namespace Ixtetor.Galralin.Caching
{
    public interface IDistributedCache<TCacheItem, TCacheKey>
    {
        Task<TCacheItem> GetAsync(TCacheKey key);
        Task SetAsync(TCacheKey key, TCacheItem value, DistributedCacheEntryOptions options);
    }

    public class DistributedCache<TCacheItem, TCacheKey>(IDistributedCache cache) : IDistributedCache<TCacheItem, TCacheKey>
    {
        public async Task<TCacheItem> GetAsync(TCacheKey key)
        {
            var value = await cache.GetStringAsync(typeof(TCacheItem).FullName + key);
            return value == null ? default : JsonSerializer.Deserialize<TCacheItem>(value);
        }

        public Task SetAsync(TCacheKey key, TCacheItem value, DistributedCacheEntryOptions options)
        {
            return cache.SetStringAsync(typeof(TCacheItem).FullName + key, JsonSerializer.Serialize(value), options);
        }
    }
}

namespace Ixtetor.Galralin.Content
{
    public interface IRemoteStreamContent
    {
    }

    public class RemoteStreamContent : FileStreamResult, IRemoteStreamContent
    {
        public RemoteStreamContent(Stream stream, string fileName, string contentType) : base(stream, contentType)
        {
            FileDownloadName = fileName;
        }
    }
}

namespace Ixtetor.Galralin.Settings
{
    public interface ISettingProvider
    {
        Task<string> GetOrNullAsync(string name);
        Task<T> GetAsync<T>(string name, T defaultValue);
    }
}

namespace Ixtetor.Galralin.SettingManagement
{
    public interface ISettingManager
    {
        Task SetGlobalAsync(string name, string value);
    }

    public class SettingStore : ISettingManager, ISettingProvider
    {
        private readonly ConcurrentDictionary<string, string> _values = new();

        public Task SetGlobalAsync(string name, string value)
        {
            _values[name] = value;
            return Task.CompletedTask;
        }

        public Task<string> GetOrNullAsync(string name) => Task.FromResult(_values.GetValueOrDefault(name));

        public async Task<T> GetAsync<T>(string name, T defaultValue)
        {
            var value = await GetOrNullAsync(name);
            return value == null ? defaultValue : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
