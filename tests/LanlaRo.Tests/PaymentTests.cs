/*
 * Runs card payments end to end. Each test builds a host from HostFixture and, when it needs an
 * agent, starts an HttpListener on the agent's base URL that plays the agent. ServeAsync loops
 * over incoming requests until the listener stops. _abort links the /abort handler to a waiting
 * /pay, so a payment ends as aborted once cancelCard reaches the fake agent. Dispose closes the
 * listener, which ends the loop through the caught GetContextAsync exception.
 */
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace LanlaRo.Tests;

/// <summary>
/// Payments through NativeHost and the real PaymentTargetFactory against an agent that this test
/// serves itself on the agent's loopback port; the data folder is a temp folder, so no agent exe lies there.
/// </summary>
public sealed class PaymentTests : IDisposable
{
    private const string Pay = """{"id":5,"cmd":"payCard","amountCents":1250,"transport":"zvt:tcp:127.0.0.1:20007"}""";
    private readonly HostFixture _fx = new();
    private readonly HttpListener _agent = new();
    private readonly TaskCompletionSource<bool> _abort = new();

    public PaymentTests()
    {
        // Environment variables are process-wide, so this stays set for any later test in the same
        // process.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _fx.Folder);
        // The prefix is the same base URL AgentPaymentTarget sends to, plus the trailing slash
        // HttpListener prefixes need.
        _agent.Prefixes.Add(AppIdentity.Current.AgentBaseUrl + "/");
    }

    public void Dispose() { _agent.Close(); _fx.Dispose(); }

    /// <summary>/pay answers after the abort or a short wait, /abort ends it, /status is ready.</summary>
    private async Task ServeAsync()
    {
        while (_agent.IsListening)
        {
            HttpListenerContext context;
            try { context = await _agent.GetContextAsync(); }
            catch (Exception) { return; }
            // Each request runs on its own task, so /abort can be answered while a /pay is still
            // waiting.
            _ = Task.Run(async () =>
            {
                var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                // /pay waits up to 500 ms. If /abort has completed _abort by then, it answers
                // aborted; otherwise it answers success, echoing the requested amount (such as
                // 1250) with trace 000001. Every other path, /status included, answers ready.
                var answer = context.Request.Url!.AbsolutePath switch
                {
                    "/pay" => await Task.WhenAny(_abort.Task, Task.Delay(500)) == _abort.Task
                        ? """{"status":"aborted","amountCents":0}"""
                        : """{"status":"success","amountCents":""" + JsonNode.Parse(body)!["amountCents"] + ""","receipt":{"traceNumber":"000001"}}""",
                    "/abort" => Aborted(),
                    _ => """{"terminal":"ready"}""",
                };
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            });
        }
    }

    /// <summary>
    /// TrySetResult does not throw when a second abort arrives.
    /// </summary>
    private string Aborted() { _abort.TrySetResult(true); return "{}"; }

    /// <summary>
    /// Only tests that call this have a listening agent, so the last test finds the port
    /// unanswered.
    /// </summary>
    private void StartAgent() { _agent.Start(); _ = ServeAsync(); }

    [Fact]
    public async Task PayCard_SucceedsWithReceiptAndTrace()
    {
        StartAgent();
        var host = _fx.NewHost();
        Assert.Equal("ready", (string)(await HostFixture.Ask(host, """{"id":1,"cmd":"paymentStatus","transport":"zvt:tcp:127.0.0.1:20007"}"""))["terminal"]!);

        var paid = await HostFixture.Ask(host, Pay);
        Assert.True((bool)paid["ok"]!);
        Assert.Equal("success", (string)paid["status"]!);
        Assert.Equal(1250, (long)paid["amountCents"]!);
        Assert.Equal("000001", (string)paid["receipt"]!["traceNumber"]!);
        Assert.Contains("/pay", File.ReadAllText((string)paid["logPath"]!));
    }

    [Fact]
    public async Task CancelCard_AbortsTheRunningPayment_SecondPaymentRefused()
    {
        StartAgent();
        var host = _fx.NewHost();
        // Not awaited, so the first payment is still in the agent's 500 ms wait when the second is
        // sent.
        var running = HostFixture.Ask(host, Pay);
        Assert.Equal("payment already in progress", (string)(await HostFixture.Ask(host, Pay))["error"]!);
        // The delay gives the first /pay time to reach the agent before cancelCard posts /abort.
        await Task.Delay(100);
        Assert.True((bool)(await HostFixture.Ask(host, """{"id":6,"cmd":"cancelCard"}"""))["ok"]!);

        var aborted = await running;
        Assert.False((bool)aborted["ok"]!);
        Assert.Equal("aborted", (string)aborted["status"]!);
    }

    [Fact]
    public async Task InvalidRequestsAndUnreachableAgent_AnswerWithTheReason()
    {
        var host = _fx.NewHost();
        // Both requests are refused with a reason before any agent call: an amount of 0 and the
        // bare transport "usb".
        Assert.Equal("invalid amountCents", (string)(await HostFixture.Ask(host, """{"id":1,"cmd":"payCard","amountCents":0,"transport":"zvt:tcp:127.0.0.1:20007"}"""))["error"]!);
        Assert.Equal("invalid transport", (string)(await HostFixture.Ask(host, """{"id":3,"cmd":"payCard","amountCents":100,"transport":"usb"}"""))["error"]!);

        // With nothing listening, the probe's start attempt writes the agent config, finds no exe
        // in the temp folder and fails. That is why the config file exists afterwards even though
        // no agent ran.
        Assert.Equal("unreachable", (string)(await HostFixture.Ask(host, """{"id":4,"cmd":"paymentStatus","transport":"zvt:tcp:127.0.0.1:20007"}"""))["terminal"]!);
        Assert.False((bool)(await HostFixture.Ask(host, Pay))["ok"]!);
        Assert.True(File.Exists(AppIdentity.Current.AgentConfigPath));
    }
}
