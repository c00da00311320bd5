namespace LanlaRo.Profiles;

/// <summary>
/// Eine Kasse dieser Installation: eigener Server, eigene Farbe, eigenes WebView2-Profil.
/// </summary>
public sealed record KasseProfile
{
    public string Id { get; init; } = ProfileDefaults.MainProfileId;
    public string Name { get; init; } = ProfileDefaults.MainProfileName;
    public string Color { get; init; } = ProfileDefaults.MainColor;
    public string ServerUrl { get; init; } = ProfileDefaults.ServerUrl;

    /// <summary>
    /// Each profile keeps its own cookies and saved passwords.
    /// </summary>
    public string WebViewProfile => "kasse-" + Id;

    /// <summary>
    /// Compares the addresses as AppIdentity.CombineUrl normalises a server, ignoring case.
    /// </summary>
    public static bool ServerUrlChanged(string? oldUrl, string? newUrl) =>
        !string.Equals(AppIdentity.CombineUrl(oldUrl!, ""), AppIdentity.CombineUrl(newUrl!, ""), StringComparison.OrdinalIgnoreCase);
}
