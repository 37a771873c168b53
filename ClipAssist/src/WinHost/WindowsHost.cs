/*
 * Connects the app to Windows: it attaches to the first MAUI window, keeps it on top and reuses it
 * as a popup, and registers a global hotkey and a tray icon on that window's handle. Hotkey and
 * tray messages arrive in WndProc through a window subclass. Capture sends Ctrl+C to the target
 * window, polls the clipboard sequence number and restores the previous text. _target is shared
 * state: set by the hotkey, the floating button, the tray and a second launch, then read by
 * CaretOrCursor and by PasteIntoTargetAsync, which pastes a result back with Ctrl+V.
 */
using Microsoft.Maui.Graphics;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Windows.Graphics;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Window = Microsoft.UI.Xaml.Window;

namespace ClipAssist.WinHost;

/// The native Windows half of the app: an always-on-top window, a global shortcut, a
/// tray icon, and the clipboard dance that gets a selection out of another app and back.
public sealed class WindowsHost : IHostIntegration
{
    /// <summary>
    /// The same id is used to register, to unregister and to recognise WM_HOTKEY in WndProc, so
    /// only one global shortcut is live at a time.
    /// </summary>
    const int HotkeyId = 1;
    /// <summary>
    /// Per-user Run key read and written by StartWithWindows; the value it writes adds
    /// --background, which Attach checks to start hidden.
    /// </summary>
    const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

    /// <summary>
    /// Set once by Attach; a null _appWindow makes ShowPopup, Dismiss and SaveSize do nothing.
    /// </summary>
    Window? _window;
    AppWindow? _appWindow;
    /// <summary>
    /// _target is the window a selection was captured from and where results are pasted; zero means
    /// there is none, and then a paste only writes the clipboard.
    /// </summary>
    nint _hwnd, _target;
    /// <summary>
    /// Holds the managed delegate handed to SetWindowSubclass so it stays alive for as long as
    /// native code may call it.
    /// </summary>
    Native.SubclassProc? _proc;
    /// <summary>
    /// _quitting lets the Closing handler allow a real close; _hotkeyOk decides what ShortcutText
    /// reports.
    /// </summary>
    bool _quitting, _hotkeyOk;

    /// <summary>
    /// Single shared instance, used by the static second-launch listener to reach the popup and
    /// _target.
    /// </summary>
    public static WindowsHost Instance { get; } = new();

    public bool SupportsFloatingButton => true;
    FloatingMenu? _button;

