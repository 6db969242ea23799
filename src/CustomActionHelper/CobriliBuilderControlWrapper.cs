#nullable enable

namespace Solrovio.Setup.CustomActions.CustomActionHelper;

using System;
using System.Runtime.InteropServices;

/// <summary>Provides all methods and functions needed to import helpsets via CobriliBuilderControl</summary>
internal class CobriliBuilderControlWrapper : IDisposable, ICobriliBuilderControl
{
    /// <summary>Defines if the object instance has already been disposed</summary>
    private bool _disposed;

    /// <summary>COM object of CobriliBuilderControl</summary>
    private CobriliBuilderCtrlLib.CobriliBuilderControl? _control;

    /// <summary>Initializes a new instance of the <see cref="CobriliBuilderControlWrapper" /> class</summary>
    internal CobriliBuilderControlWrapper()
        => _control = (CobriliBuilderCtrlLib.CobriliBuilderControl) Activator.CreateInstance(
                          Marshal.GetTypeFromCLSID(new ("B4A65D11-1D2E-48B6-B569-32F05CC4F445"))
                      );

    /// <inheritdoc />
    public bool ImportMasterHelpset(string path, bool withDialog, bool overwrite)
        => _control!.ImportMasterHelpset(path, withDialog? 1 : 0, overwrite? 1 : 0);

    /// <inheritdoc />
    public bool ImportHelpset(string path, bool withDialog, bool overwrite)
        => _control!.ImportHelpset(path, withDialog? 1 : 0, overwrite? 1 : 0);

    /// <inheritdoc />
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
            // free managed resources
            _control!.Uninit();
        }

        // This is set on both paths, so a later explicit Dispose after a disposing-false call also
        // skips Uninit.
        _disposed = true;
    }
}
