using System.Collections.Generic;

namespace SCADA.Drive
{
    /// <summary>
    /// 由两个值组成的分组键(用于 ToLookup),两个值都相等时键相等
    /// </summary>
    internal class GroupKey<A, B>
    {
        public GroupKey(A first, B second)
        {
            First = first;
            Second = second;
        }

        public A First { get; }

        public B Second { get; }

        public override bool Equals(object obj)
        {
            return obj is GroupKey<A, B> other
                && EqualityComparer<A>.Default.Equals(First, other.First)
                && EqualityComparer<B>.Default.Equals(Second, other.Second);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((First?.GetHashCode() ?? 0) * 397) ^ (Second?.GetHashCode() ?? 0);
            }
        }
    }
}
