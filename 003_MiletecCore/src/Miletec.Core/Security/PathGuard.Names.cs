namespace Miletec.Core.Security;

public static partial class PathGuard
{
    /// <summary>
    /// What follows a drive prefix ("C:name") and opens a stream ("name:stream"); a plain file
    /// name never holds it, on any system.
    /// </summary>
    public const string PrefixSeparator = ":";
}
