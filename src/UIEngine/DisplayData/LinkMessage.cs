namespace WindowsSelfHealingTool.UIEngine.DisplayData
{
    public class LinkMessage : TextMessage
    {
        public string Link { get; set; }
    }
}
