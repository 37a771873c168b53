using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using ClipAssist.Core;
using Microsoft.Maui.ApplicationModel;

namespace ClipAssist;

/// AI access runs in the .NET core (ClipAssist.Core.LiteLlmClient). This wraps it with the certificate
/// trust store — the bundled private root plus any root the firm has pinned — and a reusable HttpClient.
public sealed class AiService
{
    private readonly AppSettings _settings;
    private readonly IHostIntegration _host;
    private LiteLlmClient? _client;
    private string _clientCert = "";

    public AiService(AppSettings settings, IHostIntegration host)
    {
        _settings = settings;
        _host = host;
    }

    /// Built lazily and rebuilt only when the certificate path changes — HttpClient should be long-lived.
    private LiteLlmClient Client()
    {
        // The client is rebuilt only when CertPath differs from the path it was built with. Other
        // settings do not trigger a rebuild.
        if (_client is not null && _clientCert == _settings.CertPath)
        {
            return _client;
        }

        // The bundled root is always trusted. A firm-supplied root can only add to it, never
        // replace it.
        var roots = new List<X509Certificate2> { PrivateCa.LoadBundledRoot() };
        try
        {
            var user = PrivateCa.LoadRootFile(_settings.CertPath);
            // A null result, such as when no certificate is configured, leaves the bundled root
            // alone in the list.
            if (user is not null) roots.Add(user);
        }
        catch (Exception) { /* a bad cert file falls back to the bundled root */ }

        var handler = new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = PrivateCa.Validator(roots),
        };
        var http = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(90) };

        var identity = new ClientIdentity(_host.Platform, AppInfo.Current.VersionString, _settings.InstallId);
        _client = new LiteLlmClient(http, identity);
        // The path is recorded only after a successful build, so a build that throws is retried on
        // the next call.
        _clientCert = _settings.CertPath;
        return _client;
    }

    /// The app's one AI entry point — loads the connection settings and sends the request.
    public async Task<ChatResult> RunAsync(
        IReadOnlyList<ChatMessage> messages, string feature, CancellationToken ct = default)
    {
        var client = Client();
        // Connection settings are read on every call, so changes take effect without rebuilding
        // the HttpClient.
        var settings = await _settings.ConnectionAsync();
        return await client.CompleteAsync(settings, messages, feature, ct);
    }

    public async Task<IReadOnlyList<string>> ModelsAsync(ConnectionSettings conn, CancellationToken ct = default)
    {
        var client = Client();
        return await client.ListModelsAsync(conn, ct);
    }

    public async Task<ChatResult> TestAsync(ConnectionSettings conn, CancellationToken ct = default)
    {
        var client = Client();
        // This uses the supplied settings rather than the saved ones, so a connection can be
        // checked before it is stored.
        return await client.CompleteAsync(conn, [new ChatMessage("user", "Reply with the single word: ready")], "test", ct);
    }
}
