/*
 * Handles the JSON commands a page posts and returns one JSON reply per command, echoing the
 * request's numeric id and an ok flag. Printer jobs (print, drawer, status) run one at a time
 * through a shared lock and build a fresh printer target from the current settings for each call.
 * Card payments use a second lock that rejects a new payment instead of queuing it; the running
 * terminal is kept so cancelCard, which takes no lock, can abort it mid-payment. Settings are read
 * and written through the delegates passed in. Any exception becomes an error reply carrying the
 * exception message.
 */
using LanlaRo.Hardware;
using LanlaRo.Hardware.Zvt;
using System.Text.Json.Nodes;

namespace LanlaRo;

public sealed class NativeHost
{
    Func<AppSettings> getSettings;
    Action<AppSettings> saveSettings;
    Func<PrinterSpec, IPrinterTarget> targetFactory;
    Func<string, IPaymentTarget>? paymentFactory;
    /// <summary>
    /// Serialises all printer and drawer access so byte streams from concurrent requests cannot
    /// interleave.
    /// </summary>
    readonly SemaphoreSlim _hardware;
    readonly SemaphoreSlim _payment;
    /// <summary>
    /// Set only while a payToCard call is inside the payment lock; read by cancelCard.
    /// </summary>
    IPaymentTarget? _activePayment;

    public NativeHost(Func<AppSettings> getSettings, Action<AppSettings> saveSettings, Func<PrinterSpec, IPrinterTarget> targetFactory, Func<string, IPaymentTarget>? paymentFactory = null)
    {
        this.getSettings = getSettings;
        this.saveSettings = saveSettings;
        this.targetFactory = targetFactory;
        this.paymentFactory = paymentFactory;
        _hardware = new SemaphoreSlim(1, 1);
        _payment = new SemaphoreSlim(1, 1);
    }

    /// <summary>
    /// May return null, which callers treat as "no printer configured" or "unreachable".
    /// </summary>
    IPrinterTarget? Target() => targetFactory(PrinterSpec.Parse(getSettings().Printer));

    /// <summary>
    /// Uses the injected factory when one was given, otherwise PaymentTargetFactory.Create.
    /// </summary>
    IPaymentTarget CreatePayment(string transport) =>
        (paymentFactory ?? (s => PaymentTargetFactory.Create(s)))(transport);

