// Stand-in for the TechHub agent and its SDK, which can't be had here: only the members that
// the Cable Collector plugin and its example host call. Not the real SDK.
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.Client.Framework.Interfaces
{
    public interface IAgent
    {
        Torritix.Client.Framework.Common.PluginManager PluginManager { get; }
    }
}

namespace Torritix.Client.Framework.Common
{
    public class PluginManager(IEnumerable<object> plugins)
    {
        public IEnumerable<T> FindPluginsByType<T>() => plugins.OfType<T>();
    }

    /// <summary>The agent, handed the plugins it has loaded.</summary>
    public class Agent(params object[] plugins) : IAgent
    {
        public PluginManager PluginManager { get; } = new PluginManager(plugins);
    }
}

namespace Torritix.TechHub.Common
{
    public record CollectionDatatypeItem<T>(T Data, ItemId ItemId, DateTimeOffset CollectionTime);
}

namespace Torritix.TechHub.Common.Attributes
{
    public class DtpPluginAttribute : Attribute
    {
        public DtpPluginAttribute(string id, string name, string description)
        {
        }
    }

    public class PluginRequiresAttribute : Attribute
    {
        public string Id { get; set; } = "";
        public string Version { get; set; } = "";
    }

    public class CollectionMethodAttribute : Attribute
    {
    }
}

namespace Torritix.TechHub.Common.Utilities.BaseClasses
{
    public abstract class BaseCollectorPlugin(string logId)
    {
        protected IAgent _agent = null!;
        protected IDtpLog _log = new DtpLog(logId);

        public virtual void OnStart()
        {
        }
    }
}

namespace Torritix.TechHub.Sdk.Exceptions
{
    public class UnavailablePluginDependencyException(string message) : Exception(message);
}

namespace Torritix.TechHub.Sdk.Common.Identifiers
{
    public record ItemId(string Id)
    {
        public static readonly ItemId All = new ItemId("*");

        public bool IsAll => this == All;

        public override string ToString() => Id;
    }
}

namespace Torritix.TechHub.Sdk.Common.Utilities.Logging
{
    public interface IDtpLog
    {
        IDtpLog Error(string message);
        IDtpLog Debug(string message);
        IDtpLog Debug(Exception exception, string message);
    }

    /// <summary>Writes each line, with the log id, to standard error.</summary>
    public class DtpLog(string logId) : IDtpLog
    {
        public IDtpLog Error(string message) => Write("ERROR", message);
        public IDtpLog Debug(string message) => Write("DEBUG", message);
        public IDtpLog Debug(Exception exception, string message) => Write("DEBUG", $"{message} {exception}");

        private DtpLog Write(string level, string message)
        {
            Console.Error.WriteLine($"[{logId}] {level} {message}");
            return this;
        }
    }
}

namespace Torritix.TechHub.Sdk.Common.Utilities.Helpers
{
    public class DebugExProperty
    {
        public DebugExProperty(IDtpLog log)
        {
        }
    }
}
