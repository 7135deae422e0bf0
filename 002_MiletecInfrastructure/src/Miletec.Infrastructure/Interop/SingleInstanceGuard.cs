using System.IO.Pipes;
using Miletec.Core.Abstractions;

namespace Miletec.Infrastructure.Interop;

/// <summary>
/// One running copy of Miletec for each user: a named mutex is the claim, and a named pipe beside it
/// carries a second launch's knock to the copy that holds the claim.
/// </summary>
/// <remarks>
/// Both objects are created for the current user only, so another account's objects of the same name
/// are strangers: they can't be opened, and such a claim is not one this user's copy can wake.
/// </remarks>
public sealed class SingleInstanceGuard : ISingleInstance
{
    private const string DefaultName = "Miletec.SingleInstance";

    // How long a knock waits for the running copy to answer.
    private static readonly TimeSpan KnockPatience = TimeSpan.FromSeconds(2);

    private static readonly NamedWaitHandleOptions ThisUser = new() { CurrentUserOnly = true, CurrentSessionOnly = true };

    private readonly string name;
    private readonly CancellationTokenSource stopping = new();
    private Mutex? mutex;
    private bool owned;
    private bool disposed;

    public SingleInstanceGuard()
        : this(DefaultName)
    {
    }

    /// <summary>A guard under its own name, so that tests don't meet a running Miletec.</summary>
    internal SingleInstanceGuard(string name)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        this.name = name;
    }

    /// <summary>Raised, on a worker thread, when another launch asks this copy to come forward.</summary>
    public event EventHandler? WakeRequested;

    /// <summary>Whether the claim is held by something this user's Miletec can't reach.</summary>
    public bool HeldByStranger { get; private set; }

    /// <summary>
    /// Takes the claim, waiting up to <paramref name="wait"/> for a copy that is on its way out.
    /// False when another copy, or a stranger, holds it.
    /// </summary>
    public bool TryClaim(TimeSpan wait)
    {
        ObjectDisposedException.ThrowIf(disposed, this);
        if (owned)
        {
            return true;
        }

        try
        {
            mutex ??= new Mutex(false, name, ThisUser);
        }
        catch (Exception exception) when (exception is UnauthorizedAccessException or WaitHandleCannotBeOpenedException)
        {
            HeldByStranger = true;
            return false;
        }

        try
        {
            owned = mutex.WaitOne(wait);
        }
        catch (AbandonedMutexException)
        {
            // The last holder ended without letting go; the claim is this copy's now.
            owned = true;
        }

        if (owned)
        {
            _ = ListenAsync(stopping.Token);
        }

        return owned;
    }

    /// <summary>Asks the copy holding the claim to come forward.</summary>
    public void WakeExisting()
    {
        try
        {
            using var knock = new NamedPipeClientStream(".", name, PipeDirection.Out, PipeOptions.CurrentUserOnly);
            knock.Connect(KnockPatience);
            knock.WriteByte(1);
            knock.Flush();
        }
        catch (Exception exception) when (exception is IOException or TimeoutException or UnauthorizedAccessException)
        {
            // The running copy is busy or going away; this launch has done what it can.
        }
    }

    public void Dispose()
    {
        if (disposed)
        {
            return;
        }

        disposed = true;
        stopping.Cancel();
        if (owned)
        {
            owned = false;
            mutex!.ReleaseMutex();
        }

        mutex?.Dispose();
        stopping.Dispose();
    }

    private async Task ListenAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                await using var door = new NamedPipeServerStream(name, PipeDirection.In, 1,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
                await door.WaitForConnectionAsync(cancellationToken).ConfigureAwait(false);
                var buffer = new byte[1];
                if (await door.ReadAsync(buffer, cancellationToken).ConfigureAwait(false) == 1)
                {
                    WakeRequested?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                // A knock that broke off, or the door is taken for a moment: try again shortly.
                await Task.Delay(KnockPatience, cancellationToken).ContinueWith(static _ => { }, TaskScheduler.Default)
                    .ConfigureAwait(false);
            }
        }
    }
}
