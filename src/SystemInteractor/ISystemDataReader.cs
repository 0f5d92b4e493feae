namespace WindowsSelfHealingTool.SystemInteractor
{
    public interface ISystemDataReader
    {
        string ReadDeviceModelName();

        string ReadOperatingSystemFriendlyName();
    }
}