    public async Task<string> HandleAsync(string messageJson)
    {
        // Stays 0 if parsing fails before the id is read, so such errors are answered with id 0.
        int id = 0;
        try
        {
            var msg = JsonNode.Parse(messageJson)!.AsObject();
            id = msg["id"]?.GetValue<int>() ?? 0;
            var cmd = (string?)msg["cmd"] ?? "";
            switch (cmd)
            {
                case "print":
                    var bytes = Convert.FromBase64String((string)msg["bytesB64"]!);
                    await _hardware.WaitAsync();
                    try { await (Target() ?? throw new InvalidOperationException("kein Drucker konfiguriert")).WriteBytesAsync(bytes); }
                    finally { _hardware.Release(); }
                    return Ok(id);

                case "openDrawer":
                {
                    await _hardware.WaitAsync();
                    try
                    {
                        await (Target() ?? throw new InvalidOperationException("kein Drucker konfiguriert")).WriteBytesAsync(DrawerCommand.Build(getSettings().DrawerPin));
                    }
                    finally { _hardware.Release(); }
                    return Ok(id);
                }

                case "status":
                    await _hardware.WaitAsync();
                    try
                    {
                        var target = Target();
                        var ok = target != null && await target.ProbeAsync();
                        // ok stays true here; an unset or unreachable printer is reported only
                        // through the printer field.
                        return Json(new JsonObject { ["id"] = id, ["ok"] = true, ["printer"] = ok ? "ready" : "unreachable" });
                    }
                    finally { _hardware.Release(); }

                case "payCard":
                {
                    var amount = (long?)msg["amountCents"] ?? 0;
                    var transport = (string?)msg["transport"] ?? "";
                    // Amounts are whole cents from 1 to 99,999,999, so 0, negatives and anything
                    // above 999,999.99 are rejected before touching the terminal.
                    if (amount <= 0 || amount > 99_999_999) return Err(id, "invalid amountCents");
                    if (!PaymentTargetFactory.IsValidTransport(transport)) return Err(id, "invalid transport");
                    // WaitAsync(0) returns at once: a second payCard while one runs gets an error
                    // rather than waiting.
                    if (!await _payment.WaitAsync(0)) return Err(id, "payment already in progress");
                    try
                    {
                        var target = CreatePayment(transport);
                        _activePayment = target;
                        var r = await target.PayAsync(amount);
                        return Json(new JsonObject
                        {
                            ["id"] = id,
                            ["ok"] = r.Status == "success",
                            ["status"] = r.Status,
                            ["amountCents"] = r.AmountCents,
                            ["receipt"] = ReceiptJson(r.Receipt),
                            ["raw"] = r.Raw,
                            ["logPath"] = ZvtFileTrace.DefaultPath
                        });
                    }
                    finally
                    {
                        // Cleared before the lock is released so cancelCard never aborts a
                        // finished payment's terminal.
                        _activePayment = null;
                        _payment.Release();
                    }
                }

                case "cancelCard":
                {
                    var target = _activePayment;
                    if (target != null) await target.AbortAsync();
                    return Ok(id);
                }

                case "paymentStatus":
                {
                    var transport = (string?)msg["transport"] ?? "";
                    if (!PaymentTargetFactory.IsValidTransport(transport)) return Err(id, "invalid transport");
                    // Builds a separate terminal target just for the probe; the running payment
                    // and its lock are not involved.
                    var target = CreatePayment(transport);
                    var ok = await target.ProbeAsync();
                    return Json(new JsonObject { ["id"] = id, ["ok"] = true, ["terminal"] = ok ? "ready" : "unreachable" });
                }

                case "getSettings":
                {
                    var s = getSettings();
                    return Json(new JsonObject { ["id"] = id, ["ok"] = true, ["printer"] = s.Printer, ["drawerPin"] = s.DrawerPin, ["serverUrl"] = s.ServerUrl });
                }

                case "saveSettings":
                    saveSettings(new AppSettings
                    {
                        Printer = (string?)msg["printer"],
                        DrawerPin = (int?)msg["drawerPin"] == 5 ? 5 : 2,
                        ServerUrl = (string?)msg["serverUrl"] ?? "https://app.pos-server.example"
                    });
                    return Ok(id);

                default:
                    return Err(id, "unbekanntes Kommando: " + cmd);
            }
        }
        catch (Exception ex)
        {
            return Err(id, ex.Message);
        }
    }

    /// <summary>
    /// Returns JSON null for no receipt; otherwise only the fields that are set are written.
    /// </summary>
    static JsonNode? ReceiptJson(PaymentReceipt? r)
    {
        if (r == null) return null;
        var o = new JsonObject();
        if (r.CardBrand != null) o["cardBrand"] = r.CardBrand;
        if (r.Pan != null) o["pan"] = r.Pan;
        if (r.TraceNumber != null) o["traceNumber"] = r.TraceNumber;
        if (r.TerminalId != null) o["terminalId"] = r.TerminalId;
        if (r.AuthCode != null) o["authCode"] = r.AuthCode;
        if (r.Aid != null) o["aid"] = r.Aid;
        if (r.ReceiptText != null) o["receiptText"] = r.ReceiptText;
        if (r.AmountCents.HasValue) o["amountCents"] = r.AmountCents;
        return o;
    }

    static string Ok(int id) => Json(new JsonObject { ["id"] = id, ["ok"] = true });
    static string Err(int id, string error) => Json(new JsonObject { ["id"] = id, ["ok"] = false, ["error"] = error });
    static string Json(JsonObject o) => o.ToJsonString();
}
