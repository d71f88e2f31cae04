/*
 * Times a scope. The wrapped timer starts when the instance is constructed, and Dispose stops it
 * and passes the elapsed milliseconds to Stopped subscribers.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace MELSALIO.OIP.Common.Core.Diagnostics
{
    public class Stopwatch : IDisposable
    {
        [SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly", Justification = "OK here.")]
        public event Action<long> Stopped;

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        readonly System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();

        ~Stopwatch()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose does any work. The finalizer passes false, so Stopped is
            // never raised during finalization.
            if (disposing && stopwatch != null)
            {
                if (stopwatch.IsRunning)
                {
                    stopwatch.Stop();

                    if (Stopped != null)
                    {
                        Stopped(stopwatch.ElapsedMilliseconds);
                    }
                }

                stopwatch.Dispose();

                // Clearing Stopped releases the subscribers. Because the timer is no longer
                // running, a second Dispose does not raise the event again.
                Stopped = null;
            }
        }
    }
}
