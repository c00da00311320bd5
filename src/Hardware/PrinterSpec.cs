using System.Text.RegularExpressions;

namespace LanlaRo.Hardware;

/// <summary>
/// The printer in the settings: <c>net:HOST[:PORT]</c> (raw TCP, port 9100 by default) or
/// <c>winspool:NAME</c> (a printer of the Windows spooler).
/// </summary>
public sealed record PrinterSpec(PrinterKind Kind, string Address, int Port = 0)
{
    private static readonly Regex Net = new(@"^net:([^:\s]+)(?::(\d{1,5}))?$", RegexOptions.IgnoreCase);

    /// <summary>Null for a blank text: no printer is configured.</summary>
    /// <exception cref="FormatException">The text is neither form.</exception>
    public static PrinterSpec? Parse(string? text)
    {
        var spec = (text ?? "").Trim();
        if (spec.Length == 0) return null;
        var net = Net.Match(spec);
        if (net.Success)
            return new PrinterSpec(PrinterKind.Net, net.Groups[1].Value, net.Groups[2].Success ? int.Parse(net.Groups[2].Value) : 9100);
        if (spec.StartsWith("winspool:", StringComparison.OrdinalIgnoreCase) && spec.Length > "winspool:".Length)
            return new PrinterSpec(PrinterKind.Winspool, spec.Substring("winspool:".Length));
        throw new FormatException($"ungültige Druckerangabe \"{text}\" (erwartet net:HOST[:PORT] oder winspool:NAME)");
    }
}

/// <summary>Builds the target NativeHost prints to, like PaymentTargetFactory does for payments.</summary>
public static class PrinterTargetFactory
{
    public static IPrinterTarget? Create(PrinterSpec? spec) => spec?.Kind switch
    {
        null => null,
        PrinterKind.Net => new NetPrinterTarget(spec.Address, spec.Port),
        _ => new WinspoolPrinterTarget(spec.Address),
    };
}

/// <summary>ESC/POS drawer kick.</summary>
public static class DrawerCommand
{
    /// <summary>ESC p m t1 t2: m = 0 pulses pin 2, m = 1 pin 5.</summary>
    public static byte[] Build(int pin) => [0x1B, 0x70, (byte)(pin == 5 ? 1 : 0), 0x19, 0xFA];
}
