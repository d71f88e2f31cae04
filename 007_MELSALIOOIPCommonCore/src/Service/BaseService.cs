using MELSALIO.OIP.Common.Core.ExceptionHandling;

namespace MELSALIO.OIP.Common.Core.Service
{
    /// <summary>
    /// Subclasses override OnStart and OnStop. The double-checked flag runs each at most once per
    /// start/stop cycle, and after Stop the service can be started again.
    /// </summary>
    public abstract class BaseService : BaseDisposable, IService
    {
        #region Service interfaces

        public void Start()
        {
            // Why we use double check-out here?
            // We don't care about the performance here so this will not influence any performance.
            // Besides, this can assure that OnStart() will be called at most once.
            if (!started)
            {
                lock (sync)
                {
                    if (!started)
                    {
                        // The flag is set before OnStart runs. If OnStart fails, the service still
                        // counts as started, and a later Start will not retry it.
                        started = true;
                        // Make sure OnStart logic be executed at most once.
                        ExceptionWrapperHandler.Invoke<ServiceException>(OnStart);
                    }
                }
            }
        }

        public void Stop()
        {
            // Why we use double check-out here?
            // We don't care about the performance here so this will not influence any performance.
            // Besides, this can assure that OnStop() will be called at most once.
            if (started)
            {
                lock (sync)
                {
                    if (started)
                    {
                        ExceptionWrapperHandler.Invoke<ServiceException>(OnStop);
                        // The flag is cleared only after OnStop returns. If OnStop throws, the
                        // service stays started and a later Stop calls OnStop again.
                        started = false;
                    }
                }
            }
        }

        #endregion

        readonly object sync = new object();
        bool started;

        protected virtual void OnStart()
        {
            // Dummy
        }

        protected virtual void OnStop()
        {
            // Dummy
        }
    }
}
