/*
 * Supplies a Task that is already complete. Each read of Complete creates a new one.
 */
using System.Threading.Tasks;

namespace MELSALIO.OIP.Common.Core.Threading.Tasks
{
    public static class TaskResult
    {
        public static Task Complete
        {
            get { return Task.FromResult<object>(null); }
        }
    }
}
