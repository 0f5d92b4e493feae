using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WindowsSelfHealingTool.UIEngine.DisplayData;

namespace WindowsSelfHealingTool.UIEngine
{
    public class OperationWithSubOperations : SimpleTaskOperation
    {
        private readonly IOperation[] subOperations;

        public OperationWithSubOperations(OperationDisplayData displayData, IOperation[] subOperations)
            : base((ct, pr) => Task.CompletedTask, false)
        {
            if (displayData == null)
            {
                throw new ArgumentNullException("displayData");
            }
            if (subOperations == null)
            {
                throw new ArgumentNullException("subOperations");
            }
            DisplayData = displayData;
            this.subOperations = subOperations;
        }

        public override IEnumerable<IOperation> SubOperations
        {
            get
            {
                return subOperations;
            }
        }
    }
}
