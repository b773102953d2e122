using System.Collections;
using System.Reflection;
using Torritix.Client.Framework.Common;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Exceptions;
using Xunit;

namespace Torritix.TechHub.Plugins.Tests
{
    public class CableCollectorTests
    {
        /// <summary>
        /// Unlike the host's Bits, this does no padding to 64, so each set is exactly as long as
        /// its string; the comment on Device relies on that.
        /// </summary>
        internal static BitArray Bits(string bits) => new BitArray(bits.Select(c => c == '1').ToArray());

        // Wireless: switch on, LAN present, Bluetooth disabled, WAN not supported; PAID: 4 bits, so index 4 on is Error.
        private static readonly CommonPlatformServicesStandIn Device =
            new CommonPlatformServicesStandIn(0x5030D, Bits("1110"), Bits("0100"), Bits("0010"), Bits("1000"));

        private static List<string> Collect(ItemId itemId, params object[] plugins)
        {
            var plugin = new CableCollector(new Agent(plugins));
            plugin.OnStart();
            var collect = typeof(CableCollector).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                .Single(m => m.GetCustomAttribute<CollectionMethodAttribute>() != null);
            // DoNotWrapExceptions lets an exception from the collection method reach Assert.Throws
            // as itself rather than as a TargetInvocationException.
            var items = (List<CollectionDatatypeItem<CableInfo>>)collect.Invoke(
                plugin, BindingFlags.DoNotWrapExceptions, null, [itemId, CancellationToken.None], null)!;
            return items.Select(i => $"{i.ItemId} {i.Data.CurrentState} {i.Data.HistoryState}").ToList();
        }

        [Fact]
        public void CollectsEveryCableButAbsentAndError()
        {
            // Expected in CableName order, and every cable not listed is expected to be dropped as
            // Absent or Error for Device.
            Assert.Equal(new[]
            {
                "Cable_WifiOnWithLan On Absent",
                "Cable_WirelessLan Present Absent",
                "Cable_WirelessBluetooth Disabled Absent",
                "Cable_WifiOnly Present Fail",
                "Cable_WifiWithVpro Disabled Disabled",
                "Cable_WifiWithoutVpro Fail Present"
            }, Collect(ItemId.All, Device));
        }

        [Fact]
        public void CollectsOneCableByItemId()
        {
            Assert.Equal(new[] { "Cable_WifiWithoutVpro Fail Present" }, Collect(new ItemId("Cable_WifiWithoutVpro"), Device));
            // An id that names no cable is expected to throw rather than give an empty list.
            Assert.Throws<ArgumentOutOfRangeException>(() => Collect(new ItemId("Cable_Nothing"), Device));
        }

        [Fact]
        public void ReportsMissingPlatformServices()
        {
            // With no plugins, the agent finds no platform services, so the collector is expected
            // to throw, either from OnStart or from the collection call.
            Assert.Throws<UnavailablePluginDependencyException>(() => Collect(ItemId.All));
        }
    }
}
