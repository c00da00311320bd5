using System.Text.RegularExpressions;

namespace LanlaRo.Hardware.Zvt;

/// <summary>
/// Payment targets are referenced as <c>zvt:tcp:HOST:PORT</c> or
/// <c>zvt:serial:PORT</c> (optionally followed by <c>:BAUD</c>).
/// </summary>
public static class PaymentTargetFactory
{
    /// <summary>
    /// ECMAScript mode keeps \w and \d to ASCII only. The port takes one to five digits and the
    /// baud any number of digits, so "zvt:serial:COM3:9600" matches.
    /// </summary>
    private static readonly Regex Transport = new(@"^zvt:(tcp:[\w.-]+:\d{1,5}|serial:[\w.]+(:\d+)?)$", RegexOptions.ECMAScript);

    /// <summary>True for a well-formed, ASCII-only transport spec.</summary>
    public static bool IsValidTransport(string? spec) => spec is not null && Transport.IsMatch(spec);

    /// <summary>Builds the payment target for a validated spec.</summary>
    /// <exception cref="ArgumentException">The spec does not match the transport grammar.</exception>
    public static IPaymentTarget Create(string spec, int timeoutMs = 180_000, IZvtTrace? trace = null)
    {
        // Checking the grammar here means the target is only ever built from a well-formed spec.
        if (!IsValidTransport(spec))
            throw new ArgumentException("invalid payment target: " + spec);
        // With no trace given, payments log to the app identity's default trace file.
        return new AgentPaymentTarget(spec, timeoutMs, trace ?? new ZvtFileTrace());
    }
}
