/*
 * One rendered page for a label printer and how many copies of it to print.
 */
namespace SelnoVex.Core.Printing;

public sealed record LabelPage(MonoBitmap Bitmap, int Copies);
