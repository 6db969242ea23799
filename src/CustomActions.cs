using System;
using System.Diagnostics.CodeAnalysis;
using System.Configuration.Install;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using System.IO;
using System.ServiceProcess;
using File = System.IO.File;
using Solrovio.Setup.CustomActions.CustomActionHelper;

namespace Solrovio.Setup.CustomActions
{
    /// <summary>
    /// Provides custom actions, that can be used by MSI Setup packages.
    /// </summary>
    public class CustomActions
    {

        #region DIP

        /// <summary>
        /// CA Backup all important files when uninstall older then 17r2
        /// </summary>
        [CustomAction]
        public static ActionResult BackupAllImportantApacheFiles(Session session)
        {
            // OLDBARADIPPATH holds the path to the old baraDIP.exe, and any non-empty OLDERTHEN17R2
            // value counts as true.
            var oldPathToBaraDipExe = session["OLDBARADIPPATH"];
            var olderThen17R2 = !String.IsNullOrEmpty(session["OLDERTHEN17R2"]);

            // create the helper 
            var cae = new DipCustomActionExecutor(session);

            return cae.DoBackupAllImportantApacheFiles(oldPathToBaraDipExe, olderThen17R2);
        }

        /// <summary>
        /// CA Delete all register keys for older then 17r2.
        /// </summary>
        [CustomAction]
        public static ActionResult DeleteAllRegistryKeys(Session session)
        {
            // create the helper 
            var cae = new DipCustomActionExecutor(session);

            return cae.DoDeleteAllRegistryKeys();
        }

        /// <summary>
        /// CA Set the register key 'CurrentCommunicationProtocol'
        /// Copy and restore the correct stuff
        /// </summary>
        [CustomAction]
        public static ActionResult SetBaraDIPCurrentCommunicationProtocol(Session session)
        {
            var apacheConfFolder = session["CONF"];
            var olderThen17R2 = !String.IsNullOrEmpty(session["OLDERTHEN17R2"]);

            // create the helper 
            var cae = new DipCustomActionExecutor(session);

            return cae.DoSetBaraDIPCurrentCommunicationProtocol(apacheConfFolder, olderThen17R2);
        }

        /// <summary>
        /// CA Fix the registry from 64 bit from older products.
        /// </summary>
        [CustomAction]
        public static ActionResult Fix32BitRegistry(Session session)
        {
            // create the helper 
            var cae = new DipCustomActionExecutor(session);

            return cae.DoFix32BitRegistry();
        }

        /// <summary>
        /// CA Backup from old registry entries.
        /// </summary>
        [CustomAction]
        public static ActionResult BackupOldRegistryEntries(Session session)
        {
            // create the helper 
            var cae = new DipCustomActionExecutor(session);

            return cae.DoBackupOldRegistryEntries();
        }

        /// <summary>
        /// CA Restore from old registry entries.
        /// </summary>
        [CustomAction]
        public static ActionResult RestoreOldRegistryEntries(Session session)
        {
            // create the helper 
            var cae = new DipCustomActionExecutor(session);

            return cae.DoRestoreOldRegistryEntries();
        }


        #endregion

        #region bServer
        /// <summary>
        /// Delete the Codemeter service
        /// </summary>
        [CustomAction]
        public static ActionResult DeleteCodemeterService(Session session)
        {
            var cae = new bServerCustomActionExecutor(session);
            return cae.DoDeleteCodemeterService();
        }

        /// <summary>
        /// Pre steps for Codemeter runtime (Set registry keys, stop service)
        /// </summary>
        [CustomAction]
        public static ActionResult PreStepsForCodemeterRuntime(Session session)
        {
            var cae = new bServerCustomActionExecutor(session);
            return cae.DoPreStepsForCodemeterRuntime();
        }

        /// <summary>
        /// Post steps for Codemeter runtime (Remove fw rules, stop and start service)
        /// </summary>
        [CustomAction]
        public static ActionResult PostStepsForCodemeterRuntime(Session session)
        {
            var cae = new bServerCustomActionExecutor(session);
            return cae.DoPostStepsForCodemeterRuntime();
        }

        #endregion

        #region management center

        /// <summary>
        /// Import Cobrili Master Helpset
        /// </summary>
        [CustomAction]
        public static ActionResult ImportCobriliMasterHelpset(Session session)
        {
            // APPDIR is passed as the helpset root; the executor appends paths to it with no
            // separator.
            var installDir = session["APPDIR"];
            var cae = new ManagementCenterCustomActionExecutor(session);
            var result = cae.DoImportCobriliMasterHelpset(installDir);
            if (result == ActionResult.Success)
            {
                // The error state is set to "0" only on success; on failure the property keeps
                // whatever value it had.
                session["CACOBRILIERRORSTATE"] = "0";
            }
            return result;
        }

        /// <summary>
        /// Imports every .cobz under APPDIR\helpsets and clears the error state only when all of
        /// them succeed.
        /// </summary>
        [CustomAction]
        public static ActionResult ImportCobriliHelpsets(Session session)
        {
            var installDir = session["APPDIR"];
            var cae = new ManagementCenterCustomActionExecutor(session);
            var result = cae.DoImportCobriliHelpsets(installDir);
            if (result == ActionResult.Success)
            {
                session["CACOBRILIERRORSTATE"] = "0";
            }
            return result;
        }

        #endregion

        #region gateway

        /// <summary>
        /// Do a backup from gateway configs before the uninstall process always running.
        /// bMS_gateway was a product before.
        /// </summary>
        [CustomAction]
        public static ActionResult DoBackupGatewayConfig(Session session)
        {
            // OLDPRODUCTS is used as a single product code for the registry path; an empty value
            // makes the backup fail.
            var oldProducts = session["OLDPRODUCTS"];
            var cae = new bGatewayCustomActionExecutor(session);
            return cae.DoBackupGatewayConfig(oldProducts);
        }

        #endregion
    }
}
