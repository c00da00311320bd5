/*
 * Hosts a POS web app in a maximized WebView2 window for one till profile and bridges page
 * messages to native hardware handling. The constructor builds the window and defers browser setup
 * to the Load event. InitAsync then wires the message handler, injects a bootstrap script,
 * navigates, and starts a background update check. Page messages are either handled here (settings
 * dialog, credential clearing) or forwarded to NativeHost, whose JSON reply is posted back to the
 * page. The top bars (profile stripe, update banner) and the browser share the form's client area
 * through AddTopBar.
 */
using LanlaRo.Hardware;
using LanlaRo.Hardware.Zvt;
using LanlaRo.Profiles;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System.Drawing;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace LanlaRo;

public sealed class MainForm : Form
{
    private readonly ProfileStore _store;
    private readonly NativeHost _host;
    private KasseProfile _profile;
    private readonly WebView2 _web = new WebView2 { Dock = DockStyle.Fill };
    /// <summary>
    /// Re-entrancy guard so the settings dialog opens at most once, whether triggered by the form
    /// shortcut or a page message.
    /// </summary>
    private bool _settingsOpen;
    private Velopack.UpdateInfo _pendingUpdate;
    /// <summary>
    /// Set once the update banner is clicked; from then on PendingUpdate reports null.
    /// </summary>
    private bool _updating;

    /// <summary>
    /// Runs before each page's own scripts: exposes the app version to the page and posts an
    /// openSettings message on Ctrl+Shift+S, so the shortcut can reach OpenSettings while the page
    /// has keyboard focus.
    /// </summary>
    static string BootstrapScript(string version) => $$"""
        window.__lanlaRo = { version: {{JsonSerializer.Serialize(version)}}, canClearCredentials: true };
        document.addEventListener('keydown', function (e) {
            if (e.ctrlKey && e.shiftKey && e.code === 'KeyS') {
                e.preventDefault();
                window.chrome.webview.postMessage({ __dorsalor: 'openSettings' });
            }
        }, true);
        """;

    public MainForm(KasseProfile profile, ProfileStore store, NativeHost host)
    {
        _profile = profile;
        _store = store;
        _host = host;

        // The profile name appears in the title and in a coloured stripe only when the store holds
        // more than one profile.
        var multi = store.Load().Profiles.Count > 1;
        Text = multi ? $"{AppIdentity.Current.WindowTitle} — {profile.Name}  v{Updater.CurrentVersion()}" : $"{AppIdentity.Current.WindowTitle}  v{Updater.CurrentVersion()}";
        Icon = LoadAppIcon();
        WindowState = FormWindowState.Maximized;

        // Each profile gets its own WebView2 profile inside one shared user data folder, keeping
        // cookies and saved passwords apart per profile; this must be set before the browser core
        // is created in InitAsync.
        _web.CreationProperties = new CoreWebView2CreationProperties
        {
            ProfileName = profile.WebViewProfile,
            UserDataFolder = AppPaths.WebViewData
        };
        Controls.Add(_web);

        if (multi) AddProfileStripe(profile);

        Load += async (_, _) => await InitAsync();

        KeyPreview = true;
        KeyDown += (_, e) =>
        {
            if (e is { Control: true, Shift: true, KeyCode: Keys.S })
                OpenSettings();
        };
    }

    public string ProfileId => _profile.Id;
    public Velopack.UpdateInfo PendingUpdate => _updating ? null : _pendingUpdate;
    string StartUrl => AppIdentity.Current.StartUrl(_profile.ServerUrl);

    /// <summary>
    /// WinForms docks controls from the back of the z-order forward, so bringing the bar forward
    /// and then the browser to the very front makes the Fill-docked browser take whatever space the
    /// top bars leave.
    /// </summary>
    void AddTopBar(Control bar)
    {
        bar.Dock = DockStyle.Top;
        Controls.Add(bar);
        bar.BringToFront();
        _web.BringToFront();
    }

    void AddProfileStripe(KasseProfile profile) => AddTopBar(new Label
    {
        Height = 22,
        BackColor = SafeColor(profile.Color),
        ForeColor = Color.White,
        Text = "  " + profile.Name,
        TextAlign = ContentAlignment.MiddleLeft,
        Font = new Font(Font.FontFamily, 9f, FontStyle.Bold)
    });

    /// <summary>
    /// Any value ColorTranslator cannot parse falls back to the fixed accent colour instead of
    /// failing.
    /// </summary>
    static Color SafeColor(string hex)
    {
        try { return ColorTranslator.FromHtml(hex); }
        catch { return ColorTranslator.FromHtml("#6D5BFF"); }
    }

