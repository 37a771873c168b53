/*
 * Tests the feedback form and the client that posts it, both against the test fixture's server and
 * against canned HTTP answers. The form helper builds one valid form that each test varies in a
 * single field. The client tests check that the same id returns the same reference, and that every
 * failure reaches the caller as a FeedbackException with a readable message. The form tests cover
 * validation, the field map and version shortening.
 */
using System.Net;
using ClipAssist.Core;

namespace ClipAssist.Tests;

public class FeedbackTests(AiServerFixture server) : IClassFixture<AiServerFixture>
{
    /// <summary>
    /// The defaults pass validation, so a test that overrides one argument sees only that field's
    /// problem.
    /// </summary>
    static FeedbackForm Form(string message = "It works well.", string email = "ada@example.com", bool appInfo = true) => new()
    {
        Type = "Bug", Message = message, Rating = 4, FirstName = "Ada", LastName = "Lovelace", Email = email,
        IncludeAppInfo = appInfo, AppVersion = "0.4.4.0", Platform = "windows", OsVersion = "10.0.19045",
        TimeZone = "Europe/London", Locale = "en-GB",
    };

    [Fact]
    public async Task A_form_sent_returns_a_reference_and_a_resend_with_the_same_id_the_same_one()
    {
        var client = new FeedbackClient(new HttpClient(), new FeedbackEndpoint("test", server.Url));
        var id = Guid.NewGuid();
        // Sending the same id twice must return the same reference, and a new id must return a
        // different one, so the id works as a resend key.
        var reference = await client.SendAsync(Form(), id);
        Assert.True(reference.Length >= 8);
        Assert.Equal(reference, await client.SendAsync(Form(), id));
        Assert.NotEqual(reference, await client.SendAsync(Form(), Guid.NewGuid()));
        Assert.Contains("\"appVersion\":\"0.4.4\"", server.Printed());
    }

    [Fact]
    public void Problem_names_what_stops_the_form()
    {
        Assert.Null(Form().Problem());
        Assert.Equal("Please write your message.", Form(message: "  ").Problem());
        Assert.Equal("That email address doesn't look right.", Form(email: "ada@example").Problem());
        // A message of 2001 characters is one over the 2000 limit that the message names.
        Assert.Equal("The message is too long: 2000 characters at most.", Form(message: new string('a', 2001)).Problem());
    }

    [Fact]
    public void Fields_leave_the_app_out_unless_asked()
    {
        var id = Guid.NewGuid();
        // With appInfo false, appVersion, platform and osVersion are all left out, while id and
        // rating stay in the map.
        var without = Form(appInfo: false).Fields(id);
        Assert.Equal(id.ToString(), without["id"]);
        Assert.Equal(4, without["rating"]);
        Assert.False(without.ContainsKey("appVersion") || without.ContainsKey("platform") || without.ContainsKey("osVersion"));
        Assert.Equal("10.0.19045", Form().Fields(id)["osVersion"]);
    }

    /// <summary>
    /// A four-part version drops its zero revision, and prerelease or build suffixes such as
    /// -beta+abc are cut away. A name with no numbers, such as dev, gives null.
    /// </summary>
    [Theory]
    [InlineData("0.4.4.0", "0.4.4")]
    [InlineData("0.4.4", "0.4.4")]
    [InlineData("1.2", "1.2")]
    [InlineData("0.5.0-beta+abc", "0.5.0")]
    [InlineData("dev", null)]
    public void ShortVersion_gives_the_version_the_user_knows(string version, string? expected) =>
        Assert.Equal(expected, FeedbackForm.ShortVersion(version));

    /// <summary>
    /// A JSON error body has its message added after the status code, and a body that isn't JSON
    /// gives the code with its reason phrase. A 200 answer whose body isn't the shape the client
    /// reads counts as unreadable.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.TooManyRequests, "{\"error\":{\"message\":\"Slow down.\"}}", "The feedback service refused the message (429): Slow down.")]
    [InlineData(HttpStatusCode.BadGateway, "<html>", "The feedback service refused the message (502 Bad Gateway).")]
    [InlineData(HttpStatusCode.OK, "{\"ref\":1}", "The feedback service sent an answer ClipAssist can't read. Try again later.")]
    public async Task A_refusal_or_an_unreadable_answer_becomes_a_FeedbackException(HttpStatusCode status, string body, string expected)
    {
        // The Answer handler makes up each response, so the address is never contacted.
        var client = new FeedbackClient(new HttpClient(new Answer(status, body)), new FeedbackEndpoint("test", "http://127.0.0.1:1"));
        Assert.Equal(expected, (await Assert.ThrowsAsync<FeedbackException>(() => client.SendAsync(Form(), Guid.NewGuid()))).Message);
    }

    [Fact]
    public async Task An_unreachable_service_is_said_plainly()
    {
        // The port comes from AiServerFixture.FreePort, and the test expects nothing to answer on
        // it, so the failure is a refused connection.
        var offline = new FeedbackClient(new HttpClient(), new FeedbackEndpoint("test", $"http://127.0.0.1:{AiServerFixture.FreePort()}"));
        Assert.Equal("Can't reach the feedback service. Check the connection and try again.",
            (await Assert.ThrowsAsync<FeedbackException>(() => offline.SendAsync(Form(), Guid.NewGuid()))).Message);
    }
}
