namespace Miletec.Core.Live;

/// <summary>The note shown to the stage.</summary>
public interface IStageNotes
{
    event EventHandler? Changed;

    StageNote State { get; }

    void Write(string text);

    void Show();

    void Stop();
}
