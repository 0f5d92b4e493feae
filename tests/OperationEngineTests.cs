/*
 * Drives the real operation engine and provider through their steps, with the fake standing in for
 * Windows. Each test starts the engine without awaiting it, then polls until it waits for
 * confirmation and inspects the current step. Tests share the machine registry, the RunOnce value
 * and the connection check port, so they run one at a time. The provider field holds the latest
 * provider, so asserts can compare steps with its close operations.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using WindowsSelfHealingTool.Commands;
using WindowsSelfHealingTool.Composing;
using WindowsSelfHealingTool.ScriptExecution;
using WindowsSelfHealingTool.SystemInteractor;
using WindowsSelfHealingTool.SystemInteractor.Helpers;
using WindowsSelfHealingTool.UIEngine;
using WindowsSelfHealingTool.ValidationEngine;
using Xunit;
using R = WindowsSelfHealingTool.Properties.Resources;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WindowsSelfHealingTool.Tests
{
    public class OperationEngineTests
    {
        /// <summary>
        /// Reassigned by each CreateProvider call, so it always refers to the provider behind the
        /// most recently started engine.
        /// </summary>
        private SimpleOperationProvider provider;

        public OperationEngineTests()
        {
            // xUnit builds a new instance per test, so every test starts with a passing version
            // check unless it overwrites the value, as the old-version test does.
            Registry.SetValue(SystemDataReader.CurrentVersionKey, "CurrentMajorVersionNumber", 10);
        }

        [Fact]
        public async Task FreshWalkRunsEveryStepInOrderAndResumesAfterEachRestart()
        {
            using (new ConnectionCheckListener())
            {
                var windows = new FakeWindows();
                var engine = Start(windows);
                // Thirteen visible operations are asserted on a fresh start, independent of the
                // eight top-level operations counted in SystemTests.
                Assert.Equal(13, engine.VisibleOperations.Count());
                Assert.Equal(R.Operation_ProceedConfirmation_Description, (await NextWaitingStep(engine)).DisplayData.Description);
                // Before the proceed confirmation, the first three top-level operations must
                // already have finished without running any script.
                Assert.All(provider.GetOperations().Take(3), operation => Assert.Equal(OperationStatus.Finished, operation.Status));
                Assert.Empty(windows.Scripts);
                engine.Confirm();
                Assert.Equal(R.Operation_Restart_Description, (await NextWaitingStep(engine)).DisplayData.Description);
                // The repair scripts run in exactly this order between the proceed confirmation
                // and the first restart step.
                Assert.Equal(new[] { R.DateTimeResync, R.ResetSystemSettings, R.ReinstallSystemApplications, R.RestoreComponentsStoreHealth, R.RestoreSystemHealth, R.RepairSystemCorruption }, windows.Scripts);
                engine.Confirm();
                Assert.Equal(R.Operation_ReinstallUpdates_Description, (await NextWaitingStep(engine)).DisplayData.Description);
                // Confirming the restart must have stored a RunOnce command carrying the after-fix
                // argument, so a relaunch resumes at the update step.
                AssertRunOnceArgument(RebootFlags.AfterFixArgument);
                engine.Confirm();
                Assert.Equal(R.Operation_FinalRestart_Description, (await NextWaitingStep(engine)).DisplayData.Description);
                Assert.Equal(R.WindowsUpdate, windows.Scripts.Last());
                engine.Confirm();
                var close = await NextWaitingStep(engine);
                AssertRunOnceArgument(RebootFlags.AfterUpdateArgument);
                Assert.Equal(R.Operation_CloseApp_Description, close.DisplayData.Description);
                // On normal completion the close step is a different object from the
                // close-on-error step, which distinguishes success from failure.
                Assert.NotSame(provider.GetCloseOperation(true), close);
                Assert.All(provider.GetOperations(), operation => Assert.Equal(OperationStatus.Finished, operation.Status));
            }
        }

        [Fact]
        public async Task ResumeAfterFirstRestartRepeatsTheFailedConnectionCheckAndWarnsOfAFailedUpdate()
        {
            // Resuming with the after-fix argument and no listener running makes the connection
            // check fail first. The update script is set to fail so the warning path can be
            // checked.
            var windows = new FakeWindows(RebootFlags.AfterFixArgument) { FailingScript = R.WindowsUpdate };
            var engine = Start(windows);
            // A failed connection check parks the engine at the close-on-error step with
            // repetition still allowed.
            Assert.Same(provider.GetCloseOperation(true), await NextWaitingStep(engine));
            Assert.True(engine.CanRepeat);
            // Only with the listener answering can the repeated connection check pass and let the
            // walk continue.
            using (new ConnectionCheckListener())
            {
                engine.Repeat();
                Assert.Equal(R.Operation_ReinstallUpdates_Description, (await NextWaitingStep(engine)).DisplayData.Description);
                engine.Confirm();
                Assert.Equal(R.Operation_FinalRestart_Description, (await NextWaitingStep(engine)).DisplayData.Description);
            }
            // A failed update script yields a warning carrying the exception message, not an
            // error, and the walk still reaches the final restart.
            Assert.Equal(string.Format(R.OperationEngine_WarningMessage, "script failed"), engine.Message);
            // After the first restart, only the update script runs; the earlier repair scripts are
            // skipped.
            Assert.Equal(new[] { R.WindowsUpdate }, windows.Scripts);
        }

        [Fact]
        public async Task ResumeAfterSecondRestartRunsNothing()
        {
            var windows = new FakeWindows(RebootFlags.AfterUpdateArgument);
            // The after-update argument skips every step and goes straight to the normal close
            // step, so no script runs.
            var close = await NextWaitingStep(Start(windows));
            Assert.Equal(R.Operation_CloseApp_Description, close.DisplayData.Description);
            Assert.NotSame(provider.GetCloseOperation(true), close);
            Assert.Empty(windows.Scripts);
        }

        [Fact]
        public async Task FailedChargerCheckWaitsAtTheOneCloseOnErrorStepUntilRepeated()
        {
            using (new ConnectionCheckListener())
            {
                // The internet check would pass here, so the charger is the only failing
                // condition.
                var windows = new FakeWindows { ChargerConnected = false };
                var engine = Start(windows);
                var close = await NextWaitingStep(engine);
                Assert.Same(provider.GetCloseOperation(true), close);
                // The close-on-error step is terminal, with no step after it.
                Assert.Null(provider.GetNextOperation(close));
                Assert.Equal(string.Format(R.OperationEngine_ErrorMessage, R.ChargerConnectionVerifier_NotConnected_ExceptionMessage), engine.Message);
                windows.ChargerConnected = true;
                // Repeat reruns the checks; with the charger now connected, the walk reaches the
                // proceed confirmation.
                engine.Repeat();
                Assert.Equal(R.Operation_ProceedConfirmation_Description, (await NextWaitingStep(engine)).DisplayData.Description);
            }
        }

        [Fact]
        public async Task OldWindowsVersionShowsTheDialogWhoseButtonClosesTheTool()
        {
            // Version 6 fails the version check. The test constructor restores 10 for the next
            // test.
            Registry.SetValue(SystemDataReader.CurrentVersionKey, "CurrentMajorVersionNumber", 6);
            var windows = new FakeWindows();
            var engine = Start(windows);
            Assert.Same(provider.GetCloseOperation(true), await NextWaitingStep(engine));
            // The dialog shown is the version message. Pressing its first button brings the engine
            // to the close-on-error step.
            Assert.Equal(R.SystemVersionVerification_MessageBox_Message, windows.Dialog.MessageText);
            // Unlike a connection or charger failure, an old Windows version cannot be repeated.
            Assert.False(engine.CanRepeat);
        }

        [Fact]
        public async Task CountdownConfirmsTheWaitingStepUnlessConfirmedBefore()
        {
            using (new ConnectionCheckListener())
            {
                var engine = Start(new FakeWindows());
                await NextWaitingStep(engine);
                engine.Confirm();
                var restart = await NextWaitingStep(engine);
                // A one-second countdown that runs out confirms the restart step by itself,
                // finishing it and moving on.
                await engine.CountdownAsync(1);
                Assert.Equal(R.Operation_ReinstallUpdates_Description, (await NextWaitingStep(engine)).DisplayData.Description);
                Assert.Equal(OperationStatus.Finished, restart.Status);
                // Started without awaiting: a manual Confirm before the five seconds end must move
                // the walk on, and the countdown must not then confirm the next step too.
                var countdown = engine.CountdownAsync(5);
                engine.Confirm();
                var finalRestart = await NextWaitingStep(engine);
                await countdown;
                // After the countdown ends, the engine is still waiting at the final restart, so
                // the countdown did not confirm it.
                Assert.True(engine.IsWaitingForConfirmation);
                Assert.Same(finalRestart, engine.CurrentOperation);
            }
        }

        [Fact]
        public async Task RestartAgentAsksForAutomaticRestartExceptForSurfaceOnWindows10()
        {
            var windows = new FakeWindows { DeviceModel = "Surface Pro 7", OperatingSystem = "Windows 10 Pro" };
            // Passing the fake as device data reader lets the test control the model and system
            // names. The restart step is the last sub-operation of the sixth top-level operation.
            var restart = CreateProvider(windows, windows).GetOperations().ElementAt(5).SubOperations.Last();
            await restart.ExecuteAgentAsync(new ConfirmationToken(), CancellationToken.None);
            windows.OperatingSystem = "Windows 11 Pro";
            await restart.ExecuteAgentAsync(new ConfirmationToken(), CancellationToken.None);
            await restart.ExecuteAgentAsync(new ConfirmationToken { IsConfirmed = true }, CancellationToken.None);
            // Surface on Windows 10 asks for no automatic restart (false), and Windows 11 asks for
            // one (true). An already confirmed token adds no request at all.
            Assert.Equal(new[] { false, true }, windows.BringOnTopRequests);
        }

        private static void AssertRunOnceArgument(string argument)
        {
            // The RunOnce value is read from the current user's hive and must hold the quoted
            // assembly path followed by the resume argument.
            var command = Registry.GetValue(@"HKEY_CURRENT_USER\" + RebootCommand.RunOnceKey, RebootCommand.RunOnceValueName, null);
            Assert.Equal(string.Format("\"{0}\" {1}", typeof(RebootCommand).Assembly.Location, argument), command);
        }

        private SimpleOperationProvider CreateProvider(FakeWindows windows, ISystemDataReader systemDataReader)
        {
            var composer = new Composer();
            composer.RegisterInstance<IScriptExecutor>(windows);
            // Only the script executor is registered in the composer, so every command's script
            // ends up in the fake's recorded list. The fake also fills the other interface roles
            // it implements.
            return provider = new SimpleOperationProvider(new CommandExecutor(composer), new InternetConnectionVerifier(), windows, windows,
                windows, windows, new SystemVersionVerifier(), systemDataReader);
        }

        private OperationEngine Start(FakeWindows windows)
        {
            // The engine is stored in the fake before it runs, because Close calls reach the
            // engine through it.
            windows.Engine = new OperationEngine(CreateProvider(windows, new SystemDataReader()));
            // Not awaited: the walk runs on its own while tests poll its state and call Confirm or
            // Repeat.
            windows.Engine.RunAsync();
            return windows.Engine;
        }

        private static async Task<IOperation> NextWaitingStep(OperationEngine engine)
        {
            // Polls at most 500 times with 10 ms pauses, about five seconds, before the assert
            // below fails the test.
            for (var i = 0; i < 500 && !engine.IsWaitingForConfirmation; i++)
            {
                await Task.Delay(10);
            }
            Assert.True(engine.IsWaitingForConfirmation);
            return engine.CurrentOperation;
        }
    }
}
