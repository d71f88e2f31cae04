using System;

namespace MELSALIO.OIP.Common.Core
{
    /// <summary>
    /// IDisposable with dispose implementation
    /// </summary>
    public abstract class BaseDisposable : IDisposable
    {
        /// <summary>
        /// Finalizes an instance of the <see cref="BaseDisposable"/> class. 
        /// </summary>
        ~BaseDisposable()
        {
            // Runs only when Dispose was never called, and passes false so derived classes skip
            // managed members that may already be finalized.
            this.Dispose(false);
        }

        /// <summary>
        /// Dispose helper method.
        /// </summary>
        /// <param name="disposing">
        /// Dispose was called manualy.
        /// </param>
        protected abstract void Dispose(bool disposing);

        #region IDisposable Members

        /// <summary>
        /// Dispose this object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Dispose has run, so the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
