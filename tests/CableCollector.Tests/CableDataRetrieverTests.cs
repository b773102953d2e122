using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using Xunit;
using static Torritix.TechHub.Plugins.Tests.CableCollectorTests;

namespace Torritix.TechHub.Plugins.Tests
{
    public class CableDataRetrieverTests
    {
        private static CableDataRetriever Retriever(uint? word, params string[] paidBits) =>
            new CableDataRetriever(new DtpLog("Test"), paidBits.Length == 0
                ? new CommonPlatformServicesStandIn(word)
                : new CommonPlatformServicesStandIn(word, Bits(paidBits[0]), Bits(paidBits[1]), Bits(paidBits[2]), Bits(paidBits[3])));

        [Fact]
        public void WirelessStatesComeFromTheDaciWord()
        {
            var device = Retriever(0x5031D);
            Assert.Equal(CableState.On, device.GetCurrentState(CableName.WifiOnWithLan));
            Assert.Equal(CableState.Present, device.GetCurrentState(CableName.WirelessLan));
            Assert.Equal(CableState.Disabled, device.GetCurrentState(CableName.WirelessBluetooth));
            Assert.Equal(CableState.Fail, device.GetCurrentState(CableName.WirelessWan));
            Assert.Equal(CableState.Absent, device.GetHistoryState(CableName.WirelessLan));

            var switchOffOnly = Retriever(0x1);
            Assert.Equal(CableState.Off, switchOffOnly.GetCurrentState(CableName.WifiOnWithLan));
            Assert.Equal(CableState.Absent, switchOffOnly.GetCurrentState(CableName.WirelessLan));

            Assert.Equal(CableState.Error, Retriever(null).GetCurrentState(CableName.WirelessLan));
            Assert.Equal(CableState.Error, Retriever(0).GetCurrentState(CableName.WifiOnWithLan));
        }

        [Fact]
        public void PaidStatesComeFromTheBitSets()
        {
            // The expected states match the sets read at positions 0 to 3 in the order of names:
            // WifiOnly is supported and not blocked, with result 0 and history 1, so it reads
            // Present and then Fail. WifiWithVpro is blocked, so it reads Disabled for both.
            // Bluetooth is unsupported, so it reads Absent for both.
            var device = Retriever(null, "1110", "0100", "0010", "1000");
            CableName[] names = [CableName.WifiOnly, CableName.WifiWithVpro, CableName.WifiWithoutVpro, CableName.Bluetooth];
            Assert.Equal(new[] { CableState.Present, CableState.Disabled, CableState.Fail, CableState.Absent },
                names.Select(device.GetCurrentState));
            Assert.Equal(new[] { CableState.Fail, CableState.Disabled, CableState.Present, CableState.Absent },
                names.Select(device.GetHistoryState));

            Assert.Equal(CableState.Error, device.GetCurrentState(CableName.HybridModeCapable));
            Assert.Equal(CableState.Error, Retriever(0x5031D).GetCurrentState(CableName.WifiOnly));
        }
    }
}
