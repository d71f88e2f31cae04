/*
 * Counter incremented by one or by a given amount, returning a long.
 */
namespace MELSALIO.OIP.Common.Core.Diagnostics.Performance
{
    public interface IPerformanceCounter
    {
        long Increment();
        long IncrementBy(long value);
    }
}
