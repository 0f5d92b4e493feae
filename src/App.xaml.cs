using System.Windows;
using WindowsSelfHealingTool.AppStateManagement;
using WindowsSelfHealingTool.Composing;
using WindowsSelfHealingTool.ScriptExecution;
using WindowsSelfHealingTool.SystemInteractor;
using WindowsSelfHealingTool.SystemInteractor.Helpers;
using WindowsSelfHealingTool.UI;
using WindowsSelfHealingTool.UIEngine;

namespace WindowsSelfHealingTool
{
    public partial class App : Application, IApplication
    {
        private OperationEngine operationEngine;

        public ApplicationRebootState RebootState { get; private set; }

        async private void OnStartup(object sender, StartupEventArgs e)
        {
            RebootState = RebootFlags.GetRebootState(e.Args);
            var composer = new Composer();
            composer.RegisterInstance<IApplication>(this);
            composer.Register<IDialogService, DialogService>();
            composer.Register<IScriptExecutor, PowerShellScriptExecutor>();
            composer.Register<ISystemDataReader, SystemDataReader>();
            operationEngine = new OperationEngine(composer.Compose<SimpleOperationProvider>());
            MainWindow = new MainWindow(operationEngine);
            MainWindow.Show();
            await operationEngine.RunAsync();
        }

        public void Close(bool failed)
        {
            operationEngine.Close(failed);
        }

        public void BringOnTop(bool autoRestart)
        {
            MainWindow.Activate();
            MainWindow.Topmost = true;
            if (autoRestart)
            {
                var countdown = operationEngine.CountdownAsync(60);
            }
        }
    }
}
