namespace Norrerel.Client.Core
{
    /// <summary>
    /// The language of the hosting page. This build has no page: there is
    /// no language to read and nothing to write.
    /// </summary>
    public static class PageLanguage
    {
        public static string Read()
        {
            // Null makes Loc fall through to the saved preference.
            return null;
        }

        public static void Write(string id)
        {
        }
    }
}
