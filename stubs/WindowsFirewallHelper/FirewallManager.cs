/*
 * Stand-in for the WindowsFirewallHelper library (not served here; the Windows firewall is a host
 * this machine lacks). Rules live in memory for the life of the process: the client can remove its
 * old rules by name and add new application rules, as it does at start-up.
 */
using System.Collections.Generic;

namespace WindowsFirewallHelper
{
    public enum FirewallAction { Block, Allow }

    public enum FirewallDirection { Inbound, Outbound }

    public enum FirewallProfiles { Domain = 1, Private = 2, Public = 4 }

    public class FirewallProfile
    {
        public FirewallProfiles Type { get; set; }
    }

    public class FirewallRule
    {
        public string Name { get; set; }
        public FirewallProfiles Profiles { get; set; }
        public FirewallAction Action { get; set; }
        public string ApplicationName { get; set; }
        public FirewallDirection Direction { get; set; }
    }

    public class FirewallManager
    {
        public static FirewallManager Instance { get; } = new FirewallManager();

        private readonly FirewallProfile activeProfile = new FirewallProfile { Type = FirewallProfiles.Private };

        public ICollection<FirewallRule> Rules { get; } = new List<FirewallRule>();

        public FirewallProfile GetProfile()
        {
            return activeProfile;
        }

        public FirewallRule CreateApplicationRule(FirewallProfiles profiles, string name, FirewallAction action, string applicationPath)
        {
            return new FirewallRule { Name = name, Profiles = profiles, Action = action, ApplicationName = applicationPath, Direction = FirewallDirection.Inbound };
        }
    }
}
