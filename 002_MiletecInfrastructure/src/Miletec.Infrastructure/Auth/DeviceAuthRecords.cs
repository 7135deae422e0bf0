namespace Miletec.Infrastructure;

/// <summary>The password grant's body.</summary>
internal sealed record SignInRequest(string Email, string Password);

/// <summary>The refresh grant's body.</summary>
internal sealed record RefreshRequest(string RefreshToken);

/// <summary>A device-slot claim for this computer.</summary>
internal sealed record ClaimRequest(string DeviceId, string Label);

/// <summary>A device slot to give back.</summary>
internal sealed record ReleaseRequest(string DeviceId);

/// <summary>A session GoTrue issued.</summary>
internal sealed record TokenResponse(string? AccessToken, string? RefreshToken, long ExpiresIn, TokenUser? User);

/// <summary>The account a session belongs to.</summary>
internal sealed record TokenUser(string? Id, string? Email);

/// <summary>A refusal, read by its stable code and never by its words.</summary>
internal sealed record ErrorResponse(string? ErrorCode);

/// <summary>The answer to a claim: held, or refused.</summary>
internal sealed record ClaimResponse(bool Held);

/// <summary>One computer holding a device slot of the account.</summary>
internal sealed record TrackedLabel(string? DeviceId, string? Label, DateTimeOffset LastSeen);

/// <summary>The church name the service knows for the account.</summary>
internal sealed record ChurchNameResponse(bool Known, string? ChurchName);
