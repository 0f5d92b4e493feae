using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using WindowsSelfHealingTool.Properties;

namespace WindowsSelfHealingTool.Commands
{
    public class RebootCommand : ICommand<string, None>
    {
        internal const string RunOnceKey = @"Software\Microsoft\Windows\CurrentVersion\RunOnce";
        internal const string RunOnceValueName = "WindowsSelfHealingTool";

        async public Task<None> ExecuteAsync(string argument, CancellationToken cancellationToken)
        {
            // RunOnce starts the tool again after the restart, and the argument tells it where to resume.
            using (var runOnce = Registry.CurrentUser.CreateSubKey(RunOnceKey))
            {
                runOnce.SetValue(RunOnceValueName, string.Format("\"{0}\" {1}", typeof(RebootCommand).Assembly.Location, argument));
            }
            using (var shutdown = Process.Start(new ProcessStartInfo("shutdown.exe", "/r /t 0") { UseShellExecute = false, CreateNoWindow = true }))
            {
                await Task.Run(() => shutdown.WaitForExit());
                if (shutdown.ExitCode != 0)
                {
                    throw new InvalidOperationException(string.Format(Resources.RebootCommand_Failed_ExceptionMessage, shutdown.ExitCode));
                }
            }
            return null;
        }
    }
}
