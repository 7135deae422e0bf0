using Microsoft.Extensions.DependencyInjection;

namespace Miletec.Core.Abstractions;

/// <summary>One feature of the program, registering its own services.</summary>
public interface IFeatureModule
{
    /// <summary>The feature's name, for the log.</summary>
    string FeatureName { get; }

    /// <summary>Adds the feature's services.</summary>
    void Register(IServiceCollection services);
}
