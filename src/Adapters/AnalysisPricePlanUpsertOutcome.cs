/*
 * Reports whether an analysis price-plan upsert added a row or updated one.
 */
namespace GARDENOR.LIS.AntiCorruption.Adapters;

public enum AnalysisPricePlanUpsertOutcome
{
    Added = 0,
    Updated = 1
}
