/*
 * Reports whether the machine is on mains power, read synchronously from the WPF power line
 * status.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace WindowsSelfHealingTool.ValidationEngine
{
    public class ChargerConnectionVerifier : ISystemStateVerifier
    {
        public Task<bool> Verify(CancellationToken cancellationToken)
        {
            return Task.FromResult(SystemParameters.PowerLineStatus == PowerLineStatus.Online);
        }
    }
}
