using Norrerel.Shared;

namespace Norrerel.Client.UI
{
    // One cell of the keyboard sheet: the keys a player presses, and what the
    // sheet says they do.
    public sealed class KeyRow
    {
        /// <summary>
        /// readonly fixes only the reference. The constructor keeps the caller's array, so later
        /// changes to its elements show up in this row.
        /// </summary>
        public readonly string[] Keys;
        public readonly string What;

        public KeyRow(string[] keys, string what) { Keys = keys; What = what; }
    }

    // One race's or ship class's name as the UI writes it. `Label` goes into a
    // cell that wants one word; `Summary` explains a choice in the character panel.
    public sealed class NamedText
    {
        public readonly string Label;
        public readonly string Summary;

        public NamedText(string label, string summary) { Label = label; Summary = summary; }
    }
}
