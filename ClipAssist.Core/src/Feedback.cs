using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace ClipAssist.Core;

/// <summary>One message for the team, as the feedback page fills it in.</summary>
public sealed partial class FeedbackForm
{
    public static readonly string[] Types = ["General", "Bug", "Feature idea", "Contact"];

    public string Type { get; init; } = Types[0];
    public string Message { get; init; } = "";
    /// <summary>1 to 5 stars, or null when not rated.</summary>
    public int? Rating { get; init; }
    public string FirstName { get; init; } = "";
    public string LastName { get; init; } = "";
    public string Email { get; init; } = "";
    public string? Phone { get; init; }
    public string? Company { get; init; }
    public bool IncludeAppInfo { get; init; }
    public string AppVersion { get; init; } = "";
    public string Platform { get; init; } = "";
    public string OsVersion { get; init; } = "";
    public string TimeZone { get; init; } = "";
    public string Locale { get; init; } = "";

    [GeneratedRegex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$")]
    private static partial Regex EmailShape();

    /// <summary>Why the form can't be sent, in plain language; null when it can.</summary>
    public string? Problem()
    {
        if (string.IsNullOrWhiteSpace(Message)) return "Please write your message.";
        if (Message.Length > 2000) return "The message is too long: 2000 characters at most.";
        if (string.IsNullOrWhiteSpace(FirstName)) return "Please enter your first name.";
        if (string.IsNullOrWhiteSpace(LastName)) return "Please enter your last name.";
        if (FirstName.Length > 100 || LastName.Length > 100) return "Names can have 100 characters at most.";
        if (string.IsNullOrWhiteSpace(Email)) return "Please enter your email address, so the team can reply.";
        if (Email.Length > 200 || !EmailShape().IsMatch(Email)) return "That email address doesn't look right.";
        if (Company?.Length > 200) return "The company name can have 200 characters at most.";
        if (Phone?.Length > 50) return "The phone number can have 50 characters at most.";
        if (Rating is < 1 or > 5) return "The rating is 1 to 5 stars.";
        return null;
    }

    /// <summary>What is sent; the app version, platform and OS only when IncludeAppInfo.</summary>
    public Dictionary<string, object?> Fields(Guid id)
    {
        var fields = new Dictionary<string, object?>
        {
            ["id"] = id.ToString(),
            ["type"] = Type,
            ["message"] = Message.Trim(),
            ["rating"] = Rating,
            ["firstName"] = FirstName,
            ["lastName"] = LastName,
            ["email"] = Email,
            ["phone"] = string.IsNullOrWhiteSpace(Phone) ? null : Phone,
            ["company"] = string.IsNullOrWhiteSpace(Company) ? null : Company,
            ["timeZone"] = TimeZone,
            ["locale"] = Locale,
        };
        if (IncludeAppInfo)
        {
            fields["appVersion"] = ShortVersion(AppVersion) ?? AppVersion;
            fields["platform"] = Platform;
            fields["osVersion"] = OsVersion;
        }
        return fields;
    }

    /// <summary>The version as the user knows it: "0.4.4" from Windows' "0.4.4.0"; null when it can't tell.</summary>
    public static string? ShortVersion(string? version)
    {
        var core = version?.Split('-', '+')[0].Trim();
        if (!Version.TryParse(core, out var v)) return null;
        return v.Build < 0 ? $"{v.Major}.{v.Minor}" : $"{v.Major}.{v.Minor}.{v.Build}";
    }

    /// <summary>This device's time zone as an IANA id ("Europe/Berlin"), also where Windows names it its own way.</summary>
    public static string LocalIanaTimeZone()
    {
        var local = TimeZoneInfo.Local;
        if (local.HasIanaId) return local.Id;
        return TimeZoneInfo.TryConvertWindowsIdToIanaId(local.Id, out var iana) ? iana : local.Id;
    }
}

/// <summary>Where feedback goes. The team's own service has no name; a named one is a test service.</summary>
public sealed record FeedbackEndpoint(string Name, string Origin)
{
    /// <summary>The team's service, or the test service CLIPASSIST_FEEDBACK_URL names, so runs and tests never reach the team.</summary>
    public static FeedbackEndpoint Production { get; } =
        Environment.GetEnvironmentVariable("CLIPASSIST_FEEDBACK_URL") is { Length: > 0 } test
            ? new FeedbackEndpoint("test", test.TrimEnd('/'))
            : new FeedbackEndpoint("", "https://feedback.example");
}

/// <summary>A failure to send feedback, in words the page shows as they are.</summary>
public sealed class FeedbackException(string message) : Exception(message);

/// <summary>Posts one feedback message; the id is the idempotency key, so a resend is not a second message.</summary>
public sealed class FeedbackClient(HttpClient http, FeedbackEndpoint endpoint)
{
    /// <summary>Sends the form and returns the service's reference for it.</summary>
    public async Task<string> SendAsync(FeedbackForm form, Guid id, CancellationToken ct = default)
    {
        using var req = new HttpRequestMessage(HttpMethod.Post, endpoint.Origin + "/api/feedback")
        {
            Content = new StringContent(JsonSerializer.Serialize(form.Fields(id)), Encoding.UTF8, "application/json"),
        };
        req.Headers.Add("Idempotency-Key", id.ToString());
        string body;
        HttpResponseMessage resp;
        try
        {
            resp = await http.SendAsync(req, ct);
            body = await resp.Content.ReadAsStringAsync(ct);
        }
        catch (HttpRequestException)
        {
            throw new FeedbackException("Can't reach the feedback service. Check the connection and try again.");
        }
        catch (TaskCanceledException) when (!ct.IsCancellationRequested)
        {
            throw new FeedbackException("The feedback service took too long to answer. Try again: the message won't be sent twice.");
        }
        using (resp)
        {
            try
            {
                using var doc = JsonDocument.Parse(body);
                var root = doc.RootElement;
                if (!resp.IsSuccessStatusCode)
                {
                    var said = root.TryGetProperty("error", out var e)
                        ? e.ValueKind == JsonValueKind.Object && e.TryGetProperty("message", out var m) ? m.GetString() : e.ToString()
                        : null;
                    throw new FeedbackException($"The feedback service refused the message ({(int)resp.StatusCode}): {said ?? resp.ReasonPhrase}");
                }
                if (root.TryGetProperty("reference", out var r) && r.GetString() is { Length: >= 8 } reference)
                    return reference;
            }
            catch (JsonException) when (!resp.IsSuccessStatusCode)
            {
                throw new FeedbackException($"The feedback service refused the message ({(int)resp.StatusCode} {resp.ReasonPhrase}).");
            }
            catch (Exception ex) when (ex is JsonException or InvalidOperationException) { }
            throw new FeedbackException("The feedback service sent an answer ClipAssist can't read. Try again later.");
        }
    }
}
