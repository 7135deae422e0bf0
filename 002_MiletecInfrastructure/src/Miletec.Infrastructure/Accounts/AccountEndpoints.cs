namespace Miletec.Infrastructure.Accounts;

/// <summary>The paths of the Supabase project the account layer calls, relative to its address.</summary>
internal static class AccountEndpoints
{
    /// <summary>GoTrue's password grant: an e-mail and password for a session.</summary>
    public const string PasswordGrantUrl = "/auth/v1/token?grant_type=password";

    /// <summary>GoTrue's refresh grant: a refresh token for a renewed session.</summary>
    public const string RefreshGrantUrl = "/auth/v1/token?grant_type=refresh_token";

    /// <summary>GoTrue's health answer, the first contact that opens the way.</summary>
    public const string HealthUrl = "/auth/v1/health";

    /// <summary>The database function that claims one of the account's device slots.</summary>
    public const string ClaimSlotUrl = "/rest/v1/rpc/claim_device_slot";

    /// <summary>The database function that lists the account's device slots.</summary>
    public const string ListSlotsUrl = "/rest/v1/rpc/list_device_slots";

    /// <summary>The database function that gives a device slot back.</summary>
    public const string ReleaseSlotUrl = "/rest/v1/rpc/release_device_slot";

    /// <summary>The edge function that answers the church name of the signed-in account.</summary>
    public const string ChurchNameUrl = "/functions/v1/church-name";
}
