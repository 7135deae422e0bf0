using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using Miletec.Core.Localization;
using Miletec.Core.Primitives;
using Miletec.Features.Shared.Localization;
using Miletec.Infrastructure.Storage.Sqlite;

namespace Miletec.Tests.Localization;

/// <summary>
/// The string catalog against the code that reads it: every key <see cref="Text"/> is asked for
/// in the sources, and every <c>Err_</c> key <see cref="ErrorText"/> builds from a declared error,
/// stands in Strings.resx and in each satellite of <see cref="UiLanguage.All"/>, taking the
/// arguments the call passes. The catalog is embedded here as the Features assembly embeds it.
/// </summary>
public sealed class StringCatalogTests
{
    private static readonly BindingFlags Declared =
        BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    [Fact]
    public void EveryLanguageHoldsEveryKeyTheCodeReadsWithTheArgumentsPassed()
    {
        var wanted = KeysTheCodeReads()
            .Concat(ErrorsDeclared().Select(error => (ErrorText.KeyFor(error.Code), (int?)(error.Arguments?.Count ?? 0))))
            .Distinct()
            .ToList();
        Assert.True(wanted.Count > 400, $"only {wanted.Count} keys found in the sources");

        var neutral = Strings.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, false)!;
        var problems = new List<string>();
        foreach (var language in UiLanguage.All)
        {
            var culture = language == UiLanguage.English ? CultureInfo.InvariantCulture : new CultureInfo(language.Code);
            var set = Strings.ResourceManager.GetResourceSet(culture, true, false);
            foreach (var (key, arguments) in wanted)
            {
                var text = set?.GetString(key);
                var fits = text is not null && (arguments is { } count
                    ? Text.Filled(text, Enumerable.Range(1, count).Cast<object>().ToArray()) is not null
                      && (key.StartsWith("Err_", StringComparison.Ordinal) || Holes(text).SetEquals(Enumerable.Range(0, count)))
                    : Holes(text).SetEquals(Holes(neutral.GetString(key) ?? string.Empty)));
                if (!fits)
                {
                    problems.Add($"{language.Code}: {key} ({arguments?.ToString(CultureInfo.InvariantCulture) ?? "no"} arguments) reads \"{text}\"");
                }
            }
        }

        Assert.True(problems.Count == 0, string.Join(Environment.NewLine, problems));
    }

    private static HashSet<int> Holes(string text) =>
        Regex.Matches(text, @"\{(\d+)").Select(hole => int.Parse(hole.Groups[1].Value, CultureInfo.InvariantCulture)).ToHashSet();

    /// <summary>Each literal key of a Text.Get/Text.Format call (or a markup Loc), with the
    /// number of values a Format call fills in, or null for Get.</summary>
    private static IEnumerable<(string Key, int? Arguments)> KeysTheCodeReads()
    {
        foreach (var file in Sources("*.cs"))
        {
            var code = File.ReadAllText(file);
            foreach (Match call in Regex.Matches(code, @"\bText\.(Get|Format)\("))
            {
                var arguments = Arguments(code, call.Index + call.Length);
                int? filled = call.Groups[1].Value == "Format" ? arguments.Count - 1 : null;
                foreach (Match key in Regex.Matches(arguments[0], @"""(\w+)""|nameof\(Strings\.(\w+)\)"))
                {
                    yield return (key.Groups[1].Success ? key.Groups[1].Value : key.Groups[2].Value, filled);
                }
            }
        }

        foreach (var file in Sources("*.xaml"))
        {
            foreach (Match key in Regex.Matches(File.ReadAllText(file), @"\{\w+:Loc\s+(?:Key=)?(\w+)\s*\}"))
            {
                yield return (key.Groups[1].Value, null);
            }
        }
    }

    /// <summary>The top-level arguments of a call whose parenthesis opens just before <paramref name="start"/>.</summary>
    private static List<string> Arguments(string code, int start)
    {
        var arguments = new List<string>();
        var depth = 0;
        var from = start;
        for (var i = start; i < code.Length; i++)
        {
            switch (code[i])
            {
                case '"' or '\'':
                    var quote = code[i];
                    while (code[++i] != quote)
                    {
                        i += code[i] == '\\' ? 1 : 0;
                    }

                    break;
                case '(' or '[' or '{':
                    depth++;
                    break;
                case ')' or ']' or '}' when depth-- == 0:
                    arguments.Add(code[from..i]);
                    return arguments;
                case ',' when depth == 0:
                    arguments.Add(code[from..i]);
                    from = i + 1;
                    break;
            }
        }

        throw new InvalidOperationException("unclosed call at " + start);
    }

    private static IEnumerable<string> Sources(string pattern)
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Miletec.slnx")))
        {
            root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar))!;
        }

        return new[] { "001_MiletecApp", "002_MiletecInfrastructure", "003_MiletecCore", "004_MiletecFeatures" }
            .SelectMany(folder => Directory.EnumerateFiles(Path.Combine(root, folder), pattern, SearchOption.AllDirectories))
            .Where(file => !file.Contains($"{Path.DirectorySeparatorChar}obj{Path.DirectorySeparatorChar}", StringComparison.Ordinal)
                && !file.Contains($"{Path.DirectorySeparatorChar}bin{Path.DirectorySeparatorChar}", StringComparison.Ordinal));
    }

    /// <summary>Every error Core and Infrastructure declare as a static field or property.</summary>
    private static IEnumerable<Error> ErrorsDeclared() =>
        new[] { typeof(Error).Assembly, typeof(MiletecDatabase).Assembly }
            .SelectMany(assembly => assembly.GetTypes())
            .Where(type => !type.ContainsGenericParameters)
            .SelectMany(type => type.GetFields(Declared).Where(field => field.FieldType == typeof(Error)).Select(field => field.GetValue(null))
                .Concat(type.GetProperties(Declared).Where(property => property.PropertyType == typeof(Error)).Select(property => property.GetValue(null))))
            .Cast<Error>()
            .Where(error => error.IsError);
}
