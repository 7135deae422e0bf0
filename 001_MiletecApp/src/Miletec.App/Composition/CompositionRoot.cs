using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Miletec.Core.Abstractions;
using Miletec.Infrastructure;
using Miletec.Infrastructure.Accounts;
using Miletec.Infrastructure.Storage;
using System;

namespace Miletec.App.Composition;

/// <summary>
/// The root names the infrastructure, the restart service and the feature catalog, and nothing else. A service lives with the feature that owns it; else every change to
/// the orchestrator becomes a change to the root, and the root becomes unreviewable.
/// </summary>
internal static class CompositionRoot
{
    public static ServiceProvider Build()
    {
        var services = new ServiceCollection();

        var paths = ReadPaths();
        var supabase = ReadSupabaseOptions();

        services.AddMiletecInfrastructure(supabase, paths);
        services.AddSingleton<IApplicationRestart, Hosting.ApplicationRestart>();

        foreach (var module in FeatureCatalog.Modules)
        {
            module.Register(services);
        }

        return services.BuildServiceProvider(new ServiceProviderOptions
        {
            ValidateOnBuild = true,
            ValidateScopes = true,
        });
    }

    public static void LogComposition(ILogger logger)
    {
        ArgumentNullException.ThrowIfNull(logger);

        Hosting.AppLog.Composed(logger, FeatureCatalog.Modules.Count, FeatureCatalog.Names);
    }

    private static AppPaths ReadPaths() => new();

    private static SupabaseOptions ReadSupabaseOptions()
    {
        try
        {
            var configuration = new ConfigurationBuilder();

            using (var stream = typeof(CompositionRoot).Assembly
                .GetManifestResourceStream("Miletec.appsettings.json"))
            {
                if (stream is not null) configuration.AddJsonStream(stream);

                var root = configuration.Build();
                var options = new SupabaseOptions();
                root.GetSection("Supabase").Bind(options);
                return options;
            }
        }
        catch (Exception)
        {
            return new SupabaseOptions();
        }
    }
}
