using System;
using System.Collections.Generic;
using System.ServiceProcess;

namespace Solrovio.Setup.CustomActions.CustomActionHelper
{
    /// <inheritdoc />
    /// <summary>
    /// Wrapper for System.ServiceProcess.ServiceController..
    /// </summary>
    public class ServiceControllerWrapper : IServiceController
    {
        /// <summary>
        /// ServiceControllerInstance
        /// </summary>
        readonly ServiceController _instance;

        /// <summary>
        /// Initializes a new serviceControllerWrapper.
        /// </summary>
        public ServiceControllerWrapper()
        {
        }

        /// <summary>
        /// Initializes a new ServiceControllerWrapper with the given ServiceController instance..
        /// </summary>
        /// <param name="instance"></param>
        public ServiceControllerWrapper(ServiceController instance)
        {
            // Only this constructor rejects null; the parameterless and string constructors can
            // leave _instance null.
            _instance = instance ?? throw new ArgumentNullException();
        }

        public ServiceControllerWrapper(string serviceShortName)
        {
            // With a null name _instance stays null; ServiceName, Stop and Dispose allow for that,
            // while Status, Start and WaitForStatus throw NullReferenceException.
            if (serviceShortName != null)
                _instance = new ServiceController(serviceShortName);
        }

        /// <inheritdoc />
        /// <summary>
        /// Stati of the service.
        /// </summary>
        public ServiceControllerStatus Status => _instance.Status;

        /// <inheritdoc />
        /// <summary>
        /// Short name of the controlled service.
        /// </summary>
        public string ServiceName => _instance?.ServiceName;

        /// <inheritdoc />
        public void Start()
        {
            _instance.Start();
        }

        /// <inheritdoc />
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            _instance.WaitForStatus(desiredStatus, timeout);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
        }

        /// <inheritdoc />
        public virtual List<IServiceController> GetServices()
        {
            // Static call, so it lists every service on the machine whatever service this wrapper
            // controls.
            var services = ServiceController.GetServices();
            var res = new List<IServiceController>();
            foreach (var serviceController in services)
            {
                // Each returned wrapper owns its ServiceController, so the caller should dispose
                // every entry in the list.
                res.Add(new ServiceControllerWrapper(serviceController));
            }

            return res;
        }

        public void Stop()
        {
            _instance?.Stop();
        }

        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the managed disposal path releases the controller; there is no finalizer
            // calling Dispose(false).
            if (_instance != null && disposing)
                _instance.Dispose();
        }
    }
}
