namespace WindowsSelfHealingTool.UIEngine
{
    public enum OperationStatus
    {
        Pending,
        Running,
        Finished,
        Failed,
        Cancelled
    }
}
