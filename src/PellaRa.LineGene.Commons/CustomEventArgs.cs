using System;

namespace PellaRa.LineGene.Commons
{
    /// <summary>
    /// Event data that carries one value.
    /// </summary>
    public class CustomEventArgs<T> : EventArgs
    {
        public CustomEventArgs(T value)
        {
            this.Value = value;
        }

        public T Value { get; private set; }
    }
}
