using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;
using ClipAssist.Core;

namespace ClipAssist {
	/// <summary>
	/// The text currently being worked on. Version only increases on Set, so a page can tell a new
	/// text arrived; Edit changes Text alone and leaves Source, CanReplace and Version as they are.
	/// </summary>
	public sealed class Session {
		public string Text { get; private set; } = "";
		public string Source { get; private set; } = "";
		// Whether returning a result can replace the chosen source.
		public bool CanReplace { get; private set; }
		public bool HasText { get { return !string.IsNullOrWhiteSpace(Text); } }
		public int Version { get; private set; }

		public void Edit(string text) {
			Text = text ?? "";
		}

		public void Set(string text, string source, bool canReplace) {
			Text = text ?? "";
			Source = source;
			// Blank text can never be replaced, whatever the caller asks.
			CanReplace = canReplace && HasText;
			Version++;
		}

		public void Clear() {
			Set("", "", false);
		}
	}

	// Platform-specific services: replacing and inserting text, and window / shortcut control.
	public interface IHostIntegration {
		string Platform { get; }
		bool IsDesktop { get; }
		Task ReplaceAsync(string text);
		bool CanInsert { get; }
		Task InsertAsync(string text);
		// Dismiss the window (no-op on mobile).
		void Dismiss();
		bool SupportsStartWithWindows { get; }
		bool StartWithWindows { get; set; }
		bool SupportsFloatingButton { get; }
		bool FloatingButton { get; set; }
		string ShortcutText { get; }
		IReadOnlyList<string> ShortcutOptions { get; }
		string SetShortcut(string preferred);
		void Quit();
		/// <summary>
		/// Default no-op, so hosts without theme handling need not implement it.
		/// </summary>
		void ThemeChanged() { }
	}

	public sealed class BasicHost : IHostIntegration {
		public string Platform => DeviceInfo.Platform == DevicePlatform.iOS ? "ios" : "other";
		public bool IsDesktop => false;
		/// <summary>
		/// Without platform hooks, both replace and insert just put the text on the clipboard.
		/// </summary>
		public Task ReplaceAsync(string text) { return Clipboard.SetTextAsync(text); }
		public bool CanInsert => false;
		public Task InsertAsync(string text) { return Clipboard.SetTextAsync(text); }
		public void Dismiss() { }
		public bool SupportsStartWithWindows => false;
		public bool StartWithWindows { get; set; }
		public bool SupportsFloatingButton => false;
		public bool FloatingButton { get; set; }
		public string ShortcutText => "";
		public IReadOnlyList<string> ShortcutOptions => Array.Empty<string>();
		public string SetShortcut(string preferred) { return ""; }
		public void Quit() { }
	}

	// Preferences-backed settings: provider connection details, per-action prompts, run
	// history, and a stable install id.
	public sealed class AppSettings {
		// Secret, credential manager. The rest in Preferences.
		internal const string KeyName = "litellm-api-key";
		const int MaxHistory = 30;
		const int MaxHistoryChars = 4000;
		/// <summary>
		/// Setters trim, so a null value throws.
		/// </summary>
		public string ServerUrl { get { return Preferences.Get("server", "https://203.0.113.14/v1"); } set { Preferences.Set("server", value.Trim()); } }
		public string Model { get { return Preferences.Get("model", ConnectionSettings.DefaultModel); } set { Preferences.Set("model", value.Trim()); } }
		public string CertPath { get { return Preferences.Get("cert", ""); } set { Preferences.Set("cert", value.Trim()); } }
		public bool ReviewBeforeReplace { get { return Preferences.Get("review", true); } set { Preferences.Set("review", value); } }

		// A stored prompt override for an action, or null when there is none.
		public string GetPrompt(string id) {
			string stored = Preferences.Get("prompt:" + id, "");
			return stored.Length > 0 ? stored : null;
		}
		public void SetPrompt(string id, string prompt, string builtIn) {
			string value = prompt?.Trim() ?? "";
			// Nothing is stored when the prompt is empty or equals the built-in one after
			// trimming, so GetPrompt returns null and the default applies. builtIn must not be
			// null.
			if (value.Length == 0 || value == builtIn.Trim()) {
				Preferences.Remove("prompt:" + id);
			} else {
				Preferences.Set("prompt:" + id, value);
			}
		}

