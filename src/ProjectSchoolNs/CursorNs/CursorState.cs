/*
 * Cursor states; None is 0 and Default is 1.
 */
namespace ProjectSchoolNs.CursorNs
{
    public enum CursorState
    {
        None,
        Default,
        Delete,
        PrepareCrawl,
        Crawl,
        Crawling,
    }
}
