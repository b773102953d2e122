/*
 * Holds what the cable collector reports for each cable: which cable it is, its current and
 * history states, and free text. The collection tests expect results in CableName order, with item
 * ids made from Cable_ plus the member name.
 */
namespace Torritix.TechHub.Datatypes
{
    /// <summary>
    /// Members take the values 0 upward in the order written, so inserting or reordering members
    /// changes every later value.
    /// </summary>
    public enum CableName
    {
        WifiOnWithLan,
        WirelessLan,
        WirelessBluetooth,
        WirelessWan,
        WifiOnly,
        WifiWithVpro,
        WifiWithoutVpro,
        Bluetooth,
        HybridModeCapable,
        VProCapable,
        VProEnterprise,
        VProEssentialsHwrPassThrough,
        VProEssentialsDiscreteTpm,
        WiFiVproAnalytics,
        WifiVproRemoteManageability,
        VProEssentialsIntegratedTpm,
        VProEssentialsfTpm,
        LteWwan,
        PlatformConfigReset,
        SecureErase,
        PlatformDataErase,
        WifiOnWithoutBt,
        OutOfBandPatch,
        OsRecoveryOverWlan,
        OsRecoveryOverUsbKey,
        VproCapable5G,
        VproCapable4GWwan,
        ModernStandbyStorageAttach,
        ModernStandbyTorritixLabSetting,
        EntitledSecureBootMgmt2,
        SecureBootMgmtService,
        TorritixRemoteActionRequired,
        ModernStandbyVpro,
        ManageabilityUpgrade,
        ModernStandbyVproEssentialWithTorritix,
        PageRetirement,
        GraphicsXenonFlashLess,
        GraphicsXenonDiscreteFlash,
        ModernStandbyCapable,
        ModernStandbyRelevantCable,
        ModernStandbyVproEssentialsWithoutTorritix,
        CfgREntitled,
        CfgRSkunk,
        FhsEntitled,
        FhsSkunk,
        VproEssentialsIntelg11,
        VproReadOnly,
        SiDddV2,
        ManageabilityAir
    }

    /// <summary>
    /// Error is member 0, so a CableState left unset, as on a new CableInfo, reads as Error.
    /// </summary>
    public enum CableState
    {
        Error,
        Absent,
        Present,
        Disabled,
        Fail,
        On,
        Off
    }

    public class CableInfo
    {
        public CableName Name { get; set; }
        public CableState CurrentState { get; set; }
        public CableState HistoryState { get; set; }
        public string Description { get; set; } = "";
        /// <summary>
        /// Get-only and set to an empty list, so it is never null, and callers add to it rather
        /// than replace it.
        /// </summary>
        public List<string> Capability { get; } = new List<string>();
    }
}
