using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ClipAssist.Core;

namespace ClipAssist.Tests;

public class LiteLlmClientTests(AiServerFixture server) : IClassFixture<AiServerFixture>
{
    /// <summary>
    /// Each piece of the identity shows up in the gateway tags: app:windows, version:0.4.4,
    /// device:abc123, and user=clipassist:abc123.
    /// </summary>
    static LiteLlmClient Client(HttpMessageHandler? handler = null) =>
        new(new HttpClient(handler ?? new HttpClientHandler()), new ClientIdentity("windows", "0.4.4", "abc123"));

    /// <summary>
    /// The last argument marks the connection as a gateway. Only then are tags and user sent.
    /// </summary>
    ConnectionSettings Conn(bool gateway, string model = "chat") => new(server.Url + "/v1/", "k", model, true, gateway);

    [Fact]
    public async Task A_chat_turn_comes_back_edited_and_a_gateway_alone_gets_tags_and_user()
    {
        var messages = TextActions.Messages("Proofread.", "teh cat  sat.");
        var result = await Client().CompleteAsync(Conn(gateway: true), messages, "proofread");
        Assert.Equal("The cat sat.", result.Text);
        Assert.Contains("tags=project:clipassist,app:windows,env:prod,source:clipassist-windows,feature:proofread,platform:windows,version:0.4.4,device:abc123 user=clipassist:abc123", server.Printed());

        await Client().CompleteAsync(Conn(gateway: false), messages, "direct");
        // Without a gateway, the tags and user are sent empty.
        Assert.Contains("model=chat tags= user= -> 200", server.Printed());
    }

    [Fact]
    public async Task The_model_list_is_sorted_and_an_unknown_model_quotes_the_server()
    {
        // The models come back sorted, so chat comes before large.
        Assert.Equal(["chat", "large"], await Client().ListModelsAsync(Conn(true)));
        var ex = await Assert.ThrowsAsync<LiteLlmException>(() => Client().CompleteAsync(Conn(true, "nope"), [new("user", "hi")], "chat"));
        Assert.Equal(400, ex.StatusCode);
        Assert.Equal("The AI server returned 400: Invalid model name passed in model=nope.", ex.Message);
    }

    [Fact]
    public async Task A_refused_key_gets_the_settings_hint()
    {
        using var locked = new AiServerFixture(key: "secret");
        var ex = await Assert.ThrowsAsync<LiteLlmException>(() =>
            Client().ListModelsAsync(new ConnectionSettings(locked.Url + "/v1", "wrong", "chat")));
        Assert.Equal((401, "The API key was refused. Check it in Settings."), (ex.StatusCode!.Value, ex.Message));
        Assert.Equal(["chat", "large"], await Client().ListModelsAsync(new ConnectionSettings(locked.Url + "/v1", "secret", "chat")));
    }

    /// <summary>
    /// A 429 puts the server's own message after a fixed sentence. The error is read from an error
    /// object, an error string, or the plain body.
    /// </summary>
    [Theory]
    [InlineData(429, "{\"error\":{\"message\":\"Budget exceeded\"}}", "The key's limit or budget has been reached. Budget exceeded")]
    [InlineData(502, "{\"error\":\"upstream down\"}", "The AI server returned 502: upstream down")]
    [InlineData(500, "plain failure", "The AI server returned 500: plain failure")]
    public async Task Failures_are_described_from_the_servers_own_text(int status, string body, string expected)
    {
        var ex = await Assert.ThrowsAsync<LiteLlmException>(() =>
            Client(new Answer((HttpStatusCode)status, body)).CompleteAsync(Conn(true), [new("user", "hi")], "chat"));
        Assert.Equal(expected, ex.Message);
    }

