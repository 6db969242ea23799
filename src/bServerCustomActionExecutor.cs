/*
 * Prepares and tidies up the CodeMeter licence runtime around its installer. Before the install,
 * the pre-steps stop the CodeMeter.exe service and write values under the 64-bit CodeMeter server
 * key: binding to the loopback address and 0 for three network switches. After the install, the
 * post-steps stop the service, remove firewall rules whose names contain three given strings, and
 * start the service again. A separate action uninstalls the bServerLicenseRuntime service. Service
 * controllers and installers come from factory funcs and are disposed after each use. In both the
 * stop and start helpers, a service that cannot be found counts as success.
 */
using System;
using Microsoft.Deployment.WindowsInstaller;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32;
using File = System.IO.File;
using Solrovio.Setup.CustomActions.CustomActionHelper;
using SystemInterface;
using SystemInterface.IO;

namespace Solrovio.Setup.CustomActions
{
    public class bServerCustomActionExecutor : CustomActionExecutorBase
    {
        public bServerCustomActionExecutor(Session session) : base(session)
        {
        }

        public bServerCustomActionExecutor(IFile fileWrapper, IDirectory directoryWrapper, IPath pathWrapper, IRegistryWrapper registryWrapper, IEnvironment environmentWrapper, ICustomActionLogger customActionLogger, SystemInterface.Diagnostics.IProcess processWrapper, Func<String, IServiceController> serviceControllerFactoryFunc, Func<IServiceInstaller> serviceInstallerFactoryFunc, Func<ICobriliBuilderControl> cobriliBuilderControlFactoryFunc)
            : base(fileWrapper, directoryWrapper, pathWrapper, registryWrapper, environmentWrapper, customActionLogger, processWrapper, serviceControllerFactoryFunc, serviceInstallerFactoryFunc, cobriliBuilderControlFactoryFunc)
        {
        }

        /// <summary>
        /// The name of the service removed by DoDeleteCodemeterService. It is static, so it can be
        /// read without an instance.
        /// </summary>
        public static string CodemeterRuntimeServiceName { get; } = "bServerLicenseRuntime";

        /// <summary>
        /// Do the pre steps for codemeter runtime install and set necessary registry keys 
        /// to disallow a network server 
        /// </summary>
        public ActionResult DoPreStepsForCodemeterRuntime()
        {
            // The stop result is ignored here, so the registry values are written even if the
            // service could not be stopped.
            this.DoForceStopService(@"CodeMeter.exe");

            this.CustomActionLogger.Log("Trying to set registry keys before codemeter install...");
            var codemeterRegistryPath = @"SOFTWARE\WIBU-SYSTEMS\CodeMeter\Server\CurrentVersion";

            // check if registry exist first 
            if (!this.RegistryWrapper.RegistryKeyExist64(codemeterRegistryPath))
            {
                this.CustomActionLogger.Log(String.Format(@"Codemeter registry node '{0}' not found.",
                    codemeterRegistryPath));
                // Creating the node in the 64-bit view lets the existence check in
                // SetPreInstallCodeMeterRegistryKeys pass. If the node is still absent there, that
                // method returns Failure.
                this.RegistryWrapper.CreateLocalMachineSubKey64(codemeterRegistryPath);
                this.CustomActionLogger.Log(String.Format(@"Codemeter registry node '{0}' created.",
                    codemeterRegistryPath));

                return this.SetPreInstallCodeMeterRegistryKeys(codemeterRegistryPath);
            }

            this.CustomActionLogger.Log(String.Format(@"Codemeter registry node '{0}' found.", codemeterRegistryPath));
            // Both branches end in the same call and differ only in the create step and its log
            // lines.
            return this.SetPreInstallCodeMeterRegistryKeys(codemeterRegistryPath);
        }

