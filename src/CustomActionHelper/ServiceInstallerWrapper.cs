/*
 * Forwards each IServiceInstaller member to one System.ServiceProcess.ServiceInstaller, so the
 * executor base's factory can hand out a fresh installer per call while tests inject mocks.
 */
using System.Collections;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Solrovio.Setup.CustomActions.CustomActionHelper
{
    internal class ServiceInstallerWrapper : IServiceInstaller
    {
        readonly ServiceInstaller _instance;

        public ServiceInstallerWrapper()
        {
            // Created once per wrapper and never replaced, so every property set on the wrapper
            // configures the same installer that Install and Uninstall later run.
            _instance = new ServiceInstaller();
        }

        public InstallContext Context
        {
            get => _instance.Context;
            set => _instance.Context = value;
        }

        public string ServiceName
        {
            get => _instance.ServiceName;
            set => _instance.ServiceName = value;
        }

        public string DisplayName
        {
            get => _instance.DisplayName;
            set => _instance.DisplayName = value;
        }
        public string Description
        {
            get => _instance.Description;
            set => _instance.Description = value;
        }

        public ServiceStartMode StartType
        {
            get => _instance.StartType;
            set => _instance.StartType = value;
        }

        public ServiceProcessInstaller Parent
        {
            // Write-only, matching the interface; Parent ties this installer to the
            // ServiceProcessInstaller that holds the service account settings.
            set => _instance.Parent = value;
        }

        public void Dispose()
        {
            _instance?.Dispose();
        }

        public void Install(Hashtable savedState)
        {
            _instance?.Install(savedState);
        }

        public void Uninstall(Hashtable savedState)
        {
            _instance?.Uninstall(savedState);
        }
    }
}
