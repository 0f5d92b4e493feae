using System.Threading;
using System.Threading.Tasks;
using WindowsSelfHealingTool.UI.Controls;

namespace WindowsSelfHealingTool.UI
{
    public interface IDialogService
    {
        Task ShowDialogAsync(MessageDialog dialog, CancellationToken cancellationToken);
    }
}
