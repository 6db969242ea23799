#nullable enable

namespace Solrovio.Setup.CustomActions.CustomActionHelper;

using System;
using System.Runtime.InteropServices;

/// <summary>Provides all methods and functions needed to import helpsets via CobriliBuilderControl</summary>
/// <remarks>
///     Holds a COM object that needs an explicit Uninit and ReleaseComObject in Dispose instead of
///     waiting for garbage collection.
/// </remarks>
internal class CobriliBuilderControlWrapper : IDisposable, ICobriliBuilderControl
{
    /// <summary>Defines if the object instance has already been disposed</summary>
    private bool _disposed;

    /// <summary>COM object of CobriliBuilderControl</summary>
    private CobriliBuilderCtrlLib.CobriliBuilderControl? _control;

    /// <summary>Initializes a new instance of the <see cref="CobriliBuilderControlWrapper" /> class</summary>
    internal CobriliBuilderControlWrapper()
        => _control = new CobriliBuilderCtrlLib.CobriliBuilderControl();

    /// <summary>
    /// Imports helpfiles from a zipped master helpset
    /// </summary>
    /// <param name="path">Absolute path to the zip archive</param>
    /// <param name="withDialog">Use standard dialog to interact with the user</param>
    /// <param name="overwrite">Overwrite existing helpset of a different custom language</param>
    /// <returns>True when the attempt has been successful or has been terminated by the user</returns>
    /// <remarks>
    ///     The COM methods take ints rather than bools for their flags. The returned value also counts
    ///     as success when the user cancels the dialog, so true alone does not prove files were imported.
    /// </remarks>
    public bool ImportMasterHelpset(string path, bool withDialog, bool overwrite)
        => _control!.ImportMasterHelpset(path, withDialog? 1 : 0, overwrite? 1 : 0);

    /// <inheritdoc />
    public bool ImportHelpset(string path, bool withDialog, bool overwrite)
        => _control!.ImportHelpset(path, withDialog? 1 : 0, overwrite? 1 : 0);

    /// <summary>
    /// Call this after a false import result to get the reason from the control.
    /// </summary>
    public string GetLastErrorMessage()
    {
        return _control!.GetLastErrorMessage();
    }

    /// <inheritdoc />
    public void Dispose()
    {
        Dispose(true);
        // Cleanup has already run, so no finalizer call is needed.
        GC.SuppressFinalize(this);
    }

    /// <summary>Dispose of the created object instance</summary>
    /// <param name="disposing">
    ///     Defines if function should called explicitly (e.g. via code) or implicitly via the Finalizer method.
    /// </param>
    protected virtual void Dispose(bool disposing)
    {
        // Repeated Dispose calls return here, so Uninit is called at most once per instance.
        if (_disposed)
        {
            return;
        }

        // Uninit is only called on an explicit Dispose; when disposing is false the COM object is
        // left untouched.
        if (disposing)
        {
            try
            {
                // free managed resources
                // Uninit has to run before the reference is released, because the object is
                // unusable after the release. The IsComObject check skips release for a managed
                // substitute.
                _control!.Uninit();
                if (Marshal.IsComObject(_control))
                {
                    Marshal.ReleaseComObject(_control);
                }
            }
            catch (COMException e)
            {
                // Turns the COMException into a general Exception and keeps only the message and
                // HRESULT, so catchers must catch Exception and the original stack is lost.
                throw new Exception("Unitialized de-allocation of the COM object failed. Cobrili.cobrilibuilder is not available or the Object has no access Rights. ( " + e.Message + "/ ErrorCode: " + e.ErrorCode + ").");
            }
        }

        // This is set on both paths, so a later explicit Dispose after a disposing-false call also
        // skips Uninit.
        _disposed = true;
    }
}
