using System;
using System.Threading;
using System.Threading.Tasks;
using WindowsSelfHealingTool.Properties;
using WindowsSelfHealingTool.ScriptExecution;
using WindowsSelfHealingTool.SystemInteractor;

namespace WindowsSelfHealingTool.Commands
{
    public class WindowsUpdateCommand : ICommand<IProgress<ProgressData>, None>
    {
        private readonly IScriptExecutor scriptExecutor;

        public WindowsUpdateCommand(IScriptExecutor scriptExecutor)
        {
            if (scriptExecutor == null)
            {
                throw new ArgumentNullException("scriptExecutor");
            }
            this.scriptExecutor = scriptExecutor;
        }

        async public Task<None> ExecuteAsync(IProgress<ProgressData> argument, CancellationToken cancellationToken)
        {
            await scriptExecutor.ExecuteScriptAsync(Resources.WindowsUpdate, cancellationToken, argument);
            return null;
        }
    }
}
