/*
 * Imports Cobrili helpset packages found under the helpsets folder of an install directory. A
 * builder control is created by the factory func for each call and disposed when that call ends.
 * The master import checks for one fixed file and imports it alone. The general import collects
 * all .cobz files in the folder tree, tries every one even after a failure, and reports failure if
 * any of them failed. ImportCobz is the shared step that turns return values, error messages and
 * exceptions into one logged true or false.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Configuration.Install;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using System.IO;
using System.ServiceProcess;
using System.Linq;
using File = System.IO.File;
using Solrovio.Setup.CustomActions.CustomActionHelper;
using SystemInterface;
using SystemInterface.IO;

namespace Solrovio.Setup.CustomActions
{
    /// <summary>
    /// Provides custom actions for the management center.
    /// </summary>
    public class ManagementCenterCustomActionExecutor : CustomActionExecutorBase
    {
        public ManagementCenterCustomActionExecutor(Session session) : base(session)
        {
        }

        public ManagementCenterCustomActionExecutor(IFile fileWrapper, IDirectory directoryWrapper, IPath pathWrapper, IRegistryWrapper registryWrapper, IEnvironment environmentWrapper, ICustomActionLogger customActionLogger, SystemInterface.Diagnostics.IProcess processWrapper, Func<String, IServiceController> serviceControllerFactoryFunc, Func<IServiceInstaller> serviceInstallerFactoryFunc, Func<ICobriliBuilderControl> cobriliBuilderControlFactoryFunc)
            : base(fileWrapper, directoryWrapper, pathWrapper, registryWrapper, environmentWrapper, customActionLogger, processWrapper, serviceControllerFactoryFunc, serviceInstallerFactoryFunc, cobriliBuilderControlFactoryFunc)
        {
        }

        public ActionResult DoImportCobriliMasterHelpset(String installdir)
        {
            this.CustomActionLogger.Log("Trying to import Cobrili Master helpset...");
            // installdir is joined without a separator, so it must end with a backslash: "C:\App\"
            // gives "C:\App\helpsets\solrovio-MasterHelpset.cobmz". The .cobmz extension also
            // keeps this file out of the .cobz scan used for ordinary helpsets.
            var masterHelpsetFile = installdir + @"helpsets\solrovio-MasterHelpset.cobmz";

            if (!this.FileWrapper.Exists(masterHelpsetFile))
            {
                this.CustomActionLogger.Log(String.Format("Master Helpset file ('solrovio-MasterHelpset.cobmz') could not be found. (Path: {0})", masterHelpsetFile));
                return ActionResult.Failure;
            }

            // The builder control is created only once the file is known to exist, and it is
            // disposed whether or not the import succeeds.
            using (var cobrili = CobriliBuilderControlFactoryFunc())
            {
                if (this.ImportCobz(cobrili, masterHelpsetFile, true))
                {
                    return ActionResult.Success;
                }
            }

            // Reached when ImportCobz reported an error or an exception, which it has already
            // logged.
            return ActionResult.Failure;
        }

        public ActionResult DoImportCobriliHelpsets(String installdir)
        {
            this.CustomActionLogger.Log("Trying to import Cobrili helpsets...");

            // Starts as true and is ANDed with each file's result, so one failed file leaves it
            // false for the rest of the run.
            var noError = true;

            var filesToImport = new List<String>();
            var helpsetsDirectory = installdir + @"helpsets\";

            if (!this.DirectoryWrapper.Exists(helpsetsDirectory))
            {
                this.CustomActionLogger.Log(String.Format(@"The helpsets directory not exists (path: {0})", helpsetsDirectory));
                return ActionResult.Failure;
            }

            this.UpdateFilesToImport(helpsetsDirectory, filesToImport);

            // A helpsets folder with no .cobz file, even in its subfolders, counts as failure
            // rather than as nothing to do.
            if (filesToImport.Count == 0)
            {
                this.CustomActionLogger.Log(String.Format(@"The helpsets directory not contains any helpsets. (path: {0})", helpsetsDirectory));
                return ActionResult.Failure;
            }

            using (var cob = this.CobriliBuilderControlFactoryFunc())
            {
                filesToImport.ForEach(file =>
                {
                    // The compound &= always evaluates ImportCobz, so every file is still tried
                    // after an earlier failure, and one shared builder serves the whole batch.
                    noError &= this.ImportCobz(cob, file, false);
                });
            }

            if (!noError)
            {
                return ActionResult.Failure;
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Walks the tree depth-first, adding a folder's own files before visiting its subfolders.
        /// The ".cobz" check is case-sensitive, so a name ending in ".COBZ" is skipped.
        /// </summary>
        private void UpdateFilesToImport(String path, List<String> filesToImport)
        {
            var files = this.DirectoryWrapper.GetFiles(path);

            foreach (var file in files)
            {
                if (file.EndsWith(".cobz"))
                {
                    filesToImport.Add(file);
                }
            }

            var subdirectories = this.DirectoryWrapper.GetDirectories(path);

            foreach (var subdirectory in subdirectories)
            {
                this.UpdateFilesToImport(subdirectory, filesToImport);
            }
        }

        /// <summary>
        /// A false return, a non-blank last error message even alongside a true return, or any
        /// exception counts as failure. Each case is logged with the file path, and the method
        /// returns false instead of throwing.
        /// </summary>
        private Boolean ImportCobz(ICobriliBuilderControl cob, String file, Boolean masterHelpset)
        {
            try
            {
                Boolean importResult;
                if (masterHelpset)
                {
                    importResult = cob.ImportMasterHelpset(file, false, true);
                }
                else
                {
                    importResult = cob.ImportHelpset(file, false, true);
                }

                var errorMessage = cob.GetLastErrorMessage();

                if (!String.IsNullOrWhiteSpace(errorMessage) || !importResult)
                {
                    this.CustomActionLogger.Log(String.Format("Error while importing helpset '{0}': {1}", file, errorMessage));
                    return false;
                }
            }
            catch (Exception ex)
            {
                this.CustomActionLogger.Log(string.Format("Error while importing helpset '{0}' (Exception): {1} (HResult: {2})", file, ex.Message, ex.HResult));
                return false;
            }

            return true;
        }



    }
}
