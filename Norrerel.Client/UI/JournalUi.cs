using UnityEngine;
using UnityEngine.UIElements;

namespace Norrerel.Client.UI
{
    /// <summary>
    /// One line of the journal trail: when it happened and what it says.
    /// </summary>
    public sealed class JournalLine
    {
        public readonly string At;
        public readonly string Text;

        /// <summary>
        /// Both fields are readonly, so a line cannot change once built. No null check is made.
        /// </summary>
        public JournalLine(string at, string text)
        {
            At = at;
            Text = text;
        }
    }
}
