namespace LanlaRo;

/// <summary>
/// Internal navigation the portal requests without leaving the window.
/// </summary>
public enum InternalCommand
{
    /// <summary>
    /// The default value, meaning no command was requested.
    /// </summary>
    None,

    OpenSettings,

    ClearCredentials,
}
