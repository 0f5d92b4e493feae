using Microsoft.Win32;

namespace WindowsSelfHealingTool.SystemInteractor
{
    public class SystemDataReader : ISystemDataReader
    {
        internal const string BiosKey = @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS";
        internal const string CurrentVersionKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        public string ReadDeviceModelName()
        {
            return Registry.GetValue(BiosKey, "SystemProductName", null) as string ?? string.Empty;
        }

        public string ReadOperatingSystemFriendlyName()
        {
            return Registry.GetValue(CurrentVersionKey, "ProductName", null) as string ?? string.Empty;
        }
    }
}
