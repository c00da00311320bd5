/*
 * Tests NativeHost's command answers, settings persistence, the web message router, the profile
 * store, server address comparison and the autostart store. Each test gets a new HostFixture, and
 * xUnit disposes it after the test. The settings test asks a new host for each step, so every read
 * goes through a fresh host rather than the one that saved.
 */
using LanlaRo.Profiles;
using LanlaRo.Setup;
using Xunit;

namespace LanlaRo.Tests;

public sealed class HostTests : IDisposable
{
    private readonly HostFixture _fx = new();
    public void Dispose() => _fx.Dispose();

    [Fact]
    public async Task UnknownOrBrokenMessage_AnswersNotOk()
    {
        var host = _fx.NewHost();
        var unknown = await HostFixture.Ask(host, """{"id":1,"cmd":"nope"}""");
        Assert.Equal("""{"id":1,"ok":false,"error":"unbekanntes Kommando: nope"}""", unknown.ToJsonString());
        // Text that is not JSON still gets an answer object, with ok set to false.
        Assert.False((bool)(await HostFixture.Ask(host, "not json"))["ok"]!);
    }

    [Fact]
    public async Task Settings_DefaultsWithoutFile_SavedAndReadAfterRestart_DrawerPinOtherThan5Is2()
    {
        var fresh = await HostFixture.Ask(_fx.NewHost(), """{"id":2,"cmd":"getSettings"}""");
        Assert.Equal("", (string)fresh["printer"]!);
        // With no settings file, the printer is empty and the drawer pin is 2.
        Assert.Equal(2, (int)fresh["drawerPin"]!);

        var saved = await HostFixture.Ask(_fx.NewHost(), """{"id":3,"cmd":"saveSettings","printer":"net:127.0.0.1:9100","drawerPin":5,"serverUrl":"https://a.example"}""");
        Assert.True((bool)saved["ok"]!);
        var read = await HostFixture.Ask(_fx.NewHost(), """{"id":4,"cmd":"getSettings"}""");
        Assert.Equal("net:127.0.0.1:9100", (string)read["printer"]!);
        Assert.Equal(5, (int)read["drawerPin"]!);
        Assert.Equal("https://a.example", (string)read["serverUrl"]!);

        await HostFixture.Ask(_fx.NewHost(), """{"id":5,"cmd":"saveSettings","printer":"","drawerPin":3,"serverUrl":"https://a.example"}""");
        // Pin 3 reads back from the file as 2, so any pin other than 5 is stored as pin 2.
        Assert.Equal(2, AppSettings.Load(_fx.SettingsPath).DrawerPin);
    }

    [Fact]
    public void Router_TakesOnlyInternalMessages()
    {
        Assert.Equal(InternalCommand.OpenSettings, WebMessageRouter.Parse("""{"__dorsalor":"openSettings"}"""));
        Assert.Equal(InternalCommand.ClearCredentials, WebMessageRouter.Parse("""{"__dorsalor":"clearCredentials"}"""));
        Assert.Equal(InternalCommand.None, WebMessageRouter.Parse("""{"id":1,"cmd":"status"}"""));
        // Broken JSON such as "[1" gives None instead of throwing. A host command without
        // "__dorsalor" is also None and is left to NativeHost.
        Assert.Equal(InternalCommand.None, WebMessageRouter.Parse("[1"));
    }

    [Fact]
    public void ProfileStore_DefaultsWithoutFile_SaveAndResolve()
    {
        var store = new ProfileStore(Path.Combine(_fx.Folder, "profiles.json"));
        // With no profiles.json yet, an unknown id resolves to the default main profile.
        var main = store.Resolve("kasse2");
        Assert.Equal(ProfileDefaults.MainProfileId, main.Id);
        Assert.Equal(ProfileDefaults.ServerUrl, main.ServerUrl);

        store.Save(main with { ServerUrl = "http://127.0.0.1:8080" });
        // The blank Color " " is replaced by MainColor when the store loads. The two saves leave
        // two entries, with the main one updated in place.
        store.Save(new KasseProfile { Id = "kasse2", Name = "Theke 2", Color = " " });
        Assert.Equal("http://127.0.0.1:8080", store.Resolve("main").ServerUrl);
        var second = store.Resolve("kasse2");
        Assert.Equal("Theke 2", second.Name);
        Assert.Equal(ProfileDefaults.MainColor, second.Color);
        Assert.Equal(2, store.Load().Profiles.Count);
    }

    [Fact]
    public void ServerUrlChanged_IgnoresTrailingSlashCaseAndBlank()
    {
        // A trailing slash, surrounding spaces and an upper-case scheme do not count as a change.
        Assert.False(KasseProfile.ServerUrlChanged("http://127.0.0.1:8080", " HTTP://127.0.0.1:8080/ "));
        // An empty address equals whatever CombineUrl makes of an empty server.
        Assert.False(KasseProfile.ServerUrlChanged("", AppIdentity.CombineUrl("", "")));
        Assert.True(KasseProfile.ServerUrlChanged("https://a.example", "https://b.example"));
    }

    [Fact]
    public void Autostart_SetThenRemove()
    {
        var store = new RegistryAutostartStore();
        // A random name keeps the test off any real value, although it does write to and delete
        // from the current user's Run key.
        var name = "LanlaRo.Tests." + Guid.NewGuid().ToString("N");
        store.Set(name, "\"pos.exe\" main");
        Assert.Equal("\"pos.exe\" main", store.Get(name));
        store.Remove(name);
        Assert.Null(store.Get(name));
    }
}
