/*
 * Disposable abstraction over ServiceInstaller: callers set name, display name, description, start
 * mode, parent and install context, then call Install or Uninstall with a saved-state table.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Solrovio.Setup.CustomActions.CustomActionHelper
{
    public interface IServiceInstaller : IDisposable
    {
        InstallContext Context { get; set; }
        string ServiceName { get; set; }
        string DisplayName { get; set; }
        string Description { get; set; }
        ServiceStartMode StartType { get; set; }
        ServiceProcessInstaller Parent { set; }

        void Install(Hashtable savedState);
        void Uninstall(Hashtable savedState);
    }
}
