using System.Text.Json;
using ClipAssist.Core;

namespace ClipAssist.Pages;

/// <summary>
/// Cross-platform product feedback and support contact: a small form that
/// posts one message to the feedback service.
/// </summary>
public partial class FeedbackPage : ContentPage
{
    /// <summary>Production endpoint; a named endpoint (<c>Endpoint.Name</c>)
    /// shows the on-screen test-service note.</summary>
    static readonly FeedbackEndpoint Endpoint = FeedbackEndpoint.Production;

    static readonly FeedbackClient Client = new(
        new HttpClient { Timeout = TimeSpan.FromSeconds(20) }, Endpoint);

    static readonly string[] Types = FeedbackForm.Types;
    static readonly string[] RatingLabels =
        { "Terrible", "Poor", "Okay", "Good", "Excellent" };

    // The message last attempted and its idempotency key.
    (string Key, System.Guid Id)? _pending;

    /// <summary>Opens the page with the given type preselected ("General",
    /// "Contact", …); an unknown or missing type selects the first one.</summary>
    public FeedbackPage(string? type = null)
    {
        InitializeComponent();

        TypeSegments.ItemsSource = Types.Select(t =>
            new Syncfusion.Maui.Buttons.SfSegmentItem { Text = t }).ToList();
        // IndexOf gives -1 for an unknown type, which Max turns into the first segment.
        TypeSegments.SelectedIndex = Math.Max(0, Array.IndexOf(Types,
            type ?? "General"));

        // e.g. "ClipAssist 0.4.4 · windows 10.0.19045"
        VersionPreview.Text =
            $"ClipAssist {FeedbackForm.ShortVersion(AppInfo.Current.VersionString) ?? AppInfo.Current.VersionString} · " +
            $"{PlatformName} {DeviceInfo.VersionString}";

        // An empty name marks the production endpoint, so the note stays hidden.
        if (Endpoint.Name.Length > 0)
        {
            TestServiceText.Text =
                $"Test build: messages go to the {Endpoint.Name} feedback service " +
                $"({Endpoint.Origin}), not to the cylaTo team.";
            TestServiceText.IsVisible = true;
        }

        // Better to pre-fill than retype — remembered locally, sent only when
        // the person submits.
        FirstNameInput.Text = Preferences.Get("feedback.firstName", "");
        LastNameInput.Text = Preferences.Get("feedback.lastName", "");
        EmailInput.Text = Preferences.Get("feedback.email", "");
        CompanyInput.Text = Preferences.Get("feedback.company", "");
        // Applies the hint and rating visibility for the preselected type.
        UpdateForType();
    }

    string SelectedType =>
        Types[Math.Clamp(TypeSegments.SelectedIndex ?? 0, 0, Types.Length - 1)];

    void OnTypeChanged(object sender, EventArgs e) => UpdateForType();

    void UpdateForType()
    {
        var contact = SelectedType == "Contact";
        // Only hidden. A rating left from another type is dropped at send time instead.
        RatingRow.IsVisible = !contact;
        MessageLayout.Hint = (SelectedType switch
        {
            "Contact" => "How can we help?",
            "Bug" => "What went wrong, and what did you expect?",
            "Feature idea" => "What would you like ClipAssist to do?",
            _ => "What would you like to tell us?",
        }) + " *";
    }

    void OnRatingChanged(object sender, EventArgs e)
    {
        var v = Stars();
        // Keep the control showing whole stars.
        if (RatingInput.Value != v) RatingInput.Value = v;
        // 0 (not rated) shows no label. 1 to 5 map to RatingLabels[0..4].
        RatingText.Text = v >= 1 && v <= 5 ? RatingLabels[v - 1] : "";
    }

    /// <summary>Selected stars (0 = not rated), rounded up to a whole star so
    /// the control's fractional drag values still submit sensibly.</summary>
    int Stars() => (int)Math.Clamp(Math.Ceiling(RatingInput.Value - 0.001), 0, 5);

    static string Trimmed(Entry e) => e.Text?.Trim() ?? "";

    static string PlatformName =>
        DeviceInfo.Platform == DevicePlatform.WinUI ? "windows"
        : DeviceInfo.Platform == DevicePlatform.Android ? "android"
        : DeviceInfo.Platform == DevicePlatform.iOS ? "ios"
        : DeviceInfo.Platform.ToString().ToLowerInvariant();

    async void OnSendClicked(object sender, EventArgs e)
    {
        ErrorText.IsVisible = false;
        ResultPanel.IsVisible = false;

        var stars = Stars();
        var form = new FeedbackForm
        {
            Type = SelectedType,
            Message = MessageInput.Text ?? "",
            // A contact request is never rated.
            Rating = SelectedType == "Contact" || stars is < 1 or > 5 ? null : stars,
            FirstName = Trimmed(FirstNameInput),
            LastName = Trimmed(LastNameInput),
            Email = Trimmed(EmailInput),
            Phone = Trimmed(PhoneInput),
            Company = Trimmed(CompanyInput),
            IncludeAppInfo = IncludeVersionBox.IsChecked == true,
            AppVersion = AppInfo.Current.VersionString,
            Platform = PlatformName,
            OsVersion = DeviceInfo.VersionString,
            // The device's time zone and UI culture.
            TimeZone = FeedbackForm.LocalIanaTimeZone(),
            Locale = System.Globalization.CultureInfo.CurrentUICulture.Name,
        };

        if (form.Problem() is { } problem)
        {
            ShowError(problem);
            return;
        }

        // Saved once validation passes but before sending, so the details are remembered even if
        // the send fails. Phone is never stored.
        Preferences.Set("feedback.firstName", form.FirstName);
        Preferences.Set("feedback.lastName", form.LastName);
        Preferences.Set("feedback.email", form.Email);
        Preferences.Set("feedback.company", form.Company ?? "");

        // Same message → same idempotency key, so a tap after a timeout can't
        // post a duplicate.
        var keyed = JsonSerializer.Serialize(form.Fields(System.Guid.Empty));
        // The key is the form serialized with an empty id, so it changes only when the content
        // does. An identical resend keeps the earlier id, and any edit draws a new one.
        if (_pending?.Key != keyed)
            _pending = (keyed, System.Guid.NewGuid());

        // Disabled until the send finishes, so a second tap can't start a parallel post while this
        // one is awaited.
        SendButton.IsEnabled = false;
        Spinner.IsVisible = Spinner.IsRunning = true;
        try
        {
            var reference = await Client.SendAsync(form, _pending.Value.Id);
            // Cleared only after success. A FeedbackException leaves it set, so retrying the
            // unchanged form reuses the same id.
            _pending = null;
            MessageInput.Text = "";
            // Resetting to 0 also clears RatingText through OnRatingChanged.
            RatingInput.Value = 0;
            ResultTitle.Text = $"Thanks, {form.FirstName}. Your {SelectedType.ToLowerInvariant()} message was sent.";
            ResultText.Text =
                (SelectedType == "Contact"
                    ? "The cylaTo team will reply by email. "
                    : "") +
                $"Reference: {reference[..8]}" +
                (Endpoint.Name.Length > 0 ? $" ({Endpoint.Name})" : "");
            ResultPanel.IsVisible = true;
        }
        catch (FeedbackException ex)
        {
            ShowError(ex.Message);
        }
        finally
        {
            Spinner.IsVisible = Spinner.IsRunning = false;
            SendButton.IsEnabled = true;
        }
    }

    void ShowError(string text)
    {
        ErrorText.Text = text;
        ErrorText.IsVisible = true;
    }

    async void OnCloseClicked(object sender, EventArgs e) =>
        await Navigation.PopAsync();
}
