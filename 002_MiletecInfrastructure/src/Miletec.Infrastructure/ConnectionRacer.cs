/*
 * Races connection attempts over a list of resolved addresses. IPv6 addresses are tried one after
 * another on one line and IPv4 addresses on a second line, which starts after a stagger delay when
 * both families are present. Both lines share one linked token. The first attempt to return a
 * result wins, and that token then cancels the other line. An error surfaces only after every line
 * has failed or been cancelled.
 */
using System.Net;
using System.Net.Sockets;

namespace Miletec.Infrastructure;

/// <summary>Connects to the first reachable address, giving IPv6 a head
/// start before IPv4 attempts begin.</summary>
internal static partial class ConnectionRacer
{
    /// <summary>
    /// Default head start for IPv6; ConnectAsync takes its delay as a parameter, so this value
    /// applies only where a caller passes it in.
    /// </summary>
    public static readonly TimeSpan ConnectionStaggerDelay = TimeSpan.FromMilliseconds(250L);

    /// <summary>Runs the IPv6 and IPv4 addresses as two sequential lines in
    /// parallel, the IPv4 line delayed by <paramref name="fallbackDelay"/>
    /// when both exist; the first success wins and late winners are
    /// disposed.</summary>
    internal static async Task<T> ConnectAsync<T>(
        IReadOnlyList<IPAddress> addresses,
        Func<IPAddress, CancellationToken, Task<T>> connectAttempt,
        TimeSpan fallbackDelay,
        CancellationToken cancellationToken)
        where T : IDisposable
    {
        ArgumentNullException.ThrowIfNull(addresses);
        ArgumentNullException.ThrowIfNull(connectAttempt);
        var ipv6 = addresses.Where(address => address.AddressFamily == AddressFamily.InterNetworkV6).ToArray();
        var ipv4 = addresses.Where(address => address.AddressFamily == AddressFamily.InterNetwork).ToArray();
        // Addresses of any other family are dropped, so a list holding only such addresses, or an
        // empty list, throws before any attempt is made.
        if (ipv6.Length == 0 && ipv4.Length == 0)
        {
            throw new InvalidOperationException("No IPv4 or IPv6 address to connect to.");
        }

        // A linked source lets a win cancel the losing line while still honoring the caller's own
        // token.
        using var race = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var pending = new List<Task<T>>();
        if (ipv6.Length != 0)
        {
            pending.Add(ConnectSequentiallyAsync(ipv6, connectAttempt, TimeSpan.Zero, race.Token));
        }

        if (ipv4.Length != 0)
        {
            // Example: with both families and a 250 ms delay, IPv4 starts 250 ms after IPv6; with
            // only IPv4 addresses it starts at once.
            pending.Add(ConnectSequentiallyAsync(ipv4, connectAttempt, ipv6.Length != 0 ? fallbackDelay : TimeSpan.Zero, race.Token));
        }

        Exception? firstError = null;
        while (pending.Count > 0)
        {
            var finished = await Task.WhenAny(pending).ConfigureAwait(false);
            pending.Remove(finished);
            if (finished.Status == TaskStatus.RanToCompletion)
            {
                // Cancel first so the losing line stops trying further addresses, though it may
                // still finish with a connection afterward.
                await race.CancelAsync().ConfigureAwait(false);
                foreach (var loser in pending)
                {
                    DisposeWhenComplete(loser);
                }

                return finished.Result;
            }

            if (finished.IsCanceled)
            {
                // The race token is cancelled only after a win or through the caller's token, so a
                // cancelled line here means the caller cancelled.
                cancellationToken.ThrowIfCancellationRequested();
            }
            else
            {
                // GetBaseException unwraps the task's AggregateException, so the caller sees the
                // attempt's own error.
                firstError ??= finished.Exception?.GetBaseException();
            }
        }

        // Checked again so that caller cancellation takes precedence over a stored error.
        cancellationToken.ThrowIfCancellationRequested();
        throw firstError ?? new InvalidOperationException("No connection attempt succeeded.");
    }

    private static async Task<T> ConnectSequentiallyAsync<T>(
        IReadOnlyList<IPAddress> addresses,
        Func<IPAddress, CancellationToken, Task<T>> connectAttempt,
        TimeSpan delay,
        CancellationToken cancellationToken)
    {
        if (delay > TimeSpan.Zero)
        {
            await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
        }

        Exception? firstError = null;
        foreach (var address in addresses)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                return await connectAttempt(address, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends the line at once instead of moving on to the next address;
                // other failures continue, keeping the first one.
                throw;
            }
            catch (Exception exception)
            {
                firstError ??= exception;
            }
        }

        throw firstError ?? new InvalidOperationException("No address could be connected.");
    }
}
