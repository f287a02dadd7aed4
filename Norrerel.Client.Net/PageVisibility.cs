namespace Norrerel.Client.Net
{
    /// <summary>Whether the page is hidden. In this build there is no page to ask, so the answer is
    /// always no.</summary>
    public static class PageVisibility
    {
        public static bool Hidden()
        {
            // Always false, so a session asking this treats the page as visible at all times.
            return false;
        }
    }
}
