/*
 * Holds string constants shared across the app: preference keys with the TRUE and FALSE values
 * stored under them, an offline alert title, two arrow icon names, and six ordering identifiers.
 */
namespace MiroLix.Common;

public class CommonConstants
{
    public const string PrimarySelravanColor = "PrimarySelravanColor";
    public const string PreferenceIsTrueValue = "TRUE";
    public const string PreferenceIsFalseValue = "FALSE";
    public const string PreferenceIsOfflineModeEnabled = "IsOfflineModeEnabled";
    public const string PreferenceShowSpeechTakePhotoInfo = "PreferenceShowSpeechTakePhotoInfo";
    public const string PreferenceShowMessageInitListen = "PreferenceShowMessageInitListen";
    public const string PreferenceShowMessageCommands = "PreferenceShowMessageCommands";
    /// <summary>
    /// Unlike the surrounding preference keys, this value is display text shown to the user, not a
    /// lookup key.
    /// </summary>
    public const string ResourceNoInternetConnectionAlertTitle = "App is working offline";
    public const string IconArrowUp = "orderarrowup";
    public const string IconArrowDown = "orderarrowdown";
    /// <summary>
    /// The ordering values differ from their constant names, so compare against the constants
    /// rather than the names.
    /// </summary>
    public const string OrderPlotNumber = "Plot_number";
    public const string OrderTreatmentNumber = "Treatment_number";
    public const string OrderSerpentineAcross = "Serpentine_Across";
    public const string OrderSerpentineReplicates = "Serpentine_Replicates";
    public const string OrderReplicates = "Order_Replicates";
    public const string OrderAcrossBlocks = "Across_Blocks";
}