        /// <summary>
        /// Do the codemeter install specific steps
        /// </summary>
        public ActionResult DoPostStepsForCodemeterRuntime()
        {
            // A missing service counts as stopped, so only a stop that fails or times out aborts
            // here, before any firewall rule is touched.
            if (this.DoForceStopService(@"CodeMeter.exe") != ActionResult.Success)
            {
                return ActionResult.Failure;
            }

            // Each name is a substring match, and errors inside RemoveFirewallRules are only
            // logged, so these three calls never abort the sequence.
            this.RemoveFirewallRules("CodeMeterFWEx1");
            this.RemoveFirewallRules("CodeMeter Runtime Server");
            this.RemoveFirewallRules("CodeMeterFWExP22350UDP");

            // The service is started again only after the rules are removed. A start that times
            // out or throws makes the whole step fail.
            if (this.DoForceStartService(@"CodeMeter.exe") != ActionResult.Success)
            {
                return ActionResult.Failure;
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Set the necessary registry entries before the codemeter installer will be run.
        /// </summary>
        private ActionResult SetPreInstallCodeMeterRegistryKeys(String codemeterRegistryPath)
        {
            var registryKeyValues = new List<(string RegistryKey, object RegistryValue, RegistryValueKind RegistryKind)>
            {
                ("BindAddress", "127.0.0.1", RegistryValueKind.String),
                ("NetworkAccessFsb", 0, RegistryValueKind.DWord),
                ("IsNetworkServer", 0, RegistryValueKind.DWord),
                ("CmWebSocketApi", 0, RegistryValueKind.DWord)
            };

            // Checked again because the node may be missing; in that case nothing is written and
            // Failure is returned.
            if (this.RegistryWrapper.RegistryKeyExist64(codemeterRegistryPath))
            {
                // Values are written in list order in the 64-bit view, and each write is followed
                // by a log line with its name, value and kind.
                foreach (var (RegistryKey, RegistryValue, RegistryKind) in registryKeyValues)
                {
                    this.RegistryWrapper.SetValueWithType64(codemeterRegistryPath, RegistryKey, RegistryValue, RegistryKind);

                    this.CustomActionLogger.Log(String.Format("SetPreInstallCodeMeterRegistryKeys: Registrykey '{0}' set to '{1}' as '{2}'.", RegistryKey, RegistryValue, RegistryKind));
                }

                return ActionResult.Success;
            }

            this.CustomActionLogger.Log(String.Format(@"SetPreInstallCodeMeterRegistryKeys: '{0}' node not found.", codemeterRegistryPath));
            return ActionResult.Failure;
        }

        /// <summary>
        /// Do stop a service
        /// </summary>
        private ActionResult DoForceStopService(string serviceName)
        {
            this.CustomActionLogger.Log("Trying to stop the service [" + serviceName + "]");

            try
            {
                using (var serviceController = this.ServiceControllerFactoryFunc(serviceName))
                {
                    try
                    {
                        // Any InvalidOperationException from Stop is logged as the service not
                        // being found and returns success without waiting.
                        serviceController.Stop();
                    }
                    catch (InvalidOperationException)
                    {
                        this.CustomActionLogger.Log("The service " + serviceController.ServiceName + " was not found... ");
                        return ActionResult.Success;
                    }

                    try
                    {
                        // A service that does not reach Stopped within 10 minutes means failure.
                        // Any other exception, including one from the factory, reaches the outer
                        // catch and also means failure.
                        serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(10));
                    }
                    catch (System.ServiceProcess.TimeoutException)
                    {
                        this.CustomActionLogger.Log("The service " + serviceController.ServiceName + " couldn't be stopped in the timeframe of 10 minutes... ");
                        return ActionResult.Failure;
                    }
                }
            }
            catch (Exception e)
            {
                this.CustomActionLogger.Log(e, "DoForceStopService failed.");
                return ActionResult.Failure;
            }

            this.CustomActionLogger.Log("service [" + serviceName + "] successfully stopped! ");
            return ActionResult.Success;
        }

        /// <summary>
        /// Do start a service
        /// </summary>
        ActionResult DoForceStartService(string serviceName)
        {
            this.CustomActionLogger.Log("Trying to start the service [" + serviceName + "]");

            try
            {
                using (var serviceController = this.ServiceControllerFactoryFunc(serviceName))
                {
                    try
                    {
                        // Follows the same rule as the stop path: an InvalidOperationException
                        // from Start counts as success, and no wait follows.
                        serviceController.Start();
                    }
                    catch (InvalidOperationException)
                    {
                        this.CustomActionLogger.Log("The service " + serviceController.ServiceName + " was not found... ");
                        return ActionResult.Success;
                    }

                    try
                    {
                        // Waits up to 2 minutes for the service to reach Running.
                        serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(2));
                    }
                    catch (System.ServiceProcess.TimeoutException)
                    {
                        this.CustomActionLogger.Log("The service " + serviceController.ServiceName + " couldn't be started in the timeframe of 2 minutes... ");
                        return ActionResult.Failure;
                    }
                }
            }
            catch (Exception e)
            {
                // Also covers exceptions from the factory func, which are thrown outside the inner
                // try blocks.
                this.CustomActionLogger.Log(e, "DoForceStartService failed.");
                return ActionResult.Failure;
            }

            this.CustomActionLogger.Log("service [" + serviceName + "] successfully started! ");
            return ActionResult.Success;
        }

