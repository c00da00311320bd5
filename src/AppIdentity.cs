using System.IO;

namespace LanlaRo;

/// <summary>
/// Zwei komplett getrennte Desktop-Apps auf demselben Installer-Unterbau:
///   • LanlaRo — die Startkasse
///   • DorsalorPos   — das fest eingebaute Kassensystem
/// Alles Unterscheidende (Name, Fenster, Autostart, Datenordner, Update-Feed,
/// Startseite, Agent-Port) steckt hier.
/// </summary>
public sealed record AppIdentity
{
    /// <summary>
    /// Every property is required, so each identity must set all of them or the initializer does
    /// not compile.
    /// </summary>
    public required string Key { get; init; }
    public required string FeedUrl { get; init; }
    public required string DataFolderName { get; init; }
    public required string InstanceName { get; init; }
    public required string AutostartValueName { get; init; }
    public required string WindowTitle { get; init; }
    public required string IconFileName { get; init; }
    public required string ExeName { get; init; }

    /// <summary>LanlaRo (Startkasse) — eigener Feed, eigener Datenordner, Start auf dem Domain-Root.</summary>
    public static readonly AppIdentity Kasse = new()
    {
        Key = "LanlaRo",
        FeedUrl = "https://downloads.vendor.example/kasse-app",
        DataFolderName = "Dorsalor",
        InstanceName = "LanlaRo.SingleInstance",
        AutostartValueName = "LanlaRo",
        WindowTitle = "LanlaRo",
        IconFileName = "LanlaRo.ico",
        ExeName = "LanlaRo",
        StartPath = "",
        AgentPort = 9412,
        AgentProcessName = "dorsalor-agent",
    };

	/// <summary>Dorsalor POS — das Kassensystem, Start unter /kasse/.</summary>
    public static readonly AppIdentity Pos = new()
    {
        Key = "DorsalorPos",
        FeedUrl = "https://downloads.vendor.example/pos-app",
        DataFolderName = "DorsalorPos",
        InstanceName = "DorsalorPos.SingleInstance",
        AutostartValueName = "DorsalorPos",
        WindowTitle = "Dorsalor POS",
        IconFileName = "DorsalorPos.ico",
        ExeName = "dorsalor-pos",
        StartPath = "/kasse/",
        AgentPort = 9413,
        AgentProcessName = "dorsalor-pos-agent",
    };

    /// <summary>
    /// Welche App diese Installation startet. Die Identitaet ist ein Build-Artefakt;
    /// dieser Build startet das Kassensystem (`Pos`).
    /// </summary>
    public static AppIdentity Current { get; } = Pos;
    public required string StartPath { get; init; }
    public required int AgentPort { get; init; }
    public required string AgentProcessName { get; init; }

    /// <summary>
    /// Each app has its own folder under roaming AppData, so the two apps never share settings,
    /// logs or agent files.
    /// </summary>
    public string DataFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        DataFolderName);
    public string SettingsPath => Path.Combine(DataFolder, "settings.json");
    public string ZvtLogPath => Path.Combine(DataFolder, "zvt-log.txt");
    public string AgentExePath => Path.Combine(DataFolder, AgentProcessName + ".exe");
    /// <summary>
    /// Both apps use this file name; only the data folder keeps them apart.
    /// </summary>
    public string AgentConfigPath => Path.Combine(DataFolder, "kasse-agent.config.json");

    /// <summary>
    /// The ports differ (9412, 9413), so both agents can listen on loopback at once.
    /// </summary>
    public string AgentBaseUrl => $"http://127.0.0.1:{AgentPort}";

    /// <summary>
    /// Die Startseite einer App. StartPath ist der Pfad auf <em>ihrem</em> Server — das
    /// Kassensystem laeuft unter /kasse/, die Startkasse auf dem leeren Pfad (= bloss Domain-Root).
    /// </summary>
    public string StartUrl(string serverUrl) => StartPath.Length == 0
        ? serverUrl
        : CombineUrl(serverUrl, StartPath);

    public static string CombineUrl(string serverUrl, string startPath)
    {
        // A null or blank server falls back to the same host as the AppSettings default.
        var server = (serverUrl ?? "").Trim();
        if (server.Length == 0) server = "https://app.vendor.example";
        // Trailing slashes are dropped so the join adds no double slash of its own.
        server = server.TrimEnd('/');

        var start = (startPath ?? "").Trim();
        if (start.Length == 0) return server;
        return server + (start.StartsWith("/") ? start : "/" + start);
    }
}
