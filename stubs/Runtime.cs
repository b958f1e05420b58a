// Stand-in for the Renrivan platform: the contexts by which the platform registers a plug-in.
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Renrivan.Runtime;

public abstract class EntityApplicationModuleConfigurationBase
{
    public IServiceCollection Services { get; } = new ServiceCollection();

    /// <summary>
    /// The registered types: the platform uses them as the known types of the settings that it persists.
    /// </summary>
    public List<Type> RegisteredObjects { get; } = new();

    public void RegisterObject<T>() => RegisteredObjects.Add(typeof(T));

    public void RegisterService<TService, TImplementation>()
        where TService : class
        where TImplementation : class, TService =>
        Services.AddTransient<TService, TImplementation>();
}

public class EntityApplicationModuleInitializationContext : EntityApplicationModuleConfigurationBase
{
}

public class RuntimeInitializationContext : EntityApplicationModuleConfigurationBase
{
}
