/*
 * Exposes cable information as a collector plugin. OnStart installs a lazily built retriever, so
 * the platform-services lookup waits until the first collection. CollectCableInfo then asks that
 * retriever for every cable and returns either all of them or the ones whose instance id equals
 * the requested item. OnStart must run before any collection, because the retriever field is
 * dereferenced without a null check.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Exceptions;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.TechHub.Plugins
{
    /// <summary>
    /// Registers the plugin under the constants below and declares a dependency on another plugin
    /// by id and version.
    /// </summary>
    [DtpPlugin(Id, Name, Description)]
    [PluginRequires(Id = "{e61d6670-ae2c-4219-b2e8-d7aca45a8efe}", Version = "1.0.0.0")]
    public class CableCollector : BaseCollectorPlugin
    {
        private const string Id = "{62fd352b-2a9b-4d0d-b9f7-9080041f2d8f}";
        private const string Name = "Cable Collector Plugin";
        private const string LogId = "CableCo";
        private const string Description = "Collect cable data";

        /// <summary>
        /// Shared with the data retriever, which logs it as the error text whenever a DACI call or
        /// a bit lookup fails.
        /// </summary>
        internal const string ErrorMessage = "Failure during the collection of Cable information.";

        /// <summary>
        /// Abstraction of CableInfoRetriever
        /// </summary>
        private Lazy<ICableInfoRetriever>? _retriever;

        /// <summary>
        /// CableCollector constructor
        /// </summary>
        /// <param name="agent">the agent</param>
        public CableCollector(IAgent agent) : base(LogId)
        {
            _agent = agent;
        }

        /// <summary>
        /// Start and initiate  CableInfoRetriever
        /// </summary>
         public override void OnStart()
        {
            // Defers building the retriever until first use. With the default Lazy mode, an
            // exception from InitializeRetriever is cached and rethrown on every later access
            // until OnStart runs again and replaces the Lazy.
            _retriever = new Lazy<ICableInfoRetriever>(InitializeRetriever);
        }

        /// <summary>
        /// Collects cable information
        /// </summary>
        /// <param name="itemId">Item id to collect</param>
        /// <param name="cancellationToken">used to detect if there is a cancel call</param>
        /// <returns>list of the collected cable items</returns>
        [CollectionMethod]
        private List<CollectionDatatypeItem<CableInfo>> CollectCableInfo(ItemId itemId, CancellationToken cancellationToken)
        {
            List<CableInfoEx> allCables = _retriever!.Value.GetAllCableInfo();

            if (allCables == null)
            {
                return new List<CollectionDatatypeItem<CableInfo>>();
            }

            if (itemId.IsAll)
            {
                return allCables.Select(
                    p => new CollectionDatatypeItem<CableInfo>(p.Info, new ItemId(p.InstanceId), p.CollectionTime)).ToList();
            }

            // Matches by ItemId equality against ids built from InstanceId, which GetAllCableInfo
            // forms as Cable_ plus the enum name. Cables that it dropped for an Error or Absent
            // state can't match.
            var result = allCables.Select(p => new { p, instanceItemId = new ItemId(p.InstanceId) }).Where(p => p.instanceItemId == itemId).Select(p => new CollectionDatatypeItem<CableInfo>(p.p.Info, p.instanceItemId, p.p.CollectionTime)).ToList();

            // No match throws rather than returning an empty list, so asking for a cable that was
            // filtered out in this pass fails the collection.
            if (!result.Any())
            {
                throw new ArgumentOutOfRangeException(nameof(itemId), $"This itemId {itemId} does not exist");
            }

            return result;
        }

        /// <summary>
        /// Initiate CableInfoRetriever
        /// </summary>
        /// <returns>ICableInfoRetriever representing the initiator of CableInfoRetriever</returns>
        /// <exception cref="UnavailablePluginDependencyException">thrown when the platform services cannot be resolved</exception>
        private ICableInfoRetriever InitializeRetriever()
        {
            // Uses the first platform-services plugin the agent reports, and the resulting
            // retriever shares this plugin's log.
            var cps = _agent.PluginManager.FindPluginsByType<ICommonPlatformServices>().FirstOrDefault();
            if (cps == null)
            {
                throw new UnavailablePluginDependencyException("ICommonPlatformServices is not ready - the CPS cannot be resolved.");
            }
            return new CableInfoRetriever(_log, cps);
        }
    }
}
