using System;

namespace DraviDor.Utility
{
    /// <summary>
    /// A value that may be absent.
    /// </summary>
    public abstract class Option<T>
    {
        public abstract bool IsSome { get; }
        public bool IsNone { get { return !IsSome; } }
        public abstract T Value { get; }
    }

    public sealed class Some<T> : Option<T>
    {
        private readonly T value;
        public Some(T value) { this.value = value; }
        public override bool IsSome { get { return true; } }
        public override T Value { get { return value; } }
    }

    public sealed class None<T> : Option<T>
    {
        public override bool IsSome { get { return false; } }
        public override T Value { get { throw new InvalidOperationException("The option has no value."); } }
    }
}
