using System.Text.Json;

namespace LanlaRo;

/// <summary>
/// Persistent einstellbare Werte (settings.json im Datenordner der App).
/// </summary>
public sealed record AppSettings
{
    public string Printer { get; init; } = "";
    public int DrawerPin { get; init; } = 2;
    /// <summary>
    /// The same host CombineUrl uses when the address is blank.
    /// </summary>
    public string ServerUrl { get; init; } = "https://app.vendor.example";
    public string UpdateChannel { get; init; } = "stable";

    /// <summary>
    /// A missing or unreadable file gives the defaults. The path is the app's settings.json unless given.
    /// </summary>
    public static AppSettings Load(string? path = null)
    {
        try { return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(path ?? AppIdentity.Current.SettingsPath)) ?? new(); }
        catch { return new(); }
    }

    public void Save(string? path = null)
    {
        path ??= AppIdentity.Current.SettingsPath;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
    }
}
