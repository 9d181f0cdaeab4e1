namespace GARDENOR.LIS.AntiCorruption.Adapters;

/// <summary>
/// Counts of price plans linked and unlinked for a branch in one sync.
/// </summary>
public sealed record BranchPricePlansSyncOutcome(int Linked, int Unlinked);
