namespace LanlaRo;

/// <summary>
/// Ordner der App, die nicht schon in AppIdentity stehen.
/// </summary>
public static class AppPaths
{
    /// <summary>
    /// WebView2-Benutzerdaten (Cookies, gespeicherte Passwoerter) im Datenordner der App.
    /// </summary>
    public static string WebViewData => Path.Combine(AppIdentity.Current.DataFolder, "WebView2");
}
