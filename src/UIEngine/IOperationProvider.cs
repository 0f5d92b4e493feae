using System.Collections.Generic;

namespace WindowsSelfHealingTool.UIEngine
{
    public interface IOperationProvider
    {
        IEnumerable<IOperation> GetOperations();

        IOperation GetNextOperation(IOperation currentOperation);

        IOperation GetCloseOperation(bool failed);
    }
}
