/*
 * What the scale service needs of a scale driver, and what a serial driver needs of the parser
 * for its protocol.
 */
namespace SelnoVex.Core.Weighing;

public interface IScaleDriver : IDisposable
{
    event Action<string>? RawLog;
    string Description { get; }
    void Open();
    /// <summary>One reading, or null when nothing complete arrived in time.</summary>
    ScaleReading? Read();
    bool CanZero { get; }
    bool CanTare { get; }
    bool Zero(out string? message);
    bool Tare(out string? message);
    bool ClearTare(out string? message);
    bool SetUnitPrice(decimal pricePerKg, out string? message);
}

public interface IScaleParser
{
    /// <summary>Bytes that ask for a reading; null when the scale streams on its own.</summary>
    byte[]? Request { get; }
    byte[]? ZeroCommand { get; }
    byte[]? TareCommand { get; }
    byte[]? ClearTareCommand { get; }
    /// <summary>Takes received bytes and yields each reading they complete.</summary>
    IEnumerable<ScaleReading> Feed(ReadOnlySpan<byte> data);
}
