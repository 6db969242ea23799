/*
 * Disposable abstraction over the helpset builder control that imports master or ordinary helpsets
 * by path and exposes the last error message.
 */
using System;
using CobriliBuilderCtrlLib;

namespace Solrovio.Setup.CustomActions.CustomActionHelper
{
    public interface ICobriliBuilderControl : IDisposable
    {
        bool ImportMasterHelpset(string path, bool withDialog, bool overwrite);
        bool ImportHelpset(string path, bool withDialog, bool overwrite);
        string GetLastErrorMessage();
    }
}
