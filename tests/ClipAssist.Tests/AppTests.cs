using ClipAssist.Core;
using ClipAssist.Pages;

namespace ClipAssist.Tests;

/// <summary>The app's jobs, through its pages on the headless host, against the AI server stand-in.</summary>
[Collection("app")]
public class AppTests(AppFixture app)
{
    const string Sloppy = "teh cat  sat on teh mat. it was happy.";
    const string Fixed = "The cat sat on the mat. It was happy.";

    [Fact]
    public void An_action_on_a_selection_shows_its_changes_and_Replace_hands_the_result_to_the_host()
    {
        var shown = app.Run($"select {Sloppy}", "click Proofread", "show");
        Assert.Contains("== Proofread", shown);
        // Four changes: teh→The, the double space, teh→the, and it→It.
        Assert.Contains("4 changes · ", shown);
        Assert.Contains("[-teh-]{+The+} cat[-  -]{+ +}sat on [-teh-]{+the+} mat. [-it-]{+It+} was happy.", shown);
        Assert.Contains("feature:proofread", app.Ai.Printed());

        Assert.Contains("clipboard: " + Fixed, app.Run("click Replace", "clipboard"));
        // Original shows the selected text again after Replace has put the result on the
        // clipboard.
        Assert.Contains(Sloppy, app.Run("click Original", "show"));
        // The clipboard is first set to other text, so this passes only if Copy overwrites it with
        // the result.
        Assert.Contains("clipboard: " + Fixed, app.Run("copy other", "click Copy", "clipboard"));
    }

    [Fact]
    public void Refine_and_Try_again_ask_again_with_the_conversation_so_far()
    {
        app.Run("select hello world", "click Summary");
        var refined = app.Run("type Refine = make it teh best", "enter Refine", "show");
        // The stand-in answers the last user turn: the refine request, with its plain edits.
        Assert.Contains("Change your last result: make it the best. Reply with the full revised text only.", refined);
        // After enter the Refine box is shown with nothing after its hint, so it has been emptied.
        Assert.Contains("[Refine] \n", refined.ReplaceLineEndings("\n"));
        Assert.Contains("feature:summary-refine", app.Ai.Printed());

        var again = app.Run("click Try again", "show");
        Assert.Contains("Change your last result: make it the best.", again);
        Assert.Contains("feature:summary-again", app.Ai.Printed());
    }

    [Fact]
    public void A_change_request_runs_on_the_text_and_a_question_opens_the_chat()
    {
        var changed = app.Run($"select {Sloppy}", "type Change or question = make it tidy", "click Send", "show");
        Assert.Contains("== Change", changed);
        Assert.Contains(Fixed, app.Run("click Result", "show"));

        var asked = app.Run($"select {Sloppy}", "type Change or question = what is this", "enter Change or question", "show");
        Assert.Contains("== Ask", asked);
        // The answer is the stand-in's edit of the question, after the text as context.
        Assert.Contains("What is this", asked);
        Assert.Contains("feature:ask", app.Ai.Printed());
    }

    [Fact]
    public void A_follow_up_keeps_the_thread_and_can_fold_in_the_clipboard_once()
    {
        // An empty selection with a typed question opens the chat.
        app.Run("select ", "type Change or question = why so blue?", "click Send");
        var followed = app.Run("copy teh clipboard text.", "toggle Include the text on the clipboard",
            "type Follow-up = and now?", "enter Follow-up", "show");
        Assert.Contains("Why so blue?", followed);
        Assert.Contains("The clipboard text.", followed);
        // The box is unchecked again after one follow-up, so the clipboard is folded in only once.
        Assert.Contains("[ ] Include the text on the clipboard", followed);
        var page = Assert.IsType<AskPage>(app.Top);
        // The items are question, answer, follow-up, answer.
        Assert.Equal(["why so blue?", "Why so blue?", "and now?", "The clipboard text."], page.Items.Select(i => i.Text));
        Assert.False(page.Items[0].CanInsert || page.Items[1].CanInsert);

        Assert.Contains("clipboard: Why so blue?", app.Run("click Copy", "clipboard"));
        Assert.True(page.Items[1].ShowCopied);
    }

    [Fact]
    public void With_no_text_an_action_puts_its_prompt_in_the_box_and_Send_asks()
    {
        // Defaults[5] is the summary action, in the order TextTests checks.
        Assert.Contains("[Text] " + TextActions.Defaults[5].Prompt, app.Run("select ", "click Summary", "show"));
        Assert.Contains("== Ask", app.Run("select ", "type Change or question = make it shorter", "click Send", "show"));
    }

    [Fact]
    public void History_lists_used_texts_to_pick_delete_and_clear_and_stops_when_turned_off()
    {
        // Settings are shared across tests in this collection, so the history is cleared first to
        // keep earlier entries out of the check.
        app.Run("select ", "click History ▾", "click Clear history", "select first text", "click Proofread", "select second text", "click Proofread", "select third");
        var listed = app.Run("click History ▾", "show");
        Assert.Contains("(second text)", listed);
        Assert.Contains("(first text)", listed);
        Assert.Contains("[Text] first text", app.Run("click first text", "show"));
        Assert.Equal("first text", App.Session.Text);

        // The first ✕ removes "second text", which leaves only "first text".
        app.Run("click History ▾", "click ✕");
        Assert.Equal(["first text"], App.Settings.History);
        app.Run("click Clear history");
        Assert.Empty(App.Settings.History);

        app.Run("select ", "click Settings", "toggle Keep text history", "click Save", "select again", "click Proofread", "select again");
        Assert.DoesNotContain("History ▾", app.Run("show"));
        Assert.Empty(App.Settings.History);
        // Turning history back on leaves the setting as later tests expect it.
        app.Run("select ", "click Settings", "toggle Keep text history", "click Save");
        Assert.True(App.Settings.KeepHistory);
    }

