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
}
