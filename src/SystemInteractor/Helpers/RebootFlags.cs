using System.Collections.Generic;
using System.Linq;
using WindowsSelfHealingTool.AppStateManagement;

namespace WindowsSelfHealingTool.SystemInteractor.Helpers
{
    public static class RebootFlags
    {
        public const string AfterFixArgument = "/afterfix";
        public const string AfterUpdateArgument = "/afterupdate";

        /// <summary>
        /// Reads where to resume from the arguments that RebootCommand left for the next start.
        /// </summary>
        public static ApplicationRebootState GetRebootState(IEnumerable<string> arguments)
        {
            if (arguments.Contains(AfterUpdateArgument))
            {
                return ApplicationRebootState.SecondBootAfterUpdate;
            }
            return arguments.Contains(AfterFixArgument) ? ApplicationRebootState.FirstBootAfterFix : ApplicationRebootState.None;
        }
    }
}
