using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Mcp.Bridge
{
    /// <summary>
    /// What the bridge needs to know of the program it serves.
    /// </summary>
    public interface IMcpHost
    {
        string DataDir { get; }

        string AppVersion { get; }

        string ServerName { get; }

        bool Enabled { get; }

        bool WriteEnabled { get; }

        bool AutomationEnabled { get; }

        void Log(string message, Exception ex = null);
    }

    /// <summary>
    /// The program's tools: their JSON schemas and a call by name.
    /// </summary>
    public interface IMcpToolSet
    {
        JArray Schemas { get; }

        Task<JObject> Invoke(string name, JToken args);
    }
}
