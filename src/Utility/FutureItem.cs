using System;

namespace RenteTia.Utility
{
    /// <summary>
    /// A value that arrives later. Setting Value, null included, makes it arrive and raises
    /// FutureHasArrived.
    /// </summary>
    public class FutureItem<T> : IFuture
    {
        private T value;

        public event EventHandler FutureHasArrived;

        public bool FutureIsHere { get; private set; }

        public T Value
        {
            get { return value; }
            set
            {
                this.value = value;
                FutureIsHere = true;
                FutureHasArrived?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
