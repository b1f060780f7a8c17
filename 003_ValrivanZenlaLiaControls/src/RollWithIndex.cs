using System;

namespace Valrivan.ZenlaLia.Controls
{
    /// <summary>
    /// Key of a message control in AutoRollingControl: the pass through the list and the index in
    /// it. Equal when both are equal.
    /// </summary>
    public struct RollWithIndex : IEquatable<RollWithIndex>
    {
        public RollWithIndex(int roll, int index)
        {
            Roll = roll;
            Index = index;
        }

        public int Roll { get; private set; }

        public int Index { get; private set; }

        public bool Equals(RollWithIndex other)
        {
            return Roll == other.Roll && Index == other.Index;
        }

        public override bool Equals(object obj)
        {
            return obj is RollWithIndex && Equals((RollWithIndex)obj);
        }

        public override int GetHashCode()
        {
            return (Roll * 397) ^ Index;
        }
    }
}
