using System.Text.Json.Nodes;

namespace LanlaRo;

/// <summary>
/// Trennt die internen Nachrichten des Portals (<c>{"__dorsalor":"…"}</c>) von den Kommandos,
/// die NativeHost beantwortet.
/// </summary>
public static class WebMessageRouter
{
    public static InternalCommand Parse(string json)
    {
        try
        {
            return (JsonNode.Parse(json) as JsonObject)?["__dorsalor"]?.GetValue<string>() switch
            {
                "openSettings" => InternalCommand.OpenSettings,
                "clearCredentials" => InternalCommand.ClearCredentials,
                _ => InternalCommand.None,
            };
        }
        // Kaputtes JSON oder ein Wert, der kein Text ist: NativeHost antwortet darauf.
        catch (Exception) { return InternalCommand.None; }
    }
}
