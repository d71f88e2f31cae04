using System;
using System.Threading;
using System.Threading.Tasks;
using MELSALIO.OIP.Common.Core.Validation;

namespace MELSALIO.OIP.Common.Core.Timers
{
    public static class AsyncTimerFactory
    {
        /// <summary>
        /// Creates a timer that supports <code>asynchronously</code> delegate processing
        /// with specified handler for <paramref name="elapsedHandler"/>,
        /// <paramref name="interval"/> and <paramref name="cancelToken"/>.
        /// </summary>
        /// <param name="elapsedHandler">
        /// The delegate to process <code>asynchronously</code> on specified interval time.
        /// </param>
        /// <param name="interval">
        /// The interval time to process <paramref name="elapsedHandler"/>.
        /// </param>
        /// <param name="cancelToken">
        /// The cancellation token to stop the timer task.
        /// </param>
        /// <param name="timerTask">
        /// The created timer task for calling.
        /// </param>
        public static void Create(Func<CancellationToken, Task> elapsedHandler, TimeSpan interval, CancellationToken cancelToken, out Task timerTask)
        {
            Argument.Required(elapsedHandler, "elapsedHandler");

            timerTask = Task.Run(async () =>
            {
                while (true)
                {
                    // On cancellation the loop throws with the same token, so timerTask ends as
                    // canceled rather than faulted.
                    cancelToken.ThrowIfCancellationRequested();
                    // The delay comes before the handler, so the first run is one interval after
                    // start. Each interval is counted from the end of the previous run, so runs
                    // never overlap.
                    await Task.Delay(interval, cancelToken).ConfigureAwait(false);

                    // An exception from the handler ends the loop and faults timerTask; no later
                    // runs happen.
                    await elapsedHandler(cancelToken).ConfigureAwait(false);
                } 
            }, cancelToken);
        }
    }
}
