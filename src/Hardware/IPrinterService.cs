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
