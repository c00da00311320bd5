/*
 * Runs the host's print, openDrawer and status commands against a TcpListener on loopback, and
 * parses printer specs and drawer commands directly. Each test method gets its own class instance,
 * so each has its own temp settings folder and listener. Dispose stops the listener and removes
 * that folder. The tests save new settings after creating the host and expect the next command to
 * follow them.
 */
using System.Net;
using System.Net.Sockets;
using LanlaRo.Hardware;
using Xunit;

namespace LanlaRo.Tests;

public sealed class PrinterTests : IDisposable
{
    private readonly HostFixture _fx = new();
    /// <summary>
    /// Port 0 lets the operating system choose a free port. Port reads it back from LocalEndpoint
    /// once the listener is started.
    /// </summary>
    private readonly TcpListener _printer = new(IPAddress.Loopback, 0);
    public void Dispose() { _printer.Stop(); _fx.Dispose(); }

    private int Port => ((IPEndPoint)_printer.LocalEndpoint).Port;

    /// <summary>
    /// The drawer pin defaults to 2, and each call overwrites the fixture's settings.json.
    /// </summary>
    private void UsePrinter(string printer, int drawerPin = 2) =>
        new AppSettings { Printer = printer, DrawerPin = drawerPin }.Save(_fx.SettingsPath);

    /// <summary>
    /// Accepts one connection and reads until the host closes it. Callers start this before sending
    /// the command and await it afterwards, so the accept and the request run together.
    /// </summary>
    private async Task<byte[]> ReceiveAsync()
    {
        using var client = await _printer.AcceptTcpClientAsync();
        using var bytes = new MemoryStream();
        await client.GetStream().CopyToAsync(bytes);
        return bytes.ToArray();
    }

    [Fact]
    public async Task PrintDrawerAndStatus_ReachTheNetworkPrinter()
    {
        _printer.Start();
        var host = _fx.NewHost();

        UsePrinter($"net:127.0.0.1:{Port}", drawerPin: 5);
        var received = ReceiveAsync();
        Assert.True((bool)(await HostFixture.Ask(host, """{"id":4,"cmd":"print","bytesB64":"SGFsbG8K"}"""))["ok"]!);
        Assert.Equal("Hallo\n", System.Text.Encoding.ASCII.GetString(await received));

        received = ReceiveAsync();
        Assert.True((bool)(await HostFixture.Ask(host, """{"id":5,"cmd":"openDrawer"}"""))["ok"]!);
        // The drawer pin 5 saved above shows up as 0x01 in the third byte.
        Assert.Equal(new byte[] { 0x1B, 0x70, 0x01, 0x19, 0xFA }, await received);

        Assert.Equal("ready", (string)(await HostFixture.Ask(host, """{"id":6,"cmd":"status"}"""))["printer"]!);
        // Once the listener is stopped, status reports unreachable and print answers ok false
        // instead of throwing.
        _printer.Stop();
        Assert.Equal("unreachable", (string)(await HostFixture.Ask(host, """{"id":7,"cmd":"status"}"""))["printer"]!);
        Assert.False((bool)(await HostFixture.Ask(host, """{"id":8,"cmd":"print","bytesB64":"SGFsbG8K"}"""))["ok"]!);
    }

    [Fact]
    public async Task NoPrinterOrBadSpec_AnswersWithTheReason()
    {
        var host = _fx.NewHost();
        UsePrinter("");
        Assert.Equal("kein Drucker konfiguriert", (string)(await HostFixture.Ask(host, """{"id":1,"cmd":"openDrawer"}"""))["error"]!);
        Assert.Equal("unreachable", (string)(await HostFixture.Ask(host, """{"id":2,"cmd":"status"}"""))["printer"]!);

        UsePrinter("lpt1");
        // An unrecognised spec comes back as an error that quotes the spec text.
        Assert.Contains("lpt1", (string)(await HostFixture.Ask(host, """{"id":3,"cmd":"print","bytesB64":"SGFsbG8K"}"""))["error"]!);

        // Ohne winspool.drv (nicht Windows) scheitert der Druck mit Grund, nichts stuerzt ab.
        UsePrinter("winspool:Kasse");
        Assert.False((bool)(await HostFixture.Ask(host, """{"id":4,"cmd":"print","bytesB64":"SGFsbG8K"}"""))["ok"]!);
        Assert.Equal("unreachable", (string)(await HostFixture.Ask(host, """{"id":5,"cmd":"status"}"""))["printer"]!);
    }

    [Fact]
    public void Spec_DefaultPortWinspoolAndDrawerPins()
    {
        // Surrounding spaces are trimmed, and a net spec without a port gets 9100.
        Assert.Equal(new PrinterSpec(PrinterKind.Net, "10.0.0.5", 9100), PrinterSpec.Parse(" net:10.0.0.5 "));
        Assert.Equal(new PrinterSpec(PrinterKind.Net, "drucker", 9101), PrinterSpec.Parse("net:drucker:9101"));
        Assert.Equal(new PrinterSpec(PrinterKind.Winspool, "Kasse"), PrinterSpec.Parse("winspool:Kasse"));
        Assert.Throws<FormatException>(() => PrinterSpec.Parse("winspool:"));
        // The third byte follows the pin: pin 2 gives 0x00 and pin 5 gives 0x01.
        Assert.Equal(0x00, DrawerCommand.Build(2)[2]);
        Assert.Equal(0x01, DrawerCommand.Build(5)[2]);
    }
}
