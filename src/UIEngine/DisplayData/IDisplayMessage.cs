namespace WindowsSelfHealingTool.UIEngine.DisplayData
{
    public interface IDisplayMessage
    {
    }
}
