namespace LanlaRo.Profiles;

/// <summary>
/// Single source of hardcoded profile defaults.
/// </summary>
public static class ProfileDefaults
{
    /// <summary>
    /// These are used when a profile gives no value of its own.
    /// </summary>
    public const string ServerUrl = "https://app.dorsalor.example";
    public const string MainProfileId = "main";
    public const string MainProfileName = "Hauptkasse";
    public const string MainColor = "#6D5BFF";
}
