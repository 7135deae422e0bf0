using Miletec.Core.Primitives;

namespace Miletec.Core.Localization;

/// <summary>Keeps the language the program speaks.</summary>
public interface IUiLanguageStore
{
    /// <summary>The language the process runs.</summary>
    UiLanguage Current { get; }

    /// <summary>The language the next start runs.</summary>
    UiLanguage Chosen { get; }

    Task<UiLanguage> LoadAsync(CancellationToken cancellationToken);

    Task<Result> SaveAsync(UiLanguage language, CancellationToken cancellationToken);
}
