using System.Diagnostics;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace ClipAssist.Core;

/// <summary>The client's own coordinates, for the server's per-install usage records.</summary>
public sealed record ClientIdentity(string Platform, string Version, string InstallId);

/// <summary>
/// Where the assistant talks to. <see cref="ConnectionSettings"/> is the base url of whatever
/// serves the OpenAI API and the key it wants; the connection rides with every request.
/// </summary>
public sealed class LiteLlmClient(HttpClient http, ClientIdentity identity)
{
    private readonly HttpClient http = http;
    private readonly ClientIdentity identity = identity;

    /// <summary>
    /// One chat turn. <paramref name="messages"/> is the whole conversation: system prompt
    /// first, then alternating user/assistant turns. <paramref name="feature"/> names the
    /// feature behind the call (<c>chat</c>, <c>summary</c>, <c>image</c>) for the server's
    /// spend reporting.
    /// </summary>
    public async Task<ChatResult> CompleteAsync(ConnectionSettings conn, IReadOnlyList<ChatMessage> messages, string feature, CancellationToken ct = default)
    {
        // Checked first so a blank or malformed address surfaces as a Settings message instead of
        // a Uri exception from Endpoint.
        conn.EnsureComplete();
        using var req = new HttpRequestMessage(HttpMethod.Post, conn.Endpoint("chat/completions"));
        Authorize(req, conn, feature);
        // Only a gateway gets the user field, "clipassist:" plus the install id; otherwise the
        // field is omitted.
        req.Content = new ByteArrayContent(RequestBody(conn.Model, messages, user: conn.IsGateway ? $"clipassist:{identity.InstallId}" : null));
        req.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

        // Elapsed is read after download and parsing, so it times the whole round trip.
        var sw = Stopwatch.StartNew();
        using var resp = await Send(req, ct);
        // Read before the status check so a failure can quote the server's own error text.
        var body = await resp.Content.ReadAsStringAsync(ct);
        if (!resp.IsSuccessStatusCode)
            throw new LiteLlmException(Describe(resp, body), (int)resp.StatusCode);

        using var doc = JsonDocument.Parse(body);
        // Only the first choice counts; null content becomes empty, while a missing choice or
        // property throws.
        var text = doc.RootElement.GetProperty("choices")[0].GetProperty("message").GetProperty("content").GetString() ?? "";
        return new ChatResult(text.Trim(), sw.Elapsed);
    }

