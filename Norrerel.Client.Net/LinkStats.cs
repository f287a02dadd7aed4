namespace Norrerel.Client.Net
{
    /// How this client's copy of the battle is doing against the server's, for
    /// the on-screen link readout.
    public sealed class LinkStats
    {
        /// <summary>
        /// `Reason` is only set alongside a `Closed` status.
        /// </summary>
        public LinkStatus Status;

        /// Smoothed round-trip time, in ms; null until one has returned.
        public double? Rtt;

        /// How far ahead of the server the client is running, in ticks.
        public int Lead;

        /// Predictions contradicted by the server so far.
        public int Corrections;

        /// Of those, how many the client had to be told about outright; zero
        /// means the prediction has been clean since the link came up.
        public int Resyncs;

        /// Times the client gave up blending and jumped to the server's answer,
        /// because nothing deterministic could explain the disagreement.
        public int Snaps;

        /// The largest disagreement corrected since the last reading, in world
        /// units, at the moment the snapshot that exposed it arrived. Zero means
        /// the client kept up with the server; a large number that then returns
        /// to zero means it fell behind and caught back up. Reset on every read.
        public double WorstError;

        /// How often each catch-up speed has run since the last reading, so a
        /// client that has had to accelerate to stay in step reads as such.
        public int ClockUp;

        /// <summary>
        /// Count for the slower catch-up speed, kept over the same span as ClockUp.
        /// </summary>
        public int ClockDown;

        /// Craft in the world; the server's number, not the client's guess.
        public int Players;

        /// Set when `Status` is `Closed` because the client build is out of date.
        public string Reason;
    }
}
