namespace ClipAssist.Core;

/// <summary>The AI sources Settings offers, the LiteLLM gateway first.</summary>
public static class AiProviders
{
    public static IReadOnlyList<AiProvider> All { get; } =
    [
        new("litellm", "LiteLLM gateway", ConnectionSettings.DefaultServerUrl, ConnectionSettings.DefaultModel,
            "The homelab LiteLLM gateway: needs the home network or the VPN.", IsGateway: true),
        new("openai", "OpenAI", "https://api.openai.com/v1", "gpt-4o-mini", "A key from your OpenAI account."),
        new("anthropic", "Anthropic", "https://api.anthropic.com/v1", "claude-sonnet-4-5", "A key from the Anthropic console."),
        new("gemini", "Google Gemini", "https://generativelanguage.googleapis.com/v1beta/openai", "gemini-2.5-flash", "A key from Google AI Studio."),
        new("mistral", "Mistral", "https://api.mistral.ai/v1", "mistral-small-latest", "A key from Mistral's console."),
        new("groq", "Groq", "https://api.groq.com/openai/v1", "llama-3.3-70b-versatile", "A key from the Groq console."),
        new("openrouter", "OpenRouter", "https://openrouter.ai/api/v1", "openai/gpt-4o-mini", "One key for many providers' models."),
        new("deepseek", "DeepSeek", "https://api.deepseek.com/v1", "deepseek-chat", "A key from the DeepSeek platform."),
        new("xai", "xAI", "https://api.x.ai/v1", "grok-3-mini", "A key from the xAI console."),
        new("together", "Together", "https://api.together.xyz/v1", "meta-llama/Llama-3.3-70B-Instruct-Turbo", "A key from Together AI."),
        new("perplexity", "Perplexity", "https://api.perplexity.ai", "sonar", "A key from Perplexity's API settings."),
        new("venice", "Venice", "https://api.venice.ai/api/v1", "llama-3.3-70b", "A key from Venice's API settings."),
        new("ollama", "Ollama (this computer)", "http://localhost:11434/v1", "llama3.2",
            "Models Ollama runs on this computer; no key.", NeedsKey: false, DesktopOnly: true),
        new("lmstudio", "LM Studio (this computer)", "http://localhost:1234/v1", "",
            "The model loaded in LM Studio's server on this computer; no key.", NeedsKey: false, DesktopOnly: true),
        new("custom", "Other OpenAI-compatible service", "", "", "Type the service's address, ending in /v1 where it has one."),
    ];

    /// <summary>The provider with this id; an unknown id is the custom service.</summary>
    public static AiProvider Get(string id) => All.FirstOrDefault(p => p.Id == id) ?? All[^1];

    /// <summary>
    /// The provider whose address has the same host and port. Before providers existed every
    /// address was the LiteLLM gateway, so an address of no known provider is the gateway.
    /// </summary>
    public static AiProvider FromUrl(string url)
    {
        if (!Uri.TryCreate(url?.Trim(), UriKind.Absolute, out var uri)) return All[0];
        return All.FirstOrDefault(p => p.Url.Length > 0 && new Uri(p.Url) is var known
                                       && known.Host.Equals(uri.Host, StringComparison.OrdinalIgnoreCase) && known.Port == uri.Port)
               ?? All[0];
    }
}
