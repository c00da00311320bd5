namespace LanlaRo.Hardware.Zvt;

/// <summary>Receives payment trace lines.</summary>
public interface IZvtTrace
{
    /// <summary>
    /// Takes one trace line. ZvtFileTrace adds the timestamp.
    /// </summary>
    void Line(string text);
}
