namespace Miletec.Core.Output;

/// <summary>A run of text to show on top of the image, with its own look and padding.</summary>
public sealed record OutputText(
	string Value,
	string Family,
	int Weight,
	bool Italic,
	string Color,
	double Opacity,
	string Outline,
	double Size,
	double LineHeight,
	double LetterSpacing,
	string Align,
	double PaddingTop,
	double PaddingRight,
	double PaddingBottom,
	double PaddingLeft,
	int MinLines = 1,
	double ShadowDepth = 0,
	double OutlineWidth = 6)
{
	public const string Left = "left";
	public const string Right = "right";
	public const string Center = "center";
}
