/*
 * Data-entry orders: by plot or treatment number, across or within blocks, straight or serpentine.
 */
namespace MiroLix.Models.Enum;

public enum OrderDataEntryEnum
{
    GrowingPlotNumber,
    GrowingTreatmentNumber,
    AcrossBlocks,
    WithinBlocks,
    SerpentineAcrossBlocks,
    SerpentineWithinBlocks,
}
