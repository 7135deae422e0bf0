namespace Miletec.Core.Accounts;

/// <summary>How long ago a device was last seen, in the unit it is told in.</summary>
public enum LastSeenSpan
{
    JustNow,
    Minutes,
    AnHour,
    Hours,
    Yesterday,
    Days,
    Date,
}
