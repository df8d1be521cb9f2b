/*
 * Registers a Windows task that starts this executable at every logon, through schtasks.
 */
using System.Diagnostics;
using System.Threading.Tasks;

namespace EvlaNia.Helpers
{
    public class TaskSchedulerHelper
    {
        private const string TaskName = "EvlaNia Client";

        /// <summary>
        /// Runs on a pool thread and finishes when schtasks exits; errors are logged, not rethrown.
        /// </summary>
        public Task Execute()
        {
            return Task.Run(() =>
            {
                try
                {
                    var exePath = Process.GetCurrentProcess().MainModule.FileName;
                    // /F overwrites an existing task of this name instead of failing, and the
                    // escaped quotes keep a path with spaces as one /TR argument.
                    var info = new ProcessStartInfo("schtasks", $"/Create /F /TN \"{TaskName}\" /TR \"\\\"{exePath}\\\"\" /SC ONLOGON /RL HIGHEST")
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false
                    };
                    // Waits so the returned task ends only after the registration finishes.
                    using (var process = Process.Start(info))
                        process.WaitForExit();
                }
                catch (System.Exception ex)
                {
                    LogHelper.Warning($"Lỗi khi tạo tác vụ khởi động: {ex.Message}");
                }
            });
        }
    }
}
