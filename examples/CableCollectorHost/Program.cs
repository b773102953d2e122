// Does the TechHub agent's part: builds the platform services stand-in from the command line
// (wireless word in hex or -, then the PAID bit sets supported, blocked, results, results history,
// bit 0 first), starts the plugin and calls its collection method with ItemId.All or the item id given.
using System.Collections;
using System.Globalization;
using System.Reflection;
using Torritix.Client.Framework.Common;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Plugins;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Sdk.Common.Identifiers;

// Pads to 64 characters with '0', so indexes past the given characters read as unset. A string
// longer than 64 is kept whole.
BitArray Bits(string bits) => new BitArray(bits.PadRight(64, '0').Select(c => c == '1').ToArray());

uint? word = args[0] == "-" ? null : uint.Parse(args[0], NumberStyles.HexNumber);
var cps = new CommonPlatformServicesStandIn(word, Bits(args[1]), Bits(args[2]), Bits(args[3]), Bits(args[4]));
var plugin = new CableCollector(new Agent(cps));
plugin.OnStart();
// The collection method is non-public and is found only by its attribute. Single throws unless
// exactly one instance method carries CollectionMethodAttribute.
var collect = typeof(CableCollector).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
    .Single(m => m.GetCustomAttribute<CollectionMethodAttribute>() != null);
var itemId = args.Length > 5 ? new ItemId(args[5]) : ItemId.All;
try
{
    // Invoke wraps whatever the method throws in TargetInvocationException, which is caught below.
    var items = (List<CollectionDatatypeItem<CableInfo>>)collect.Invoke(plugin, [itemId, CancellationToken.None])!;
    foreach (var item in items)
    {
        Console.WriteLine($"{item.ItemId}\t{item.Data.CurrentState}\t{item.Data.HistoryState}");
    }
}
catch (TargetInvocationException e)
{
    // Only the inner exception's message is printed, and the exit code is 1.
    Console.Error.WriteLine(e.InnerException!.Message);
    return 1;
}
return 0;
