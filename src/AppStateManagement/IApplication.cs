namespace WindowsSelfHealingTool.AppStateManagement
{
    public interface IApplication
    {
        ApplicationRebootState RebootState { get; }

        void Close(bool failed);

        void BringOnTop(bool autoRestart);
    }
}
