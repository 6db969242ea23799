/*
 * Tests the two Cobrili helpset imports. Each test writes zip helpsets under Work\helpsets, points
 * APPDIR at Work and starts with CACOBRILIERRORSTATE at "1". It then checks the action's result,
 * whether the state became "0", and which helpsets appear unpacked in the help store folder under
 * the temp path.
 */
using System.IO;
using System.IO.Compression;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;

namespace Solrovio.Setup.CustomActions.Tests
{
    public class CobriliCustomActionsTests : CustomActionTestBase
    {
        readonly string _helpStore;
        readonly Session _session = new Session();

        public CobriliCustomActionsTests()
        {
            // The Cobrili stand-in unpacks each helpset into its own folder of this help store.
            _helpStore = OwnTemp("CobriliHelpStore");
            // APPDIR ends in a directory separator, as installer directory properties do.
            _session["APPDIR"] = Work + Path.DirectorySeparatorChar;
            // "1" is the failing state: every success test expects it to become "0", and every
            // failure test expects it to stay "1".
            _session["CACOBRILIERRORSTATE"] = "1";
        }

        /// <summary>
        /// Writes a zip at Work\helpsets\relativePath holding one index.htm whose heading is that
        /// path, so the tests can find an unpacked helpset by its index.htm.
        /// </summary>
        void WriteHelpset(string relativePath)
        {
            var path = Path.Combine(Work, "helpsets", relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("index.htm").Open()))
            {
                writer.Write("<h1>" + relativePath + "</h1>");
            }
        }

        [Fact]
        public void ImportCobriliMasterHelpset_ImportsTheMasterAndClearsTheErrorState()
        {
            WriteHelpset("solrovio-MasterHelpset.cobmz");

            Assert.Equal(ActionResult.Success, CustomActions.ImportCobriliMasterHelpset(_session));

            Assert.Equal("0", _session["CACOBRILIERRORSTATE"]);
            Assert.True(File.Exists(Path.Combine(_helpStore, "solrovio-MasterHelpset", "index.htm")));
        }

        [Fact]
        public void ImportCobriliMasterHelpset_WithoutTheMaster_FailsAndKeepsTheErrorState()
        {
            Directory.CreateDirectory(Path.Combine(Work, "helpsets"));

            Assert.Equal(ActionResult.Failure, CustomActions.ImportCobriliMasterHelpset(_session));

            Assert.Equal("1", _session["CACOBRILIERRORSTATE"]);
        }

        [Fact]
        public void ImportCobriliHelpsets_ImportsEveryCobzOfTheTree()
        {
            WriteHelpset("bms-en.cobz");
            WriteHelpset(Path.Combine("de", "bms-de.cobz"));
            WriteHelpset("solrovio-MasterHelpset.cobmz");

            Assert.Equal(ActionResult.Success, CustomActions.ImportCobriliHelpsets(_session));

            Assert.Equal("0", _session["CACOBRILIERRORSTATE"]);
            Assert.True(File.Exists(Path.Combine(_helpStore, "bms-en", "index.htm")));
            Assert.True(File.Exists(Path.Combine(_helpStore, "bms-de", "index.htm")));
            // The master helpset has the .cobmz extension, so the import of .cobz files must leave
            // it out.
            Assert.False(Directory.Exists(Path.Combine(_helpStore, "solrovio-MasterHelpset")));
        }

        [Fact]
        public void ImportCobriliHelpsets_WithoutCobz_Fails()
        {
            WriteHelpset("solrovio-MasterHelpset.cobmz");

            Assert.Equal(ActionResult.Failure, CustomActions.ImportCobriliHelpsets(_session));

            Assert.Equal("1", _session["CACOBRILIERRORSTATE"]);
        }

        [Fact]
        public void ImportCobriliHelpsets_AnUnreadableCobzFailsButTheOthersAreImported()
        {
            WriteHelpset("bms-en.cobz");
            WriteHelpset(Path.Combine("de", "bms-de.cobz"));
            // This .cobz is not a zip, so the action must report Failure, yet the asserts below
            // still expect both good helpsets to be unpacked; one bad file must not stop the rest.
            WriteFile(Path.Combine("helpsets", "de", "broken.cobz"), "not a zip archive");

            Assert.Equal(ActionResult.Failure, CustomActions.ImportCobriliHelpsets(_session));

            Assert.Equal("1", _session["CACOBRILIERRORSTATE"]);
            Assert.True(File.Exists(Path.Combine(_helpStore, "bms-en", "index.htm")));
            Assert.True(File.Exists(Path.Combine(_helpStore, "bms-de", "index.htm")));
        }
    }
}
