using System.Windows;
using System.Windows.Controls;

namespace Miletec.Features.Shared.Behaviors;

/// <summary>
/// <see cref="IPasswordField"/> over a <see cref="PasswordBox"/>.
/// </summary>
public sealed class PasswordBoxField : IPasswordField
{
  private readonly PasswordBox _box;

  /// <summary>Initializes a new instance of the <see cref="PasswordBoxField"/> class.</summary>
  /// <param name="box">Password box to use.</param>
  public PasswordBoxField(PasswordBox box)
  {
    _box = box ?? throw new ArgumentNullException(nameof(box));
    _box.PasswordChanged += OnPasswordChanged;
  }

  /// <inheritdoc />
  public event EventHandler? Changed;

  /// <inheritdoc />
  public int Length
  {
    get
    {
      using var secure = _box.SecurePassword;
      return secure.Length;
    }
  }

  /// <inheritdoc />
  public string Read()
  {
    return _box.Password;
  }

  /// <inheritdoc />
  public void Clear()
  {
    _box.Clear();
  }

  private void OnPasswordChanged(object sender, RoutedEventArgs e)
  {
    Changed?.Invoke(this, EventArgs.Empty);
  }
}
