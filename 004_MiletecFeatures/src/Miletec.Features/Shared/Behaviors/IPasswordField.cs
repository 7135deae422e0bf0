namespace Miletec.Features.Shared.Behaviors;

/// <summary>Minimal password-field surface, so WPF isn't a dependency of the feature.</summary>
public interface IPasswordField
{
    event EventHandler Changed;
    int Length { get; }
    string Read();
    void Clear();
}
