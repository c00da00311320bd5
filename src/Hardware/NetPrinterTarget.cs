/*
 * Sends raw bytes to a TCP printer and checks whether its port accepts a connection. Each call
 * opens its own TcpClient to the same host and port, so no connection is held between calls.
 */
using System.Net.Sockets;

namespace LanlaRo.Hardware;

/// <summary>
/// Raw TCP printer (port 9100): each write opens a connection, sends all bytes and closes it.
/// </summary>
public sealed class NetPrinterTarget(string host, int port) : IPrinterTarget
{
    private const int ProbeTimeoutMs = 2000;

    public async Task WriteBytesAsync(byte[] data)
    {
        using var client = new TcpClient();
        await client.ConnectAsync(host, port);
        using var stream = client.GetStream();
        await stream.WriteAsync(data, 0, data.Length);
    }

    public async Task<bool> ProbeAsync()
    {
        using var client = new TcpClient();
        try
        {
            var connect = client.ConnectAsync(host, port);
            // If the two-second delay finishes first, the probe answers false without waiting for
            // the connection. Otherwise awaiting connect rethrows a refused connection as a
            // SocketException.
            if (await Task.WhenAny(connect, Task.Delay(ProbeTimeoutMs)) != connect) return false;
            await connect;
            return true;
        }
        catch (SocketException) { return false; }
    }
}
