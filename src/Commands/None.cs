namespace WindowsSelfHealingTool.Commands
{
    public sealed class None
    {
    }
}