    /// <summary>
    /// The setter saves the choice and creates the FloatingMenu on first use. If the popup was
    /// hidden before the button was shown, it checks four times, 250 ms apart (about one second),
    /// and hides the app window whenever it has become visible, so the popup keeps its earlier
    /// state.
    /// </summary>
    public bool FloatingButton
    {
        get => Preferences.Get("floatingButton", true);
        set
        {
            Preferences.Set("floatingButton", value);
            _button ??= new FloatingMenu(this);
            if (!value) { _button.Hide(); return; }
            bool showing = _appWindow?.IsVisible ?? false;
            _button.Show();
            if (!showing)
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    for (int i = 0; i < 4; i++)
                    {
                        await Task.Delay(250);
                        if (_appWindow?.IsVisible ?? false) _appWindow.Hide();
                    }
                });
        }
    }

    /// <summary>
    /// While FloatingMenu.Creating is set and the button exists, the new window belongs to the
    /// button. Otherwise only the first window is attached, and later windows are left alone.
    /// </summary>
    public void OnWindowCreated(Window window)
    {
        if (FloatingMenu.Creating && _button is not null) { _button.Attach(window); return; }
        if (_window is null) Attach(window);
    }

    /// Runs an action picked from the floating button on the selection in the window the
    /// user last worked in, and shows the popup with the result.
    public void RunFromButton(string actionId)
    {
        // The selection is in whatever the user last worked in – which is not this
        // window, once the popup is up.
        var hwnd = Native.GetForegroundWindow();
        // If the foreground window belongs to this process (popup or button), the window tracked
        // by WatchForeground is used instead.
        var target = IsOurs(hwnd) ? _lastExternal : hwnd;
        _target = target;
        // The source name is read on the UI thread before the background work; with no target it
        // stays empty.
        var source = target == nint.Zero ? "" : SourceName(target);
        // Capturing sleeps and polls, so it runs off the UI thread and posts the result back to
        // the main thread.
        Task.Run(() =>
        {
            string? text = null;
            if (target != nint.Zero && Native.IsWindow(target))
            {
                // The target is brought to the front and given 150 ms before Ctrl+C is sent, so
                // the keystroke reaches it and not the button.
                if (Native.GetForegroundWindow() != target)
                {
                    Native.SetForegroundWindow(target);
                    Thread.Sleep(150);
                }
                text = CaptureSelection();
            }
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // The third argument says whether a target exists; with no target the popup is
                // centred rather than placed at the caret or cursor.
                App.Session.Set(text, source, target != nint.Zero);
                ShowPopup(target == nint.Zero);
                // Resets navigation to the root ActionsPage (first closing any modal, then popping
                // pushed pages) so the action always runs from a known page.
                if (Application.Current?.Windows.FirstOrDefault()?.Page is NavigationPage nav)
                {
                    if (nav.Navigation.ModalStack.Count > 0) await nav.Navigation.PopModalAsync(false);
                    await nav.PopToRootAsync(false);
                    if (nav.RootPage is Pages.ActionsPage actions)
                    {
                        actions.Refresh(true);
                        if (actionId is not null) await actions.RunActionByIdAsync(actionId);
                    }
                }
            });
        });
    }

    /// <summary>
    /// Compares the owning process id with this process; a zero handle is never counted as ours.
    /// </summary>
    static bool IsOurs(nint hwnd)
    {
        if (hwnd == nint.Zero) return false;
        Native.GetWindowThreadProcessId(hwnd, out var pid);
        return pid == Environment.ProcessId;
    }

    nint _lastExternal;
    Native.WinEventProc? _fgProc;

    /// <summary>
    /// The hook fires on every foreground change and records only foreign windows, so _lastExternal
    /// never points at the popup or the button.
    /// </summary>
    void WatchForeground()
    {
        // The selection may have to come from somewhere other than the window in front:
        // keep track of the last window that was someone else's, and capture from that.
        _fgProc = (_, _, hwnd, _, _, _, _) => { if (hwnd != nint.Zero && !IsOurs(hwnd)) _lastExternal = hwnd; };
        // The delegate is stored in _fgProc so it stays alive while the hook can call it.
        Native.SetWinEventHook(Native.EVENT_SYSTEM_FOREGROUND, Native.EVENT_SYSTEM_FOREGROUND,
            nint.Zero, _fgProc, 0, 0, 0);
        // Seeds _lastExternal with whatever is in front at start-up, before any event has arrived.
        var fg = Native.GetForegroundWindow();
        if (!IsOurs(fg)) _lastExternal = fg;
    }

    public string Platform => "windows";
    public bool IsDesktop => true;
    public bool CanInsert => true;
    public bool SupportsStartWithWindows => true;

    // Ordered best-first. The later ones are for anyone whose combination another
    // program already owns.
    static readonly (string Label, uint Modifiers, uint Key)[] Shortcuts =
    [
        ("Ctrl + Alt + Q", Native.MOD_CONTROL | Native.MOD_ALT, 0x51),    // Q — "question"
        ("Ctrl + Alt + Space", Native.MOD_CONTROL | Native.MOD_ALT, 0x20),
        ("Ctrl + Alt + A", Native.MOD_CONTROL | Native.MOD_ALT, 0x41),
        ("Ctrl + Shift + Space", Native.MOD_CONTROL | Native.MOD_SHIFT, 0x20),
        ("Ctrl + Alt + J", Native.MOD_CONTROL | Native.MOD_ALT, 0x4A),
    ];

    string _activeShortcut = "";
    /// <summary>
    /// Labels keep the array's order, and SetShortcut matches them by exact string.
    /// </summary>
    public IReadOnlyList<string> ShortcutOptions => Shortcuts.Select(s => s.Label).ToList();
    public string ShortcutText => _hotkeyOk ? _activeShortcut : "none: every choice is in use by another app";

    /// <summary>
    /// Returns an empty string before Attach has set _hwnd. Otherwise it drops the current hotkey
    /// and tries the preferred entry first, then the rest in a wrap-around order. For example,
    /// "Ctrl + Alt + J" (index 4) tries 4, 0, 1, 2, 3. An unknown label gives index -1, which
    /// Math.Max raises to 0.
    /// </summary>
    public string SetShortcut(string preferred)
    {
        if (_hwnd == nint.Zero) return "";
        Native.UnregisterHotKey(_hwnd, HotkeyId);

        int start = Math.Max(0, Array.FindIndex(Shortcuts, s => s.Label == preferred));
        for (int i = 0; i < Shortcuts.Length; i++)
        {
            var s = Shortcuts[(start + i) % Shortcuts.Length];
            // MOD_NOREPEAT stops a held shortcut from firing repeatedly.
            if (Native.RegisterHotKey(_hwnd, HotkeyId, s.Modifiers | Native.MOD_NOREPEAT, s.Key))
            {
                _hotkeyOk = true;
                _activeShortcut = s.Label;
                Preferences.Set("shortcut", s.Label);
                UpdateTrayTip();
                return s.Label;
            }
        }
        // When all five fail, _activeShortcut keeps its old label, but ShortcutText reports the
        // failure because _hotkeyOk is false.
        _hotkeyOk = false;
        return "";
    }

    /// <summary>
    /// The order matters. The subclass is installed before the tray icon and hotkey because their
    /// messages go to _hwnd and are handled in WndProc. The tray icon comes before SetShortcut so
    /// that UpdateTrayTip finds a non-zero cbSize.
    /// </summary>
    public void Attach(Window window)
    {
        _window = window;
        _hwnd = WinRT.Interop.WindowNative.GetWindowHandle(window);
        Native.ClipboardOwner = _hwnd;
        var windowId = Win32Interop.GetWindowIdFromWindow(_hwnd);
        _appWindow = AppWindow.GetFromWindowId(windowId);

        // The popup stays above other windows and offers no maximise or minimise.
        if (_appWindow.Presenter is OverlappedPresenter p)
        {
            p.IsAlwaysOnTop = true;
            p.IsMaximizable = false;
            p.IsMinimizable = false;
        }
        _appWindow.Title = "ClipAssist";

        // The popup is one window we keep showing and hiding, not creating and destroying.
        _appWindow.Closing += (s, e) =>
        {
            // During Quit the close goes through; any other close is cancelled and turned into a
            // hide, after saving the size.
            if (_quitting) return;
            e.Cancel = true;
            SaveSize();
            s.Hide();
        };

        _proc = WndProc;
        Native.SetWindowSubclass(_hwnd, _proc, nuint.Zero, nint.Zero);

        AddTrayIcon();
        SetShortcut(Preferences.Get("shortcut", Shortcuts[0].Label));
        ListenForSecondLaunch();
        WatchForeground();
        // Re-applies the saved setting through the setter on the main thread, once the window
        // exists.
        if (FloatingButton)
            MainThread.BeginInvokeOnMainThread(() => FloatingButton = true);
        window.Activated += OnFirstActivated;

        // Matches the argument written by StartWithWindows, so a launch at sign-in starts with the
        // popup hidden.
        bool background = Environment.GetCommandLineArgs().Contains("--background");
        if (background)
            MainThread.BeginInvokeOnMainThread(() => _appWindow.Hide());
        else
            MainThread.BeginInvokeOnMainThread(() => ShowPopup(centre: true));
    }

    public void ThemeChanged() => ApplyFrame();

    /// <summary>
    /// Colour channels from Ui.Frame run from 0 to 1 and are scaled to bytes with truncation: 0.5
    /// becomes 127.
    /// </summary>
    public void ApplyFrame()
    {
        if (_window?.Content is not { } content) return;
        // If the content is not a control itself, the frame goes on its first child.
        var target = content as Microsoft.UI.Xaml.Controls.Control
            ?? (Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(content) > 0
                ? Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(content, 0) as Microsoft.UI.Xaml.Controls.Control
                : null);
        if (target is null) return;
        var border = Ui.Frame;
        target.BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(
            Windows.UI.Color.FromArgb((byte)(border.Alpha * 255), (byte)(border.Red * 255),
                (byte)(border.Green * 255), (byte)(border.Blue * 255)));
        target.BorderThickness = new Microsoft.UI.Xaml.Thickness(1);
    }

    /// The keys that act without a button: Escape hides the popup, Enter confirms a
    /// result, and the number keys run an action.
    void OnFirstActivated(object sender, Microsoft.UI.Xaml.WindowActivatedEventArgs e)
    {
        // If the content is not there yet, the handler stays subscribed and tries again on the
        // next activation; otherwise it unsubscribes so the setup runs once.
        if (_window?.Content is not { } content) return;
        _window.Activated -= OnFirstActivated;
        ApplyFrame();
        // The last argument (true) registers for events that are already handled, so keys arrive
        // even after a control has consumed them; that is why Enter then checks e.Handled itself.
        content.AddHandler(Microsoft.UI.Xaml.UIElement.KeyDownEvent,
            new Microsoft.UI.Xaml.Input.KeyEventHandler(OnKeyDown), true);
    }

    async void OnKeyDown(object? sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        var page = CurrentPage();
        if (e.Key == Windows.System.VirtualKey.Escape)
        {
            e.Handled = true;
            Dismiss();
            return;
        }
        // Enter acts only on the result page and only when focus is not in a TextBox, so Enter
        // while typing is left to the text box.
        if (e.Key == Windows.System.VirtualKey.Enter && page is Pages.ResultPage result
            && !e.Handled && Microsoft.UI.Xaml.Input.FocusManager.GetFocusedElement(((Microsoft.UI.Xaml.UIElement)sender!).XamlRoot)
                is not Microsoft.UI.Xaml.Controls.TextBox)
        {
            if (await result.TryEnterAsync()) e.Handled = true;
            return;
        }
        // VirtualKey.Number1 is 49, so subtracting 48 maps keys 1–9 to 1–9; for example Number3
        // (51) gives 3. Any other key falls outside the range.
        int digit = (int)e.Key - ('1' - 1);
        if (digit >= 1 && digit <= 9 && page is Pages.ActionsPage actions)
            if (await actions.TryShortcutAsync(digit)) e.Handled = true;
    }

    static Page? CurrentPage()
        => (Application.Current?.Windows.FirstOrDefault()?.Page as NavigationPage)?.CurrentPage;

    /// <summary>
    /// Handles only the hotkey and the tray callback; every other message goes to the default
    /// subclass procedure.
    /// </summary>
    nint WndProc(nint hWnd, uint msg, nint wParam, nint lParam, nuint id, nint data)
    {
        if (msg == Native.WM_HOTKEY && wParam == HotkeyId)
        {
            OnHotkey();
            return nint.Zero;
        }
        if (msg == 0x8001) // WM_APP + 1, the tray icon's callback message
        {
            // The low word of lParam carries the mouse message for the tray icon.
            int ev = (int)(lParam.ToInt64() & 0xFFFF);
            if (ev == Native.WM_LBUTTONUP)
                MainThread.BeginInvokeOnMainThread(() => { App.Session.Clear(); _target = nint.Zero; ShowPopup(centre: false); App.ShowStart(); });
            else if (ev == Native.WM_RBUTTONUP)
                ShowTrayMenu();
            return nint.Zero;
        }
        return Native.DefSubclassProc(hWnd, msg, wParam, lParam);
    }

    void OnHotkey()
    {
        // The shortcut is global, and it fires even when our window is the one in front;
        // then it dismisses. Otherwise the "selection" would be the app's own chrome
        // and the replace would paste over itself.
        var hwnd = Native.GetForegroundWindow();
        // Pressing the shortcut while the visible popup is in front toggles it off instead of
        // capturing.
        if (hwnd == _hwnd && (_appWindow?.IsVisible ?? false))
        {
            Dismiss();
            return;
        }
        // _target must be set before ShowPopup, since CaretOrCursor reads it to place the popup
        // near the caret.
        _target = hwnd;
        var source = SourceName(hwnd);

        Task.Run(() =>
        {
            string? text = CaptureSelection();

            MainThread.BeginInvokeOnMainThread(() =>
            {
                App.Session.Set(text, source, true);
                ShowPopup(centre: false);
                App.ShowStart();
            });
        });
    }

    /// Ctrl+C into the target and read the clipboard back. Whatever was there is put back.
    static string? CaptureSelection()
    {
        // The hotkey holds modifier keys, so press Ctrl+C into the target only once the
        // user has let them go – otherwise the target sees another combination and most
        // apps copy nothing.
        Native.WaitForKeysUp(1500);

        // The sequence number is read before Ctrl+C, so any later change shows that the copy
        // happened.
        var previous = Native.ReadClipboardText();
        uint before = Native.GetClipboardSequenceNumber();

        Native.SendCtrl(0x43); // C

        string? text = null;
        // Polls every 20 ms for up to 600 ms; after a change it waits another 30 ms before
        // reading. If nothing changes, text stays null and the clipboard is left as it was.
        long deadline = Environment.TickCount64 + 600;
        while (Environment.TickCount64 < deadline)
        {
            Thread.Sleep(20);
            if (Native.GetClipboardSequenceNumber() != before)
            {
                Thread.Sleep(30);
                text = Native.ReadClipboardText();
                break;
            }
        }

        // Put back what was there, so what the user had copied is still there afterwards.
        if (text is not null && previous is not null) Native.WriteClipboardText(previous);
        return text;
    }

    /// <summary>
    /// Prefers the executable's file description and falls back to the process name; any failure,
    /// such as access to another process being refused, gives an empty string.
    /// </summary>
    static string SourceName(nint hwnd)
    {
        try
        {
            Native.GetWindowThreadProcessId(hwnd, out uint pid);
            using var proc = Process.GetProcessById((int)pid);
            var d = proc.MainModule?.FileVersionInfo.FileDescription;
            return string.IsNullOrWhiteSpace(d) ? proc.ProcessName : d!;
        }
        catch { return ""; }
    }

    void ShowPopup(bool centre)
    {
        if (_appWindow is null) return;

        // Stored sizes are in 96-DPI units. At 144 DPI the scale is 1.5, so the default 660
        // becomes 990 pixels; the clamps keep the stored size between 480×460 and 2000×1600 before
        // scaling.
        double scale = Native.GetDpiForWindow(_hwnd) / 96.0;
        int w = (int)(Math.Clamp(Preferences.Get("popupWidth", 660.0), 480.0, 2000.0) * scale);
        int h = (int)(Math.Clamp(Preferences.Get("popupHeight", 620.0), 460.0, 1600.0) * scale);

        var anchor = CaretOrCursor();
        // The flag 2 picks the nearest monitor, so an anchor between screens still gets a work
        // area; rcWork excludes the taskbar.
        var monitor = Native.MonitorFromPoint(anchor, 2);
        var mi = new Native.MONITORINFO { cbSize = Marshal.SizeOf<Native.MONITORINFO>() };
        Native.GetMonitorInfoW(monitor, ref mi);
        var work = mi.rcWork;

        int x, y;
        if (centre)
        {
            x = work.Left + (work.Right - work.Left - w) / 2;
            y = work.Top + (work.Bottom - work.Top - h) / 2;
        }
        else
        {
            // The popup goes a third of its width left of the anchor and 24 scaled pixels below
            // it, or above it if it would pass the bottom of the work area.
            x = anchor.X - w / 3;
            y = anchor.Y + (int)(24 * scale);
            if (y + h > work.Bottom) y = anchor.Y - h - (int)(12 * scale);
        }
        // Math.Max keeps the range valid when the popup is wider than the work area, pinning it to
        // the left edge. Example: work area 0–1920, w 990, anchor X 1800 gives x 1470, clamped to
        // 930.
        x = Math.Clamp(x, work.Left, Math.Max(work.Left, work.Right - w));
        y = Math.Clamp(y, work.Top, Math.Max(work.Top, work.Bottom - h));

        _appWindow.MoveAndResize(new RectInt32(x, y, w, h));
        _appWindow.Show();
        Native.SetForegroundWindow(_hwnd);
        _window?.Activate();
    }

    Native.POINT CaretOrCursor()
    {
        if (_target != nint.Zero)
        {
            // Uses the caret of the target's GUI thread, taking its bottom-left corner in screen
            // coordinates; if there is no caret, or the conversion fails, the mouse cursor is
            // used.
            uint tid = Native.GetWindowThreadProcessId(_target, out _);
            var gui = new Native.GUITHREADINFO { cbSize = Marshal.SizeOf<Native.GUITHREADINFO>() };
            if (Native.GetGUIThreadInfo(tid, ref gui) && gui.hwndCaret != nint.Zero)
            {
                var pt = new Native.POINT { X = gui.rcCaret.Left, Y = gui.rcCaret.Bottom };
                if (Native.ClientToScreen(gui.hwndCaret, ref pt)) return pt;
            }
        }
        Native.GetCursorPos(out var cur);
        return cur;
    }

    public async Task ReplaceAsync(string text) => await PasteIntoTargetAsync(text);
    public async Task InsertAsync(string text) => await PasteIntoTargetAsync(text);

    /// <summary>
    /// _target is copied first because it can change while the paste awaits.
    /// </summary>
    async Task PasteIntoTargetAsync(string text)
    {
        var target = _target;
        SaveSize();
        _appWindow?.Hide();

        // Without a live target the text is only put on the clipboard, and the session is not
        // cleared.
        if (target == nint.Zero || !Native.IsWindow(target))
        {
            Native.WriteClipboardText(text);
            return;
        }

        await Task.Run(() =>
        {
            // Saves the clipboard text, brings the target forward, pastes, waits 600 ms for the
            // target to read the clipboard, then puts the saved text back.
            var previous = Native.ReadClipboardText();
            Native.SetForegroundWindow(target);
            // The shortcut is made of modifier keys, and until the user lets go of them
            // Ctrl+V into the target is a different combination, which most apps treat as
            // an entirely different command.
            Native.WaitForKeysUp(1500);
            Thread.Sleep(80);
            Native.WriteClipboardText(text);
            Native.SendCtrl(0x56); // V
            Thread.Sleep(600);
            if (previous is not null) Native.WriteClipboardText(previous);
        });

        App.Session.Clear();
    }

    public void Dismiss()
    {
        SaveSize();
        _appWindow?.Hide();
    }

    /// <summary>
    /// Saves only while visible, dividing by the same DPI scale ShowPopup multiplies by, so sizes
    /// survive moving between monitors; callers save before hiding.
    /// </summary>
    void SaveSize()
    {
        if (_appWindow is null || !_appWindow.IsVisible) return;
        double scale = Native.GetDpiForWindow(_hwnd) / 96.0;
        Preferences.Set("popupWidth", _appWindow.Size.Width / scale);
        Preferences.Set("popupHeight", _appWindow.Size.Height / scale);
    }

    // --- Start with Windows -----------------------------------------------------

    public bool StartWithWindows
    {
        get
        {
            using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RunKey);
            // Counts as enabled only when the value exists and is a string.
            return key?.GetValue("ClipAssist") is string;
        }
        set
        {
            using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RunKey);
            if (value)
                key.SetValue("ClipAssist", $"\"{Environment.ProcessPath}\" --background");
            else
                key.DeleteValue("ClipAssist", throwOnMissingValue: false);
        }
    }

    // --- Tray icon --------------------------------------------------------------

    Native.NOTIFYICONDATAW _tray;

    public void Quit()
    {
        // Must be set before the application quits so the Closing handler stops turning the close
        // into a hide.
        _quitting = true;
        RemoveTrayIcon();
        if (_hwnd != nint.Zero) Native.UnregisterHotKey(_hwnd, HotkeyId);
        Application.Current?.Quit();
    }

    void AddTrayIcon()
    {
        // ExtractIconW with index 0 hands back the executable's own first icon; if there
        // is none, the stock application icon is used.
        var icon = Environment.ProcessPath is { } p ? Native.ExtractIconW(nint.Zero, p, 0) : nint.Zero;
        // Both zero and one are treated as no icon before falling back.
        if (icon == nint.Zero || icon == (nint)1) icon = Native.LoadIconW(nint.Zero, 32512); // IDI_APPLICATION

        _tray = new Native.NOTIFYICONDATAW
        {
            cbSize = (uint)Marshal.SizeOf<Native.NOTIFYICONDATAW>(),
            hWnd = _hwnd,
            uID = 1,
            uFlags = Native.NIF_MESSAGE | Native.NIF_ICON | Native.NIF_TIP,
            uCallbackMessage = 0x8001, // WM_APP + 1
            hIcon = icon,
            szTip = "ClipAssist",
            szInfo = "",
            szInfoTitle = "",
        };
        Native.Shell_NotifyIconW(Native.NIM_ADD, ref _tray);
    }

    void UpdateTrayTip()
    {
        // A zero cbSize means AddTrayIcon has not run yet.
        if (_tray.cbSize == 0) return;
        _tray.szTip = "ClipAssist · " + _activeShortcut;
        Native.Shell_NotifyIconW(Native.NIM_MODIFY, ref _tray);
    }

    void RemoveTrayIcon() => Native.Shell_NotifyIconW(Native.NIM_DELETE, ref _tray);

    void ShowTrayMenu()
    {
        const int IdAsk = 1, IdSettings = 2, IdQuit = 3, IdButton = 4;

        var menu = Native.CreatePopupMenu();
        Native.AppendMenuW(menu, Native.MF_STRING, (nuint)IdAsk, "Ask a question");
        Native.AppendMenuW(menu, Native.MF_STRING, (nuint)IdSettings, "Settings");
        Native.AppendMenuW(menu, Native.MF_STRING, (nuint)IdButton, FloatingButton ? "Hide floating button" : "Show floating button");
        Native.AppendMenuW(menu, Native.MF_SEPARATOR, (nuint)0, null);
        Native.AppendMenuW(menu, Native.MF_STRING, (nuint)IdQuit, "Quit");

        Native.GetCursorPos(out var pt);
        // Without this the menu does not close when the user clicks somewhere else — the
        // documented quirk of tray menus.
        Native.SetForegroundWindow(_hwnd);
        // TPM_RETURNCMD makes the call return the chosen id, or zero when the menu is dismissed,
        // which matches no case below.
        int choice = Native.TrackPopupMenu(menu, Native.TPM_RETURNCMD | Native.TPM_RIGHTBUTTON, pt.X, pt.Y, 0, _hwnd, nint.Zero);
        // Posts an empty message (0) to the window after the menu closes, the usual companion to
        // the foreground call above.
        Native.PostMessageW(_hwnd, 0, nint.Zero, nint.Zero);
        Native.DestroyMenu(menu);

        // Runs the choice on the main thread after the native menu has been destroyed.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            switch (choice)
            {
                case IdQuit: Quit(); break;
                case IdButton: FloatingButton = !FloatingButton; break;
                case IdAsk:
                    App.Session.Clear();
                    _target = nint.Zero;
                    ShowPopup(centre: true);
                    App.ShowStart();
                    break;
                // Settings keeps the current session and target, and pushes the page only if it is
                // not already showing.
                case IdSettings:
                    ShowPopup(centre: true);
                    if (Application.Current?.Windows.FirstOrDefault()?.Page is NavigationPage nav
                        && nav.CurrentPage is not Pages.SettingsPage)
                    {
                        await nav.PushAsync(new Pages.SettingsPage());
                    }
                    break;
            }
        });
    }

    // --- Second launch → show the runnable ask page ------------------------------

    public const string ShowEventName = @"Local\ClipAssist.Show";

    /// A second launch signals the running instance through a named event, and the
    /// running instance then pops up its popup.
    static void ListenForSecondLaunch()
    {
        // Auto-reset, so each signal wakes the loop once. The name is public so another launch can
        // open the same event.
        var signal = new EventWaitHandle(false, EventResetMode.AutoReset, ShowEventName);
        // A background thread, so it does not keep the process alive; the loop and the handle last
        // for the process lifetime.
        var thread = new Thread(() =>
        {
            while (signal.WaitOne())
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    App.Session.Clear();
                    Instance._target = nint.Zero;
                    Instance.ShowPopup(centre: true);
                    App.ShowStart();
                });
        })
        { IsBackground = true, Name = "ClipAssist second-launch listener" };
        thread.Start();
    }
}
