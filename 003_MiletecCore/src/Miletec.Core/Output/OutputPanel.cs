namespace Miletec.Core.Output;

public sealed record OutputPanel(string Color, double Opacity);
