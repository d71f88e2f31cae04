namespace MELSALIO.OIP.Common.Core.Service
{
    /// <summary>
    /// A service that can be started and stopped.
    /// </summary>
    public interface IService
    {
        void Start();

        void Stop();
    }
}
