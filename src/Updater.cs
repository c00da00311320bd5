using Velopack;

namespace LanlaRo;

/// <summary>
/// Updates ueber Velopack vom Feed der App-Identitaet, im Kanal aus AppSettings.UpdateChannel.
/// Ohne Velopack-Installation (z. B. beim Start aus dem Build-Ordner) gibt es keine Updates.
/// </summary>
public static class Updater
{
    static UpdateManager? Manager()
    {
        try
        {
            var manager = new UpdateManager(AppIdentity.Current.FeedUrl, new UpdateOptions { ExplicitChannel = AppSettings.Load().UpdateChannel }, null);
            return manager.IsInstalled ? manager : null;
        }
        catch { return null; }
    }

    public static string CurrentVersion() =>
        Manager()?.CurrentVersion?.ToString() ?? typeof(Updater).Assembly.GetName().Version!.ToString();

    /// <summary>
    /// Null, wenn nicht installiert, kein Update da ist oder etwas fehlschlaegt; sonst ist das Update geladen.
    /// </summary>
    public static async Task<UpdateInfo?> CheckAndDownloadAsync()
    {
        try
        {
            var manager = Manager();
            var info = manager == null ? null : await manager.CheckForUpdatesAsync();
            if (info == null) return null;
            await manager!.DownloadUpdatesAsync(info, null, default);
            return info;
        }
        catch { return null; }
    }

    public static void ApplyAndRestart(UpdateInfo info) => Manager()?.ApplyUpdatesAndRestart(info, null);
}
