namespace LanlaRo.Hardware.Zvt;

/// <summary>A payment terminal that can take a payment, abort it and be probed.</summary>
public interface IPaymentTarget
{
    /// <summary>
    /// The amount is in cents. onIntermediate gets text updates while the payment runs.
    /// </summary>
    Task<PaymentResult> PayAsync(long amountCents, Action<string>? onIntermediate = null);
    Task AbortAsync();
    Task<bool> ProbeAsync();
}
