using System.Windows.Markup;

namespace Miletec.Features.Shared.Localization;

/// <summary>
/// Looks the string up ONCE, when the markup is parsed.
/// </summary>
[MarkupExtensionReturnType(typeof(string))]
public sealed class LocExtension : MarkupExtension
{
    [ConstructorArgument("key")]
    public string Key { get; set; } = string.Empty;

    public LocExtension() { }

    public LocExtension(string key) => Key = key;

    public override object ProvideValue(IServiceProvider serviceProvider) => Text.Get(Key);
}
