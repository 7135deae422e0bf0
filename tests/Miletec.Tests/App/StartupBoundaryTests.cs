/*
 * Checks that StartupBoundary.RunAsync reports failure and success, and calls its failure handler
 * only when the start throws, passing along whether the shell was up.
 */
using Miletec.App.Hosting;

namespace Miletec.Tests.App;

public sealed class StartupBoundaryTests
{
    [Fact]
    public async Task A_failed_start_is_handed_on_with_whether_the_shell_is_up_and_a_good_one_is_not()
    {
        (Exception Error, bool ShellUp)? failure = null;
        var boom = new InvalidOperationException("library refused");

        // The start throws while the shell reports up: RunAsync returns false and passes on that
        // very exception together with true.
        Assert.False(await StartupBoundary.RunAsync(() => throw boom, () => true, (e, up) => failure = (e, up)));
        Assert.Same(boom, failure?.Error);
        Assert.True(failure?.ShellUp);

        failure = null;
        // A start that completes returns true and never calls the handler, even though the shell
        // reports down.
        Assert.True(await StartupBoundary.RunAsync(() => Task.CompletedTask, () => false, (e, up) => failure = (e, up)));
        Assert.Null(failure);
    }
}
