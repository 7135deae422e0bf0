using Miletec.Core.Primitives;

namespace Miletec.Core.Settings;

/// <summary>The stored settings.</summary>
public interface ISettingsRepository
{
    Task<IReadOnlyDictionary<string, string>> ListAsync(CancellationToken cancellationToken);

    /// <summary>Stores a setting; null removes it.</summary>
    Task<Result> SetAsync(string key, string? value, CancellationToken cancellationToken);
}
