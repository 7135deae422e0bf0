namespace Miletec.Infrastructure.Accounts;

/// <summary>Where the church account service is: the Supabase project's address and its public
/// key, bound from the <c>Supabase</c> section of the App's settings.</summary>
public sealed class SupabaseOptions
{
    /// <summary>The project's address, such as <c>https://project.supabase.co</c>.</summary>
    public string? Url { get; set; }

    /// <summary>The project's public (anon) key, sent as <c>apikey</c> with every request.</summary>
    public string? AnonKey { get; set; }

    /// <summary>Whether both are given and the address is a web address.</summary>
    public bool IsConfigured =>
        Uri.TryCreate(Url, UriKind.Absolute, out var address)
        && (address.Scheme == Uri.UriSchemeHttps || address.Scheme == Uri.UriSchemeHttp)
        && !string.IsNullOrWhiteSpace(AnonKey);
}
