using Microsoft.Extensions.DependencyInjection;
using Miletec.Core.Abstractions;
using Miletec.Core.Accounts;
using Miletec.Core.Remote;
using Miletec.Core.Screens;
using Miletec.Core.Settings;
using Miletec.Core.Songs;
using Miletec.Infrastructure;
using Miletec.Infrastructure.Accounts;
using Miletec.Tests.Remote;

namespace Miletec.Tests.Infrastructure;

public sealed class RegistrationTests
{
    [Fact]
    public async Task The_infrastructure_registration_validates_and_resolves_the_services_the_program_starts_with()
    {
        using var library = new TempLibrary();
        var services = new ServiceCollection();
        services.AddMiletecInfrastructure(new SupabaseOptions(), library.Paths);
        // What the feature modules add that Infrastructure's classes need: the remote host's surface.
        services.AddSingleton<IRemoteControlSurface, RemoteControlHostTests.FakeSurface>();

        await using var provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true, ValidateScopes = true });

        Assert.True((await provider.GetRequiredService<ILibraryHealth>().CheckAsync(CancellationToken.None)).IsSuccess);
        Assert.NotNull(provider.GetRequiredService<ISongRepository>());
        Assert.NotNull(provider.GetRequiredService<IPlaylistRepository>());
        Assert.NotNull(provider.GetRequiredService<IScreenRepository>());
        Assert.Empty(await provider.GetRequiredService<ISettingsRepository>().ListAsync(CancellationToken.None));
        Assert.False(provider.GetRequiredService<IRemoteControlHost>().Status.IsRunning);
        Assert.False(provider.GetRequiredService<IAccountGateway>().IsConfigured);
    }
}
