/*
 * Optional values a barcode may carry; each defaults to null.
 */
namespace SelnoVex.Core.Weighing;

public sealed record BarcodeExtras(int? Quantity = null, decimal? UnitPrice = null,
    DateTime? Packed = null, long? PackNo = null, int? OperatorNo = null);
