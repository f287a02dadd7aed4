using System.Collections.Generic;

namespace Norrerel.Shared
{
    /// <summary>A star portal kind: the pieces that open it, its waves and its reward.</summary>
    public sealed class StarPortalDef
    {
        public string Id = "";
        public string Label = "";
        public double Pieces;
        public double Waves;
        /// <summary>The difficulty factor of its waves.</summary>
        public double Factor;
        /// <summary>The share of piece draws that land on it.</summary>
        public double Weight;
        public double RewardL4;
        public double RewardL5;
        public double MaterialsTier;
    }

    /// <summary>An opened star portal gate standing in a sector, with its run's wave and lives.</summary>
    public sealed class PortalGate
    {
        public string Kind = "";
        public string Sector = "";
        public double X;
        public double Z;
        public double Wave;
        public double Lives;
    }

    /// <summary>One spin's prize: a portal piece, or a count of prizes of a tier.</summary>
    public sealed class PortalSpin
    {
        public string? Piece;
        public double Tier;
        public double Count;
    }

    /// <summary>The state of a star portal run as its pilot sees it.</summary>
    public sealed class PortalRunView
    {
        public string Kind = "";
        public string Wing = "";
        /// <summary>The wave on the field; below 1 nothing is.</summary>
        public double FieldWave;
        public double Wave;
        public double Waves;
        public double Lives;
        public string Phase = "";
        /// <summary>Seconds left in this phase.</summary>
        public double Left;
    }

    /// <summary>A list whose length is fixed when it is made.</summary>
    public sealed class FixedList<T> : IReadOnlyList<T>
    {
        readonly T[] items;

        /// <summary>
        /// The array is kept, not copied, so later writes to it show through this list; only its
        /// length can't change.
        /// </summary>
        public FixedList(T[] items) { this.items = items; }

        public int Count => items.Length;
        /// <summary>
        /// An index outside 0 to Count - 1 throws IndexOutOfRangeException from the array.
        /// </summary>
        public T this[int index] => items[index];

        /// <summary>
        /// The cast picks the array's generic enumerator; the array's own GetEnumerator gives only
        /// the non-generic one.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
