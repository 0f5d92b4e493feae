namespace WindowsSelfHealingTool.SystemInteractor
{
    public class ProgressData
    {
        public string Message { get; set; }
    }
}
