namespace MELSALIO.OIP.Common.Core.Diagnostics.Performance
{
    /// <summary>
    /// Wrapper for a the Windows performance counter.  This class provides delegation to 
    /// <see cref="System.Diagnostics.PerformanceCounter"/> for testability purposes.
    /// </summary>
    public class PerformanceCounter : IPerformanceCounter, System.IDisposable
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PerformanceCounter"/> class.
        /// </summary>
        /// <param name="categoryName">Performance counter category.</param>
        /// <param name="counterName">Average counter name.</param>
        public PerformanceCounter(string categoryName, string counterName)
        {
            // Opened writable and reset to zero, which clears any value other processes recorded
            // on this counter.
            counter = new System.Diagnostics.PerformanceCounter(categoryName, counterName);
            counter.ReadOnly = false;
            counter.RawValue = 0L;
            counter.NextSample();
        }

        #endregion

        #region BaseDisposable

        /// <summary>
        /// Finalizes an instance of the <see cref="PerformanceCounter"/> class.
        /// </summary>
        ~PerformanceCounter()
        {
            this.Dispose(false);
        }

        /// <summary>Increments the counter by one.</summary>
        /// <returns>The updated counter value.</returns>
        public long Increment()
        {
            // Returns the counter value after the increment.
            return counter.Increment();
        }

        /// <summary>Increments the counter by the amount specified in the value parameter.</summary>
        /// <param name="value">The amount by which to increment the counter. </param>
        /// <returns>The updated counter value.</returns>
        public long IncrementBy(long value)
        {
            return counter.IncrementBy(value);
        }

        /// <summary>
        /// Dispose this object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose helper method.
        /// </summary>
        /// <param name="disposing">
        /// Dispose was called manualy.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The finalizer path passes false and disposes nothing. The wrapped counter then
                // relies on its own finalization.
                if (counter != null)
                    counter.Dispose();
            }
        }

        #endregion

        #region Members

        /// <summary>Performance counter.</summary>
        private readonly System.Diagnostics.PerformanceCounter counter;

        #endregion
    }
}
