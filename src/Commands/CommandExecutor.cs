using System;
using System.Threading;
using System.Threading.Tasks;
using WindowsSelfHealingTool.Composing;

namespace WindowsSelfHealingTool.Commands
{
    public class CommandExecutor
    {
        private readonly Composer composer;

        public CommandExecutor(Composer composer)
        {
            if (composer == null)
            {
                throw new ArgumentNullException("composer");
            }
            this.composer = composer;
        }

        public Task<TResult> ExecuteCommandAsync<TCommand, TArgument, TResult>(TArgument argument, CancellationToken cancellationToken)
            where TCommand : ICommand<TArgument, TResult>
        {
            return composer.Compose<TCommand>().ExecuteAsync(argument, cancellationToken);
        }
    }
}
