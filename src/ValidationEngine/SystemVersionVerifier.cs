/*
 * Passes only when the registry's major Windows version number is 10 or higher.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using WindowsSelfHealingTool.SystemInteractor;

namespace WindowsSelfHealingTool.ValidationEngine
{
    public class SystemVersionVerifier : ISystemStateVerifier
    {
        public Task<bool> Verify(CancellationToken cancellationToken)
        {
            // A missing value falls back to 0, so it fails, and so does 6.
            return Task.FromResult((int)(Registry.GetValue(SystemDataReader.CurrentVersionKey, "CurrentMajorVersionNumber", 0) ?? 0) >= 10);
        }
    }
}
