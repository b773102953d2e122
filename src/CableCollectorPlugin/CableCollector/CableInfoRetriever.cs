/*
 * Builds one record per CableName value, each holding an instance id, a UTC timestamp, and the
 * current and history states from CableDataRetriever. It returns only the records worth reporting.
 * CableInfoRetriever owns its CableDataRetriever, which is built from the same log and platform
 * services.
 */
using Torritix.TechHub.Common;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;

namespace Torritix.TechHub.Plugins
{
    public interface ICableInfoRetriever
    {
        /// <summary>
        /// return a list of all cable data
        /// </summary>
        /// <returns>CableInfoEx list</returns>
        public List<CableInfoEx> GetAllCableInfo();
    }

    public class CableInfoEx
    {
        public string InstanceId { get; set; }
        public DateTimeOffset CollectionTime { get; set; }
        public CableInfo Info { get; set; }
    }


    public class CableInfoRetriever : ICableInfoRetriever
    {
        private readonly IDtpLog _log;
        private readonly ICableDataRetriever _cableData;


        /// <summary>
        /// CableInfoRetriever constructor
        /// </summary>
        /// <param name="log">log</param>
        /// <param name="cps">ICommonPlatformServices</param>
        public CableInfoRetriever(IDtpLog log, ICommonPlatformServices cps)
        {
            _log = log;
            _cableData = new CableDataRetriever(log, cps);
        }

        public List<CableInfoEx> GetAllCableInfo()
        {
            List<CableInfoEx> result = new List<CableInfoEx>();

            // Each name costs two state queries, so each DACI cable makes two DACI calls per pass,
            // and each record gets its own timestamp.
            foreach (CableName name in Enum.GetValues(typeof(CableName)))
            {
                var info = new CableInfoEx()
                {
                    InstanceId = $"Cable_{name}",
                    CollectionTime = DateTimeOffset.UtcNow,
                    Info = new CableInfo()
                    {
                        Name = name,
                        CurrentState = _cableData.GetCurrentState(name),
                        HistoryState = _cableData.GetHistoryState(name),
                        Description = "Cable",
                        Capability = { "Cable" }
                    }
                };

                // Drops a cable when either state is Error or when it is currently Absent, while
                // an Absent history alone keeps it. Names found in neither lookup table therefore
                // never appear.
                if (info.Info.CurrentState != CableState.Error && info.Info.HistoryState != CableState.Error &&
                    info.Info.CurrentState != CableState.Absent)
                {
                    result.Add(info);
                }
            }

            return result;
        }
    }
}
