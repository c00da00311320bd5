/*
 * Mutable holder of optional payment details; each property starts null until something sets it.
 */
namespace LanlaRo.Hardware.Zvt;

/// <summary>Card and receipt details of a completed payment.</summary>
public sealed class PaymentReceipt
{
    public string? CardBrand { get; set; }
    public string? Pan { get; set; }
    public string? TraceNumber { get; set; }
    public string? TerminalId { get; set; }
    public string? AuthCode { get; set; }
    public string? Aid { get; set; }
    public string? ReceiptText { get; set; }
    /// <summary>
    /// Kept in cents as a long; null means no amount was set, which stays distinct from zero.
    /// </summary>
    public long? AmountCents { get; set; }
}
