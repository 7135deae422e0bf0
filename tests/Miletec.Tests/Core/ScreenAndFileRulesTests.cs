/*
 * Checks that screen name rules and display labels take their codes and words from Core's
 * resources. It also checks that MediaSafety deletes only inside its own folder and finishes a
 * pending-deletes list left in that folder.
 */
using Miletec.Core.Platform;
using Miletec.Core.Screens;

namespace Miletec.Tests.Core;

/// <summary>The screens' worded rules, read from Core's resources, and deletes from Miletec's own folders.</summary>
public sealed class ScreenAndFileRulesTests
{
    [Fact]
    public void Screen_rules_and_display_labels_read_their_words_from_the_resources()
    {
        // A name of only whitespace counts as missing, and 61 characters counts as too long.
        Assert.Equal("screen.name.required", ScreenValidation.CleanName(" \t").Error.Code);
        Assert.Equal("screen.name.too_long", ScreenValidation.CleanName(new string('s', 61)).Error.Code);
        Assert.Contains("60", ScreenValidation.NameTooLong.Message, StringComparison.Ordinal);
        Assert.Equal("Stage", ScreenValidation.CleanName("  Stage ").Value);
        // "(Primary)" is added only when the display's primary flag is true.
        Assert.Equal("DELL - 1920x1080 (Primary)", new DisplayDevice("d1", "DELL", 1920, 1080, 0, 0, true).DisplayLabel);
        Assert.Equal("LG - 1280x720", new DisplayDevice("d2", "LG", 1280, 720, 1920, 0, false).DisplayLabel);
    }

    [Fact]
    public void A_delete_stays_in_its_folder_and_pending_deletes_are_finished_at_the_next_start()
    {
        var folder = Directory.CreateTempSubdirectory("miletec-media-").FullName;
        try
        {
            // A file next to the folder, with the folder's name plus ".keep"; the pending list
            // reaches it through "../".
            var outside = Path.Combine(Path.GetDirectoryName(folder)!, Path.GetFileName(folder) + ".keep");
            File.WriteAllText(outside, "x");
            File.WriteAllText(Path.Combine(folder, "a.png"), "x");
            File.WriteAllText(Path.Combine(folder, "b.png"), "x");
            // The pending list holds a file that exists, an entry that escapes the folder, and a
            // file that is already gone.
            File.WriteAllLines(Path.Combine(folder, MediaSafety.PendingDeletesFile), ["a.png", "../" + Path.GetFileName(outside), "gone.png"]);

            // A path outside the folder comes back as an ArgumentException value rather than being
            // thrown; null means the delete succeeded.
            Assert.IsType<ArgumentException>(MediaSafety.TryDelete(folder, outside));
            Assert.Null(MediaSafety.TryDelete(folder, Path.Combine(folder, "b.png")));
            // Only a.png is deleted, which gives (1, 0). The escaping entry leaves the outside
            // file in place, and the list file itself is gone afterwards.
            Assert.Equal((1, 0), MediaSafety.TryDelete(folder));

            Assert.True(File.Exists(outside));
            File.Delete(outside);
            Assert.Empty(Directory.EnumerateFileSystemEntries(folder));
            // With no list left, a second run has nothing to do.
            Assert.Equal((0, 0), MediaSafety.TryDelete(folder));
        }
        finally
        {
            Directory.Delete(folder, recursive: true);
        }
    }
}
