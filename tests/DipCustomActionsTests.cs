/*
 * Tests the baraDIP custom actions: the Apache file backup, the communication protocol value, and
 * the BMS registry values in the native and WOW6432Node paths. Most tests call the public actions
 * with a Session from NewSession and read the results straight from the registry and the temp
 * folder. The 32-bit cases build a DipCustomActionExecutor whose environment reports a 32-bit
 * operating system, because one test asserts that the machine itself is 64-bit. Keys and temp
 * files are marked with OwnKey, SetValues and OwnTemp so the base class removes them after each
 * test.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;
using Solrovio.Setup.CustomActions.CustomActionHelper;
using SystemInterface;
using SystemWrapper;
using SystemWrapper.Diagnostics;
using SystemWrapper.IO;
using Xunit;

namespace Solrovio.Setup.CustomActions.Tests
{
    public class DipCustomActionsTests : CustomActionTestBase
    {
        /// <summary>
        /// The key where the tests expect the protocol value and the key line of the .reg backup:
        /// the WOW6432Node path on a 64-bit OS, the plain path otherwise.
        /// </summary>
        static readonly string ProtocolPath = Environment.Is64BitOperatingSystem ? Bms32 : Bms;

        /// <summary>
        /// Takes names and values in pairs, so the argument count must be even.
        /// </summary>
        static Session NewSession(params string[] propertiesAndValues)
        {
            var session = new Session();
            for (var i = 0; i < propertiesAndValues.Length; i += 2)
            {
                session[propertiesAndValues[i]] = propertiesAndValues[i + 1];
            }

            return session;
        }

        #region Apache backup and protocol

        [Fact]
        public void BackupAllImportantApacheFiles_CopiesPasswdOldConfAndCertificates()
        {
            var backup = OwnTemp("baradip_Backup");
            var exe = WriteFile("baraDIP.exe", "");
            // notes.txt is the one file the backup must skip; httpd.conf.dist must come back
            // renamed to httpd.conf.dist_old.
            foreach (var name in new[] { "passwd", "httpd.conf.dist", "server.crt", "server.KEY", "notes.txt" })
            {
                WriteFile(Path.Combine("Apache", "conf", name), name);
            }

            // OLDBARADIPPATH holds the old exe path in quotes, and the Apache\conf folder sits
            // beside that exe.
            var result = CustomActions.BackupAllImportantApacheFiles(
                NewSession("OLDBARADIPPATH", "\"" + exe + "\"", "OLDERTHEN17R2", "1"));

            Assert.Equal(ActionResult.Success, result);
            // The ordinal sort puts upper-case 'K' before 'c', so server.KEY is expected ahead of
            // server.crt.
            Assert.Equal(new[] { "httpd.conf.dist_old", "passwd", "server.KEY", "server.crt" },
                Directory.GetFiles(backup).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal));
            Assert.Equal("httpd.conf.dist", File.ReadAllText(Path.Combine(backup, "httpd.conf.dist_old")));
        }

        [Fact]
        public void BackupAllImportantApacheFiles_WithoutOldPath_GivesUnknownError()
        {
            OwnTemp("baradip_Backup");

            // Without OLDBARADIPPATH the session gives an empty string, and the action must answer
            // UnknownError.
            Assert.Equal(ActionResult.UnknownError, CustomActions.BackupAllImportantApacheFiles(NewSession()));
        }

        [Fact]
        public void SetBaraDIPCurrentCommunicationProtocol_WritesHttpsForAListenHttpsLine()
        {
            OwnKey(ProtocolPath);
            WriteFile("httpd.conf.dist_old", "Listen 80\nListen 443 https\n");

            var result = CustomActions.SetBaraDIPCurrentCommunicationProtocol(
                NewSession("CONF", Work, "OLDERTHEN17R2", "1"));

            Assert.Equal(ActionResult.Success, result);
            Assert.Equal("HTTPS", GetValue(ProtocolPath, "baraDIPCurrentCommunicationProtocol"));
        }

        [Fact]
        public void SetBaraDIPCurrentCommunicationProtocol_SkipsNewerAndFailsWithoutOldConf()
        {
            OwnKey(ProtocolPath);
            WriteFile("httpd.conf.dist", "Listen 443 https\n");

            // Without OLDERTHEN17R2 the action succeeds and writes nothing. With it, the action
            // needs httpd.conf.dist_old, so a lone httpd.conf.dist gives UnknownError.
            Assert.Equal(ActionResult.Success,
                CustomActions.SetBaraDIPCurrentCommunicationProtocol(NewSession("CONF", Work)));
            Assert.Null(GetValue(ProtocolPath, "baraDIPCurrentCommunicationProtocol"));

            Assert.Equal(ActionResult.UnknownError,
                CustomActions.SetBaraDIPCurrentCommunicationProtocol(NewSession("CONF", Work, "OLDERTHEN17R2", "1")));
            Assert.Null(GetValue(ProtocolPath, "baraDIPCurrentCommunicationProtocol"));
        }

        #endregion

        #region Registry values

        [Fact]
        public void DeleteAllRegistryKeys_DeletesTheBaraDipValuesInBothNodes()
        {
            foreach (var path in new[] { Bms, Bms32 })
            {
                // "Other" is a value the action must not touch in either path.
                SetValues(path, "baraDIPConfiguredServer", "server", "baraDIPUser", "admin", "Other", "stays");
            }

            Assert.Equal(ActionResult.Success, CustomActions.DeleteAllRegistryKeys(NewSession()));

            foreach (var path in new[] { Bms, Bms32 })
            {
                Assert.Null(GetValue(path, "baraDIPConfiguredServer"));
                Assert.Null(GetValue(path, "baraDIPUser"));
                Assert.Equal("stays", GetValue(path, "Other"));
            }
        }

        [Fact]
        public void Fix32BitRegistry_On64BitOs_LeavesWow6432NodeAlone()
        {
            // The test only means something on a 64-bit machine, where Fix32BitRegistry must leave
            // the WOW6432Node values where they are.
            Assert.True(Environment.Is64BitOperatingSystem);
            OwnKey(Bms);
            SetValues(Bms32, "baraDIPPort", "8443");

            Assert.Equal(ActionResult.Success, CustomActions.Fix32BitRegistry(NewSession()));

            Assert.Equal("8443", GetValue(Bms32, "baraDIPPort"));
            Assert.Null(GetValue(Bms, "baraDIPPort"));
        }

        [Fact]
        public void Fix32BitRegistry_On32BitOs_CreatesTheNativeNodeAndMovesTheValues()
        {
            // Bms is missing here; OwnKey marks it so the key the action creates is removed
            // afterwards.
            OwnKey(Bms);
            SetValues(Bms32, "baraDIPPort", "8443", "baraDIPUser", "admin");

            Assert.Equal(ActionResult.Success, NewDipExecutorOn32BitOs().DoFix32BitRegistry());

            Assert.Equal("8443", GetValue(Bms, "baraDIPPort"));
            Assert.Equal("admin", GetValue(Bms, "baraDIPUser"));
            Assert.Null(GetValue(Bms32, "baraDIPPort"));
            Assert.Null(GetValue(Bms32, "baraDIPUser"));
        }

        [Fact]
        public void Fix32BitRegistry_On32BitOs_KeepsValuesOfTheNativeNode()
        {
            SetValues(Bms, "baraDIPPort", "443");
            SetValues(Bms32, "baraDIPPort", "8443", "baraDIPUser", "admin");

            // A value already in the native node wins: baraDIPPort keeps 443 and its WOW6432Node
            // copy stays, while baraDIPUser, missing from the native node, is brought over.
            Assert.Equal(ActionResult.Success, NewDipExecutorOn32BitOs().DoFix32BitRegistry());

            Assert.Equal("443", GetValue(Bms, "baraDIPPort"));
            Assert.Equal("8443", GetValue(Bms32, "baraDIPPort"));
            Assert.Equal("admin", GetValue(Bms, "baraDIPUser"));
        }

        [Fact]
        public void BackupOldRegistryEntries_WritesTheExistingValuesToARegFile()
        {
            var regFile = OwnTemp("baraDipRegistryBackup.reg");
            SetValues(Bms, "baraDIPFilePath", @"C:\baraDIP", "baraDIPPort", "8443", "Other", "left out");

            Assert.Equal(ActionResult.Success, CustomActions.BackupOldRegistryEntries(NewSession()));

            // The backup holds only the baraDIP values, under ProtocolPath, with each backslash in
            // a value doubled, so C:\baraDIP is written as "C:\\baraDIP".
            Assert.Equal(new[]
            {
                "Windows Registry Editor Version 5.00",
                @"[HKEY_LOCAL_MACHINE\" + ProtocolPath + "]",
                @"""baraDIPFilePath""=""C:\\baraDIP""",
                @"""baraDIPPort""=""8443"""
            }, File.ReadAllLines(regFile));
        }

        [Fact]
        public void RestoreOldRegistryEntries_ImportsTheBackupAndDeletesIt()
        {
            var regFile = OwnTemp("baraDipRegistryBackup.reg");
            OwnKey(ProtocolPath);
            SetValues(Bms, "baraDIPFilePath", @"C:\baraDIP", "baraDIPUser", "admin");
            Assert.Equal(ActionResult.Success, CustomActions.BackupOldRegistryEntries(NewSession()));
            // Deleting clears the values, so the restore below has to bring them back from the
            // .reg file.
            Assert.Equal(ActionResult.Success, CustomActions.DeleteAllRegistryKeys(NewSession()));

            Assert.Equal(ActionResult.Success, CustomActions.RestoreOldRegistryEntries(NewSession()));

            Assert.Equal(@"C:\baraDIP", GetValue(ProtocolPath, "baraDIPFilePath"));
            Assert.Equal("admin", GetValue(ProtocolPath, "baraDIPUser"));
            Assert.False(File.Exists(regFile));
        }

        [Fact]
        public void BackupAndRestoreRegistryEntries_FailWithoutValuesFileOrValidFile()
        {
            var regFile = OwnTemp("baraDipRegistryBackup.reg");
            SetValues(Bms, "Other", "not handled");

            // With no baraDIP value to back up, the action gives UnknownError and writes no file.
            Assert.Equal(ActionResult.UnknownError, CustomActions.BackupOldRegistryEntries(NewSession()));
            Assert.False(File.Exists(regFile));

            Assert.Equal(ActionResult.UnknownError, CustomActions.RestoreOldRegistryEntries(NewSession()));

            // A file without the registry header must give UnknownError and be kept, unlike a
            // successful restore, which deletes the file.
            File.WriteAllText(regFile, "not a registry file");
            Assert.Equal(ActionResult.UnknownError, CustomActions.RestoreOldRegistryEntries(NewSession()));
            Assert.True(File.Exists(regFile));
        }

        #endregion

        /// <summary>
        /// Real wrappers, but an environment that reports a 32-bit OS; the last three arguments are
        /// null.
        /// </summary>
        static DipCustomActionExecutor NewDipExecutorOn32BitOs()
        {
            return new DipCustomActionExecutor(new FileWrap(), new DirectoryWrap(), new PathWrap(),
                new RegistryWrapper(), new Environment32Bit(), new CustomActionLogger(), new ProcessWrap(),
                null, null, null);
        }

        /// <summary>
        /// The machine's environment, but a 32-bit operating system.
        /// </summary>
        class Environment32Bit : IEnvironment
        {
            /// <summary>
            /// The only member that differs from the machine's environment.
            /// </summary>
            public bool Is64BitOperatingSystem => false;
            public string NewLine => Environment.NewLine;
        }
    }
}
