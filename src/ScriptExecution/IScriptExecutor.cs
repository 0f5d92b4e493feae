using System;
using System.Threading;
using System.Threading.Tasks;
using WindowsSelfHealingTool.SystemInteractor;

namespace WindowsSelfHealingTool.ScriptExecution
{
    public interface IScriptExecutor
    {
        Task ExecuteScriptAsync(string script, CancellationToken cancellationToken, IProgress<ProgressData> progress);
    }
}
