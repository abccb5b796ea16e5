// Stand-in for Galralin's module system: modules, DependsOn and the loader that the host calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace Ixtetor.Galralin.Modularity;

public abstract class GalralinModule
{
    internal ServiceConfigurationContext Context { get; set; }

    public virtual void ConfigureServices(ServiceConfigurationContext context)
    {
    }

    protected void Configure<TOptions>(Action<TOptions> configureOptions) where TOptions : class
    {
        Context.Services.Configure(configureOptions);
    }
}

public class DependsOnAttribute(params Type[] types) : Attribute
{
    public Type[] Types { get; } = types;
}

public class ServiceConfigurationContext(IServiceCollection services)
{
    public IServiceCollection Services { get; } = services;
}

public static class GalralinModuleLoader
{
    public static void AddGalralinModule<TModule>(this IServiceCollection services) where TModule : GalralinModule
    {
        Load(typeof(TModule), new ServiceConfigurationContext(services), new HashSet<Type>());
    }

    private static void Load(Type moduleType, ServiceConfigurationContext context, HashSet<Type> loaded)
    {
        if (loaded.Add(moduleType))
        {
            foreach (var dependency in moduleType.GetCustomAttributes<DependsOnAttribute>().SelectMany(x => x.Types))
            {
                Load(dependency, context, loaded);
            }
            var module = (GalralinModule)Activator.CreateInstance(moduleType);
            module.Context = context;
            module.ConfigureServices(context);
        }
    }
}
