namespace ClipAssist.Core;

/// <summary>A selectable AI source, with the base URL it speaks OpenAI through.</summary>
public sealed record AiProvider(string Id, string Name, string Url, string Model, string Note, bool NeedsKey = true, bool IsGateway = false, bool DesktopOnly = false);
