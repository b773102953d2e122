/*
 * Derives a state for each cable from two platform sources. Cables in the wireless table are
 * answered from a DACI call that returns a 32-bit flag word. Every other cable is looked up by bit
 * position in four bit sets from PaidInstance: supported, blocked, current results and result
 * history. The supported and blocked sets are read once at construction, while the DACI word and
 * both result sets are fetched anew on each status query, so every cable check makes fresh
 * platform calls. A failed lookup is reported as CableState.Error.
 */
using System.Collections;
using Torritix.TechHub.Plugins.CommonPlatformServices.Interfaces;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Utilities.Helpers;
using Torritix.TechHub.Sdk.Common.Utilities.Logging;
using static Torritix.TechHub.Plugins.CommonPlatformServices.Utilities.DaciErrorCodeEnum;
using Torritix.TechHub.Plugins.CommonPlatformServices.Utilities;

namespace Torritix.TechHub.Plugins
{
    public interface ICableDataRetriever
    {
        /// <summary>
        /// Get the current status of the passed in cable
        /// </summary>
        /// <param name="name">name of cable</param>
        /// <returns>state of the cable.</returns>
        CableState GetCurrentState(CableName name);

        /// <summary>
        /// Get the history status of cable
        /// </summary>
        /// <param name="name">name of cable</param>
        /// <returns>state of the cable.</returns>
        CableState GetHistoryState(CableName name);
    }
    public class CableDataRetriever : DebugExProperty, ICableDataRetriever
    {
        private readonly ICommonPlatformServices _cps;
        private readonly IDtpLog _log;
        /// <summary>
        /// Evaluated on every access, so each read performs a DACI call, and 0 doubles as the
        /// failure value.
        /// </summary>
        private uint DaciWirelessFlags => GetWirelessFlags();
        /// <summary>
        /// Both result sets are re-read from PaidInstance on each access and are null when the
        /// platform has no PaidInstance.
        /// </summary>
        private BitArray? PaidResultsFlags => _cps.PaidInstance?.GetTestsResults();
        private BitArray? PaidHistoryResultsFlags => _cps.PaidInstance?.GetTestsResultsHistory();
        /// <summary>
        /// Captured once in the constructor, so if PaidInstance was null then, every Paid lookup
        /// returns Error for this object's lifetime.
        /// </summary>
        private readonly BitArray? _paidSupportedFlags;
        private readonly BitArray? _paidBlockedFlags;

        /// <summary>
        /// Selects which Paid bit set decides between Present and Fail. For DACI cables, history
        /// always maps to Absent.
        /// </summary>
        private enum ResultSource
        {
            CurrentResult = 1,
            HistoryResult = 2
        }

        /// <summary>
        /// The request GetWirelessFlags sends to obtain the wireless flag word.
        /// </summary>
        private readonly DaCallStandardInterface _wifiControlCommand = new DaCallStandardInterface
        {
            Class = 17,
            Selector = 11
        };

        /// <summary>
        /// Maps a cable to the three bit positions read from the DACI word.
        /// </summary>
        private record DaciMasks(CableName Name, WifiStateFlag SupportedMask, WifiStateFlag InstalledMask, WifiStateFlag DisabledMask);

        /// <summary>
        /// The values are bit indexes into the DACI word, not masks, because GetDaciStatus passes
        /// them straight to BitArray.Get. ThisFlagIsNotDefined marks a position that can't be read,
        /// since Get(-1) throws.
        /// </summary>
        [Flags]
        private enum WifiStateFlag
        {
            ThisFlagIsNotDefined = -1,
            WirelessSwitchSupported = 0,        // supported
            WirelessLanSupported = 2,           // control is supported
            BluetoothSupported = 3,             // control is supported
            WirelessWanSupported = 4,           // control is supported
            WirelessLanInstalled = 8,           // control is enabled
            BluetoothInstalled = 9,             // control is enabled
            WirelessWanInstalled = 10,          // control is enabled
            WirelessSwitchOn = 16,              // currently enabled
            WirelessLanDisabled = 17,           // currently enabled
            BluetoothDisabled = 18,             // currently enabled
            WirelessWanDisabled = 19,           // currently enabled
        }

