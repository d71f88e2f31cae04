namespace MELSALIO.OIP.Common.Core.Diagnostics.Performance
{
    /// <summary>
    /// Implements an average performance counter that has a raw value and raw base.
    /// The raw value is divided by the raw base to calculated performance results.
    /// </summary>
    public class AveragePerformanceCounter : IAveragePerformanceCounter, System.IDisposable
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AveragePerformanceCounter"/> class.
        /// This class sets the raw value and raw base to 0.
        /// </summary>
        /// <param name="categoryName">Performance counter category.</param>
        /// <param name="counterName">Average counter name.</param>
        public AveragePerformanceCounter(string categoryName, string counterName)
        {
            // Both counters are opened writable and reset to zero, so each instance starts a fresh
            // average and resets any value an earlier instance left.
            counter = new System.Diagnostics.PerformanceCounter(categoryName, counterName);
            counter.ReadOnly = false;
            counter.RawValue = 0L;
            // Takes a first sample, so later calculated values have a baseline.
            counter.NextSample();

            // The base counter must exist in the same category with the name of the average
            // counter plus "Base".
            baseCounter = new System.Diagnostics.PerformanceCounter(categoryName, counterName + "Base");
            baseCounter.ReadOnly = false;
            baseCounter.RawValue = 0L;
            baseCounter.NextSample();
        }

        #endregion

        #region BaseDisposable

        /// <summary>
        /// Finalizes an instance of the <see cref="AveragePerformanceCounter"/> class.
        /// </summary>
        ~AveragePerformanceCounter()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Increments the average by the <paramref name="value"/> amount and the base by the <paramref name="baseValue"/> amount.
        /// </summary>
        /// <param name="baseValue">The amount by which to increment the base.</param>
        /// <param name="value">The amount by which to increment the count.</param>
        public void IncrementBy(long baseValue, long value)
        {
            // The value is updated before the base. A reader sampling between the two calls can
            // see an average that is briefly too high.
            counter.IncrementBy(value);
            baseCounter.IncrementBy(baseValue);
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
                // Both counters are set in the constructor. The null checks only matter if the
                // constructor threw partway and a finalizer still runs.
                if (counter != null)
                    counter.Dispose();
                if (baseCounter != null)
                    baseCounter.Dispose();
            }
        }

        #endregion

        #region Members

        /// <summary>Performance counter which holds the sum of all the individual counter values.</summary>
        private readonly System.Diagnostics.PerformanceCounter counter;

        /// <summary>Performance counter which holds the number of operations in the measured time period.</summary>
        private readonly System.Diagnostics.PerformanceCounter baseCounter;

        #endregion
    }
}
