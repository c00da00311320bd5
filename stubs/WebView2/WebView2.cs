// Platzhalter (stand-in) fuer das WebView2-Steuerelement: das echte braucht Edge unter Windows.
// Er rendert nichts, sondern zeigt in einem Protokoll, was die App mit ihm tut (auch auf der
// Standardausgabe); eine Zeile Eingabe darunter schickt den Text mit Enter als WebMessage an die
// App, wie es postMessage des Portals taete. Nur was MainForm aufruft ist hier deklariert.
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        readonly TextBox _log = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, AutoSize = false };
        readonly TextBox _input = new TextBox { Dock = DockStyle.Bottom };

        public WebView2()
        {
            Controls.Add(_log);
            Controls.Add(_input);
            _input.KeyDown += (_, e) =>
            {
                if (e.KeyCode != Keys.Enter || CoreWebView2 == null) return;
                e.SuppressKeyPress = true;
                var text = _input.Text;
                _input.Clear();
                Log("Nachricht: " + text);
                CoreWebView2.Receive(text);
            };
        }

        public CoreWebView2CreationProperties? CreationProperties { get; set; }
        public CoreWebView2? CoreWebView2 { get; private set; }

        public Task EnsureCoreWebView2Async()
        {
            // Creates the core at once and completes synchronously. The real control starts an
            // Edge browser process and fails when the runtime is missing.
            CoreWebView2 ??= new CoreWebView2(Log);
            Log("Profil: " + CreationProperties?.ProfileName + " in " + CreationProperties?.UserDataFolder);
            return Task.CompletedTask;
        }

        void Log(string line)
        {
            Console.WriteLine(line);
            if (InvokeRequired) BeginInvoke(new Action(() => _log.AppendText(line + Environment.NewLine)));
            else _log.AppendText(line + Environment.NewLine);
        }
    }
}

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2CreationProperties
    {
        public string? ProfileName { get; set; }
        public string? UserDataFolder { get; set; }
    }

    [Flags]
    public enum CoreWebView2BrowsingDataKinds
    {
        Cookies = 1,
        PasswordAutosave = 2,
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        internal CoreWebView2WebMessageReceivedEventArgs(string json) => WebMessageAsJson = json;
        public string WebMessageAsJson { get; }
    }

    public class CoreWebView2Settings
    {
        public bool IsPasswordAutosaveEnabled { get; set; }
        public bool IsGeneralAutofillEnabled { get; set; }
    }

    public class CoreWebView2Profile
    {
        readonly Action<string> _log;
        internal CoreWebView2Profile(Action<string> log) => _log = log;

        public Task ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds dataKinds)
        {
            _log("Browserdaten geloescht: " + dataKinds);
            return Task.CompletedTask;
        }
    }

    public class CoreWebView2
    {
        readonly Action<string> _log;

        internal CoreWebView2(Action<string> log)
        {
            _log = log;
            Profile = new CoreWebView2Profile(log);
        }

        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs>? WebMessageReceived;
        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public CoreWebView2Profile Profile { get; }

        /// <summary>
        /// Navigate and PostWebMessageAsJson only log here; the real methods load the page and
        /// deliver the message to its script.
        /// </summary>
        public void Navigate(string uri) => _log("Navigiert: " + uri);
        public void PostWebMessageAsJson(string webMessageAsJson) => _log("Antwort: " + webMessageAsJson);

        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
        {
            _log("Startskript: " + javaScript.Length + " Zeichen");
            // Returns the same id every time and runs no script, unlike the real method.
            return Task.FromResult("script-1");
        }

        internal void Receive(string json) => WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(json));
    }
}
