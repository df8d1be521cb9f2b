/*
 * Keeps the guest out of Task Manager while the overlay covers the screen, through the current
 * user's DisableTaskMgr policy value.
 */
using Microsoft.Win32;

namespace EvlaNia.Helpers
{
    public static class SystemHelper
    {
        private const string PolicyKey = @"Software\Microsoft\Windows\CurrentVersion\Policies\System";

        public static void Lock()
        {
            SetTaskManagerDisabled(1);
        }

        public static void Unlock()
        {
            SetTaskManagerDisabled(0);
        }

        private static void SetTaskManagerDisabled(int value)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(PolicyKey))
                    key.SetValue("DisableTaskMgr", value, RegistryValueKind.DWord);
            }
            catch (System.Exception ex)
            {
                LogHelper.Warning($"Lỗi khi cấu hình Task Manager: {ex.Message}");
            }
        }
    }
}
