/*
 * Builds the fixed, ordered list of self-healing steps the UI runs, and decides which step follows
 * a given one. The constructor checks its dependencies and creates eight top-level operations in
 * this order: hidden OS-version, charger and network checks, a confirmation gate, two groups of
 * script repairs, an update group, and a completion step. The repair group and the update group
 * each end with a reboot. Every operation's starting Status comes from the application's
 * RebootState, so steps already passed before a reboot start as Finished. GetNextOperation walks
 * the list by index and sends a failed or cancelled step to one cached close-on-error operation,
 * after which it returns null. The restart steps use a countdown agent that reads device and OS
 * names through the stored system data reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using WindowsSelfHealingTool.AppStateManagement;
using WindowsSelfHealingTool.Commands;
using WindowsSelfHealingTool.Composing.Attributes;
using WindowsSelfHealingTool.Properties;
using WindowsSelfHealingTool.ScriptExecution;
using WindowsSelfHealingTool.SystemInteractor;
using WindowsSelfHealingTool.SystemInteractor.Helpers;
using WindowsSelfHealingTool.UI;
using WindowsSelfHealingTool.UI.Controls;
using WindowsSelfHealingTool.UIEngine.DisplayData;
using WindowsSelfHealingTool.UIEngine.ScriptExecution;
using WindowsSelfHealingTool.ValidationEngine;

namespace WindowsSelfHealingTool.UIEngine
{
    /// <summary>
    /// Supplies the operation sequence and its close operations; the only state is the ordered
    /// list, the lazily created error-close operation and the two dependencies the restart agent
    /// needs after construction.
    /// </summary>
    internal class SimpleOperationProvider : IOperationProvider
    {
        /// <summary>
        /// Ordered top-level steps; their position in this list is their run order, and
        /// GetNextOperation finds the successor by list index, matching the current operation by
        /// reference.
        /// </summary>
        private readonly List<IOperation> operations;
        /// <summary>
        /// Created on first request and then reused, so GetNextOperation can recognise it by
        /// reference and end the sequence after it.
        /// </summary>
        private SimpleTaskOperation closeAppOnErrorOperation;
        /// <summary>
        /// Kept for RestartCountdownTimerAgent, which calls BringOnTop when a restart step runs.
        /// </summary>
        private readonly IApplication application;
        /// <summary>
        /// Kept for RestartCountdownTimerAgent, which reads the device model and OS name only when
        /// a restart step runs.
        /// </summary>
        private readonly ISystemDataReader systemDataReader;

        /// <summary>
        /// Three parameters share the ISystemStateVerifier interface, so each of them carries an
        /// attribute naming the concrete verifier type that fills it.
        /// </summary>
        public SimpleOperationProvider(CommandExecutor commandExecutor,
            [ComposerDependency(ComponentExplicitType = typeof(InternetConnectionVerifier))]
            ISystemStateVerifier internetConnectionVerifier,
            IScriptExecutor scriptExecutor,
            [ComposerDependency(ComponentExplicitType = typeof(ChargerConnectionVerifier))]
            ISystemStateVerifier chargerConnectionVerifier,
            IDialogService dialogService,
            IApplication application,
            [ComposerDependency(ComponentExplicitType = typeof(SystemVersionVerifier))]
            ISystemStateVerifier systemVersionVerifier,
            ISystemDataReader systemDataReader)
        {
            // Every dependency is checked before any field is set or any operation is built; the
            // first null argument throws ArgumentNullException with that parameter's name.
            if (commandExecutor == null)
            {
                throw new ArgumentNullException("commandExecutor");
            }
            if (internetConnectionVerifier == null)
            {
                throw new ArgumentNullException("internetConnectionVerifier");
            }
            if (scriptExecutor == null)
            {
                throw new ArgumentNullException("scriptExecutor");
            }
            if (chargerConnectionVerifier == null)
            {
                throw new ArgumentNullException("chargerConnectionVerifier");
            }
            if (dialogService == null)
            {
                throw new ArgumentNullException("dialogService");
            }
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }
            if (systemVersionVerifier == null)
            {
                throw new ArgumentNullException("systemVersionVerifier");
            }
            if (systemDataReader == null)
            {
                throw new ArgumentNullException("systemDataReader");
            }
            // Only these two dependencies are stored as fields; the others are captured by the
            // operation delegates built below.
            this.application = application;
            this.systemDataReader = systemDataReader;
            // The order of this initializer is the run order. For example, with no current
            // operation GetNextOperation returns the OS-version check, and after the charger check
            // (index 1) it returns the network check (index 2).
            operations = new List<IOperation>
            {
                GetVerifyOSVersionOperation(systemVersionVerifier, dialogService, application),
                GetVerifyChargerConnectionOperation(chargerConnectionVerifier, application),
                GetNetworkCheckOperation(internetConnectionVerifier, application),
                GetConfirmLicenseOperation(application),
                GetScanFixOperation(scriptExecutor, application),
                GetRepairOperation(scriptExecutor, commandExecutor, application),
                GetReinstallUpdatesOperation(internetConnectionVerifier, commandExecutor, application),
                GetToolCompletionOperation(application)
            };
        }

        /// <summary>
        /// Turns a false result from the charger verifier into an InvalidOperationException
        /// carrying the not-connected resource text; a true result completes quietly. The
        /// operation's token is forwarded to the verifier.
        /// </summary>
        async private Task VerifyChargerConnection(ISystemStateVerifier chargerConnectionVerifier, System.Threading.CancellationToken cancellationToken)
        {
            if (!await chargerConnectionVerifier.Verify(cancellationToken))
            {
                throw new InvalidOperationException(Properties.Resources.ChargerConnectionVerifier_NotConnected_ExceptionMessage);
            }
        }

        /// <summary>
        /// Runs WindowsUpdateCommand through the command executor, passing the progress reporter as
        /// the command input and forwarding the cancellation token; the command returns None.
        /// </summary>
        private Task RunWindowsUpdates(CommandExecutor commandExecutor, System.Threading.CancellationToken cancellationToken, IProgress<ProgressData> progress)
        {
            return commandExecutor.ExecuteCommandAsync<WindowsUpdateCommand, IProgress<ProgressData>, None>(progress, cancellationToken);
        }

        /// <summary>
        /// Returns the stored list itself rather than a copy, in run order.
        /// </summary>
        public IEnumerable<IOperation> GetOperations()
        {
            return operations;
        }

        /// <summary>
        /// Successor rules, checked in this order: after the error-close operation comes null; a
        /// null or unknown operation restarts at the first entry; a failed or cancelled entry leads
        /// to the error-close operation; otherwise the next entry by index, or null past the end.
        /// </summary>
        public IOperation GetNextOperation(IOperation currentOperation)
        {
            // This test must come before the Contains test, because the error-close operation is
            // not in the list and would otherwise send the sequence back to its first entry.
            if (closeAppOnErrorOperation != null && currentOperation == closeAppOnErrorOperation)
            {
                return null;
            }
            if (currentOperation == null || !operations.Contains(currentOperation))
            {
                return operations.First();
            }

            // Only the top-level operation's own Status is read here; the sub-operations inside a
            // group are not inspected. Any other status, such as Finished or Pending, moves on by
            // index.
            if (currentOperation.Status == OperationStatus.Failed || currentOperation.Status == OperationStatus.Cancelled)
            {
                return GetCloseAppOnErrorOperation();
            }
            // Example: the completion step sits at index 7, so nextIndex is 8, which equals Count
            // (8), and null is returned.
            var nextIndex = operations.IndexOf(currentOperation) + 1;
            if (nextIndex >= operations.Count)
            {
                return null;
            }

            return operations[nextIndex];
        }

        /// <summary>
        /// Maps the failed flag to a close operation: true gives the cached error-close operation,
        /// false gives a freshly built close-on-finish operation.
        /// </summary>
        public IOperation GetCloseOperation(bool failed)
        {
            if (failed)
            {
                return GetCloseAppOnErrorOperation();
            }
            else
            {
                return GetCloseAppOnFinishedOperation();
            }
        }

        /// <summary>
        /// Throws with the no-internet resource text when the verifier reports false. The verifier
        /// gets a new default token, which is never cancelled, so the caller's token is not passed
        /// through here.
        /// </summary>
        private async static Task VerifyConnection(ISystemStateVerifier internetConnectionVerifier)
        {
            if (!await internetConnectionVerifier.Verify(new System.Threading.CancellationToken()))
            {
                throw new InvalidOperationException(Properties.Resources.ConnectionVerifier_NoInternetConnection_ExceptionMessage);
            }
        }

        /// <summary>
        /// Runs RebootCommand with the given argument string and CancellationToken.None, so the
        /// reboot request cannot be cancelled once it starts.
        /// </summary>
        private async static Task RestartAsync(CommandExecutor commandExecutor, string rebootArguments)
        {
            await commandExecutor.ExecuteCommandAsync<RebootCommand, string, None>(rebootArguments, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Queues the main-window close on a scheduler built from the current synchronization
        /// context, so it runs where that context dispatches. FromCurrentSynchronizationContext
        /// throws InvalidOperationException when the calling thread has no current context.
        /// </summary>
        async private static Task CloseAppAsync()
        {
            await Task.Factory.StartNew(() => Application.Current.MainWindow.Close()
                , System.Threading.CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Lazily creates the error-close operation and returns the same instance on every later
        /// call; GetNextOperation depends on that reference.
        /// </summary>
        private IOperation GetCloseAppOnErrorOperation()
        {
            if (closeAppOnErrorOperation == null)
            {
                // Hidden close step whose details text is the on-failure message; it ignores its
                // token and progress arguments.
                closeAppOnErrorOperation = new SimpleTaskOperation((ct, pr) => CloseAppAsync(), true)
                {
                    DisplayData = new OperationDisplayData
                    {
                        IsHidden = true,
                        Description = Properties.Resources.Operation_CloseApp_Description,
                        ManualStartConfirmationMessage = Properties.Resources.Operation_CloseApp_ConfirmationMessage,
                        OperationRunningMessage = Properties.Resources.Operation_CloseApp_RunningMessage,
                        OperationDetailsMessage = DisplayMessageBuilder.BuildDisplayMessage(Properties.Resources.Operation_CloseAppOnFailure_DetailsMessage)
                    }
                };
            }
            return closeAppOnErrorOperation;
        }

        /// <summary>
        /// Unlike the error variant, this builds a new instance on each call and is not cached; it
        /// differs only in using the finished-run details message.
        /// </summary>
        private IOperation GetCloseAppOnFinishedOperation()
        {
            return new SimpleTaskOperation((ct, pr) => CloseAppAsync(), true)
            {
                DisplayData = new OperationDisplayData
                {
                    IsHidden = true,
                    Description = Properties.Resources.Operation_CloseApp_Description,
                    ManualStartConfirmationMessage = Properties.Resources.Operation_CloseApp_ConfirmationMessage,
                    OperationRunningMessage = Properties.Resources.Operation_CloseApp_RunningMessage,
                    OperationDetailsMessage = DisplayMessageBuilder.BuildDisplayMessage(Properties.Resources.Operation_CloseApp_DetailsMessage)
                }
            };
        }

        /// <summary>
        /// Hidden OS-version check that starts automatically.
        /// </summary>
        private IOperation GetVerifyOSVersionOperation(ISystemStateVerifier systemVersionVerifier, IDialogService dialogService,
            IApplication application)
        {
            // Both flags compare enum values with >=, so they depend on the declared order of
            // ApplicationRebootState; either one being true marks this step Finished.
            var rebootDone = application.RebootState >= ApplicationRebootState.FirstBootAfterFix;
            var rebootAndFixDone = application.RebootState >= ApplicationRebootState.SecondBootAfterUpdate;
            // The operation's token reaches the verifier and the dialog, but the progress argument
            // is unused.
            return new SimpleTaskOperation((ct, pr) => VerifySystemVersion(systemVersionVerifier, dialogService, application, ct), false)
            {
                DisplayData = new OperationDisplayData()
                {
                    Description = Properties.Resources.Operation_VerifySystemVersion_Description,
                    IsHidden = true
                },
                IsStartedManually = false,
                Status = rebootDone || rebootAndFixDone ? OperationStatus.Finished : OperationStatus.Pending
            };
        }

        /// <summary>
        /// A false verification result shows a message dialog instead of throwing. The operation
        /// itself still completes normally once the dialog task ends.
        /// </summary>
        async private Task VerifySystemVersion(ISystemStateVerifier systemVersionVerifier,
            IDialogService dialogService, IApplication application, System.Threading.CancellationToken cancellationToken)
        {
            if (!await systemVersionVerifier.Verify(cancellationToken))
            {
                var messageDialog = new MessageDialog
                {
                    HeaderText = Properties.Resources.SystemVersionVerification_MessageBox_Header,
                    MessageText = Properties.Resources.SystemVersionVerification_MessageBox_Message
                };
                // The dialog's single command button calls application.Close(true) when pressed;
                // it is added as neither the cancel nor the default button.
                messageDialog.AddCommandButton(Properties.Resources.Operation_CloseApp_Description, () =>
                {
                    application.Close(true);

                    return true;
                }, isCancel: false, isDefault: false);
                await dialogService.ShowDialogAsync(messageDialog, cancellationToken);
            }
        }

        /// <summary>
        /// Hidden, automatically started and repeatable internet check that runs before the repair
        /// groups.
        /// </summary>
        private IOperation GetNetworkCheckOperation(ISystemStateVerifier networkConnectionVerifier,
            IApplication application)
        {
            var rebootDone = application.RebootState >= ApplicationRebootState.FirstBootAfterFix;
            var rebootAndFixDone = application.RebootState >= ApplicationRebootState.SecondBootAfterUpdate;
            // VerifyConnection takes no token, so this operation's token and progress arguments
            // are ignored.
            return new SimpleTaskOperation((ct, pr) => VerifyConnection(networkConnectionVerifier), false)
            {
                DisplayData = new OperationDisplayData()
                {
                    Description = Properties.Resources.Operation_ConnectionValidation_Description,
                    ManualStartConfirmationMessage = Properties.Resources.Operation_ConnectionValidation_ManualStartConfirmationMessage,
                    OperationRunningMessage = Properties.Resources.Operation_ConnectionValidation_OperationRunningMessage,
                    OperationDetailsMessage = DisplayMessageBuilder.BuildDisplayMessage(Properties.Resources.Operation_ConnectionValidationForDateTimeResync_OperationDetailsMessage),
                    RunningOperationDetailsMessage = Properties.Resources.Operation_ConnectionValidation_RunningDetails,
                    IsHidden = true
                },
                IsStartedManually = false,
                IsRepeatable = true,
                Status = rebootDone || rebootAndFixDone ? OperationStatus.Finished : OperationStatus.Pending
            };
        }

        /// <summary>
        /// Hidden, automatically started and repeatable charger check; its details text serves both
        /// as the idle and the running details message.
        /// </summary>
        private IOperation GetVerifyChargerConnectionOperation(ISystemStateVerifier chargerConnectionVerifier, IApplication application)
        {
            var rebootDone = application.RebootState >= ApplicationRebootState.FirstBootAfterFix;
            var rebootAndFixDone = application.RebootState >= ApplicationRebootState.SecondBootAfterUpdate;

            return new SimpleTaskOperation((ct, pr) => VerifyChargerConnection(chargerConnectionVerifier, ct), false)
            {
                DisplayData = new OperationDisplayData()
                {
                    Description = Properties.Resources.Operation_VerifyChargerConnection_Description,
                    ManualStartConfirmationMessage = Properties.Resources.Operation_VerifyChargerConnection_ConfirmationMessage,
                    OperationRunningMessage = Properties.Resources.Operation_VerifyChargerConnection_Running,
                    OperationDetailsMessage = DisplayMessageBuilder.BuildDisplayMessage(Properties.Resources.Operation_VerifyChargerConnection_Details),
                    RunningOperationDetailsMessage = Properties.Resources.Operation_VerifyChargerConnection_Details,
                    IsHidden = true
                },
                IsStartedManually = false,
                IsRepeatable = true,
                Status = rebootDone || rebootAndFixDone ? OperationStatus.Finished : OperationStatus.Pending
            };
        }

        /// <summary>
        /// Gate step that does no work of its own: Task.Delay(0, token) completes at once, or ends
        /// cancelled if the token was already cancelled.
        /// </summary>
        private IOperation GetConfirmLicenseOperation(IApplication application)
        {
            var rebootDone = application.RebootState >= ApplicationRebootState.FirstBootAfterFix;
            var rebootAndFixDone = application.RebootState >= ApplicationRebootState.SecondBootAfterUpdate;
            return new SimpleTaskOperation((token, progress) => Task.Delay(0, token), true)
            {
                DisplayData = new OperationDisplayData()
                {
                    Description = Properties.Resources.Operation_ProceedConfirmation_Description,
                    OperationDetailsMessage = DisplayMessageBuilder.BuildDisplayMessage(Properties.Resources.Operation_DetailsMessage_ProceedConfirmation),
                    ManualStartConfirmationMessage = Properties.Resources.Operation_ScanFix_ConfirmationMessage,
                    IsHidden = true
                },
                Status = rebootDone || rebootAndFixDone ? OperationStatus.Finished : OperationStatus.Pending
            };
        }

        /// <summary>
        /// First repair group: three script operations (date/time resync, system-settings reset,
        /// system-application reinstall), each run through the script executor with a script taken
        /// from resources.
        /// </summary>
        private IOperation GetScanFixOperation(IScriptExecutor scriptExecutor, IApplication application)
        {
            // The group and each child get the same status rule, so after the first reboot the
            // whole group, and not just part of it, is marked Finished.
            var rebootDone = application.RebootState >= ApplicationRebootState.FirstBootAfterFix;
            var rebootAndFixDone = application.RebootState >= ApplicationRebootState.SecondBootAfterUpdate;
            // The group's own display data is shown and uses the date/time resync text as its
            // running message.
            return new OperationWithSubOperations
            (
                new OperationDisplayData()
                {
                    Description = Properties.Resources.Operation_RepairSystemComp_Description,
                    ManualStartConfirmationMessage = Properties.Resources.Operation_ScanFix_ConfirmationMessage,
                    OperationRunningMessage = Properties.Resources.Operation_DateTimeResync_Running,
                    RunningOperationDetailsMessage = Properties.Resources.Operation_General_RunningDetailedMessage,
                    IsHidden = false
                },
                new IOperation[]
                {
                    new ScriptExecutionOperation(Properties.Resources.DateTimeResync, scriptExecutor)
                    {
                        DisplayData = new OperationDisplayData()
                        {
                            Description = Properties.Resources.Operation_DateTimeResync_Description,
                            ManualStartConfirmationMessage = Properties.Resources.Operation_ScanFix_ConfirmationMessage,
                            OperationRunningMessage = Properties.Resources.Operation_DateTimeResync_Running,
                            OperationDetailsMessage = DisplayMessageBuilder.BuildDisplayMessage(string.Empty),
                            RunningOperationDetailsMessage = Properties.Resources.Operation_General_RunningDetailedMessage,
                            IsHidden = false
                        },
                        IsStartedManually = false,
                        Status = rebootDone || rebootAndFixDone ? OperationStatus.Finished : OperationStatus.Pending
                    },
                    new ScriptExecutionOperation(Properties.Resources.ResetSystemSettings, scriptExecutor)
                    {
                        DisplayData = new OperationDisplayData()
                        {
                            Description = Properties.Resources.Operation_ResetSystemSettings_Description,
                            OperationRunningMessage = Properties.Resources.Operation_ResetSystemSettings_Running,
                            OperationDetailsMessage = DisplayMessageBuilder.BuildDisplayMessage(string.Empty),
                            RunningOperationDetailsMessage = Properties.Resources.Operation_General_RunningDetailedMessage,
                            ManualStartConfirmationMessage = Properties.Resources.Operation_ScanFix_ConfirmationMessage,
                            IsHidden = false
                        },
                        IsStartedManually = false,
                        Status = rebootDone || rebootAndFixDone ? OperationStatus.Finished : OperationStatus.Pending
                    },
                    new ScriptExecutionOperation(Properties.Resources.ReinstallSystemApplications, scriptExecutor)
                    {
                        DisplayData = new OperationDisplayData()
                        {
                            Description = Properties.Resources.Operation_ReinstallSystemApplications_Description,
                            OperationRunningMessage = Properties.Resources.Operation_ReinstallSystemApplications_Running,
                            OperationDetailsMessage = DisplayMessageBuilder.BuildDisplayMessage(string.Empty),
                            RunningOperationDetailsMessage = Properties.Resources.Operation_General_RunningDetailedMessage,
                            IsHidden = false
                        },
                        IsStartedManually = false,
                        Status = rebootDone || rebootAndFixDone ? OperationStatus.Finished : OperationStatus.Pending
                    }
                })
            {
                // Set in the object initializer, after the constructor has taken the child
                // operations.
                Status = rebootDone || rebootAndFixDone ? OperationStatus.Finished : OperationStatus.Pending
            };
        }

        /// <summary>
        /// Second repair group: three more scripts, then a reboot with the after-fix argument that
        /// uses the countdown agent.
        /// </summary>
        private IOperation GetRepairOperation(IScriptExecutor scriptExecutor, CommandExecutor commandExecutor, IApplication application)
        {
            // Example: after the reboot this group asks for, with RebootState at
            // FirstBootAfterFix, rebootDone is true, so this group and every earlier step start as
            // Finished, and the update group is the first step still Pending.
            var rebootDone = application.RebootState >= ApplicationRebootState.FirstBootAfterFix;
            var rebootAndFixDone = application.RebootState >= ApplicationRebootState.SecondBootAfterUpdate;
            // The group description joins two resource strings so that a note about duration is
            // appended.
            return new OperationWithSubOperations
            (
                new OperationDisplayData()
                {
                    Description = Properties.Resources.Operation_RepairSystemCorruptionMore_Description
                        + Properties.Resources.Operation_ItMightTakeSomeTime_AdditionalText,
                    OperationRunningMessage = Properties.Resources.Operation_RestoreComponentsStoreHealth_Running,
                    OperationDetailsMessage = DisplayMessageBuilder.BuildDisplayMessage(string.Empty),
                    RunningOperationDetailsMessage = Properties.Resources.Operation_General_RunningDetailedMessage,
                    IsHidden = false
                },
                new IOperation[]{
                    new ScriptExecutionOperation(Properties.Resources.RestoreComponentsStoreHealth, scriptExecutor)
                    {
                        DisplayData = new OperationDisplayData()
                        {
                            Description = Properties.Resources.Operation_RestoreComponentsStoreHealth_Description,
                            OperationRunningMessage = Properties.Resources.Operation_RestoreComponentsStoreHealth_Running,
                            OperationDetailsMessage = DisplayMessageBuilder.BuildDisplayMessage(string.Empty),
                            RunningOperationDetailsMessage = Properties.Resources.Operation_General_RunningDetailedMessage,
                            IsHidden = false
                        },
                        IsStartedManually = false,
                        Status = rebootDone || rebootAndFixDone ? OperationStatus.Finished : OperationStatus.Pending
                    },
                    new ScriptExecutionOperation(Properties.Resources.RestoreSystemHealth, scriptExecutor)
                    {
                        DisplayData = new OperationDisplayData()
                        {
                            Description = Properties.Resources.Operation_RestoreSystemHealth_Description,
                            OperationRunningMessage = Properties.Resources.Operation_RestoreSystemHealth_Running,
                            OperationDetailsMessage = DisplayMessageBuilder.BuildDisplayMessage(string.Empty),
                            RunningOperationDetailsMessage = Properties.Resources.Operation_General_RunningDetailedMessage,
                            IsHidden = false
                        },
                        IsStartedManually = false,
                        Status = rebootDone || rebootAndFixDone ? OperationStatus.Finished : OperationStatus.Pending
                    },
                    new ScriptExecutionOperation(Properties.Resources.RepairSystemCorruption, scriptExecutor)
                    {
                        DisplayData = new OperationDisplayData()
                        {
                            Description = Properties.Resources.Operation_RepairSystemCorruption_Description,
                            OperationRunningMessage = Properties.Resources.Operation_RepairSystemCorruption_Running,
                            OperationDetailsMessage = DisplayMessageBuilder.BuildDisplayMessage(string.Empty),
                            RunningOperationDetailsMessage = Properties.Resources.Operation_General_RunningDetailedMessage,
                            IsHidden = false
                        },
                        IsStartedManually = false,
                        Status = rebootDone || rebootAndFixDone ? OperationStatus.Finished : OperationStatus.Pending
                    },
                    new SimpleTaskOperation((ct, pr) => RestartAsync(commandExecutor, RebootFlags.AfterFixArgument), true, RestartCountdownTimerAgent)
                    {
                        DisplayData = new OperationDisplayData()
                        {
                            Description = Properties.Resources.Operation_Restart_Description,
                            ManualStartConfirmationMessage = Properties.Resources.Operation_FinalRestart_ConfirmationMessage,
                            OperationRunningMessage = Properties.Resources.Operation_Restart_RunningMessage,
                            OperationDetailsMessage = DisplayMessageBuilder.BuildDisplayMessage(Properties.Resources.Operation_RestartAfterScanFix_DetailsMessage),
                            RunningOperationDetailsMessage = Properties.Resources.Operation_Restart_RunningDetails,
                            IsHidden = false
                        },
                        Status = rebootDone || rebootAndFixDone ? OperationStatus.Finished : OperationStatus.Pending
                    }
                })
            {
                // Uses the same rule as every child, so the group's status matches its children's.
                Status = rebootDone || rebootAndFixDone ? OperationStatus.Finished : OperationStatus.Pending
            };
        }

        /// <summary>
        /// Update group: a repeatable connection check, a manually started update run, and a final
        /// reboot with the after-update argument.
        /// </summary>
        private IOperation GetReinstallUpdatesOperation(ISystemStateVerifier internetConnectionVerifier,
            CommandExecutor commandExecutor, IApplication application)
        {
            // Only the SecondBootAfterUpdate threshold applies here, so after the first reboot
            // this group is still Pending while the repair groups are Finished.
            var rebootDone = application.RebootState >= ApplicationRebootState.SecondBootAfterUpdate;
            return new OperationWithSubOperations
            (
                new OperationDisplayData()
                {
                    Description = Properties.Resources.Operation_UpdateSystem_Description,
                    OperationRunningMessage = Properties.Resources.Operation_RestoreComponentsStoreHealth_Running,
                    OperationDetailsMessage = DisplayMessageBuilder.BuildDisplayMessage(string.Empty),
                    RunningOperationDetailsMessage = string.Empty,
                    IsHidden = false
                },
                new IOperation[]
                {
                    new SimpleTaskOperation((ct, pr) => VerifyConnection(internetConnectionVerifier), false)
                    {
                        // Hidden internet check in front of the update run; it uses the same
                        // VerifyConnection path as the top-level network check.
                        DisplayData = new OperationDisplayData
                        {
                            Description = Properties.Resources.Operation_ConnectionValidation_Description,
                            ManualStartConfirmationMessage = Properties.Resources.Operation_ConnectionValidation_ManualStartConfirmationMessage,
                            OperationRunningMessage = Properties.Resources.Operation_ConnectionValidation_OperationRunningMessage,
                            OperationDetailsMessage = DisplayMessageBuilder.BuildDisplayMessage(Properties.Resources.Operation_ConnectionValidation_OperationRunningDetailsMessage),
                            RunningOperationDetailsMessage = Properties.Resources.Operation_ConnectionValidation_RunningDetails,
                            IsHidden = true
                        },
                        IsRepeatable = true,
                        Status = rebootDone ? OperationStatus.Finished : OperationStatus.Pending
                    },
                    new SimpleTaskOperation((ct, pr) => RunWindowsUpdates(commandExecutor, ct, pr), false, UpdateDateTimeConfirmationMessageAgent)
                    {
                        DisplayData = new OperationDisplayData()
                        {
                            Description = Properties.Resources.Operation_ReinstallUpdates_Description,
                            ManualStartConfirmationMessage = Properties.Resources.Operation_ReinstallUpdates_ConfirmationMessage,
                            OperationRunningMessage = Properties.Resources.Operation_ReinstallUpdates_RunningMessage,
                            RunningOperationDetailsMessage = Properties.Resources.WelcomeView_FixRunningWarningInfo,
                            OperationDetailsMessage = DisplayMessageBuilder.BuildDisplayMessage(new IDisplayMessage[]
                            {
                                DisplayMessageBuilder.BuildDisplayMessage(Properties.Resources.Operation_DateConfirmation_BeforeLink_Details, true),
                                DisplayMessageBuilder.BuildDisplayMessage(string.Format(Properties.Resources.Operation_DateConfirmation_Link_Details, DateTime.Now), false, true, "timedate.cpl")
                            })
                        },
                        IsStartedManually = true,
                        TreatExceptionsAsWarnings = true,
                        Status = rebootDone ? OperationStatus.Finished : OperationStatus.Pending
                    },
                    new SimpleTaskOperation((ct, pr) => RestartAsync(commandExecutor, RebootFlags.AfterUpdateArgument), true, RestartCountdownTimerAgent)
                    {
                        DisplayData = new OperationDisplayData()
                        {
                            Description = Properties.Resources.Operation_FinalRestart_Description,
                            ManualStartConfirmationMessage = Properties.Resources.Operation_FinalRestart_ConfirmationMessage,
                            OperationRunningMessage = Properties.Resources.Operation_Restart_RunningMessage,
                            OperationDetailsMessage = DisplayMessageBuilder.BuildDisplayMessage(Properties.Resources.Operation_FinalRestart_OperationDetails),
                            RunningOperationDetailsMessage = Properties.Resources.Operation_Restart_RunningDetails,
                            IsHidden = false
                        },
                        Status = rebootDone ? OperationStatus.Finished : OperationStatus.Pending
                    }
                })
            {
                // The group and its three children all switch to Finished together once the second
                // reboot state is reached.
                Status = rebootDone ? OperationStatus.Finished : OperationStatus.Pending
            };
        }

        /// <summary>
        /// Last step in the list: it does no work and finishes at once unless its token is already
        /// cancelled.
        /// </summary>
        private IOperation GetToolCompletionOperation(IApplication application)
        {
            // Example: with RebootState at SecondBootAfterUpdate, every one of the eight top-level
            // steps starts as Finished, including this one.
            var rebootDone = application.RebootState >= ApplicationRebootState.SecondBootAfterUpdate;
            return new SimpleTaskOperation((token, progress) => Task.Delay(0, token), false)
            {
                DisplayData = new OperationDisplayData()
                {
                    Description = Properties.Resources.Operation_ToolCompletion_Description,
                    OperationRunningMessage = Properties.Resources.Operation_ToolCompletion_RunningMessage
                },
                Status = rebootDone ? OperationStatus.Finished : OperationStatus.Pending
            };
        }

        /// <summary>
        /// Keeps the date shown in an operation's details current. It takes the details message
        /// itself if it is a TextMessage, or else the first LinkMessage in a message collection.
        /// With neither, or with no operation or display data, it returns at once.
        /// </summary>
        async private Task UpdateDateTimeConfirmationMessageAgent(IOperation operation, ConfirmationToken confirmationToken, 
            System.Threading.CancellationToken cancellationToken)
        {
            TextMessage linkDisplayMessage;

            if (operation != null && operation.DisplayData != null)
            {
                linkDisplayMessage = operation.DisplayData.OperationDetailsMessage as TextMessage;

                if (linkDisplayMessage == null)
                {
                    var detailsMessages = operation.DisplayData.OperationDetailsMessage as DisplayMessageCollection;

                    if (detailsMessages != null)
                    {
                        // Assigning the LinkMessage to a TextMessage variable means LinkMessage
                        // derives from TextMessage, so either kind can be updated the same way
                        // below.
                        linkDisplayMessage = detailsMessages.MessagesCollection.OfType<LinkMessage>().FirstOrDefault();
                    }
                }

                if (linkDisplayMessage != null)
                {
                    // Each pass waits 10 seconds and then rewrites the text with DateTime.Now. The
                    // first refresh comes 10 seconds after the start, and one more refresh can
                    // happen after the operation completes.
                    while (!operation.IsCompleted)
                    {
                        // Cancelling the token makes Task.Delay end with a cancellation exception,
                        // which stops the loop and passes out of the agent.
                        await Task.Delay(TimeSpan.FromSeconds(10), cancellationToken);
                        linkDisplayMessage.Message = string.Format(Properties.Resources.Operation_DateConfirmation_Link_Details, DateTime.Now);
                    }
                }
            }
        }

        /// <summary>
        /// Runs while a restart step waits; it does nothing once the confirmation token is
        /// confirmed.
        /// </summary>
        async private Task RestartCountdownTimerAgent(IOperation operation, ConfirmationToken confirmationToken, System.Threading.CancellationToken cancellationToken)
        {
            if (!confirmationToken.IsConfirmed)
            {
                // The model and OS names are lowercased so the substring tests below ignore case.
                string deviceModel = systemDataReader.ReadDeviceModelName().ToLowerInvariant();
                string productName = systemDataReader.ReadOperatingSystemFriendlyName().ToLowerInvariant();
                // By De Morgan this is false only when the model contains the literal checked here
                // and the OS name contains "windows 10"; for example, a matching model on a
                // Windows 11 name gives true.
                bool autorestart = !deviceModel.Contains("surface") || !productName.Contains("windows 10");
                // Brings the window to the front and passes along whether an automatic restart
                // applies to this device.
                application.BringOnTop(autorestart);
            }
        }
    }
}
