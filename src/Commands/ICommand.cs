using System.Threading;
using System.Threading.Tasks;

namespace WindowsSelfHealingTool.Commands
{
    public interface ICommand<TArgument, TResult>
    {
        Task<TResult> ExecuteAsync(TArgument argument, CancellationToken cancellationToken);
    }
}
