namespace MELSALIO.OIP.Common.Core.Diagnostics.Performance
{
    /// <summary>
    /// Mock average peformance counter for use when performance counters are off (i.e. unit testing).
    /// </summary>
    public class MockAveragePerformanceCounter : IAveragePerformanceCounter
    {
        #region IAveragePerformanceCounter

        /// <summary>
        /// Ignores both arguments, so code can record averages with no counter categories
        /// installed.
        /// </summary>
        public void IncrementBy(long baseValue, long value)
        {
            // Do nothing
        }

        #endregion
    }
}