       /// <summary>
       /// Membership in this list decides that a cable is answered from DACI rather than from Paid
       /// data. WifiOnWithLan has no disabled position, and GetDaciStatus returns before it would
       /// read one.
       /// </summary>
       private readonly IReadOnlyList<DaciMasks> _wifiControlList = new List<DaciMasks>
        {
            new (CableName.WifiOnWithLan, 
                WifiStateFlag.WirelessSwitchSupported, 
                WifiStateFlag.WirelessSwitchOn, 
                WifiStateFlag.ThisFlagIsNotDefined),
            new (CableName.WirelessLan, 
                WifiStateFlag.WirelessLanSupported, 
                WifiStateFlag.WirelessLanInstalled, 
                WifiStateFlag.WirelessLanDisabled),
            new (CableName.WirelessBluetooth, 
                WifiStateFlag.BluetoothSupported, 
                WifiStateFlag.BluetoothInstalled, 
                WifiStateFlag.BluetoothDisabled),
            new (CableName.WirelessWan, 
                WifiStateFlag.WirelessWanSupported, 
                WifiStateFlag.WirelessWanInstalled, 
                WifiStateFlag.WirelessWanDisabled)
        };

        /// <summary>
        /// Gives the bit position of each Paid cable in the supported, blocked and result sets.
        /// Cables missing here get Error, and the positions are not contiguous.
        /// </summary>
        private readonly IReadOnlyDictionary<CableName, int> _paidCableNameDict = new Dictionary<CableName, int>()
        {
                { CableName.WifiOnly, 0},
                { CableName.WifiWithVpro, 1},
                { CableName.WifiWithoutVpro,2},
                { CableName.Bluetooth,3},
                { CableName.HybridModeCapable, 4},
                { CableName.VProCapable, 5},
                { CableName.VProEnterprise, 6},
                { CableName.VProEssentialsHwrPassThrough, 8},
                { CableName.VProEssentialsDiscreteTpm, 9},
                { CableName.WiFiVproAnalytics, 10},
                { CableName.WifiVproRemoteManageability, 11},
                { CableName.VProEssentialsIntegratedTpm, 12},
                { CableName.VProEssentialsfTpm, 13},
                { CableName.LteWwan, 14},
                { CableName.PlatformConfigReset, 15},
                { CableName.SecureErase, 16},
                { CableName.PlatformDataErase, 17},
                { CableName.WifiOnWithoutBt, 18},
                { CableName.OutOfBandPatch, 19},
                { CableName.OsRecoveryOverWlan, 20},
                { CableName.OsRecoveryOverUsbKey, 21},
                { CableName.VproCapable5G, 22},
                { CableName.VproCapable4GWwan, 23},
                { CableName.ModernStandbyStorageAttach, 24},
                { CableName.ModernStandbyTorritixLabSetting, 25},
                { CableName.EntitledSecureBootMgmt2, 26},
                { CableName.SecureBootMgmtService, 27},
                { CableName.TorritixRemoteActionRequired, 28},
                { CableName.ModernStandbyVpro, 29},
                { CableName.ManageabilityUpgrade, 30},
                { CableName.ModernStandbyVproEssentialWithTorritix, 31},
                { CableName.PageRetirement, 32},
                { CableName.GraphicsXenonFlashLess, 33},
                { CableName.GraphicsXenonDiscreteFlash, 34},
                { CableName.ModernStandbyCapable, 35},
                { CableName.ModernStandbyRelevantCable, 36},
                { CableName.ModernStandbyVproEssentialsWithoutTorritix, 37},
                { CableName.CfgREntitled, 38},
                { CableName.CfgRSkunk, 39},
                { CableName.FhsEntitled, 40},
                { CableName.FhsSkunk, 41},
                { CableName.VproEssentialsIntelg11, 42},
                { CableName.VproReadOnly, 43},
                { CableName.SiDddV2, 44},
                { CableName.ManageabilityAir, 45}

        };

        public CableDataRetriever(IDtpLog log, ICommonPlatformServices cps) : base(log)
        {
            _log = log ;
            _cps = cps;
            _paidSupportedFlags = _cps.PaidInstance?.GetTestsSupported();
            _paidBlockedFlags = _cps.PaidInstance?.GetTestsBlocked();
        }

        private uint GetWirelessFlags()
        {
            try
            {
                var result = _cps.CallDaci(_wifiControlCommand, null);
                // Only a Success status returns the flag word. Any other status or an exception is
                // logged and yields 0, which GetDaciStatus treats as Error.
                if (result.cbRes1 == Success)
                {
                    return result.cbRes2;
                }

                _log.Error(CableCollector.ErrorMessage).Debug($"{nameof(GetWirelessFlags)}: Call DACI unsuccessful");
            }
            catch (Exception e)
            {
                _log.Error(CableCollector.ErrorMessage).Debug(e, $"{nameof(GetWirelessFlags)}: Unexpected error:");
            }
            return 0u;
        }

