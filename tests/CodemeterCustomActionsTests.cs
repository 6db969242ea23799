/*
 * Tests the CodeMeter runtime steps. The pre step runs through the public custom action against
 * the real registry. The post step and the service deletion run through an executor from
 * NewExecutor, whose service lookup gives ServiceDouble for "CodeMeter.exe" and whose installer
 * factory gives ServiceInstallerDouble. Each double records what the executor did to it, and its
 * public fields make it fail on demand. So each test sets a field, runs one step and checks the
 * result and the recorded calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using Solrovio.Setup.CustomActions.CustomActionHelper;
using SystemWrapper;
using SystemWrapper.Diagnostics;
using SystemWrapper.IO;
using Xunit;

namespace Solrovio.Setup.CustomActions.Tests
{
    /// <summary>
    /// The CodeMeter steps. Mono has no Windows service manager, so the service steps run through
    /// bServerCustomActionExecutor's injection constructor with doubles of the service controller
    /// and installer, and the real wrappers for the rest.
    /// </summary>
    public class CodemeterCustomActionsTests : CustomActionTestBase
    {
        /// <summary>
        /// A path under HKEY_LOCAL_MACHINE; the pre step test marks it with OwnKey so that a key
        /// the action creates is removed when the test ends.
        /// </summary>
        const string CodemeterPath = @"SOFTWARE\WIBU-SYSTEMS\CodeMeter\Server\CurrentVersion";

        readonly ServiceDouble _service = new ServiceDouble();
        readonly ServiceInstallerDouble _installer = new ServiceInstallerDouble();

        bServerCustomActionExecutor NewExecutor()
        {
            // Real wrappers for files, paths, registry, environment, log and processes. The
            // service lookup gives null for any name other than "CodeMeter.exe", and the last
            // argument is null.
            return new bServerCustomActionExecutor(new FileWrap(), new DirectoryWrap(), new PathWrap(),
                new RegistryWrapper(), new EnvironmentWrap(), new CustomActionLogger(), new ProcessWrap(),
                name => name == "CodeMeter.exe" ? _service : null, () => _installer, null);
        }

        [Fact]
        public void PreStepsForCodemeterRuntime_WritesTheLocalOnlyValues()
        {
            OwnKey(CodemeterPath);

            Assert.Equal(ActionResult.Success, CustomActions.PreStepsForCodemeterRuntime(new Session()));

            using (var key = Registry.LocalMachine.OpenSubKey(CodemeterPath))
            {
                Assert.Equal("127.0.0.1", key.GetValue("BindAddress"));
                foreach (var name in new[] { "NetworkAccessFsb", "IsNetworkServer", "CmWebSocketApi" })
                {
                    // The three switches must be written as DWORD 0, not as strings; the boxed int
                    // 0 is compared with what GetValue returns for a DWORD.
                    Assert.Equal(0, key.GetValue(name));
                    Assert.Equal(RegistryValueKind.DWord, key.GetValueKind(name));
                }
            }

            // The key opened in the 64-bit view stays open for reads through the wrapper.
            using (var key = new RegistryWrapper().OpenLocalMachineSubKey64(CodemeterPath, false))
            {
                Assert.Equal("127.0.0.1", key.GetValue("BindAddress"));
            }
        }

        [Fact]
        public void PostStepsForCodemeterRuntime_StopsAndStartsTheRuntime()
        {
            Assert.Equal(ActionResult.Success, NewExecutor().DoPostStepsForCodemeterRuntime());

            // The executor must stop the service, wait for Stopped, start it and wait for Running,
            // in that order; the double reaches each state at once, so no wait times out.
            Assert.Equal(new[] { "Stop", "Wait Stopped", "Start", "Wait Running" }, _service.Calls);
        }

        [Fact]
        public void PostStepsForCodemeterRuntime_MissingServiceCountsAsStopped()
        {
            // Stop throws InvalidOperationException, as ServiceController does for a service that
            // doesn't exist; the step must still succeed and go on to Start.
            _service.StopException = new InvalidOperationException("not found");

            Assert.Equal(ActionResult.Success, NewExecutor().DoPostStepsForCodemeterRuntime());

            Assert.Contains("Start", _service.Calls);
        }

        [Fact]
        public void PostStepsForCodemeterRuntime_FailsWithoutStartWhenTheStopTimesOut()
        {
            // Stop is recorded but the status stays Running, so the wait for Stopped throws a
            // TimeoutException and the step must fail before any Start.
            _service.IgnoresStop = true;

            Assert.Equal(ActionResult.Failure, NewExecutor().DoPostStepsForCodemeterRuntime());

            Assert.DoesNotContain("Start", _service.Calls);
        }

        [Fact]
        public void DeleteCodemeterService_UninstallsTheLicenseRuntime()
        {
            Assert.Equal(ActionResult.Success, NewExecutor().DoDeleteCodemeterService());

            Assert.Equal("bServerLicenseRuntime", _installer.ServiceName);
            Assert.NotNull(_installer.Context);
            Assert.True(_installer.Uninstalled);
        }

        [Fact]
        public void DeleteCodemeterService_FailsWhenUninstallFails()
        {
            // Any exception from Uninstall, here a Win32Exception, must come back as Failure
            // rather than escape the step.
            _installer.UninstallException = new Win32Exception(1060);

            Assert.Equal(ActionResult.Failure, NewExecutor().DoDeleteCodemeterService());
        }

        /// <summary>
        /// A service that is Running and takes each state at once; a wait for a state it isn't in
        /// times out.
        /// </summary>
        class ServiceDouble : IServiceController
        {
            /// <summary>
            /// Every call to Start, Stop and WaitForStatus is recorded here in order; the tests
            /// compare it with the expected sequence.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            public Exception StopException;
            public bool IgnoresStop;

            public ServiceControllerStatus Status { get; private set; } = ServiceControllerStatus.Running;
            public string ServiceName => "CodeMeter.exe";

            public void Start()
            {
                Calls.Add("Start");
                Status = ServiceControllerStatus.Running;
            }

            public void Stop()
            {
                Calls.Add("Stop");
                if (StopException != null)
                {
                    throw StopException;
                }

                if (!IgnoresStop)
                {
                    Status = ServiceControllerStatus.Stopped;
                }
            }

            /// <summary>
            /// The timeout is ignored: the method only compares the current status, so it either
            /// returns at once or throws.
            /// </summary>
            public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
            {
                Calls.Add("Wait " + desiredStatus);
                if (Status != desiredStatus)
                {
                    throw new System.ServiceProcess.TimeoutException("Still " + Status);
                }
            }

            /// <summary>
            /// Throws, so these steps must reach the service through the lookup passed to the
            /// executor.
            /// </summary>
            public List<IServiceController> GetServices() => throw new NotSupportedException();

            public void Dispose()
            {
            }
        }

        class ServiceInstallerDouble : IServiceInstaller
        {
            public Exception UninstallException;
            public bool Uninstalled;

            public InstallContext Context { get; set; }
            public string ServiceName { get; set; }
            public string DisplayName { get; set; }
            public string Description { get; set; }
            public ServiceStartMode StartType { get; set; }
            public ServiceProcessInstaller Parent { set { } }

            /// <summary>
            /// Throws, so only uninstalling is under test here.
            /// </summary>
            public void Install(Hashtable savedState) => throw new NotSupportedException();

            public void Uninstall(Hashtable savedState)
            {
                if (UninstallException != null)
                {
                    throw UninstallException;
                }

                Uninstalled = true;
            }

            public void Dispose()
            {
            }
        }
    }
}
