namespace ClipAssist.Core;

/// <summary>One turn of a chat: <c>system</c>, <c>user</c> or <c>assistant</c>, and its text.</summary>
public sealed record ChatMessage(string Role, string Content);

/// <summary>The answer's text and how long the whole round trip took.</summary>
public sealed record ChatResult(string Text, TimeSpan Elapsed);

/// <summary>
/// A failure the user can act on, in plain language; <see cref="StatusCode"/> is the HTTP status
/// when the server answered.
/// </summary>
public sealed class LiteLlmException(string message, int? statusCode = null) : Exception(message)
{
    public int? StatusCode { get; } = statusCode;
}
