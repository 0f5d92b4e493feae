/*
 * Wraps an asynchronous delegate as an operation the engine can run, report on and bind to.
 * ExecuteAsync invokes the stored delegate with the caller's token and progress sink.
 * ExecuteAgentAsync runs an optional agent that receives this operation and a confirmation token.
 * Status is the only state that raises change notifications. IsCompleted is derived from it, and
 * sub-operations are empty unless a subclass overrides them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WindowsSelfHealingTool.SystemInteractor;
using WindowsSelfHealingTool.UIEngine.DisplayData;

namespace WindowsSelfHealingTool.UIEngine
{
    public class SimpleTaskOperation : IOperation, INotifyPropertyChanged
    {
        /// <summary>
        /// Required work delegate, invoked afresh on every ExecuteAsync call, so repeating an
        /// operation simply runs it again.
        /// </summary>
        private readonly Func<CancellationToken, IProgress<ProgressData>, Task> task;
        /// <summary>
        /// Optional; when null, ExecuteAgentAsync completes at once without doing anything.
        /// </summary>
        private readonly Func<IOperation, ConfirmationToken, CancellationToken, Task> agent;
        private OperationStatus status;

        public SimpleTaskOperation(Func<CancellationToken, IProgress<ProgressData>, Task> task, bool isStartedManually,
            Func<IOperation, ConfirmationToken, CancellationToken, Task> agent = null)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }
            this.task = task;
            this.agent = agent;
            IsStartedManually = isStartedManually;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public OperationDisplayData DisplayData { get; set; }

        public OperationStatus Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
                // Raised on every assignment, even if the value is unchanged, and only under the
                // name "Status", so listeners must re-read IsCompleted themselves.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Status"));
            }
        }

        public bool IsCompleted
        {
            get
            {
                // Any status other than Pending or Running counts as completed, for example
                // Finished.
                return Status != OperationStatus.Pending && Status != OperationStatus.Running;
            }
        }

        public bool IsStartedManually { get; set; }

        public bool IsRepeatable { get; set; }

        public bool TreatExceptionsAsWarnings { get; set; }

        public virtual IEnumerable<IOperation> SubOperations
        {
            get
            {
                return Enumerable.Empty<IOperation>();
            }
        }

        public Task ExecuteAsync(CancellationToken cancellationToken, IProgress<ProgressData> progress)
        {
            return task(cancellationToken, progress);
        }

        public Task ExecuteAgentAsync(ConfirmationToken confirmationToken, CancellationToken cancellationToken)
        {
            // Passing this lets the agent inspect the operation it belongs to, such as its status
            // or display data.
            return agent == null ? Task.CompletedTask : agent(this, confirmationToken, cancellationToken);
        }
    }
}
