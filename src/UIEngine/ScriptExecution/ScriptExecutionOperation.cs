/*
 * Turns a script into an operation that is not started manually; executing it hands the script,
 * token and progress sink to the executor.
 */
using System;
using WindowsSelfHealingTool.ScriptExecution;

namespace WindowsSelfHealingTool.UIEngine.ScriptExecution
{
    public class ScriptExecutionOperation : SimpleTaskOperation
    {
        public ScriptExecutionOperation(string script, IScriptExecutor scriptExecutor)
            : base((ct, pr) => scriptExecutor.ExecuteScriptAsync(script, ct, pr), false)
        {
            // The base constructor has already run, but the lambda reads script and scriptExecutor
            // only when executed, so these checks reject nulls before either is used.
            if (script == null)
            {
                throw new ArgumentNullException("script");
            }
            if (scriptExecutor == null)
            {
                throw new ArgumentNullException("scriptExecutor");
            }
        }
    }
}
