// Stand-in for the trace engine's SDK types Timestamp and ReadOnlyHashSet<T>.
namespace Microsoft.Performance.SDK
{
    using System.Collections.Generic;

    /// <summary>
    /// A point in the trace, in nanoseconds.
    /// </summary>
    public readonly record struct Timestamp(long ToNanoseconds);

    /// <summary>
    /// A read-only view of a set.
    /// </summary>
    public class ReadOnlyHashSet<T>
    {
        private readonly HashSet<T> set;

        public ReadOnlyHashSet(HashSet<T> set)
        {
            this.set = set;
        }

        public bool Contains(T item) => this.set.Contains(item);
    }
}
