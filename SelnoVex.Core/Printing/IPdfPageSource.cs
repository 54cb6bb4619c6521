/*
 * Abstraction over a PDF library: count pages, render one page as a gray image at a dpi, and get a
 * page's size.
 */
namespace SelnoVex.Core.Printing;

public interface IPdfPageSource
{
    int PageCount(byte[] pdf);
    GrayImage RenderPage(byte[] pdf, int page, double dpi);
    (double, double) PageSize(byte[] pdf, int page);
}
