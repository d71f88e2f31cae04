namespace MELSALIO.OIP.Common.Core.Diagnostics.Performance
{
    /// <summary>
    /// Mock peformance counter for use when performance counters are off (i.e. unit testing).
    /// </summary>
    public class MockPerformanceCounter : IPerformanceCounter
    {
        #region IPerformanceCounter

        /// <summary>
        /// No-op.
        /// </summary>
        /// <returns>0;</returns>
        public long Increment()
        {
            // Always returns 0, so callers must not rely on the returned count under this
            // implementation.
            return 0;
        }

        /// <summary>
        /// No-op.
        /// </summary>
        /// <param name="value">No-op.</param>
        /// <returns>0;</returns>
        public long IncrementBy(long value)
        {
            return 0;
        }

        #endregion
    }
}
