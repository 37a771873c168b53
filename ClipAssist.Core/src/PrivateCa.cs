using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace ClipAssist.Core;

/// <summary>
/// Trust for the AI hub's private root certificate. A non-browser client can't use an
/// untrusted certificate by accepting the warning, so the client carries the root and
/// accepts a server that chains to it: normal hostname and validity checks otherwise.
/// </summary>
public static class PrivateCa
{
    /// <summary>The root the build ships, so an install needs nothing in its certificate store.</summary>
    public static X509Certificate2 LoadBundledRoot()
    {
        // The name must match the embedded resource's manifest name exactly, or every load throws.
        using var stream = typeof(PrivateCa).Assembly.GetManifestResourceStream("litellm-root.crt")
                           ?? throw new InvalidOperationException("Bundled LiteLLM root certificate is missing.");
        using var ms = new MemoryStream();
        stream.CopyTo(ms);
        return X509CertificateLoader.LoadCertificate(ms.ToArray());
    }

    /// <summary>
    /// Load a root certificate file in either PEM (<c>-----BEGIN CERTIFICATE-----</c>) or
    /// DER/binary form; null when the path is blank or the file doesn't exist, so a bad
    /// setting falls back rather than failing every request.
    /// </summary>
    public static X509Certificate2? LoadRootFile(string? path)
    {
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            return null;

        var bytes = File.ReadAllBytes(path);
        // PEM is recognised by its header text; anything else goes to the binary loader, which
        // throws on a non-certificate file rather than returning null.
        var text = System.Text.Encoding.ASCII.GetString(bytes);
        return text.Contains("-----BEGIN CERTIFICATE-----")
            ? X509Certificate2.CreateFromPem(text)
            : X509CertificateLoader.LoadCertificate(bytes);
    }

    /// <summary>
    /// Validator for the shared client: system trust by default, plus the
    /// private root when extra roots are given. Only chain errors are forgiven,
    /// and only when the server's certificate chains to one of those roots.
    /// </summary>
    public static Func<HttpRequestMessage, X509Certificate2?, X509Chain?, SslPolicyErrors, bool> Validator(IReadOnlyList<X509Certificate2> extraRoots) =>
        (_, cert, chain, errors) => Validate(cert, chain, errors, extraRoots);

    internal static bool Validate(X509Certificate2? cert, X509Chain? chain, SslPolicyErrors errors, IReadOnlyList<X509Certificate2> extraRoots)
    {
        if (errors == SslPolicyErrors.None) return true;
        if (cert is null) return false;
        // Hostname mismatches and missing certificates are never forgiven, whatever roots are
        // given.
        if ((errors & ~SslPolicyErrors.RemoteCertificateChainErrors) != 0)
        {
            Console.WriteLine($"ClipAssist TLS: rejected; errors={errors}");
            return false;
        }

        // With no extra roots a chain error stays fatal.
        if (extraRoots.Count == 0)
        {
            return false;
        }
        using var own = new X509Chain();
        // Only the given roots anchor this chain; the system store is not consulted here.
        own.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        own.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        foreach (var root in extraRoots)
            own.ChainPolicy.CustomTrustStore.Add(root);
        if (chain is not null)
        {
            // The intermediates the server sent are reused so the chain can reach the root; the
            // leaf is left out as it is the build target.
            foreach (var elem in chain.ChainElements)
                if (!elem.Certificate.Equals(cert)) own.ChainPolicy.ExtraStore.Add(elem.Certificate);
            foreach (var extra in chain.ChainPolicy.ExtraStore)
                if (!extra.Equals(cert)) own.ChainPolicy.ExtraStore.Add(extra);
        }

        var ok = own.Build(cert);
        if (!ok)
            Console.WriteLine($"ClipAssist TLS: rejected; errors={errors}, chain={chain?.ChainElements.Count ?? -1}, " +
                              $"extra={chain?.ChainPolicy.ExtraStore.Count ?? -1}, status=" +
                              string.Join(";", own.ChainStatus.Select(s => s.Status)));
        return ok;
    }
}