    static Icon LoadAppIcon()
    {
        var asm = typeof(MainForm).Assembly;
        // Matches the embedded resource by file-name suffix, ignoring case; returns null (default
        // icon) when none matches.
        var name = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(AppIdentity.Current.IconFileName, StringComparison.OrdinalIgnoreCase));
        if (name == null) return null;
        using var stream = asm.GetManifestResourceStream(name);
        return stream == null ? null : new Icon(stream);
    }

    async Task InitAsync()
    {
        await _web.EnsureCoreWebView2Async();
        // The handler and bootstrap script are registered before the first Navigate so the first
        // document already gets them.
        _web.CoreWebView2.WebMessageReceived += OnWebMessage;
        _web.CoreWebView2.Settings.IsPasswordAutosaveEnabled = true;
        _web.CoreWebView2.Settings.IsGeneralAutofillEnabled = true;
        await _web.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(BootstrapScript(Updater.CurrentVersion()));
        _web.CoreWebView2.Navigate(StartUrl);
        // Fire-and-forget: the update check must not delay the page load.
        _ = CheckForUpdateAsync();
    }

    /// <summary>
    /// Does nothing before the browser core exists, i.e. before InitAsync has finished its first
    /// step.
    /// </summary>
    public Task ClearCredentialsAsync() =>
        _web.CoreWebView2 == null
            ? Task.CompletedTask
            : _web.CoreWebView2.Profile.ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds.PasswordAutosave);

    public async Task SignOutAsync()
    {
        if (_web.CoreWebView2 == null) return;
        // Reloads the profile from the store so a changed server URL is used when navigating back
        // to the start page.
        _profile = _store.Resolve(_profile.Id);
        await _web.CoreWebView2.Profile.ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds.Cookies);
        _web.CoreWebView2.Navigate(StartUrl);
    }

    async Task CheckForUpdateAsync()
    {
        var info = await Updater.CheckAndDownloadAsync();
        // The form may have closed while the download ran, so no banner is added then.
        if (info == null || IsDisposed) return;
        _pendingUpdate = info;
        ShowUpdateBanner(info);
    }

    void ShowUpdateBanner(Velopack.UpdateInfo info)
    {
        var banner = new Button
        {
            Text = "Update verfügbar — Jetzt aktualisieren",
            Height = 44,
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(0x6D, 0x5B, 0xFF),
            ForeColor = Color.White,
            Font = new Font(Font.FontFamily, 11f, FontStyle.Bold),
            Cursor = Cursors.Hand,
            TabStop = false
        };
        banner.FlatAppearance.BorderSize = 0;
        banner.Click += (_, _) =>
        {
            _updating = true;
            banner.Enabled = false;
            banner.Text = "Wird aktualisiert…";
            // Forces a repaint so the changed text shows before ApplyAndRestart runs on the UI
            // thread.
            banner.Refresh();
            Updater.ApplyAndRestart(info);
        };
        AddTopBar(banner);
    }

    void OpenSettings()
    {
        if (_settingsOpen) return;
        _settingsOpen = true;
        try
        {
            var old = _profile.ServerUrl;
            new SettingsForm(_store, _profile, this).ShowDialog(this);
            // The dialog may have saved changes, so the profile is re-read; the page reloads only
            // when the server URL changed and the browser is ready.
            _profile = _store.Resolve(_profile.Id);
            if (KasseProfile.ServerUrlChanged(old, _profile.ServerUrl) && _web.CoreWebView2 != null)
                _web.CoreWebView2.Navigate(StartUrl);
        }
        finally { _settingsOpen = false; }
    }

    /// <summary>
    /// async void event handler; after each await the form may already be disposed, hence the
    /// IsDisposed checks before touching the browser.
    /// </summary>
    async void OnWebMessage(object sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        var json = e.WebMessageAsJson;
        switch (WebMessageRouter.Parse(json))
        {
            case InternalCommand.OpenSettings:
                OpenSettings();
                break;
            case InternalCommand.ClearCredentials:
                // Failures while clearing are ignored; the start page is reloaded either way.
                try { await ClearCredentialsAsync(); } catch { }
                if (!IsDisposed) _web.CoreWebView2.Navigate(StartUrl);
                break;
            default:
                // Any other message goes to NativeHost, and its JSON reply goes back to the page.
                var response = await _host.HandleAsync(json);
                if (!IsDisposed) _web.CoreWebView2.PostWebMessageAsJson(response);
                break;
        }
    }
}
