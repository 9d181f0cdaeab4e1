using FluentResults;
using GARDENOR.LIS.AntiCorruption.DTOs.CoveragePlanMapping;

namespace GARDENOR.LIS.AntiCorruption.Adapters;

/// <summary>
/// Interface for adapting external coverage plan data to LIS coverage plan (PricePlan) system
/// </summary>
public interface ILISCoveragePlanAdapter
{
    /// <summary>
    /// Creates a new coverage plan (PricePlan) in LIS system
    /// </summary>
    Task<Result<int>> CreatePricePlanAsync(ExternalCoveragePlanDto externalDto, int lisInsuranceCompanyId, string hospitalBranchIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates an existing coverage plan (PricePlan) in LIS system
    /// </summary>
    Task<Result> UpdatePricePlanAsync(ExternalCoveragePlanDto externalDto, int lisPricePlanId, int lisInsuranceCompanyId, string hospitalBranchIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates or adds an analysis price for a coverage plan
    /// </summary>
    Task<Result<AnalysisPricePlanUpsertOutcome>> UpsertAnalysisPricePlanAsync(int lisPricePlanId, int lisAnalysisId, decimal patientPrice, decimal insurancePrice, CancellationToken cancellationToken = default);

    /// <summary>Removes the analysis-to-plan row from LIS so GRM upsert + publish can recreate it with the correct PERSON_MONEY allocations.</summary>
    Task<Result<bool>> DeleteAnalysisPricePlanAsync(int lisPricePlanId, int lisAnalysisId, CancellationToken cancellationToken = default);

    /// <summary>Gets analysis IDs for a coverage plan for idempotent reconciliation (avoid duplicates-only upserts).</summary>
    Task<Result<List<int>>> GetAnalysisIdsForPricePlanAsync(int lisPricePlanId, CancellationToken cancellationToken = default);

    /// <summary>Returns the GLAB colloquium default price plan (priceplan.default = Y) for insurance lines with no GRM coverage plan.</summary>
    Task<Result<int>> GetDefaultPricePlanIdAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets up the system user context for AntiCorruption operations
    /// </summary>
    Task SetupSystemUserContextAsync();
}
