/*
 * Builds a modal settings dialog for one profile from a single top-down panel that sizes itself
 * and the form. Only Save writes anything: the trimmed server address goes into profiles.json and
 * the autostart value goes into the Run key. The sign-out, password and update buttons act at once
 * through MainForm or Updater.
 */
using LanlaRo.Profiles;
using LanlaRo.Setup;

namespace LanlaRo;

/// <summary>
/// Einstellungen eines Profils: Serveradresse, Autostart, Abmelden, Passwoerter, anstehendes Update.
/// </summary>
public sealed class SettingsForm : Form
{
    private readonly FlowLayoutPanel _panel = new()
    {
        FlowDirection = FlowDirection.TopDown,
        AutoSize = true,
        AutoSizeMode = AutoSizeMode.GrowAndShrink,
        Padding = new Padding(12),
    };

    public SettingsForm(ProfileStore store, KasseProfile profile, MainForm main)
    {
        Text = "Einstellungen — " + profile.Name;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        Controls.Add(_panel);

        // Like the instance mutex: the main profile has the bare name, every other one adds its id.
        IAutostartStore autostart = new RegistryAutostartStore();
        // The profile "kasse2", for example, gives the value name AutostartValueName + ".kasse2".
        var valueName = AppIdentity.Current.AutostartValueName
            + (profile.Id == ProfileDefaults.MainProfileId ? "" : "." + profile.Id);

        _panel.Controls.Add(new Label { Text = "Serveradresse", AutoSize = true });
        var server = new TextBox { Text = profile.ServerUrl, Width = 360 };
        _panel.Controls.Add(server);
        // The box starts ticked when a value of that name already exists, whatever command it
        // holds.
        var startWithWindows = new CheckBox { Text = "Mit Windows starten", AutoSize = true, Checked = autostart.Get(valueName) != null };
        _panel.Controls.Add(startWithWindows);

        AddButton("Abmelden", async _ =>
        {
            await main.SignOutAsync();
            Close();
        });
        AddButton("Gespeicherte Passwörter löschen", async button =>
        {
            await main.ClearCredentialsAsync();
            button.Text = "Passwörter gelöscht";
            button.Enabled = false;
        });
        // Shown only when MainForm already holds an update. Updater.ApplyAndRestart does nothing
        // when Velopack does not manage this install.
        if (main.PendingUpdate is { } update)
            AddButton("Update installieren", _ =>
            {
                Updater.ApplyAndRestart(update);
                return Task.CompletedTask;
            });
        AcceptButton = AddButton("Speichern", _ =>
        {
            // Only a copy with the new address is saved; store.Save replaces the entry with the
            // same Id. The autostart command passes the profile id as the first argument, which
            // Program.Main hands to ProfileStore.Resolve.
            store.Save(profile with { ServerUrl = server.Text.Trim() });
            if (startWithWindows.Checked)
                autostart.Set(valueName, $"\"{Application.ExecutablePath}\" {profile.Id}");
            else
                autostart.Remove(valueName);
            // Setting DialogResult closes a form shown with ShowDialog, and the caller then reads
            // OK or Cancel.
            DialogResult = DialogResult.OK;
            return Task.CompletedTask;
        });
        CancelButton = AddButton("Abbrechen", _ =>
        {
            DialogResult = DialogResult.Cancel;
            return Task.CompletedTask;
        });
    }

    private Button AddButton(string text, Func<Button, Task> onClick)
    {
        var button = new Button { Text = text, AutoSize = true, Width = 360 };
        // Each handler receives its own button so it can change it, as the password button does.
        // Awaiting keeps the UI thread free while, for example, SignOutAsync runs.
        button.Click += async (_, _) => await onClick(button);
        _panel.Controls.Add(button);
        return button;
    }
}
