/*
 * Asynchronous yes-or-no check of one condition of the machine.
 */
using System.Threading;
using System.Threading.Tasks;

namespace WindowsSelfHealingTool.ValidationEngine
{
    public interface ISystemStateVerifier
    {
        Task<bool> Verify(CancellationToken cancellationToken);
    }
}
