/*
 * Holds the wrappers that derived custom-action executors use for files, directories, paths,
 * registry, environment, processes, logging, Windows services and the helpset builder, so their
 * logic never calls those APIs directly. The session constructor builds the real implementations,
 * while the second constructor takes every dependency from the caller, letting unit tests pass
 * mocks. All members are get-only and set only in a constructor, so an instance keeps the same set
 * for its lifetime. Services and the builder control come from factory delegates, giving a new
 * object per call rather than one shared instance.
 */
using System;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using SystemInterface;
using SystemInterface.Diagnostics;
using SystemInterface.IO;
using SystemWrapper;
using SystemWrapper.Diagnostics;
using SystemWrapper.IO;

namespace Solrovio.Setup.CustomActions.CustomActionHelper
{
    /// <summary>
    /// Abstract base for CustomActionExecutor commands.
    /// </summary>
    public abstract class CustomActionExecutorBase
    {
        /// <summary>
        /// Most convenient constructor to use.
        /// </summary>
        /// <param name="session"></param>
        public CustomActionExecutorBase(Session session)
        {
            // FileWrap, DirectoryWrap and PathWrap forward to the static System.IO classes.
            FileWrapper = new FileWrap();
            DirectoryWrapper = new DirectoryWrap();
            PathWrapper = new PathWrap();
            // The local RegistryWrapper, which works on HKEY_LOCAL_MACHINE in either the default
            // or the 64-bit registry view.
            RegistryWrapper = new RegistryWrapper();
            EnvironmentWrapper = new EnvironmentWrap();

            // Log lines go to the installer session log; a null session makes the logger write to
            // the console instead.
            CustomActionLogger = new CustomActionLogger(session);
            ProcessWrapper = new ProcessWrap();

            // Each call builds a new ServiceInstaller wrapper, which the caller owns and should
            // dispose.
            ServiceInstallerFactoryFunc = () => new ServiceInstallerWrapper();
            // The string is the service short name; a null name yields a wrapper with no
            // controller, whose ServiceName is null and whose Stop does nothing.
            ServiceControllerFactoryFunc = x => new ServiceControllerWrapper(x);
            // Each call creates a new disposable builder control, so the caller ends its lifetime.
            CobriliBuilderControlFactoryFunc = () => new CobriliBuilderControlWrapper();
        }
        /// <summary>
        /// Wrapper Services
        /// </summary>
        internal Func<IServiceInstaller> ServiceInstallerFactoryFunc { get; }
        internal Func<string, IServiceController> ServiceControllerFactoryFunc { get; }
        internal Func<ICobriliBuilderControl> CobriliBuilderControlFactoryFunc { get; }


        /// <summary>
        /// Fileystemwrappers.
        /// </summary>
        internal IFile FileWrapper { get; }
        internal IDirectory DirectoryWrapper { get; }
        internal IPath PathWrapper { get; }

        /// <summary>
        /// Registry wrapper
        /// </summary>
        internal IRegistryWrapper RegistryWrapper { get; }

        /// <summary>
        /// Environment wrapper
        /// </summary>
        internal IEnvironment EnvironmentWrapper { get; }

        /// <summary>
        /// Custom action logger wrapper
        /// </summary>
        internal ICustomActionLogger CustomActionLogger { get; }

        /// <summary>
        /// Processws wrapper
        /// </summary>
        internal IProcess ProcessWrapper { get; }

        /// <summary>
        /// Constructor for used to inject mocked wrappers for unittesting.
        /// </summary>
        /// <param name="fileWrapper"></param>
        /// <param name="directoryWrapper"></param>
        /// <param name="pathWrapper"></param>
        /// <param name="registryWrapper"></param>
        /// <param name="environmentWrapper"></param>
        /// <param name="customActionLogger"></param>
        /// <param name="processWrapper"></param>
        /// <param name="serviceControllerFactoryFunc"></param>
        /// <param name="serviceInstallerFactoryFunc"></param>
        /// <param name="cobriliBuilderControlFactoryFunc"></param>
        public CustomActionExecutorBase(IFile fileWrapper, IDirectory directoryWrapper, IPath pathWrapper, 
            IRegistryWrapper registryWrapper, IEnvironment environmentWrapper, ICustomActionLogger customActionLogger, 
            IProcess processWrapper, Func<string, IServiceController> serviceControllerFactoryFunc,
            Func<IServiceInstaller> serviceInstallerFactoryFunc, Func<ICobriliBuilderControl> cobriliBuilderControlFactoryFunc)
        {
            // No null checks: a missing dependency fails only when a derived executor first uses
            // it.
            FileWrapper = fileWrapper;
            DirectoryWrapper = directoryWrapper;
            PathWrapper = pathWrapper;
            RegistryWrapper = registryWrapper;
            EnvironmentWrapper = environmentWrapper;
            CustomActionLogger = customActionLogger;
            ProcessWrapper = processWrapper;
            ServiceControllerFactoryFunc = serviceControllerFactoryFunc;
            ServiceInstallerFactoryFunc = serviceInstallerFactoryFunc;
            CobriliBuilderControlFactoryFunc = cobriliBuilderControlFactoryFunc;
        }
    }
}
