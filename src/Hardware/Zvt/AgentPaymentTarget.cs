/*
 * Drives the card terminal through a local HTTP agent. PayAsync, AbortAsync and ProbeAsync all go
 * through SendAsync, which tries once. On an HttpRequestException it writes the agent config,
 * starts the agent exe if one exists, waits two seconds and tries exactly once more. Every request
 * and answer goes to the trace. One HttpClient per instance applies the same timeout to every
 * call, including a payment that waits for the customer.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace LanlaRo.Hardware.Zvt;

/// <summary>
/// The terminal is driven by the local payment agent (AppIdentity.AgentProcessName), spoken to by
/// HTTP with JSON on AppIdentity.AgentBaseUrl. When no agent answers, its config is written and,
/// where its exe lies in the data folder, it is started and asked once more.
/// </summary>
public sealed class AgentPaymentTarget(string spec, int timeoutMs, IZvtTrace trace) : IPaymentTarget
{
    private const int AgentStartDelayMs = 2000;
    private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromMilliseconds(timeoutMs) };

    public async Task<PaymentResult> PayAsync(long amountCents, Action<string>? onIntermediate = null)
    {
        var answer = await SendAsync(HttpMethod.Post, "/pay", JsonSerializer.Serialize(new { transport = spec, amountCents }));
        // Web defaults read the agent's camelCase fields case-insensitively. A literal JSON null
        // becomes an exception instead of a null result.
        return JsonSerializer.Deserialize<PaymentResult>(answer, Web) ?? throw new InvalidOperationException("leere Antwort des Zahlungsagenten");
    }

    public Task AbortAsync() => SendAsync(HttpMethod.Post, "/abort", null);

    public async Task<bool> ProbeAsync()
    {
        try
        {
            var answer = await SendAsync(HttpMethod.Get, "/status?transport=" + Uri.EscapeDataString(spec), null);
            // Ready only when "terminal" is the string "ready"; a missing field gives false. A
            // failed request gives false as well, but an answer that is not valid JSON throws.
            return (string?)JsonNode.Parse(answer)?["terminal"] == "ready";
        }
        catch (HttpRequestException) { return false; }
    }

    private async Task<string> SendAsync(HttpMethod method, string path, string? body)
    {
        // Only HttpRequestException leads to a start attempt. An HttpClient timeout surfaces as
        // TaskCanceledException and passes straight through.
        try { return await TrySendAsync(method, path, body); }
        catch (HttpRequestException ex)
        {
            trace.Line("Agent nicht erreichbar: " + ex.Message);
            // When no agent exe could be started, the original exception is rethrown unchanged.
            if (!StartAgent()) throw;
            await Task.Delay(AgentStartDelayMs);
            return await TrySendAsync(method, path, body);
        }
    }

    private async Task<string> TrySendAsync(HttpMethod method, string path, string? body)
    {
        trace.Line($"-> {method} {path} {body}");
        using var request = new HttpRequestMessage(method, AppIdentity.Current.AgentBaseUrl + path);
        if (body != null) request.Content = new StringContent(body, Encoding.UTF8, "application/json");
        using var response = await _http.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        trace.Line($"<- {(int)response.StatusCode} {text}");
        // The status is checked after logging, so an error answer still reaches the trace. The
        // HttpRequestException thrown here also leads SendAsync into a start attempt and one
        // retry, even when the agent did answer.
        response.EnsureSuccessStatusCode();
        return text;
    }

    /// <summary>Writes the agent's config; true when its exe exists and was started.</summary>
    private bool StartAgent()
    {
        var app = AppIdentity.Current;
        Directory.CreateDirectory(app.DataFolder);
        // The config is written before the exe is looked for, so the port and transport are on
        // disk even when nothing can be started.
        File.WriteAllText(app.AgentConfigPath, JsonSerializer.Serialize(new { port = app.AgentPort, transport = spec }));
        if (!File.Exists(app.AgentExePath)) return false;
        trace.Line("Agent wird gestartet: " + app.AgentExePath);
        Process.Start(new ProcessStartInfo(app.AgentExePath) { UseShellExecute = false, WorkingDirectory = app.DataFolder });
        return true;
    }
}
