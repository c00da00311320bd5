/*
 * Declares how raw bytes reach a printer and how to check it responds.
 */
namespace LanlaRo.Hardware;

/// <summary>Printer output target.</summary>
public interface IPrinterTarget
{
    Task WriteBytesAsync(byte[] data);
    Task<bool> ProbeAsync();
}

public enum PrinterKind
{
    Net,
    Winspool,
}
