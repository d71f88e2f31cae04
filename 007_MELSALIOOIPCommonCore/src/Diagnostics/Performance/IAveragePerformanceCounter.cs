/*
 * Counter that adds a value together with a base value in one call.
 */
namespace MELSALIO.OIP.Common.Core.Diagnostics.Performance
{
    public interface IAveragePerformanceCounter
    {
        void IncrementBy(long baseValue, long value);
    }
}
