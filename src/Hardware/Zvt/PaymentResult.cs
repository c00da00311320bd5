namespace LanlaRo.Hardware.Zvt;

/// <summary>Outcome of a payment as the payment agent reports it.</summary>
public sealed class PaymentResult
{
    /// <summary>
    /// The agent's word: "success", "aborted", "failed" …; only "success" means the card was charged.
    /// </summary>
    public string Status { get; set; } = "";
    public long AmountCents { get; set; }
    public PaymentReceipt? Receipt { get; set; }
    public string? Raw { get; set; }
}