        private CableState GetPaidStatus(CableName name, ResultSource source)
        {
            // Both result sets are fetched even though only one is read, so a null in either set
            // makes both sources return Error.
            var currentBitSet = PaidResultsFlags;
            var historyBitSet = PaidHistoryResultsFlags;
            if (_paidSupportedFlags == null || _paidBlockedFlags == null || currentBitSet == null || historyBitSet == null)
            {
                return CableState.Error;
            }

            try
            {
                if (!_paidCableNameDict.TryGetValue(name, out var index))
                {
                    return CableState.Error;
                }

                // The decision order is: unsupported gives Absent, then blocked gives Disabled,
                // then a set result bit gives Fail and a clear one gives Present. Example for
                // Bluetooth at index 3: with supported bit 3 set, blocked bit 3 clear and current
                // bit 3 clear, the result is Present; with current bit 3 set, it is Fail.
                if (!_paidSupportedFlags.Get(index))
                {
                    return CableState.Absent;
                }
                else
                {
                    if (_paidBlockedFlags.Get(index)) 
                    {
                        return CableState.Disabled;
                    }
                    else if (source == ResultSource.CurrentResult && !currentBitSet.Get(index) ||
                        source == ResultSource.HistoryResult && !historyBitSet.Get(index))
                    {
                        return CableState.Present;
                    }
                    else
                    {
                        return CableState.Fail;
                    }
                }
            }
            catch (Exception e)
            {
                // Reached, for instance, when an index exceeds a bit set's length, since
                // BitArray.Get then throws ArgumentOutOfRangeException.
                _log.Error(CableCollector.ErrorMessage).Debug(e, $"{nameof(GetPaidStatus)}: CableName is {name}, source is {source}");
            }
            return CableState.Error;
        }

        private CableState GetDaciStatus(CableName name, ResultSource source)
        {
            var entry = _wifiControlList
                .FirstOrDefault(x => x.Name == name);

            // Queried before the history check, so even a history request makes a DACI call and
            // returns Error when that call fails.
            var daciResult = DaciWirelessFlags;

            if (entry == null || daciResult == 0u)
            {
                return CableState.Error;
            }

            // DACI gives only the present state, so history for these cables is always Absent,
            // which GetAllCableInfo still accepts.
            if (source == ResultSource.HistoryResult)
            {
                return CableState.Absent;
            }

            try
            {
                // The uint is reinterpreted as an int, so BitArray indexes its bits from the least
                // significant one, with bit 0 being the lowest.
                var flags = new BitArray(new[] { (int)daciResult });

                // Example for WirelessLan, which uses bits 2, 8 and 17: a word of 260 sets bits 2
                // and 8 and gives Present. Adding bit 17 (131332) gives Disabled. A word of 4
                // alone gives Fail, and a word without bit 2 gives Absent.
                if (flags.Get((int)entry.SupportedMask))
                {
                    // The switch entry reports On or Off from bit 16 and returns before reading
                    // DisabledMask, whose -1 value would make Get throw.
                    if (name == CableName.WifiOnWithLan)
                    {
                        return flags.Get((int)entry.InstalledMask) ? CableState.On : CableState.Off;
                    }

                    return flags.Get((int)entry.InstalledMask) 
                        ? (flags.Get((int)entry.DisabledMask) ? CableState.Disabled : CableState.Present) 
                        : CableState.Fail;
                }

                return CableState.Absent;
            }
            catch (Exception e)
            {
                _log.Error(CableCollector.ErrorMessage).Debug(e, $"{nameof(GetDaciStatus)}: CableName is {name}, source is {source}");
            }
            return CableState.Error;
        }

        /// <summary>
        /// Routes by membership in the wireless list. Every other name, mapped or not, goes to the
        /// Paid lookup.
        /// </summary>
        public CableState GetCurrentState(CableName name)
        {
            var bCheckDaci = _wifiControlList.Any(x => x.Name == name);
            return bCheckDaci ? GetDaciStatus(name, ResultSource.CurrentResult) : GetPaidStatus(name, ResultSource.CurrentResult);
        }

        public CableState GetHistoryState(CableName name)
        {
            var bCheckDaci = _wifiControlList.Any(x => x.Name == name);
            return bCheckDaci ? GetDaciStatus(name, ResultSource.HistoryResult) : GetPaidStatus(name, ResultSource.HistoryResult);
        }
    }
}
