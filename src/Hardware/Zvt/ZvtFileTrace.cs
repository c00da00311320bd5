using System.Text;

namespace LanlaRo.Hardware.Zvt;

/// <summary>
/// Payment trace written to its own log file. Stamps are LOCAL time,
/// <c>yyyy-MM-dd HH:mm:ss.fff</c>.
/// Every IO failure is swallowed: losing trace lines must never break a payment.
/// </summary>
public sealed class ZvtFileTrace(string? path = null) : IZvtTrace
{
    private const long MaxBytes = 1_048_576; // truncate when the file exceeds 1 MB

    private readonly string _path = path ?? DefaultPath;
    /// <summary>
    /// Static, so all instances share one lock, even when they write to different paths.
    /// </summary>
    private static readonly object Gate = new();

    /// <summary>Default log path of the current app identity.</summary>
    public static string DefaultPath => AppIdentity.Current.ZvtLogPath;

    public void Line(string text)
    {
        try
        {
            lock (Gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
                // The whole file is deleted once it passes 1 MB, and the next line starts it
                // fresh. The check runs before the append, so the file can go past the limit by
                // one line.
                if (File.Exists(_path) && new FileInfo(_path).Length > MaxBytes) File.Delete(_path);
                // Local time is used to match the stamp format promised in the class summary.
                File.AppendAllText(_path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}  {text}{Environment.NewLine}", Encoding.UTF8);
            }
        }
        catch { /* tracing is best-effort */ }
    }
}

/// <summary>In-memory trace: collects every traced line.</summary>
public sealed class ZvtMemoryTrace : IZvtTrace
{
    public List<string> Lines { get; } = [];
    /// <summary>
    /// Each add is serialized by locking on the list itself.
    /// </summary>
    public void Line(string text) { lock (Lines) Lines.Add(text); }
}
