using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WindowsSelfHealingTool.SystemInteractor;
using WindowsSelfHealingTool.UIEngine.DisplayData;

namespace WindowsSelfHealingTool.UIEngine
{
    public interface IOperation
    {
        OperationDisplayData DisplayData { get; }

        OperationStatus Status { get; set; }

        bool IsCompleted { get; }

        bool IsStartedManually { get; }

        bool IsRepeatable { get; }

        bool TreatExceptionsAsWarnings { get; }

        IEnumerable<IOperation> SubOperations { get; }

        Task ExecuteAsync(CancellationToken cancellationToken, IProgress<ProgressData> progress);

        Task ExecuteAgentAsync(ConfirmationToken confirmationToken, CancellationToken cancellationToken);
    }
}
