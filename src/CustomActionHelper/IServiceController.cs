/*
 * Disposable abstraction over a Windows service controller for reading status, starting, stopping,
 * waiting for a status and listing services.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;

namespace Solrovio.Setup.CustomActions.CustomActionHelper
{
    public interface IServiceController : IDisposable
    {
        ServiceControllerStatus Status { get; }

        string ServiceName { get; }

        void Start();

        List<IServiceController> GetServices();

        void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout);

        void Stop();
    }
}
