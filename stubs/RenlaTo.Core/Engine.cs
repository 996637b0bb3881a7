// Stand-in for the automation engine's core (host): the engine a command runs in, with its
// variable and session-variable tables, and the server session that gives the user info.
using RenlaTo.Core.Enums;
using RenlaTo.Core.Interfaces;
using RenlaTo.Platform.SDK.Model.General.Auth;
using System.Collections.Generic;

namespace RenlaTo.Core.Infrastructure
{
    public class AutomationEngineInstance : IAutomationEngineInstance
    {
        /// <param name="serverUrl">The server stand-in's records folder.</param>
        public AutomationEngineInstance(string serverUrl, string tenantKey = null)
        {
            EngineContext = new EngineContext { ServerSessionContext = new ServerSessionContext { ServerUrl = serverUrl, TenantKey = tenantKey } };
        }

        public EngineContext EngineContext { get; }
        public bool IsCancellationPending { get; set; }
        public Dictionary<string, object> Variables { get; } = new Dictionary<string, object>();
        public Dictionary<SessionVariable, object> SessionVariables { get; } = new Dictionary<SessionVariable, object>();
    }

    public class EngineContext
    {
        public ServerSessionContext ServerSessionContext { get; set; }
    }

    public class ServerSessionContext
    {
        public string ServerUrl { get; set; }
        public string TenantKey { get; set; }

        /// <summary>A new user info for each call, pointing at this session's server.</summary>
        public UserInfo GetUserInfoFromSessionContext(IAutomationEngineInstance engine) =>
            new UserInfo { ServerUrl = ServerUrl, TenantKey = TenantKey };
    }
}
