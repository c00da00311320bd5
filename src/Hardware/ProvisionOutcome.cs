namespace LanlaRo.Hardware;

/// <summary>Result of setting up a printer.</summary>
public enum ProvisionOutcome
{
    Created,
    AlreadyOk,
    PortCorrected,
    NoPrinterFound,
    Ambiguous,
    /// <summary>
    /// The setup needs administrator rights to go on.
    /// </summary>
    NeedsElevation,
    Failed,
}
