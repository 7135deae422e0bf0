namespace Miletec.Infrastructure.Accounts;

/// <summary>How a request to the Supabase project says who sends it.</summary>
internal static class AccountAuthClient
{
    /// <summary>The scheme of the signed-in session's access token.</summary>
    public const string BearerScheme = "Bearer";

    /// <summary>The header that carries the project's public key on every request.</summary>
    public const string ApiKeyHeader = "apikey";
}