        /// <summary>
        /// Do stop and delete a service
        /// </summary>
        public ActionResult DoDeleteCodemeterService()
        {
            this.CustomActionLogger.Log("Trying to delete the service [" + CodemeterRuntimeServiceName + "]");

            using (var serviceInstaller = this.ServiceInstallerFactoryFunc())
            {
                // The log file name is a relative path, and no command-line arguments are passed.
                var logContext = new InstallContext("codemeterUninstallService.log", new string[0]);
                try
                {
                    // An ArgumentException while setting the context or the service name is
                    // failure, and no uninstall is attempted.
                    serviceInstaller.Context = logContext;
                    serviceInstaller.ServiceName = CodemeterRuntimeServiceName;
                }
                catch (ArgumentException exception)
                {
                    this.CustomActionLogger.Log(exception, "The ServiceInstaller instance for the service [ " + CodemeterRuntimeServiceName + " ] couldn't  be initalized.");
                    return ActionResult.Failure;
                }           

                try
                {
                    // null is passed as the saved state. A Win32Exception from the uninstall is
                    // logged and becomes Failure.
                    serviceInstaller.Uninstall(null);
                }
                catch (System.ComponentModel.Win32Exception exception)
                {
                    this.CustomActionLogger.Log(exception, "The service " + CodemeterRuntimeServiceName + " could not be deleted.");
                    return ActionResult.Failure;
                }
            }

            this.CustomActionLogger.Log("service [" + CodemeterRuntimeServiceName + "] successfully deleted! ");
            return ActionResult.Success;
        }

        /// <summary>
        /// Delete the given rule name in firewall policy
        /// </summary>
        /// <param name="ruleName"></param>
        private void RemoveFirewallRules(String ruleName)
        {
            try
            {
                this.CustomActionLogger.Log("Trying to delete rule '" + ruleName + "' from firewall...");
                // The firewall policy is obtained through COM by its ProgID, and its Rules
                // collection is then enumerated.
                NetFwTypeLib.INetFwPolicy2 firewallPolicy = (NetFwTypeLib.INetFwPolicy2)Activator.CreateInstance(
                Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

                foreach (NetFwTypeLib.INetFwRule firewallRule in firewallPolicy.Rules)
                {
                    // A case-sensitive substring test, so any rule whose name contains ruleName
                    // anywhere is removed, but "codemeter" would not match "CodeMeter".
                    if (firewallRule.Name.IndexOf(ruleName) != -1)
                    {
                        // Removal goes through a second policy object rather than the collection
                        // being enumerated. Remove is given the rule's name.
                        NetFwTypeLib.INetFwPolicy2 firewallPolicy2 = (NetFwTypeLib.INetFwPolicy2)Activator.CreateInstance(
                        Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

                        firewallPolicy2.Rules.Remove(firewallRule.Name);
                        this.CustomActionLogger.Log(firewallRule.Name + " has been deleted from Firewall Policy.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from COM creation, is logged with its message and
                // swallowed. Rules not yet reached in the loop stay in place.
                this.CustomActionLogger.Log("Error delete rule '" + ruleName + "' from firewall. Error: " + ex.Message);
            }
        }
    }
}
