namespace WindowsSelfHealingTool.UIEngine
{
    public class ConfirmationToken
    {
        public bool IsConfirmed { get; internal set; }
    }
}
