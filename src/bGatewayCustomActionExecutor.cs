/*
 * Copies the gateway's configuration file to the temp folder so it survives the uninstall of an
 * older product. The value passed in names an entry under the 32-bit Uninstall node in HKLM, and
 * that entry's InstallLocation value gives the install folder. Either bGateway.exe.config or,
 * failing that, the older bMS_gateway.exe.config is copied, and both land under the name
 * bGateway.exe.config. Each missing piece along the way (product value, registry key,
 * InstallLocation, folder, config file) is logged and returns Failure.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Configuration.Install;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using System.IO;
using System.ServiceProcess;
using File = System.IO.File;
using Solrovio.Setup.CustomActions.CustomActionHelper;
using SystemInterface;
using SystemInterface.IO;

namespace Solrovio.Setup.CustomActions
{
    /// <summary>
    /// Provides custom actions, that can be used by MSI Setup packages.
    /// </summary>
    public class bGatewayCustomActionExecutor: CustomActionExecutorBase
    {
        public bGatewayCustomActionExecutor(Session session) : base(session)
        {
        }

        public bGatewayCustomActionExecutor(IFile fileWrapper, IDirectory directoryWrapper, IPath pathWrapper, IRegistryWrapper registryWrapper, IEnvironment environmentWrapper, ICustomActionLogger customActionLogger, SystemInterface.Diagnostics.IProcess processWrapper, Func<String, IServiceController> serviceControllerFactoryFunc, Func<IServiceInstaller> serviceInstallerFactoryFunc, Func<ICobriliBuilderControl> cobriliBuilderControlFactoryFunc)
            : base(fileWrapper, directoryWrapper, pathWrapper, registryWrapper, environmentWrapper, customActionLogger, processWrapper, serviceControllerFactoryFunc, serviceInstallerFactoryFunc, cobriliBuilderControlFactoryFunc)
        {
        }

        /// <summary>
        /// Do a backup from gateway configs before the uninstall process always running
        /// </summary>
        /// <param name="oldProducts"></param>
        public ActionResult DoBackupGatewayConfig(String oldProducts)
        {
            const String bMSConfigName = @"bMS_gateway.exe.config";
            const String bGatewayConfigName = @"bGateway.exe.config";

            // A null or empty OLDPRODUCTS value is treated as no earlier product being present and
            // is reported as failure.
            if (string.IsNullOrEmpty(oldProducts))
            {
                CustomActionLogger.Log(String.Format("Not found an old product of {0}.", "bGateway"));
                return ActionResult.Failure;
            }
            else
            {
                // The value is used verbatim as the key name under the Uninstall node of the
                // WOW6432Node view; for example, "X" gives "...\Uninstall\X".
                var bGatewayRegistryPath = String.Format(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{0}", oldProducts);
                const String bGatewayRegistryInstallLocation = @"InstallLocation";

                using (var bGatewayRegistry = RegistryWrapper.OpenLocalMachineSubKey(bGatewayRegistryPath, false))
                {
                    // The key counts as found only when it is a SolrovioRegistryKeyWrap that holds
                    // an actual key instance. Any other result falls through to the not-found
                    // branch at the end.
                    if (bGatewayRegistry is SolrovioRegistryKeyWrap bGatewayRegistryKey && bGatewayRegistryKey.HasRegistryKeyInstance())
                    {
                        CustomActionLogger.Log(String.Format("Found node {0}", bGatewayRegistry));
                        if (RegistryWrapper.ValueExists(bGatewayRegistry, bGatewayRegistryInstallLocation))
                        {
                            // InstallLocation is used by plain concatenation, so it must end with
                            // a path separator: "C:\Gateway\" gives
                            // "C:\Gateway\bGateway.exe.config".
                            var bGatewayPath = RegistryWrapper.GetValue(bGatewayRegistry, bGatewayRegistryInstallLocation);

                            if (DirectoryWrapper.Exists(bGatewayPath))
                            {
                                // The current config name wins, and the older bMS_gateway name is
                                // tried only if the current file is absent.
                                if (FileWrapper.Exists(bGatewayPath + bGatewayConfigName))
                                {
                                    FileWrapper.Copy(bGatewayPath + bGatewayConfigName, PathWrapper.GetTempPath() + @"\" + bGatewayConfigName, true);
                                    CustomActionLogger.Log(String.Format("Successfully copied {0} to backup folder.", bGatewayConfigName));
                                    return ActionResult.Success;
                                }
                                else if (FileWrapper.Exists(bGatewayPath + bMSConfigName))
                                {
                                    // The older file is copied under the current name, so both
                                    // branches leave the backup at the same temp path, overwriting
                                    // any earlier copy.
                                    FileWrapper.Copy(bGatewayPath + bMSConfigName, PathWrapper.GetTempPath() + @"\" + bGatewayConfigName, true);
                                    CustomActionLogger.Log(String.Format("Successfully copied {0} to backup folder ('{1}').", bMSConfigName, bGatewayConfigName));
                                    return ActionResult.Success;
                                }
                                else
                                {
                                    // The install folder exists but holds neither of the two
                                    // config files.
                                    CustomActionLogger.Log(String.Format("No config files found. ({0}, {1})", bMSConfigName, bGatewayConfigName));
                                    return ActionResult.Failure;
                                }
                            }
                            else
                            {
                                CustomActionLogger.Log("Old path from bGateway not exists.");
                                return ActionResult.Failure;
                            }
                        }
                        else
                        {
                            CustomActionLogger.Log(String.Format("Registry key '{0}' in '{1}' not found.", bGatewayRegistryInstallLocation, bGatewayRegistryPath));
                            return ActionResult.Failure;
                        }
                    }
                    else
                    {
                        CustomActionLogger.Log(String.Format("Registry key '{0}' not found.", bGatewayRegistryPath));
                        return ActionResult.Failure;
                    }
                }
            }
        }

    }
}