    [Fact]
    public void Settings_fill_a_provider_load_models_test_and_save_the_key_and_a_prompt()
    {
        // Picking OpenAI fills in its address and default model.
        var openAi = app.Run("select ", "click Settings", "pick Provider = OpenAI", "show");
        Assert.Contains("[Server address] https://api.openai.com/v1", openAi);
        Assert.Contains("[Model ▾] gpt-4o-mini", openAi);

        var loaded = app.Run("pick Provider = Other OpenAI-compatible service", $"type Server address = {app.Ai.Url}/v1",
            "type API key = sk-test", "click Load models", "show");
        Assert.Contains("2 models", loaded);
        Assert.Contains("Connected. Reply in", app.Run("pick Model = large", "click Test connection", "show"));

        app.Run("tab Prompts", "type Prompt = Fix teh spelling only.", "click Save");
        // "Other OpenAI-compatible service" is saved with the provider id "custom".
        Assert.Equal(("custom", "large", "sk-test"), (App.Settings.Provider.Id, App.Settings.Model, WinHost.CredentialStore.Read()));
        Assert.Equal("Fix teh spelling only.", App.Settings.GetPrompt("proofread"));
        Assert.Equal("Fix teh spelling only.", App.Settings.Actions[0].Prompt);

        // Reset drops the stored prompt, so GetPrompt gives null. Setting the model back to chat
        // keeps later tests working.
        app.Run("select ", "click Settings", "tab Prompts", "click Reset", "tab AI provider", "type Model = chat", "click Save");
        Assert.Null(App.Settings.GetPrompt("proofread"));
        Assert.Equal("chat", App.Settings.Model);
    }

    [Fact]
    public void A_flag_bound_to_a_pair_of_options_takes_the_one_picked()
    {
        var flag = new Switch();
        RadioButton Option(string index)
        {
            var option = new RadioButton { GroupName = "flag" };
            // The converter with parameter "0" or "1" checks the option whose index matches the
            // flag, and writes that index back when the option is checked.
            option.SetBinding(RadioButton.IsCheckedProperty, new Binding(nameof(Switch.IsToggled), BindingMode.TwoWay, new BoolToIntConverter(), index, source: flag));
            return option;
        }
        RadioButton off = Option("0"), on = Option("1");
        app.OnUi(() =>
        {
            _ = new VerticalStackLayout { off, on };
            on.IsChecked = true;
        });
        // Checking "on" sets the flag and unchecks "off".
        Assert.Equal((true, false, true), (flag.IsToggled, off.IsChecked, on.IsChecked));
        app.OnUi(() => off.IsChecked = true);
        Assert.Equal((false, true, false), (flag.IsToggled, off.IsChecked, on.IsChecked));
    }

    [Fact]
    public void Feedback_is_sent_for_a_reference_and_a_missing_field_is_named()
    {
        app.Run("select ", "click Settings", "click Send feedback");
        // Send with an empty message names the missing field instead of sending.
        Assert.Contains("Please write your message.", app.Run("click Send", "show"));

        var sent = app.Run("pick TypeSegments = Bug", "rate 4", "type What went wrong, and what did you expect? = It crashed.",
            "type First name = Ada", "type Last name = Lovelace", "type Email = ada@example.com", "click Send", "show");
        Assert.Contains("Thanks, Ada. Your bug message was sent.", sent);
        // The reference is 8 hex digits followed by "(test)".
        Assert.Matches(@"Reference: [0-9a-f]{8} \(test\)", sent);
        Assert.Contains("\"rating\":4", app.Ai.Printed());
        Assert.Contains("\"appVersion\":\"0.4.4\"", app.Ai.Printed());
    }

    [Fact]
    public void An_error_from_the_server_is_shown_on_the_page()
    {
        app.Run("select ", "click Settings", "type Model = missing", "click Save");
        var failed = app.Run("select some text", "click Rewrite", "show");
        // The error stays on the start page; no result page is opened.
        Assert.Contains("== ClipAssist", failed);
        Assert.Contains("The AI server returned 400: Invalid model name passed in model=missing.", failed);
        app.Run("select ", "click Settings", "type Model = chat", "click Save");
    }

    [Fact]
    public void Without_review_a_replacing_action_replaces_at_once_and_the_others_still_show()
    {
        app.Run("select ", "click Settings", "toggle Review before replacing", "click Save");
        // The finally turns review back on even when an assert fails.
        try
        {
            Assert.Contains("clipboard: " + Fixed, app.Run($"select {Sloppy}", "click Concise", "clipboard"));
            Assert.IsType<ActionsPage>(app.Top);
            Assert.Contains("== Key points", app.Run($"select {Sloppy}", "click Key points", "show"));
        }
        finally { app.Run("select ", "click Settings", "toggle Review before replacing", "click Save"); }
    }

    [Fact]
    public void Number_keys_run_the_actions_only_while_the_change_box_is_empty()
    {
        app.Run($"select {Sloppy}");
        var page = Assert.IsType<ActionsPage>(app.Top);
        bool ran = false;
        // There are 8 actions, so key 9 runs nothing.
        app.OnUi(async () => ran = await page.TryShortcutAsync(9));
        Assert.False(ran);
        app.Run("type Change or question = x");
        // Key 1 is refused while the change box holds text.
        app.OnUi(async () => ran = await page.TryShortcutAsync(1));
        Assert.False(ran);
        app.Run("type Change or question = ");
        app.OnUi(async () => ran = await page.TryShortcutAsync(2));
        Assert.True(ran);
        Assert.Contains("== Rewrite", app.Run("show"));
    }
}
