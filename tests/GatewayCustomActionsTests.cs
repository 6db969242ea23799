/*
 * Tests the gateway config backup action: it finds the earlier product's install folder in the
 * uninstall registry key and copies that folder's config to the backup path, preferring the
 * current file name over the legacy one. Each test seeds registry values and files through
 * base-class helpers, then runs the action with a session whose OLDPRODUCTS holds the product
 * code.
 */
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;

namespace Solrovio.Setup.CustomActions.Tests
{
    public class GatewayCustomActionsTests : CustomActionTestBase
    {
        const string ProductCode = "{0F6E4C2A-7D1B-4E58-9A3C-5B2D8E1F0A47}";
        /// <summary>
        /// Uninstall entry in the WOW6432Node branch, keyed by the product code.
        /// </summary>
        const string UninstallPath = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + ProductCode;

        readonly string _backup;
        readonly Session _session = new Session();

        public GatewayCustomActionsTests()
        {
            _backup = OwnTemp("bGateway.exe.config");
            _session["OLDPRODUCTS"] = ProductCode;
        }

        [Fact]
        public void DoBackupGatewayConfig_CopiesTheConfigOfTheInstallLocation()
        {
            SetValues(UninstallPath, "InstallLocation", Work + Path.DirectorySeparatorChar);
            WriteFile("bGateway.exe.config", "<configuration>new</configuration>");
            // Both names exist here, and the assertion shows the current name wins.
            WriteFile("bMS_gateway.exe.config", "<configuration>old</configuration>");

            Assert.Equal(ActionResult.Success, CustomActions.DoBackupGatewayConfig(_session));

            Assert.Equal("<configuration>new</configuration>", File.ReadAllText(_backup));
        }

        [Fact]
        public void DoBackupGatewayConfig_SavesTheOldProductsConfigUnderTheNewName()
        {
            SetValues(UninstallPath, "InstallLocation", Work + Path.DirectorySeparatorChar);
            // Only the legacy file exists, yet the backup still lands under the current name.
            WriteFile("bMS_gateway.exe.config", "<configuration>old</configuration>");

            Assert.Equal(ActionResult.Success, CustomActions.DoBackupGatewayConfig(_session));

            Assert.Equal("<configuration>old</configuration>", File.ReadAllText(_backup));
        }

        [Fact]
        public void DoBackupGatewayConfig_FailsWithoutProductOrInstallLocation()
        {
            // The key exists but lacks InstallLocation.
            SetValues(UninstallPath, "DisplayName", "bGateway");

            // A bare Session has no OLDPRODUCTS, and _session finds no install location, so both
            // calls fail without writing a backup.
            Assert.Equal(ActionResult.Failure, CustomActions.DoBackupGatewayConfig(new Session()));
            Assert.Equal(ActionResult.Failure, CustomActions.DoBackupGatewayConfig(_session));
            Assert.False(File.Exists(_backup));
        }
    }
}
