using LanlaRo.Hardware;
using LanlaRo.Profiles;
using Velopack;

namespace LanlaRo;

public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // Velopack muss vor allem anderen laufen: Installer-Hooks beenden den Prozess hier.
        VelopackApp.Build().Run();

        var store = new ProfileStore();
        var profile = store.Resolve(args.Length > 0 ? args[0] : ProfileDefaults.MainProfileId);

        // Ein Fenster je Profil: ein zweiter Start desselben Profils beendet sich still. Eine gesperrte
        // Datei statt eines benannten Mutex, denn Mono teilt benannte Mutexe nicht zwischen Prozessen.
        var app = AppIdentity.Current;
        Directory.CreateDirectory(app.DataFolder);
        using var instance = new FileStream(Path.Combine(app.DataFolder, app.InstanceName + "." + profile.Id + ".lock"),
            FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
        try { instance.Lock(0, 1); }
        catch (IOException) { return; }

        var host = new NativeHost(() => AppSettings.Load(), settings => settings.Save(), PrinterTargetFactory.Create);
        Application.EnableVisualStyles();
        Application.Run(new MainForm(profile, store, host));
    }
}