    [Fact]
    public async Task A_long_error_body_is_cut_to_300_characters()
    {
        var ex = await Assert.ThrowsAsync<LiteLlmException>(() =>
            Client(new Answer(HttpStatusCode.BadGateway, new string('x', 1000))).ListModelsAsync(Conn(true)));
        // A 1000-character body is cut to its first 300 characters followed by "…".
        Assert.Equal("The AI server returned 502: " + new string('x', 300) + "…", ex.Message);
    }

    [Fact]
    public async Task An_unreachable_server_is_said_plainly()
    {
        // Nothing listens on a free port, so the call fails with no status code.
        var conn = new ConnectionSettings($"http://127.0.0.1:{AiServerFixture.FreePort()}/v1", "k", "chat");
        var ex = await Assert.ThrowsAsync<LiteLlmException>(() => Client().CompleteAsync(conn, [new("user", "hi")], "chat"));
        Assert.StartsWith("Can't reach the AI server: ", ex.Message);
        Assert.Null(ex.StatusCode);
    }

    /// <summary>
    /// An ftp address counts as no address. A key of one space counts as no key.
    /// </summary>
    [Theory]
    [InlineData("not a url", "k", "chat", "Set the server address in Settings.")]
    [InlineData("ftp://host/v1", "k", "chat", "Set the server address in Settings.")]
    [InlineData("https://host/v1", " ", "chat", "Add your API key in Settings.")]
    [InlineData("https://host/v1", "k", "", "Choose a model in Settings.")]
    public void A_half_filled_connection_names_what_is_missing(string url, string key, string model, string expected) =>
        Assert.Equal(expected, Assert.Throws<LiteLlmException>(() => new ConnectionSettings(url, key, model).EnsureComplete()).Message);

    /// <summary>
    /// With NeedsKey false an empty key is accepted, so EnsureComplete throws nothing.
    /// </summary>
    [Fact]
    public void A_provider_without_a_key_needs_none() =>
        new ConnectionSettings("http://localhost:11434/v1", "", "llama3.2", NeedsKey: false).EnsureComplete();
}

public class PrivateCaTests
{
    static X509Certificate2 Root(string name, out RSA key)
    {
        key = RSA.Create(2048);
        var req = new CertificateRequest($"CN={name}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // The CA flag and the cert-signing key usage let this certificate sign the leaf.
        req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
        // The validity starts a day back, so a small clock difference cannot make the root not yet
        // valid.
        return req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
    }

    static X509Certificate2 Leaf(X509Certificate2 root, RSA rootKey)
    {
        using var key = RSA.Create(2048);
        var req = new CertificateRequest("CN=gateway.test", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // The leaf gets the fixed serial number 1, 2, 3, 4.
        return req.Create(root.SubjectName, X509SignatureGenerator.CreateForRSA(rootKey, RSASignaturePadding.Pkcs1),
            DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30), [1, 2, 3, 4]);
    }

    [Fact]
    public void A_chain_error_is_forgiven_only_for_a_chain_to_a_given_root()
    {
        var root = Root("Test Root", out var rootKey);
        var other = Root("Other Root", out _);
        var leaf = Leaf(root, rootKey);
        var chainError = SslPolicyErrors.RemoteCertificateChainErrors;

        // The root only has to be among the given ones; its position in the list does not matter.
        Assert.True(PrivateCa.Validate(leaf, null, chainError, [other, root]));
        Assert.False(PrivateCa.Validate(leaf, null, chainError, [other]));
        Assert.False(PrivateCa.Validate(leaf, null, chainError, []));
        // A name mismatch is never forgiven, even with the right root.
        Assert.False(PrivateCa.Validate(leaf, null, chainError | SslPolicyErrors.RemoteCertificateNameMismatch, [root]));
        // With no errors the certificate passes even when no roots are given.
        Assert.True(PrivateCa.Validate(leaf, null, SslPolicyErrors.None, []));
    }

    [Fact]
    public void The_bundled_root_loads_and_a_root_file_reads_as_pem_or_der()
    {
        var bundled = PrivateCa.LoadBundledRoot();
        // A root is self-signed, so its subject and issuer are the same.
        Assert.Equal(bundled.Subject, bundled.Issuer);

        var dir = Directory.CreateTempSubdirectory();
        var der = Path.Combine(dir.FullName, "root.cer");
        var pem = Path.Combine(dir.FullName, "root.pem");
        File.WriteAllBytes(der, bundled.RawData);
        File.WriteAllText(pem, bundled.ExportCertificatePem());
        Assert.Equal(bundled, PrivateCa.LoadRootFile(der));
        Assert.Equal(bundled, PrivateCa.LoadRootFile(pem));
        // A file that does not exist gives null rather than an exception.
        Assert.Null(PrivateCa.LoadRootFile(Path.Combine(dir.FullName, "missing.crt")));
    }
}

public class TextTests
{
    [Fact]
    public void A_word_diff_marks_a_real_edit_and_rebuilds_both_texts()
    {
        const string original = "teh cat  sat on teh mat.";
        const string result = "The cat sat on the mat.";
        var diff = WordDiff.Compare(original, result);

        // Dropping the added parts rebuilds the original; dropping the removed parts rebuilds the
        // result.
        Assert.Equal(original, string.Concat(diff.Where(p => p.Kind != DiffKind.Added).Select(p => p.Text)));
        Assert.Equal(result, string.Concat(diff.Where(p => p.Kind != DiffKind.Removed).Select(p => p.Text)));
        Assert.Equal(new DiffPart(DiffKind.Removed, "teh"), diff[0]);
        Assert.Equal(new DiffPart(DiffKind.Added, "The"), diff[1]);
        // The count is 3: the two "teh" and the double space. A removed part with its added part,
        // such as teh→The, counts as one change.
        Assert.Equal(3, WordDiff.CountChanges(diff));
        Assert.Equal(0, WordDiff.CountChanges(WordDiff.Compare(result, result)));
    }

