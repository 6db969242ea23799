// Stand-in for the Cobrili help builder control (CobriliBuilderCtrlLib, a COM control on
// Windows). Importing a helpset unzips its archive into the help store, a folder
// CobriliHelpStore under the temp folder with one subfolder per helpset, named after the
// archive without its extension. A failed import returns false and leaves its reason for
// GetLastErrorMessage.
using System;
using System.IO;
using System.IO.Compression;

namespace CobriliBuilderCtrlLib
{
    public class CobriliBuilderControl
    {
        string _lastErrorMessage = string.Empty;

        public bool ImportMasterHelpset(string path, int withDialog, int overwrite) => Import(path, overwrite);

        public bool ImportHelpset(string path, int withDialog, int overwrite) => Import(path, overwrite);

        /// <summary>
        /// The reason the last import failed; empty after a success.
        /// </summary>
        public string GetLastErrorMessage() => _lastErrorMessage;

        public void Uninit()
        {
        }

        bool Import(string path, int overwrite)
        {
            _lastErrorMessage = string.Empty;
            var target = Path.Combine(Path.GetTempPath(), "CobriliHelpStore", Path.GetFileNameWithoutExtension(path));
            try
            {
                if (Directory.Exists(target))
                {
                    if (overwrite == 0)
                    {
                        _lastErrorMessage = "The helpset already exists: " + target;
                        return false;
                    }

                    Directory.Delete(target, true);
                }

                ZipFile.ExtractToDirectory(path, target);
                return true;
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException)
            {
                _lastErrorMessage = "The helpset '" + path + "' can't be imported: " + e.Message;
                return false;
            }
        }
    }
}
