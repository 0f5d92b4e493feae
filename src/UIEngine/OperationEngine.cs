using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WindowsSelfHealingTool.Properties;
using WindowsSelfHealingTool.SystemInteractor;

namespace WindowsSelfHealingTool.UIEngine
{
    public class OperationEngine : INotifyPropertyChanged
    {
        private readonly IOperationProvider operationProvider;
        private IOperation currentOperation;
        private IOperation failedOperation;
        private IOperation closeOperation;
        private bool? closeRequest;
        private TaskCompletionSource<bool> confirmation;
        private ConfirmationToken confirmationToken;
        private string message;
        private int countdown;

        public OperationEngine(IOperationProvider operationProvider)
        {
            if (operationProvider == null)
            {
                throw new ArgumentNullException("operationProvider");
            }
            this.operationProvider = operationProvider;
            // The provider builds its steps once, so the window's list is built once too.
            VisibleOperations = operationProvider.GetOperations().SelectMany(operation => new[] { operation }.Concat(operation.SubOperations))
                .Where(operation => !operation.DisplayData.IsHidden).ToList();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IEnumerable<IOperation> VisibleOperations { get; private set; }

        public IOperation CurrentOperation
        {
            get
            {
                return currentOperation;
            }
            private set
            {
                currentOperation = value;
                OnChanged();
            }
        }

        public bool IsWaitingForConfirmation
        {
            get
            {
                return confirmation != null;
            }
        }

        public bool CanRepeat
        {
            get
            {
                return IsWaitingForConfirmation && failedOperation != null && failedOperation.IsRepeatable;
            }
        }

        public string CurrentStepMessage
        {
            get
            {
                if (CurrentOperation == null)
                {
                    return null;
                }
                return IsWaitingForConfirmation ? CurrentOperation.DisplayData.ManualStartConfirmationMessage : CurrentOperation.DisplayData.OperationRunningMessage;
            }
        }

        public string CurrentStepRunningDetails
        {
            get
            {
                return CurrentOperation == null || IsWaitingForConfirmation ? null : CurrentOperation.DisplayData.RunningOperationDetailsMessage;
            }
        }

        public string Message
        {
            get
            {
                return message;
            }
            private set
            {
                message = value;
                OnChanged();
            }
        }

        public int Countdown
        {
            get
            {
                return countdown;
            }
            private set
            {
                countdown = value;
                OnChanged();
            }
        }

        async public Task RunAsync()
        {
            var operation = operationProvider.GetNextOperation(null);
            while (operation != null)
            {
                if (!await RunOperationAsync(operation))
                {
                    operation = operationProvider.GetOperations().First(top => top == failedOperation || top.SubOperations.Contains(failedOperation));
                    failedOperation.Status = OperationStatus.Pending;
                    operation.Status = OperationStatus.Pending;
                    failedOperation = null;
                    continue;
                }
                // The provider keeps one close-on-error instance, and the close-on-finished one is the last
                // the engine asked for; a close step is never followed by another step.
                if (operation == closeOperation || operation == operationProvider.GetCloseOperation(true))
                {
                    return;
                }
                if (closeRequest.HasValue)
                {
                    operation = closeOperation = operationProvider.GetCloseOperation(closeRequest.Value);
                    closeRequest = null;
                }
                else
                {
                    operation = operationProvider.GetNextOperation(operation) ?? (closeOperation = operationProvider.GetCloseOperation(false));
                }
            }
        }

        public void Confirm()
        {
            EndWait(true);
        }

        public void Repeat()
        {
            if (CanRepeat)
            {
                EndWait(false);
            }
        }

        public void Close(bool failed)
        {
            closeRequest = failed;
        }

        async public Task CountdownAsync(int seconds)
        {
            var waiting = confirmation;
            Func<bool> stillWaiting = () => waiting != null && waiting == confirmation;
            for (var left = seconds; left > 0 && stillWaiting(); left--)
            {
                Countdown = left;
                await Task.Delay(TimeSpan.FromSeconds(1));
            }
            Countdown = 0;
            if (stillWaiting())
            {
                Confirm();
            }
        }

        // False when the user chose Repeat instead of confirming the step.
        async private Task<bool> RunOperationAsync(IOperation operation)
        {
            if (operation.Status == OperationStatus.Finished)
            {
                return true;
            }
            var token = new ConfirmationToken();
            CurrentOperation = operation;
            if (operation.IsStartedManually)
            {
                confirmationToken = token;
                confirmation = new TaskCompletionSource<bool>();
                OnChanged();
            }
            var confirmed = operation.IsStartedManually ? confirmation.Task : Task.FromResult(true);
            using (var agentCancellation = new CancellationTokenSource())
            {
                var agent = operation.ExecuteAgentAsync(token, agentCancellation.Token);
                try
                {
                    if (!await confirmed)
                    {
                        return false;
                    }
                    operation.Status = OperationStatus.Running;
                    OnChanged();
                    await ExecuteAsync(operation);
                }
                catch (OperationCanceledException)
                {
                    operation.Status = OperationStatus.Cancelled;
                }
                catch (Exception exception) when (operation.TreatExceptionsAsWarnings)
                {
                    operation.Status = OperationStatus.Finished;
                    Message = string.Format(Resources.OperationEngine_WarningMessage, exception.Message);
                }
                catch (Exception exception)
                {
                    operation.Status = OperationStatus.Failed;
                    failedOperation = operation;
                    Message = string.Format(Resources.OperationEngine_ErrorMessage, exception.Message);
                }
                finally
                {
                    agentCancellation.Cancel();
                    try
                    {
                        await agent;
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }
            }
            return true;
        }

        async private Task ExecuteAsync(IOperation operation)
        {
            if (!operation.SubOperations.Any())
            {
                await operation.ExecuteAsync(CancellationToken.None, new Progress<ProgressData>(progress => Message = progress.Message));
                operation.Status = OperationStatus.Finished;
                return;
            }
            foreach (var subOperation in operation.SubOperations)
            {
                await RunOperationAsync(subOperation);
                if (subOperation.Status != OperationStatus.Finished)
                {
                    operation.Status = OperationStatus.Failed;
                    return;
                }
            }
            operation.Status = OperationStatus.Finished;
        }

        private void EndWait(bool confirmed)
        {
            var waiting = confirmation;
            if (waiting != null)
            {
                confirmationToken.IsConfirmed = confirmed;
                confirmation = null;
                OnChanged();
                waiting.SetResult(confirmed);
            }
        }

        private void OnChanged()
        {
            // An empty name tells the window that every property may have changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }
}
