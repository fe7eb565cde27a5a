// Stand-in for the trace engine's SDK types ProcessedEventData<T> and StreamingData<T>.
namespace Microsoft.Performance.SDK.Processing
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// A list of events that is filled, then finalized once and read.
    /// </summary>
    public class ProcessedEventData<T>
        : IReadOnlyList<T>
    {
        private readonly List<T> events = new List<T>();
        private bool finalized;

        public int Count => this.Read().Count;

        public T this[int index] => this.Read()[index];

        public void AddEvent(T data)
        {
            if (this.finalized)
            {
                throw new InvalidOperationException("The data is already finalized.");
            }

            this.events.Add(data);
        }

        public void FinalizeData() => this.finalized = true;

        public IEnumerator<T> GetEnumerator() => this.Read().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        private List<T> Read() => this.finalized ? this.events : throw new InvalidOperationException("The data is not finalized yet.");
    }

    /// <summary>
    /// Hands each element to its subscribers as soon as it is added.
    /// </summary>
    public class StreamingData<T>
    {
        public event Action<T> ElementAdded;

        public void AddElement(T element) => this.ElementAdded?.Invoke(element);
    }
}
