/*
 * Lets other code report the page total and the current page to a viewer.
 */
namespace Obrabex.Applications.DocumentViewer
{
    public interface IViewer
    {
        void SetTotalPages(int count);
        void SetCurrentPage(int page);
    }
}
