using Microsoft.Extensions.Logging;

using Miletec.Core.Live;



namespace Miletec.Features.Shared.Live;



/// <summary>

/// One private note from the operator to whoever is leading, behind the projection.

/// </summary>

/// <remarks>

/// All of the decisions are made against the plain <see cref="StageNote"/> value, which is where

/// the behaviour is pinned; this class only keeps one current and says so when what it

/// displays changes.

/// </remarks>

public sealed class StageNotes : IStageNotes

{

    private readonly ILogger<StageNotes> _logger;



    private StageNote _state = StageNote.None;

    private string _shown;



    public StageNotes(ILogger<StageNotes> logger)

    {

        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    }



    public event EventHandler Changed;



    public StageNote State => _state;



    public void Write(string text) => Apply(_state.Written(text));



    public void Show() => Apply(_state.Shown());



    public void Stop() => Apply(_state.Stopped());



    private void Apply(StageNote next)

    {

        // The state is always stored, even when the display stays the same and no event follows.
        _state = next;



        // Only a change to what reaches the screen is announced.

        var shown = next.Display;

        // Ordinal comparison, so a change of case alone counts as a change. Two nulls match, so an
        // absent note stays silent.
        if (string.Equals(shown, _shown, StringComparison.Ordinal))

        {

            return;

        }



        _shown = shown;

        // Only cleared or showing reaches the log, never the note's text.
        SharedLog.StageNoteChanged(_logger, shown is null ? "cleared" : "showing");

        Changed?.Invoke(this, EventArgs.Empty);

    }

}