		// Actions used by the UI: the defaults in ClipAssist.Core with any stored override
		// applied.
		public IReadOnlyList<TextAction> Actions {
			get { return TextActions.Build(GetPrompt); }
		}

		// The Ask action's system prompt (kept stored like the others, not in ClipAssist.Core).
		public string AskInstruction {
			get { return GetPrompt("ask") ?? "You are a helpful assistant. Answer clearly and briefly. Use plain text unless a list or table helps."; }
		}

		// The effective prompt for an action id, defaults included (used by the editor).
		public string PromptText(string id) {
			return GetPrompt(id) ?? TextActions.Defaults.FirstOrDefault(d => d.Id == id)?.Prompt ?? "";
		}

		// The connection preset to use. Unset means "guess from the server address", so
		// Settings written before presets existed keep working with no migration.
		public AiProvider Provider {
			get { return Preferences.ContainsKey("provider") ? AiProviders.Get(Preferences.Get("provider", "")) : AiProviders.FromUrl(ServerUrl); }
			set { Preferences.Set("provider", value.Id); }
		}

		// Completed runs, newest first, for the History screen.
		public bool KeepHistory {
			get { return Preferences.Get("keepHistory", true); }
			// Turning history off also erases what was stored.
			set { Preferences.Set("keepHistory", value); if (!value) { ClearHistory(); } }
		}

		public IReadOnlyList<string> History {
			get {
				string json = Preferences.Get("history", "");
				if (json.Length == 0) {
					return Array.Empty<string>();
				}
				try {
					using JsonDocument document = JsonDocument.Parse(json);
					// Empty entries are dropped, and unreadable JSON reads as no history.
					return document.RootElement.EnumerateArray().Select(e => e.GetString() ?? "").Where(s => s.Length > 0).ToList();
				} catch (JsonException) {
					return Array.Empty<string>();
				}
			}
		}

		public void AddHistory(string text) {
			if (!(KeepHistory && !string.IsNullOrWhiteSpace(text))) {
				return;
			}
			string entry = text.Trim();
			// Entries are capped at 4000 characters, e.g. a 5000-character text keeps its first
			// 4000. Truncation comes first so duplicates are matched on the stored form.
			if (entry.Length > MaxHistoryChars) {
				entry = entry.Substring(0, MaxHistoryChars);
			}
			// An existing equal entry moves to the front instead of repeating, and only the 30
			// newest are kept.
			SaveHistory(History.Where(h => h != entry).Prepend(entry).Take(MaxHistory));
		}

		public void RemoveHistory(string text) {
			// Removes exact matches only.
			SaveHistory(History.Where(h => h != text));
		}

		public void ClearHistory() {
			Preferences.Remove("history");
		}

		static void SaveHistory(IEnumerable<string> items) {
			using (MemoryStream stream = new MemoryStream())
			using (Utf8JsonWriter writer = new Utf8JsonWriter(stream)) {
				writer.WriteStartArray();
				foreach (string item in items) {
					writer.WriteStringValue(item);
				}
				writer.WriteEndArray();
				// The writer buffers, so it must flush before the stream is read.
				writer.Flush();
				Preferences.Set("history", Encoding.UTF8.GetString(stream.ToArray()));
			}
		}

		// Stable random id per install.
		public string InstallId {
			get {
				string id = Preferences.Get("install-id", "");
				if (id.Length == 0) {
					// 6 random bytes give 12 lowercase hex characters. It is generated on first
					// read and reused afterwards.
					id = Convert.ToHexString(RandomNumberGenerator.GetBytes(6)).ToLowerInvariant();
					Preferences.Set("install-id", id);
				}
				return id;
			}
		}
		// The API key from the credential store.
		public async Task<string> GetApiKeyAsync() {
			return await Task.FromResult(WinHost.CredentialStore.Read() ?? "");
		}
		public async Task SetApiKeyAsync(string key) {
			// A blank key deletes the stored credential. A null key throws.
			key = key.Trim();
			if (key.Length == 0) {
				WinHost.CredentialStore.Delete();
			} else {
				WinHost.CredentialStore.Write(key);
			}
			await Task.CompletedTask;
		}

		// Everything the AI client needs for one request.
		public async Task<ConnectionSettings> ConnectionAsync() {
			string url = ServerUrl;
			// The key is read for each request, so a changed key applies without a restart.
			string key = await GetApiKeyAsync();
			return new ConnectionSettings(url, key, Model, Provider.NeedsKey, Provider.IsGateway);
		}
	}
}
