/*
 * Builds a NativeHost that loads and saves settings in a unique temp folder and creates printer
 * targets through PrinterTargetFactory.Create. Ask sends one JSON request and parses the reply as
 * an object. Dispose deletes the folder only if it exists.
 */
using System.Text.Json.Nodes;
using LanlaRo.Hardware;

namespace LanlaRo.Tests;

/// <summary>NativeHost joined as Program joins it, with settings.json in a temp folder.</summary>
public sealed class HostFixture : IDisposable
{
    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "lanlaro-" + Guid.NewGuid().ToString("N"));
    public string SettingsPath => Path.Combine(Folder, "settings.json");

    public NativeHost NewHost() => new(() => AppSettings.Load(SettingsPath), s => s.Save(SettingsPath), PrinterTargetFactory.Create!);

    public static async Task<JsonObject> Ask(NativeHost host, string json) => JsonNode.Parse(await host.HandleAsync(json))!.AsObject();

    public void Dispose() { if (Directory.Exists(Folder)) Directory.Delete(Folder, true); }
}
