using System.Text.Json;

namespace LanlaRo.Profiles;

/// <summary>
/// Inhalt von profiles.json.
/// </summary>
public sealed class ProfileList
{
    public List<KasseProfile> Profiles { get; set; } = [];
}

/// <summary>
/// The profiles in profiles.json in the app's data folder. A missing or unreadable file means the
/// one main profile from ProfileDefaults.
/// </summary>
public sealed class ProfileStore(string? path = null)
{
    private readonly string _path = path ?? Path.Combine(AppIdentity.Current.DataFolder, "profiles.json");

    public ProfileList Load()
    {
        ProfileList? list = null;
        try { list = JsonSerializer.Deserialize<ProfileList>(File.ReadAllText(_path)); }
        catch { /* wie keine Datei */ }
        if (list?.Profiles is not { Count: > 0 }) list = new ProfileList { Profiles = [new KasseProfile()] };
        list.Profiles = list.Profiles.Select(WithDefaults).ToList();
        return list;
    }

    /// <summary>The profile with that id, else the main one.</summary>
    public KasseProfile Resolve(string id)
    {
        var profiles = Load().Profiles;
        return profiles.FirstOrDefault(p => p.Id == id)
            ?? profiles.FirstOrDefault(p => p.Id == ProfileDefaults.MainProfileId)
            ?? new KasseProfile();
    }

    public void Save(KasseProfile profile)
    {
        var list = Load();
        var index = list.Profiles.FindIndex(p => p.Id == profile.Id);
        if (index < 0) list.Profiles.Add(profile);
        else list.Profiles[index] = profile;
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(list, new JsonSerializerOptions { WriteIndented = true }));
    }

    private static KasseProfile WithDefaults(KasseProfile p) => p with
    {
        Name = string.IsNullOrWhiteSpace(p.Name) ? ProfileDefaults.MainProfileName : p.Name,
        Color = string.IsNullOrWhiteSpace(p.Color) ? ProfileDefaults.MainColor : p.Color,
        ServerUrl = string.IsNullOrWhiteSpace(p.ServerUrl) ? ProfileDefaults.ServerUrl : p.ServerUrl,
    };
}
