/*
 * One test double fills the application, dialog, charger verifier, script executor, device data
 * and progress roles, so every effect the engine causes lands in lists and properties that tests
 * assert on. Tests set Engine before running so that Close can reach it. They set
 * ChargerConnected, FailingScript, DeviceModel and OperatingSystem to steer the outcome.
 * Afterwards they read Scripts, BringOnTopRequests, Dialog and ProgressMessages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WindowsSelfHealingTool.AppStateManagement;
using WindowsSelfHealingTool.ScriptExecution;
using WindowsSelfHealingTool.SystemInteractor;
using WindowsSelfHealingTool.SystemInteractor.Helpers;
using WindowsSelfHealingTool.UI;
using WindowsSelfHealingTool.UI.Controls;
using WindowsSelfHealingTool.UIEngine;
using WindowsSelfHealingTool.ValidationEngine;

namespace WindowsSelfHealingTool.Tests
{
    /// <summary>
    /// Stands in for what WPF and Windows fill: the application, the dialog (whose first button it
    /// presses), the charger, a recording script executor, the device data and a progress sink.
    /// </summary>
    internal class FakeWindows : IApplication, IDialogService, ISystemStateVerifier, IScriptExecutor, ISystemDataReader, IProgress<ProgressData>
    {
        public FakeWindows(params string[] arguments)
        {
            // The constructor arguments act like the command line the tool was relaunched with
            // after a restart, for example the after-fix argument.
            RebootState = RebootFlags.GetRebootState(arguments);
        }

        public ApplicationRebootState RebootState { get; private set; }

        public OperationEngine Engine { get; set; }

        public List<bool> BringOnTopRequests { get; } = new List<bool>();

        public MessageDialog Dialog { get; private set; }

        public bool ChargerConnected { get; set; } = true;

        public List<string> Scripts { get; } = new List<string>();

        public string FailingScript { get; set; }

        public string DeviceModel { get; set; }

        public string OperatingSystem { get; set; }

        public List<string> ProgressMessages { get; } = new List<string>();

        public void Close(bool failed)
        {
            // Close is forwarded to the engine, so Engine must be set before anything calls Close.
            Engine.Close(failed);
        }

        public void BringOnTop(bool autoRestart)
        {
            // Records the autoRestart flag of each request in call order. A restart test expects
            // false and then true.
            BringOnTopRequests.Add(autoRestart);
        }

        public Task ShowDialogAsync(MessageDialog dialog, CancellationToken cancellationToken)
        {
            Dialog = dialog;
            // Pressing the first button at once means the dialog never waits; the old-version test
            // relies on that button closing the tool.
            dialog.CommandButtons.First().Action();
            return Task.CompletedTask;
        }

        public Task<bool> Verify(CancellationToken cancellationToken)
        {
            return Task.FromResult(ChargerConnected);
        }

        public Task ExecuteScriptAsync(string script, CancellationToken cancellationToken, IProgress<ProgressData> progress)
        {
            Scripts.Add(script);
            // Every script is recorded, even the failing one. Only an exact match with
            // FailingScript yields a faulted task, whose message "script failed" is what the
            // engine's warning text carries.
            return script == FailingScript ? Task.FromException(new InvalidOperationException("script failed")) : Task.CompletedTask;
        }

        public string ReadDeviceModelName()
        {
            return DeviceModel;
        }

        public string ReadOperatingSystemFriendlyName()
        {
            return OperatingSystem;
        }

        public void Report(ProgressData value)
        {
            // Only the message is kept, so tests compare reported text but not any other progress
            // data.
            ProgressMessages.Add(value.Message);
        }
    }
}