    [Fact]
    public void Build_applies_a_stored_prompt_and_the_messages_add_the_rules()
    {
        // Only ids for which the lookup returns a prompt take it; null keeps the default.
        var actions = TextActions.Build(id => id == "concise" ? "Halve it." : null);
        Assert.Equal(["proofread", "rewrite", "friendly", "professional", "concise", "summary", "keypoints", "table"], actions.Select(a => a.Id));
        Assert.Equal("Halve it.", actions[4].Prompt);
        Assert.Equal(TextActions.Defaults[0], actions[0]);

        var messages = TextActions.Messages(actions[4].Prompt, "Some text.");
        // The system message is the prompt, a blank line, then the rules. The user message wraps
        // the text in triple quotes.
        Assert.Equal(new ChatMessage("system", "Halve it.\n\n" + TextActions.Rules), messages[0]);
        Assert.Equal(new ChatMessage("user", "\"\"\"\nSome text.\n\"\"\""), messages[1]);
    }

    /// <summary>
    /// Trailing "?" or a leading question word makes it a question, and leading spaces are ignored.
    /// </summary>
    [Theory]
    [InlineData("Why is it so long", true)]
    [InlineData("make it shorter?", true)]
    [InlineData("  how's this read", true)]
    [InlineData("make it shorter", false)]
    [InlineData("whatever works, shorter", false)]
    public void Typed_words_are_a_question_or_a_change_request(string words, bool question) =>
        Assert.Equal(question, TextActions.IsQuestion(words));

    /// <summary>
    /// An unknown host or an empty address falls back to litellm.
    /// </summary>
    [Theory]
    [InlineData("https://api.openai.com/v1", "openai")]
    [InlineData("http://localhost:11434/v1", "ollama")]
    [InlineData("https://203.0.113.14/v1", "litellm")]
    [InlineData("", "litellm")]
    public void An_address_saved_before_providers_existed_finds_its_provider(string url, string id) =>
        Assert.Equal(id, AiProviders.FromUrl(url).Id);
}
