/*
 * Preserves an installed component's configuration across an upgrade and puts it back afterwards,
 * as Windows Installer custom actions. The file backup copies two named config files and every
 * certificate or key file from the old install's conf folder into a fixed folder under the temp
 * path. When its flag is set, it saves httpd.conf.dist as httpd.conf.dist_old, the name the
 * protocol action later looks for to choose HTTP or HTTPS for a registry value. Six named registry
 * values can be exported to a fixed .reg file in temp and later imported with regedit, deleted
 * from both registry paths, or moved from the WOW6432Node path to the native path on 32-bit
 * systems. The export must run before the import, because both use the same temp file name. All
 * file, registry, process and log access goes through wrappers held by the base class.
 */
using Solrovio.Setup.CustomActions.CustomActionHelper;
using Microsoft.Deployment.WindowsInstaller;
using SystemInterface;
using SystemInterface.Diagnostics;
using SystemInterface.IO;
using SystemWrapper.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solrovio.Setup.CustomActions
{
    /// <summary>
    /// Holds no state of its own. Each public Do method returns an ActionResult to the installer,
    /// and the private helpers only log and copy, write or delete through the base-class wrappers.
    /// </summary>
    public class DipCustomActionExecutor : CustomActionExecutorBase
    {
        /// <summary>
        /// Hands the installer session to the base class. The other constructor takes every wrapper
        /// and factory from the caller instead.
        /// </summary>
        public DipCustomActionExecutor(Session session) : base(session)
        {
        }

        /// <summary>
        /// Forwards each wrapper and factory to the base unchanged, in the same order as its own
        /// parameters.
        /// </summary>
        public DipCustomActionExecutor(IFile fileWrapper, IDirectory directoryWrapper, IPath pathWrapper,
            IRegistryWrapper registryWrapper, IEnvironment environmentWrapper,
            ICustomActionLogger customActionLogger, IProcess processWrapper,
            Func<string, IServiceController> serviceControllerFactoryFunc,
            Func<IServiceInstaller> serviceInstallerFactoryFunc,
            Func<ICobriliBuilderControl> cobriliBuilderControlFactoryFunc)
            : base(fileWrapper, directoryWrapper, pathWrapper, registryWrapper, environmentWrapper,
                customActionLogger, processWrapper, serviceControllerFactoryFunc, serviceInstallerFactoryFunc,
                cobriliBuilderControlFactoryFunc)
        {
        }

        /// <summary>
        /// Returns Success only when the old exe exists, its conf folder exists and holds at least
        /// one file, and the backup folder can be created. A file that fails to copy is only logged
        /// and does not change that result. Every other path ends in UnknownError.
        /// </summary>
        public ActionResult DoBackupAllImportantApacheFiles(string oldPathToBaraDipExeWithEscapedQuotes,
            bool isOlderThen17R2)
        {
            // Copied by exact name from the conf folder. Only httpd.conf.dist may be renamed on
            // the way, depending on isOlderThen17R2.
            var importantFileNames = new List<string>()
            {
                "httpd.conf.dist",
                "passwd"
            };

            if (string.IsNullOrEmpty(oldPathToBaraDipExeWithEscapedQuotes) == false)
            {
                // In the msi installer path normally are romoved all quotes - to be sure that will be made again.
                var oldPathToBaraDipExe = oldPathToBaraDipExeWithEscapedQuotes.Replace("\"", string.Empty);

                if (FileWrapper.Exists(oldPathToBaraDipExe))
                {
                    var baraDipDirectory = PathWrapper.GetDirectoryName(oldPathToBaraDipExe);
                    CustomActionLogger.Log("baraDIP-Folder: " + baraDipDirectory);

                    // The temp path normally ends with a backslash, so plain concatenation gives a
                    // path such as C:\Temp\baradip_Backup.
                    string backupFolder = PathWrapper.GetTempPath() + "baradip_Backup";
                    CustomActionLogger.Log("backup-Folder: " + backupFolder);

                    // Built beside the exe, so C:\P\x.exe gives C:\P\Apache\conf.
                    string apacheConfFolder = baraDipDirectory + "\\Apache\\conf";
                    CustomActionLogger.Log("ApacheConf-Folder: " + apacheConfFolder);


                    if (DirectoryWrapper.Exists(apacheConfFolder))
                    {
                        // Lists only the folder's top level, as full paths. This list is taken
                        // before any copying and is reused for the certificate pass below.
                        string[] allFilesInApacheConfFolder = DirectoryWrapper.GetFiles(apacheConfFolder);

                        if (allFilesInApacheConfFolder.Length > 0)
                        {
                            CustomActionLogger.Log($"Files in apache conf folder: {allFilesInApacheConfFolder.Length}");

                            try
                            {
                                // Creating a folder that already exists does not fail, so an
                                // earlier backup folder is reused and its files are overwritten.
                                DirectoryWrapper.CreateDirectory(backupFolder);
                                CustomActionLogger.Log("BackupFolder created. (" + backupFolder + ")");
                            }
                            catch (Exception ex)
                            {
                                CustomActionLogger.Log(ex, "BackupFolder creation failed. (" + backupFolder + ")");
                                // See https://docs.microsoft.com/en-us/windows/desktop/msi/error-codes
                                return ActionResult.UnknownError;
                            }

                            // Handle all in importantFileName specified files.
                            foreach (var importantFileName in importantFileNames)
                            {
                                // A name missing from the conf folder is logged and skipped, not
                                // treated as a failure.
                                CopyBackupFile(importantFileName, apacheConfFolder, backupFolder, isOlderThen17R2);
                            }

                            // Search all cert and keyfiles in the apache config folder case insensitive.
                            foreach (var file in allFilesInApacheConfFolder)
                            {
                                // Each entry is a full path. The helper keeps only the file name
                                // and rebuilds the source path from apacheConfFolder.
                                CopyFileIfCertificateFile(file, apacheConfFolder, backupFolder);
                            }

                            CustomActionLogger.Log("Successfully copied files to backup folder.");

                            return ActionResult.Success;
                        }

                        // An existing but empty conf folder is treated as a broken install rather
                        // than as nothing to back up.
                        CustomActionLogger.Log("No files in ApacheConf folder.");

                        // Better 1603 to abort the installation because if this failure the config probably wrong
                        return ActionResult.UnknownError;
                    }

                    CustomActionLogger.Log("Old apache conf folder not exists.");
                }
                else
                {
                    CustomActionLogger.Log("Old path to baraDipExe file not exists.");
                }
            }
            else
            {
                CustomActionLogger.Log("Old barDip path was empty.");
            }

            // Better 1603 to abort the installation because if this failure the config probably wrong
            return ActionResult.UnknownError;
        }

        /// <summary>
        /// Does nothing and succeeds when olderThen17R2 is false. Otherwise it needs a folder
        /// holding a file named httpd.conf.dist_old in any letter case, which CopyBackupFile writes
        /// under that name. It then stores HTTP or HTTPS in the registry.
        /// </summary>
        public ActionResult DoSetBaraDIPCurrentCommunicationProtocol(string apacheConfFolder, bool olderThen17R2)
        {
            if (olderThen17R2 == false)
            {
                CustomActionLogger.Log(
                    "Skipped Custom Action. The previous installation is not older then 17R2.");
                return ActionResult.Success;
            }

            if (string.IsNullOrWhiteSpace(apacheConfFolder))
            {
                CustomActionLogger.Log("apache-folder-property is empty");
                return ActionResult.UnknownError;
            }

            // There is no existence check or try block around this listing, so an exception from a
            // missing folder leaves the method instead of returning UnknownError.
            string[] allFilesInApacheConfFolder = DirectoryWrapper.GetFiles(apacheConfFolder);
            CustomActionLogger.Log($"Files in apache conf folder: {allFilesInApacheConfFolder.Length}");

            // If there are no matching upgrade candidate we don't know the existing config and therefore don't create the registry entry.
            // In this case we will use the default value of the InstalledComponent.cs
            if (allFilesInApacheConfFolder.Any(x => PathWrapper.GetFileName(x).ToUpper() == "HTTPD.CONF.DIST_OLD") == false)
            {
                CustomActionLogger.Log($"Can't find old apache config (folder: {apacheConfFolder})");
                return ActionResult.UnknownError;
            }

            var registryKey = "baraDIPCurrentCommunicationProtocol";
            string registryPath = string.Empty;
            // Stays HTTP unless some line of the old config matches the test below.
            var protocol = "HTTP";

            // This path includes the hive name, unlike the relative paths passed to
            // OpenLocalMachineSubKey elsewhere. On a 64-bit OS the WOW6432Node path is named
            // explicitly.
            if (EnvironmentWrapper.Is64BitOperatingSystem)
            {
                registryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\solrovio software AG\BMS";
            }
            else
            {
                registryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\solrovio software AG\BMS";
            }

            CustomActionLogger.Log($"Setting the registry path to '{registryPath}'");

            // FirstOrDefault cannot return null here, because the Any check above has already
            // found a match. The file is searched for a second time only to get its path.
            string[] httpdConfDistFileLines =
                FileWrapper.ReadAllLines(
                    allFilesInApacheConfFolder.FirstOrDefault(x => PathWrapper.GetFileName(x).ToUpper() == "HTTPD.CONF.DIST_OLD")
                );

            CustomActionLogger.Log($"HTTPD.CONF.DIST_OLD lines: '{httpdConfDistFileLines.Length}'");
            foreach (var line in httpdConfDistFileLines)
            {
                // Case-insensitive substring test on the whole line. For example "Listen 443
                // https" sets HTTPS. Once set, it never goes back to HTTP, and each later matching
                // line only logs again.
                if (line.ToUpper().Contains("LISTEN") && line.ToUpper().Contains("HTTPS"))
                {
                    protocol = "HTTPS";
                    CustomActionLogger.Log($"Setting the registry value '{protocol}'");
                }
            }

            try
            {
                // A write failure is caught, logged with the exception and turned into
                // UnknownError.
                RegistryWrapper.SetValue(registryPath, registryKey, protocol);
                CustomActionLogger.Log($"Successfully write registry value '{protocol}' to '{registryPath}::{registryKey}'");
                return ActionResult.Success;
            }
            catch (Exception ex)
            {
                CustomActionLogger.Log(ex, $"Can't write registry value '{protocol}' to '{registryPath}::{registryKey}'");
                return ActionResult.UnknownError;
            }
        }

        /// <summary>
        ///     Deletes the configurations.
        /// </summary>
        public ActionResult DoDeleteAllRegistryKeys()
        {
            // Both paths are cleared, so the values are removed wherever the other actions may
            // have put them.
            string keyName = @"SOFTWARE\solrovio software AG\BMS";
            string keyName32 = @"SOFTWARE\WOW6432Node\solrovio software AG\BMS";

            // The same six names appear as separate lists in three other places. Adding a value
            // means changing each list.
            var allRegistryKeyValuesName = new List<string>
            {
                "baraDIPConfiguredServer",
                "baraDIPFilePath",
                "baraDIPPort",
                "baraDIPServicePort",
                "baraDIPUser",
                "baraDIPServerPublicKey"
            };

            DeleteRegistryKeys(keyName, allRegistryKeyValuesName);
            DeleteRegistryKeys(keyName32, allRegistryKeyValuesName);

            // Always Success: DeleteRegistryKeys logs its errors and never throws them out.
            return ActionResult.Success;
        }

        /// <summary>
        /// Acts only on a 32-bit OS and always returns Success, because TryFixRegistryKeys catches
        /// and logs its own exceptions.
        /// </summary>
        public ActionResult DoFix32BitRegistry()
        {
            if (EnvironmentWrapper.Is64BitOperatingSystem == false)
            {
                CustomActionLogger.Log("Start copy wrong positioned baraDip RegistryKeys from WOW6432 node.");
                TryFixRegistryKeys();
            }
            else
            {
                CustomActionLogger.Log(
                    "Dont need copy wrong positioned baraDip RegistryKeys from WOW6432 node. (64bit system)");
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Exports only the native SOFTWARE path. It fails when that node is missing, when none of
        /// the six values exist there, or when the file cannot be written.
        /// </summary>
        public ActionResult DoBackupOldRegistryEntries()
        {
            CustomActionLogger.Log("Start backup registry entries...");
            string keyName = @"SOFTWARE\solrovio software AG\BMS";

            if (!CreateRegFileIfRegistryKeysExists(keyName))
            {
                return ActionResult.UnknownError;
            }

            return ActionResult.Success;
        }

        public ActionResult DoRestoreOldRegistryEntries()
        {
            CustomActionLogger.Log("Start restore registry entries...");
            // Must equal the file name CreateRegFile writes, which is the only link between backup
            // and restore.
            string regFile = PathWrapper.GetTempPath() + "baraDipRegistryBackup.reg";

            if (FileWrapper.Exists(regFile))
            {
                CustomActionLogger.Log("Registry file found, beginning import...");
                // The /s switch makes regedit import without prompting. The path is quoted so that
                // a temp path with spaces stays one argument.
                ProcessWrapper.StartInfo = new ProcessStartInfoWrap("regedit.exe", "/s \"" + regFile + "\"");
                ProcessWrapper.Start();
                // Waits for regedit to finish so that ExitCode below holds its result.
                ProcessWrapper.WaitForExit();

                if (ProcessWrapper.ExitCode == 0)
                {
                    CustomActionLogger.Log("Registry file successfully imported.");
                    CustomActionLogger.Log("Deleting registry file...");
                    // The file is deleted only after a zero exit code, so a failed import leaves
                    // it in temp.
                    FileWrapper.Delete(regFile);
                    CustomActionLogger.Log("Registry file successfully deleted.");
                }
                else
                {
                    CustomActionLogger.Log($"Registry file import failed. Error code: {ProcessWrapper.ExitCode}");
                    // See https://docs.microsoft.com/en-us/windows/desktop/msi/error-codes
                    return ActionResult.UnknownError;
                }
            }
            else
            {
                CustomActionLogger.Log("Registry file not found in " + regFile);
                // A missing backup file is a failure, so this action depends on
                // DoBackupOldRegistryEntries having run first.
                return ActionResult.UnknownError;
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Opens the node read-only and collects which of the six values exist. It returns true
        /// only after a .reg file holding at least one of them has been written, and false in every
        /// other case.
        /// </summary>
        private bool CreateRegFileIfRegistryKeysExists(string registryPath)
        {
            var allRegistryKeyNames = new List<string>
            {
                "baraDIPConfiguredServer",
                "baraDIPFilePath",
                "baraDIPPort",
                "baraDIPServicePort",
                "baraDIPUser",
                "baraDIPServerPublicKey"
            };

            using (var key32 = RegistryWrapper.OpenLocalMachineSubKey(registryPath, false))
            {
                // The cast assumes the wrapper always returns a SolrovioRegistryKeyWrap.
                // HasRegistryKeyInstance decides whether the node counts as found.
                if (((SolrovioRegistryKeyWrap) key32).HasRegistryKeyInstance())
                {
                    CustomActionLogger.Log($"Found node {key32}");
                    var allExistingKeys = new List<string>();

                    foreach (var keyName in allRegistryKeyNames)
                    {
                        if (RegistryWrapper.ValueExists(key32, keyName))
                        {
                            CustomActionLogger.Log("Found key '" + keyName + "'");
                            allExistingKeys.Add(keyName);
                        }
                        else
                        {
                            CustomActionLogger.Log("Handled key '" + keyName + "' not present");
                        }
                    }

                    // Finding the node with none of the six values counts as failure, which makes
                    // DoBackupOldRegistryEntries return UnknownError.
                    if (allExistingKeys.Count == 0)
                    {
                        CustomActionLogger.Log($"No handled keys found in '{key32}'");
                        return false;
                    }

                    CustomActionLogger.Log("Handled registry entries found. Creating registry file...");
                    try
                    {
                        // Any exception from building or writing the file is caught here and
                        // becomes false.
                        CreateRegFile(key32, allExistingKeys);
                    }
                    catch (Exception e)
                    {
                        CustomActionLogger.Log(e, "Can't write registry file.");
                        return false;
                    }

                    return true;
                }

                CustomActionLogger.Log("Can't find node.");

                return false;
            }
        }

        /// <summary>
        ///     Creates the registry file.
        /// </summary>
        /// <param name="key"> The registry.</param>
        /// <param name="keyNames"> The registry key names.</param>
        private void CreateRegFile(SystemInterface.Microsoft.Win32.IRegistryKey key, List<string> keyNames)
        {
            // The header line regedit expects at the top of a .reg file. The section header and
            // one line per value follow.
            string regFileContent = "Windows Registry Editor Version 5.00" + EnvironmentWrapper.NewLine;

            // The section header depends only on the OS bitness, not on the path the values were
            // read from. On a 64-bit OS they are restored under WOW6432Node.
            if (EnvironmentWrapper.Is64BitOperatingSystem == false)
            {
                string regKeyPath = @"[HKEY_LOCAL_MACHINE\SOFTWARE\solrovio software AG\BMS]" +
                                    EnvironmentWrapper.NewLine;
                regFileContent += regKeyPath;
                CustomActionLogger.Log(@"System is x86, set node to SOFTWARE\solrovio software AG\BMS");
            }
            else
            {
                string regKeyPath =
                    @"[HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\solrovio software AG\BMS]" +
                    EnvironmentWrapper.NewLine;
                regFileContent += regKeyPath;
                CustomActionLogger.Log(@"System is x64, set node to WOW6432Node\solrovio software AG\BMS");
            }

            foreach (var keyName in keyNames)
            {
                CustomActionLogger.Log("Found registry key: " + keyName);

                // Each value is read as a string and written back as a quoted string entry,
                // "name"="value".
                string regKeyValue = RegistryWrapper.GetValue(key, keyName);

                if (!string.IsNullOrEmpty(regKeyValue))
                {
                    // Backslashes are doubled because .reg string values use them as escapes. For
                    // example C:\P\x.exe is written as "C:\\P\\x.exe". A name whose value is empty
                    // is left out of the file.
                    regFileContent += "\"" + keyName + "\"" + "=" + "\"" + regKeyValue.Replace(@"\", @"\\") + "\"" +
                                      EnvironmentWrapper.NewLine;
                    CustomActionLogger.Log("Set registry key '" + keyName + "' with value '" + regKeyValue + "'");
                }
                else
                {
                    CustomActionLogger.Log("Can't find value for " + keyName);
                }
            }

            string backupFilePath = PathWrapper.GetTempPath() + "baraDipRegistryBackup.reg";
            // WriteAllText replaces any earlier backup file with the same name.
            FileWrapper.WriteAllText(backupFilePath, regFileContent);
            CustomActionLogger.Log("Registry file created in " + backupFilePath);
        }

        /// <summary>
        /// If the native node exists, it copies only the names missing there from WOW6432Node. If
        /// the node is missing, it creates it and copies all six. Any exception, including one
        /// thrown partway through a copy, is logged and not rethrown.
        /// </summary>
        private void TryFixRegistryKeys()
        {
            string keyName = @"SOFTWARE\solrovio software AG\BMS";

            var allRegistryKeyNames = new List<string>
            {
                "baraDIPConfiguredServer",
                "baraDIPFilePath",
                "baraDIPPort",
                "baraDIPServicePort",
                "baraDIPUser",
                "baraDIPServerPublicKey"
            };

            try
            {
                using (var key32 = RegistryWrapper.OpenLocalMachineSubKey(keyName, false))
                {
                    if (((SolrovioRegistryKeyWrap) key32).HasRegistryKeyInstance())
                    {
                        CustomActionLogger.Log("Found registry key in " + keyName);

                        // ToList evaluates the query at once, while key32 is still open inside the
                        // using block.
                        var registryKeyNames = allRegistryKeyNames
                            .Where(x => !RegistryWrapper.ValueExists(key32, x))
                            .ToList();

                        if (registryKeyNames.Count > 0)
                        {
                            CustomActionLogger.Log(
                                $"Found '{registryKeyNames.Count}' missing registry keys in right node.");
                            CopyMissingRegistryKeys(registryKeyNames);
                        }
                    }
                    else
                    {
                        // The node is created first, so that CopyMissingRegistryKeys has a target
                        // to write into.
                        CreateMissingRegistryNode(keyName);
                        CustomActionLogger.Log("Can't find RegistryKeys in " + keyName);
                        CopyMissingRegistryKeys(allRegistryKeyNames);
                    }
                }
            }
            catch (Exception ex)
            {
                CustomActionLogger.Log(ex, $"The RegistryKeys couldn't be fixed because an exception was thrown.");
            }
        }

        /// <summary>
        /// Opens the node for writing and creates it only when the open did not find it, so an
        /// existing node is left untouched.
        /// </summary>
        private void CreateMissingRegistryNode(string keyName32)
        {
            CustomActionLogger.Log("Create baraDip node " + keyName32);

            using (var key32 = RegistryWrapper.OpenLocalMachineSubKey(keyName32, true))
            {
                if (((SolrovioRegistryKeyWrap) key32).HasRegistryKeyInstance() == false)
                {
                    RegistryWrapper.CreateLocalMachineSubKey(keyName32);

                    CustomActionLogger.Log("baraDip node " + keyName32 + " created");
                }
            }
        }

        /// <summary>
        /// Moves each named value from the WOW6432Node path to the native path: write the target,
        /// then delete the source. A missing or empty source value is only logged and stays where
        /// it is. Because the write comes first, a failing write keeps the source value. Its
        /// exception stops the remaining names.
        /// </summary>
        private void CopyMissingRegistryKeys(List<string> missingKeys)
        {
            // Full path with the hive name, as SetValue expects here. The source path is relative,
            // for OpenLocalMachineSubKey.
            string targetKeyName = @"HKEY_LOCAL_MACHINE\SOFTWARE\solrovio software AG\BMS";

            string source32KeyName = @"SOFTWARE\WOW6432Node\solrovio software AG\BMS";

            CustomActionLogger.Log("Start copy wrong positioned baraDip RegistryKeys from WOW6432 node.");

            using (var key32 = RegistryWrapper.OpenLocalMachineSubKey(source32KeyName, true))
            {
                if (((SolrovioRegistryKeyWrap) key32).HasRegistryKeyInstance())
                {
                    CustomActionLogger.Log("Found registry keys in the wrong baraDip node.");

                    foreach (var registryKeyName in missingKeys)
                    {
                        if (RegistryWrapper.ValueExists(key32, registryKeyName))
                        {
                            var key32Value = RegistryWrapper.GetValue(key32, registryKeyName);

                            if (string.IsNullOrEmpty(key32Value) == false)
                            {
                                RegistryWrapper.SetValue(targetKeyName, registryKeyName, key32Value);
                                CustomActionLogger.Log("Write registry key (" + registryKeyName +
                                                       ") to right registry position. Value: " +
                                                       key32Value + ".");
                                RegistryWrapper.DeleteValue(key32, registryKeyName);
                                CustomActionLogger.Log("Delete registry key (" + registryKeyName +
                                                       ") from wrong baraDip node.");
                            }
                            else
                            {
                                CustomActionLogger.Log("Value from registry key " + registryKeyName +
                                                       " is null or Empty.");
                            }
                        }
                        else
                        {
                            CustomActionLogger.Log("Can't find registry key (" + registryKeyName + ") in " +
                                                   source32KeyName + ".");
                        }
                    }
                }
                else
                {
                    CustomActionLogger.Log("Can't find registry node " + source32KeyName + ".");
                }
            }
        }

        /// <summary>
        ///     Deletes the registry keys.
        /// </summary>
        /// <param name="registryPath"> The registry path.</param>
        /// <param name="values"> The keys.</param>
        private void DeleteRegistryKeys(string registryPath, List<string> values)
        {
            CustomActionLogger.Log("Start deleting RegistryKeys in " + registryPath);
            try
            {
                using (var key = RegistryWrapper.OpenLocalMachineSubKey(registryPath, true))
                {
                    if (((SolrovioRegistryKeyWrap) key).HasRegistryKeyInstance() == false)
                    {
                        CustomActionLogger.Log("Can't find RegistryKeys in " + registryPath);
                        return;
                    }

                    foreach (var value in values)
                    {
                        try
                        {
                            RegistryWrapper.DeleteValue(key, value);
                            CustomActionLogger.Log("Delete: " + value + "-key");
                        }
                        catch (Exception ex)
                        {
                            CustomActionLogger.Log(ex, "Error by deleting key: " + value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomActionLogger.Log(ex,
                    $"The RegistryKeys in {registryPath} couldn't be deleted because an exception was thrown.");
            }
        }

        /// <summary>
        /// Copies one named file from sourceFolder to destinationFolder, overwriting any existing
        /// copy. Only httpd.conf.dist gets the suffix, and only when isOlderThen17R2 is true: it
        /// becomes httpd.conf.dist_old, while passwd keeps its name. A missing file or a failed
        /// copy is logged and never thrown.
        /// </summary>
        private void CopyBackupFile(string filename, string sourceFolder, string destinationFolder,
            bool isOlderThen17R2)
        {
            // Only copy the file if it exists
            if (FileWrapper.Exists($"{sourceFolder}\\{filename}"))
            {
                string targetFileName;
                // We only should copy files a smaller format if the previous installation is older than 17R2
                if (filename == "httpd.conf.dist" && isOlderThen17R2)
                {
                    targetFileName = filename + "_old";
                }
                else
                {
                    targetFileName = filename;
                }

                try
                {
                    FileWrapper.Copy(
                        $"{sourceFolder}\\{filename}",
                        $"{destinationFolder}\\{targetFileName}",
                        true);
                    CustomActionLogger.Log(
                        $"File: {filename} copied to Backupfolder. ({destinationFolder})");
                }
                catch (Exception ex)
                {
                    CustomActionLogger.Log(ex, $"Can't copy file ({filename}) ");
                }
            }
            else
            {
                CustomActionLogger.Log(
                    $"Can't copy '{filename}', file not exists. (folder: {sourceFolder})"
                );
            }
        }

        /// <summary>
        /// Copies the file when its extension contains .CRT, .KEY, .PEM or .PFX in any case, for
        /// example server.crt or a.Pem. Because the test is Contains, ".keys" also matches. A file
        /// with no extension gets an empty string, which matches nothing and only produces the log
        /// line at the end.
        /// </summary>
        private void CopyFileIfCertificateFile(string filepath, string sourceFolder,
            string destinationFolder)
        {
            string fileExtension = PathWrapper.GetExtension(filepath);
            string filename = PathWrapper.GetFileName(filepath);

            // It would confide true also if the fileExtension is null - that's why we need this if line
            if (fileExtension != null)
            {
                if (fileExtension.ToUpper()
                        .Contains(".CRT") ||
                    fileExtension.ToUpper()
                        .Contains(".KEY") ||
                    fileExtension.ToUpper()
                        .Contains(".PEM") ||
                    fileExtension.ToUpper()
                        .Contains(".PFX"))
                {
                    try
                    {
                        // The source is rebuilt from sourceFolder and the file name, which gives
                        // back the listed path when sourceFolder is the folder that was listed.
                        FileWrapper.Copy(
                            $"{sourceFolder}\\{filename}",
                            $"{destinationFolder}\\{filename}",
                            true);
                        CustomActionLogger.Log(
                            $"Cert: {filename} copied to Backupfolder. ({destinationFolder})");
                    }
                    catch (Exception ex)
                    {
                        CustomActionLogger.Log(ex, $"Can't copy file '{filename}'");
                    }
                    // Returning here keeps the "Not copy" line out of the log for matched files,
                    // whether or not the copy succeeded.
                    return;
                }
            }

            CustomActionLogger.Log($"Not copy file '{filename}' (file extension false)");
        }
    }
}
