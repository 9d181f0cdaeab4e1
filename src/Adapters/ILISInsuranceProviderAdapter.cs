using FluentResults;
using GARDENOR.LIS.AntiCorruption.DTOs.InsuranceProviderMapping;

namespace GARDENOR.LIS.AntiCorruption.Adapters;

/// <summary>
/// Interface for adapting external insurance provider data to LIS insurance company system
/// </summary>
public interface ILISInsuranceProviderAdapter
{
    /// <summary>
    /// Creates a new insurance company in LIS system based on external insurance provider data
    /// </summary>
    Task<Result<int>> CreateInsuranceCompanyAsync(ExternalInsuranceProviderDto externalDto, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates an existing insurance company in LIS system based on external insurance provider data
    /// </summary>
    Task<Result> UpdateInsuranceCompanyAsync(ExternalInsuranceProviderDto externalDto, int lisInsuranceCompanyId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Must run before create or update so LIS writes are attributed to the system user.
    /// </summary>
    Task SetupSystemUserContextAsync();
}
