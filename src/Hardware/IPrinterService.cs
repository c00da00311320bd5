namespace LanlaRo.Hardware;

/// <summary>Native printer boundary: USB discovery, driver and spooler management.</summary>
public interface IPrinterService
{
    IReadOnlyList<UsbPrinterDevice> EnumerateUsbPrinters();
    bool DriverExists(string driverName);
    void AddDriver(string driverName);
    /// <summary>
    /// Null means no printer has that name.
    /// </summary>
    PrinterInfo? GetPrinter(string name);
    /// <summary>
    /// The driver is expected to exist first; see DriverExists and AddDriver.
    /// </summary>
    void AddPrinter(string name, string driverName, string portName);
    void SetPrinterPort(string name, string portName);
}

/// <summary>A printer found on USB.</summary>
public sealed record UsbPrinterDevice(string Name, string PortName);

/// <summary>A printer known to the spooler.</summary>
public sealed record PrinterInfo(string Name, string DriverName, string PortName);
