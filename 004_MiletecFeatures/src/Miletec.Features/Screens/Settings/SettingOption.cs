namespace Miletec.Features.Screens.Settings;

/// <summary>
/// A choice offered to the operator: a label to show and the value it stands
/// for. The panel binds a source of these instead of comparing magic numbers.
/// </summary>
/// <typeparam name="T">The value type.</typeparam>
///
/// <example>
/// <para>
/// <b>Example.</b> An option carries its label and its value; equal pairs are
/// equal, so a panel can find the selected one in its options.
/// </para>
/// <code>
/// using System;
/// using Miletec.Features.Screens.Settings;
///
/// SettingOption&lt;int&gt; bold = new("Bold", 700);
/// SettingOption&lt;int&gt; heavy = new("Bold", 700);
///
/// Console.WriteLine(bold == heavy);
/// Console.WriteLine(bold.Value);
/// </code>
/// <para>
/// <b>It prints the following.</b>
/// </para>
/// <code>
/// True
/// 700
/// </code>
/// </example>
public sealed record SettingOption<T>(string Label, T Value)
{
    /// <inheritdoc/>
    public override string ToString() => Label;
}
