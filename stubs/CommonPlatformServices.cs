// Stand-in for the Common Platform Services plugin, which talks to the BIOS (DACI calls) and the
// PAID firmware and can't be had here: it answers from the wireless word and PAID bit sets given to it.
using System.Collections;
using Torritix.TechHub.Plugins.CommonPlatformServices.Utilities;

namespace Torritix.TechHub.Plugins.CommonPlatformServices.Utilities
{
    public enum DaciErrorCodeEnum
    {
        Success = 0,
        UnsupportedCall = 1
    }

    public struct DaCallStandardInterface
    {
        public int Class;
        public int Selector;
        public DaciErrorCodeEnum cbRes1;
        public uint cbRes2;
    }
}

namespace Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces
{
    public interface IPaid
    {
        BitArray GetTestsSupported();
        BitArray GetTestsBlocked();
        BitArray GetTestsResults();
        BitArray GetTestsResultsHistory();
    }

    public interface ICommonPlatformServices
    {
        IPaid? PaidInstance { get; }
        DaCallStandardInterface CallDaci(DaCallStandardInterface command, byte[]? buffer);
    }

    /// <summary>
    /// Answers DACI class 17 selector 11 with the wireless word (a failure where none is given, or for any
    /// other call), and PAID with the four bit sets (no PaidInstance where no sets are given).
    /// </summary>
    public class CommonPlatformServicesStandIn(uint? wirelessWord, BitArray? supported = null, BitArray? blocked = null,
        BitArray? results = null, BitArray? resultsHistory = null) : ICommonPlatformServices, IPaid
    {
        public IPaid? PaidInstance => supported == null ? null : this;

        public DaCallStandardInterface CallDaci(DaCallStandardInterface command, byte[]? buffer)
        {
            var answered = wirelessWord != null && command.Class == 17 && command.Selector == 11;
            command.cbRes1 = answered ? DaciErrorCodeEnum.Success : DaciErrorCodeEnum.UnsupportedCall;
            command.cbRes2 = answered ? wirelessWord!.Value : 0u;
            return command;
        }

        public BitArray GetTestsSupported() => supported!;
        public BitArray GetTestsBlocked() => blocked!;
        public BitArray GetTestsResults() => results!;
        public BitArray GetTestsResultsHistory() => resultsHistory!;
    }
}
