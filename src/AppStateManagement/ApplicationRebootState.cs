namespace WindowsSelfHealingTool.AppStateManagement
{
    public enum ApplicationRebootState
    {
        None,
        FirstBootAfterFix,
        SecondBootAfterUpdate
    }
}
