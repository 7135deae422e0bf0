using System.Globalization;
using Miletec.Core.Primitives;

namespace Miletec.Features.Shared.Localization;

/// <summary>
/// The one way an <see cref="Error"/> becomes words for someone. The error
/// already carries what happened; this only makes sure it arrives in the
/// profile's language.
/// </summary>
public static class ErrorText
{
    /// <summary>
    /// Pure — the resource key an error code asks for.
    /// </summary>
    public static string KeyFor(string code)
    {
        // Codes carry dots; resource keys may not.
        ArgumentNullException.ThrowIfNull(code);
        return "Err_" + code.Replace('.', '_');
    }

    /// <summary>
    /// An error whose key has no wording is still SHOWN, in the error's
    /// own message, rather than hidden.
    /// </summary>
    public static string For(Error error)
    {
        if (!error.IsError)
            return string.Empty;

        var key = KeyFor(error.Code);
        var args = error.Arguments?.ToArray() ?? [];

        // The singular wording when the last argument is one and such a
        // wording exists.
        var chosen = args.Length is 0 ? key
            : args[^1] is int n && n == 1 && Find(key + "_One") is not null ? key + "_One"
            : key;

        // Falls back to the invariant wording, then to the error's message.
        return Text.Filled(Find(chosen), args)
            ?? Text.Filled(Strings.ResourceManager.GetString(chosen, CultureInfo.InvariantCulture), args)
            ?? error.Message;
    }

    private static string? Find(string key) => Strings.ResourceManager.GetString(key, CultureInfo.CurrentUICulture);
}