    /// <summary>The ids the server lists at <c>/models</c>, for the model picker to offer.</summary>
    public async Task<IReadOnlyList<string>> ListModelsAsync(ConnectionSettings conn, CancellationToken ct = default)
    {
        conn.EnsureComplete();
        using var req = new HttpRequestMessage(HttpMethod.Get, conn.Endpoint("models"));
        Authorize(req, conn, "models");

        using var resp = await Send(req, ct);
        var body = await resp.Content.ReadAsStringAsync(ct);
        if (!resp.IsSuccessStatusCode)
            throw new LiteLlmException(Describe(resp, body), (int)resp.StatusCode);

        using var doc = JsonDocument.Parse(body);
        return doc.RootElement.GetProperty("data").EnumerateArray()
            .Select(m => m.GetProperty("id").GetString() ?? "")
            .Where(id => id.Length > 0)
            .Order(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>The chat-completions body; <paramref name="user"/> is the attribution id.</summary>
    internal static byte[] RequestBody(string model, IReadOnlyList<ChatMessage> messages, string? user)
    {
        using var ms = new MemoryStream();
        using var w = new Utf8JsonWriter(ms);
        w.WriteStartObject();
        w.WriteString("model", model);
        w.WriteStartArray("messages");
        foreach (var m in messages)
        {
            w.WriteStartObject();
            w.WriteString("role", m.Role);
            w.WriteString("content", m.Content);
            w.WriteEndObject();
        }
        w.WriteEndArray();
        if (user is not null)
            w.WriteString("user", user);
        w.WriteEndObject();
        // The writer buffers internally; without this flush ToArray would miss the tail of the
        // JSON.
        w.Flush();
        return ms.ToArray();
    }

    // The key as a bearer token plus, for a gateway, attribution tags so the server can log
    // spend per feature, app, device, and client version.
    private void Authorize(HttpRequestMessage req, ConnectionSettings conn, string feature)
    {
        if (!string.IsNullOrWhiteSpace(conn.ApiKey))
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", conn.ApiKey);

        if (conn.IsGateway)
        {
            // Added unvalidated so the comma-joined list goes out as one raw value.
            req.Headers.TryAddWithoutValidation("x-litellm-tags", string.Join(',',
                "project:clipassist", $"app:{identity.Platform}", "env:prod",
                $"source:clipassist-{identity.Platform}", $"feature:{feature}",
                $"platform:{identity.Platform}", $"version:{identity.Version}", $"device:{identity.InstallId}"));
        }
    }

    private async Task<HttpResponseMessage> Send(HttpRequestMessage req, CancellationToken ct)
    {
        // A cancellation while the caller's token is still live is the client timeout; the
        // caller's own cancellation passes through unchanged.
        try
        {
            return await http.SendAsync(req, ct);
        }
        catch (HttpRequestException ex)
        {
            throw new LiteLlmException("Can't reach the AI server: " + (ex.InnerException?.Message ?? ex.Message));
        }
        catch (TaskCanceledException) when (!ct.IsCancellationRequested)
        {
            throw new LiteLlmException("The AI server took too long to answer.");
        }
    }

    // Proxy errors are {"error":{"message":...}}; pull that out when it's there, and spell
    // out the failures a user can act on.
    private static string Describe(HttpResponseMessage resp, string body)
    {
        var msg = body;
        try
        {
            using var doc = JsonDocument.Parse(body);
            if (doc.RootElement.TryGetProperty("error", out var e))
                msg = e.ValueKind == JsonValueKind.Object && e.TryGetProperty("message", out var m) ? m.GetString() ?? body : e.ToString();
        }
        catch (JsonException) { }
        // A 1000-character body becomes 300 characters plus an ellipsis.
        if (msg.Length > 300) msg = msg[..300] + "…";

        // 401 drops the server's text for a fixed hint; 429 keeps it after the hint.
        return (int)resp.StatusCode switch
        {
            401 => "The API key was refused. Check it in Settings.",
            429 => "The key's limit or budget has been reached. " + msg,
            _ => $"The AI server returned {(int)resp.StatusCode}: {msg}",
        };
    }
}

/// <summary>Which server serves chat and with what key: base url, bearer token, model.</summary>
public sealed record ConnectionSettings(string ServerUrl, string ApiKey, string Model, bool NeedsKey = true, bool IsGateway = true)
{
    public const string DefaultServerUrl = "https://10.0.13.114/v1";
    public const string DefaultModel = "chat";

    /// <summary>
    /// Trailing slashes are trimmed so "…/v1/" and "…/v1" both give "…/v1/models".
    /// </summary>
    public Uri Endpoint(string path) => new(ServerUrl.TrimEnd('/') + "/" + path);

    /// <summary>Fail loudly about a half-filled connection rather than send a bad request.</summary>
    public void EnsureComplete()
    {
        // An unparseable or relative address leaves the scheme empty and fails here too.
        var scheme = Uri.TryCreate(ServerUrl, UriKind.Absolute, out var uri) ? uri.Scheme : "";
        if (scheme is not ("https" or "http"))
            throw new LiteLlmException("Set the server address in Settings.");
        if (NeedsKey && string.IsNullOrWhiteSpace(ApiKey))
            throw new LiteLlmException("Add your API key in Settings.");
        if (string.IsNullOrWhiteSpace(Model))
            throw new LiteLlmException("Choose a model in Settings.");
    }
}
