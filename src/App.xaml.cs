/*
 * Runs the client's startup checks before the main window appears. It exits if another process
 * with the same name is running. It then writes this process's path, id and name to a current-user
 * registry key, replaces the firewall allow rules for its own executable, lets the base class
 * continue startup, and finally opens the socket connection. All steps share one try block, so an
 * exception in any of them skips the rest and is only logged as a warning.
 */
using EvlaNia.Helpers;
using EvlaNia.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace EvlaNia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                // Makes vi-VN the default Language of every FrameworkElement, so bindings and
                // string formatting use that culture. It has to run before any element is created,
                // which is why it comes first.
                FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage("vi-VN")));

                // Runs before anything is written, so a second copy exits without touching the
                // registry or the firewall.
                CheckInstance();
                SetupRegistry();

                SetupFirewallRule();

                // The base call raises the Startup event, which the Bootstrapper declared in
                // App.xaml handles to show the main window, so the socket is opened only after
                // that window exists.
                base.OnStartup(e);

                SocketService.InitSocket();
            }
            catch (Exception ex)
            {
                LogHelper.Warning(String.Format("Lỗi khi khởi tạo: {0}", ex));
            }

        }

        private void SetupRegistry()
        {
            try
            {
                Microsoft.Win32.RegistryKey key;
                // CreateSubKey opens the key if it already exists, so each start overwrites the
                // three values with those of the newest process.
                key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\MELLALIO\Client");
                key.SetValue("Path", System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                key.SetValue("Id", System.Diagnostics.Process.GetCurrentProcess().Id);
                key.SetValue("Name", System.Diagnostics.Process.GetCurrentProcess().ProcessName);
                key.Close();
            }
            catch
            {
                LogHelper.Warning("Lỗi khi cấu hình Registry");
            }
        }

        /// <summary>
        /// Matches other processes by an ordinal, case-sensitive name comparison and skips its own
        /// id. If any match is found, the whole application exits at once with the current exit
        /// code.
        /// </summary>
        private void CheckInstance()
        {
            Process current = Process.GetCurrentProcess();
            Process instance = Process.GetProcesses().Where(process => process.Id != current.Id && process.ProcessName.Equals(current.ProcessName, StringComparison.Ordinal))
                .FirstOrDefault();
            if (instance != null)
            {
                Environment.Exit(Environment.ExitCode);
            }

        }

        private void SetupFirewallRule()
        {
            try
            {
                string appTitle = "MinoTro";
                string appPath = Process.GetCurrentProcess().MainModule.FileName; 

                var firewall = WindowsFirewallHelper.FirewallManager.Instance; 
                var rules = firewall.Rules;
                
                // ToList takes a snapshot first, so rules can be removed without changing the
                // collection being enumerated. Removing old rules with the same name keeps
                // restarts from piling up duplicates.
                var removes = rules.Where(x => x.Name == appTitle).ToList();
                foreach (var rule in removes)
                {
                    rules.Remove(rule);
                }

                // Adds one outbound and one inbound allow rule for the executable's path, both
                // under the current profile type. Any failure here is logged as a warning.
                var ruleOut = firewall.CreateApplicationRule(firewall.GetProfile().Type, appTitle, WindowsFirewallHelper.FirewallAction.Allow, appPath);
                ruleOut.Direction = WindowsFirewallHelper.FirewallDirection.Outbound;
                rules.Add(ruleOut);
                var ruleIn = firewall.CreateApplicationRule(firewall.GetProfile().Type, appTitle, WindowsFirewallHelper.FirewallAction.Allow, appPath);
                ruleIn.Direction = WindowsFirewallHelper.FirewallDirection.Inbound;
                rules.Add(ruleIn);
                
            }
            catch
            {
                LogHelper.Warning("Lỗi khi cấu hình Firewall");
            }
        }

    }
}
