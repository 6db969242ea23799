using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using CobriliBuilderCtrlLib;

namespace Solrovio.Setup.CustomActions.CustomActionHelper
{
    /// <summary>
    /// Holds a COM object that needs an explicit Uninit and ReleaseComObject in Dispose instead of
    /// waiting for garbage collection.
    /// </summary>
    [SuppressMessage("ReSharper", "UseIntegralOrStringInterpolation")]
    [CLSCompliant(true)]
    public class CobriliBuilderControlWrapper : ICobriliBuilderControl
    {
        private readonly CobriliBuilderControl _instance;

        public CobriliBuilderControlWrapper()
        {
            _instance = new CobriliBuilderControl();
        }

        /// <summary>
        /// Imports helpfiles from a zipped master helpset
        /// </summary>
        /// <param name="path">Absolute path to the zip archive</param>
        /// <param name="withDialog">Use standard dialog to interact with the user</param>
        /// <param name="overwrite">Overwrite existing helpset of a different custom language</param>
        /// <returns>True when the attempt has been successful or has been terminated by the user</returns>
        public bool ImportMasterHelpset(string path, bool withDialog, bool overwrite)
        {
            // The COM methods take ints rather than bools for their flags.
            int withDlg = ImportHelper.ConvertBoolToInt(withDialog);
            int ovr = ImportHelper.ConvertBoolToInt(overwrite);

            // The returned value also counts as success when the user cancels the dialog, so true
            // alone does not prove files were imported.
            var result = _instance.ImportMasterHelpset(path, withDlg, ovr);

            return result;
        }

        public bool ImportHelpset(string path, bool withDialog, bool overwrite)
        {
            int withDlg = ImportHelper.ConvertBoolToInt(withDialog);
            int ovr = ImportHelper.ConvertBoolToInt(overwrite);

            var result = _instance.ImportHelpset(path, withDlg, ovr);


            return result;
        }
        /// <summary>
        /// Call this after a false import result to get the reason from the control.
        /// </summary>
        public string GetLastErrorMessage()
        {
            var result = _instance.GetLastErrorMessage();

            return result;
        }
        public void Dispose()
        {
            try
            {
                // The IsComObject check skips release for a managed substitute. Uninit has to run
                // before the reference is released, because the object is unusable after the
                // release.
                if (_instance != null && Marshal.IsComObject(_instance))
                {
                    _instance.Uninit();
                    Marshal.ReleaseComObject(_instance);
                }
            }
            catch (COMException e)
            {
                // Turns the COMException into a general Exception and keeps only the message and
                // HRESULT, so catchers must catch Exception and the original stack is lost.
                throw new Exception("Unitialized de-allocation of the COM object failed. Cobrili.cobrilibuilder is not available or the Object has no access Rights. ( " + e.Message + "/ ErrorCode: " + e.ErrorCode + ").");
            }
        }
    }
}
