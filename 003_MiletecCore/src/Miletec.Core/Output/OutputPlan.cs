using System;
using System.Collections.Generic;
using Miletec.Core.Screens;

namespace Miletec.Core.Output;

/// <summary>
/// Where the NDI stream goes live: each screen whose display is actually there.
///
/// It is pure on purpose: the part worth testing is the decision, and testing it
/// must not mean opening a window from a test run.
/// </summary>
public static class OutputPlan
{
    /// <summary>
    /// Which screens are broadcasting where right now: the ones whose saved
    /// display is attached to this desktop.
    ///
    /// The display IS the attachment, because an NDI source is how a broadcast
    /// tool reaches the physical screen a canvas is shown on. A monitor that is
    /// not attached is not there to show it on, so there is nothing true to
    /// broadcast from it.
    ///
    /// One screen per display, first in the list winning.
    /// </summary>
    public static IReadOnlyDictionary<long, OutputAssignment> Wanted(
        IReadOnlyList<Screen> screens,
        IReadOnlyList<DisplayDevice> attached)
    {
        ArgumentNullException.ThrowIfNull(screens);
        ArgumentNullException.ThrowIfNull(attached);

        var wanted = new Dictionary<long, OutputAssignment>();
        var claimed = new HashSet<string>(StringComparer.Ordinal);

        foreach (var screen in screens)
        {
            var id = screen.DisplayId;
            if (id is null || !claimed.Add(id))
                continue;

            foreach (var candidate in attached)
            {
                if (!string.Equals(candidate.Id, id, StringComparison.Ordinal))
                    continue;

                wanted[screen.Id] = new OutputAssignment(screen, candidate);
                break;
            }
        }

        return wanted;
    }

    /// <summary>
    /// Whether a window already opened on that display can be left alone for a
    /// new position, rather than having to be closed and opened again.
    ///
    /// Identity and geometry together, because the same monitor can come back
    /// at a different size or position, and a surface left as it was would no
    /// longer fit it.
    /// </summary>
    public static bool IsSamePlace(DisplayDevice current, DisplayDevice wanted)
    {
        ArgumentNullException.ThrowIfNull(current);
        ArgumentNullException.ThrowIfNull(wanted);

        return string.Equals(current.Id, wanted.Id, StringComparison.Ordinal)
               && current.Width == wanted.Width
               && current.Height == wanted.Height
               && current.Left == wanted.Left
               && current.Top == wanted.Top;
    }
}

/// <summary>One screen matched to the display it broadcasts from.</summary>
public sealed record OutputAssignment(Screen Screen, DisplayDevice Display);
