namespace Norrerel.Client.Net
{
    /// <summary>
    /// The engine's end of the hosting page's hand-off: the reconnect token, loading progress and
    /// the ready signal. In this build there is no page, so every call is inert.
    /// </summary>
    public static class PageDoor
    {
        /// <summary>Whether a hosting page is present. Always false in this build.</summary>
        public static bool Active
        {
            // A constant in this build, so any code guarded by Active never runs here.
            get { return false; }
        }

        /// <summary>The reconnect token lent by the page. Always null in this build.</summary>
        public static string TakeToken()
        {
            // Null, like an empty store, means there is no token to resume with.
            return null;
        }

        /// <summary>Ends the page's loading screen, naming the reason. No-op in this build.</summary>
        public static void Return(string reason)
        {
        }

        /// <summary>Reports loading progress to the page. No-op in this build.</summary>
        public static void Progress(float fraction, string message)
        {
        }

        /// <summary>Tells the page the engine is now running on its own. No-op in this build.</summary>
        public static void Ready()
        {
        }
    }
}
