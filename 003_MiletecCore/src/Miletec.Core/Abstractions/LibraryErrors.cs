/*
 * Shared Error values, each pairing a dotted code with a user-facing message about a library file.
 */
using Miletec.Core.Primitives;

namespace Miletec.Core.Abstractions;

public static class LibraryErrors
{
    public static readonly Error TooNew = new("library.too_new", "Library was saved by a newer Miletec. Update Rig.");
    public static readonly Error Damaged = new("library.damaged", "Library file is damaged and unrecoverable.");
}
