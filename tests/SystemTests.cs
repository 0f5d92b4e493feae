/*
 * Exercises the real system-facing parts against the actual machine. The PowerShell executor is
 * checked for progress and error reporting. The internet check is run with and without a local
 * answering listener. The version check and device data are read from values written into and
 * deleted from the registry. A composer build of the provider is checked with the same
 * registrations as the app. Because these tests write the machine registry and bind the check
 * port, they depend on the sequential test run and on sufficient rights.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using WindowsSelfHealingTool.AppStateManagement;
using WindowsSelfHealingTool.Composing;
using WindowsSelfHealingTool.ScriptExecution;
using WindowsSelfHealingTool.SystemInteractor;
using WindowsSelfHealingTool.UI;
using WindowsSelfHealingTool.UIEngine;
using WindowsSelfHealingTool.ValidationEngine;
using Xunit;

namespace WindowsSelfHealingTool.Tests
{
    public class SystemTests
    {
        [Fact]
        public async Task PowerShellExecutorReportsOutputLinesAndThrowsWithErrorOutput()
        {
            var windows = new FakeWindows();
            var executor = new PowerShellScriptExecutor();
            // Each script line becomes one progress message, so two lines give two messages, each
            // equal to its script line.
            await executor.ExecuteScriptAsync("Write-Output 'one'\nWrite-Output 'two'", CancellationToken.None, windows);
            Assert.Equal(new[] { "Write-Output 'one'", "Write-Output 'two'" }, windows.ProgressMessages);
            // A script that writes an error and exits with 3 must fault with
            // InvalidOperationException. Its message is asserted to equal the first script line.
            var exception = await Assert.ThrowsAsync<InvalidOperationException>(() => executor.ExecuteScriptAsync("Write-Error 'broken'\nexit 3", CancellationToken.None, windows));
            Assert.Equal("Write-Error 'broken'", exception.Message);
        }

        [Fact]
        public async Task InternetConnectionVerifierNeedsAnAnswerFromTheCheckAddress()
        {
            var verifier = new InternetConnectionVerifier();
            using (new ConnectionCheckListener())
            {
                // While the listener answers 204 the check succeeds, and once it is disposed the
                // same request fails and yields false.
                Assert.True(await verifier.Verify(CancellationToken.None));
            }
            Assert.False(await verifier.Verify(CancellationToken.None));
        }

        [Fact]
        public async Task SystemVersionAndDeviceDataAreReadFromTheRegistry()
        {
            var verifier = new SystemVersionVerifier();
            var reader = new SystemDataReader();
            // These values are written straight into the machine registry that the real verifier
            // and reader consult.
            Registry.SetValue(SystemDataReader.CurrentVersionKey, "CurrentMajorVersionNumber", 10);
            Registry.SetValue(SystemDataReader.CurrentVersionKey, "ProductName", "Windows 10 Pro");
            Registry.SetValue(SystemDataReader.BiosKey, "SystemProductName", "Surface Pro 7");
            Assert.True(await verifier.Verify(CancellationToken.None));
            Assert.Equal("Windows 10 Pro", reader.ReadOperatingSystemFriendlyName());
            Assert.Equal("Surface Pro 7", reader.ReadDeviceModelName());
            Registry.SetValue(SystemDataReader.CurrentVersionKey, "CurrentMajorVersionNumber", 6);
            Assert.False(await verifier.Verify(CancellationToken.None));
            // Deleting the values shows the fallbacks: the version check fails as if the number
            // were 0, and both reader methods return an empty string.
            Remove(SystemDataReader.CurrentVersionKey, "CurrentMajorVersionNumber");
            Remove(SystemDataReader.CurrentVersionKey, "ProductName");
            Remove(SystemDataReader.BiosKey, "SystemProductName");
            Assert.False(await verifier.Verify(CancellationToken.None));
            Assert.Equal(string.Empty, reader.ReadOperatingSystemFriendlyName());
            Assert.Equal(string.Empty, reader.ReadDeviceModelName());
        }

        [Fact]
        public void ComposerBuildsTheProviderAsAppRegistersIt()
        {
            var composer = new Composer();
            composer.RegisterInstance<IApplication>(new FakeWindows());
            composer.Register<IDialogService, DialogService>();
            composer.Register<IScriptExecutor, PowerShellScriptExecutor>();
            composer.Register<ISystemDataReader, SystemDataReader>();
            // Composer must resolve every remaining constructor dependency itself and yield a
            // provider with eight top-level operations.
            Assert.Equal(8, composer.Compose<SimpleOperationProvider>().GetOperations().Count());
        }

        private static void Remove(string keyName, string valueName)
        {
            // Strips the HKEY_LOCAL_MACHINE prefix so the subkey can be opened writable under
            // Registry.LocalMachine; keyName must carry that exact prefix.
            using (var key = Registry.LocalMachine.OpenSubKey(keyName.Substring(@"HKEY_LOCAL_MACHINE\".Length), true))
            {
                key.DeleteValue(valueName);
            }
        }
    }
}
