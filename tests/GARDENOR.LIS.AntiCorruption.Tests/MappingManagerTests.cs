/*
 * Tests that each external-to-LIS mapping manager can create, find, update and delete its
 * mappings, using one shared scenario in CheckMappingsAsync. Each test resolves one manager from a
 * freshly started migrated application. It passes the scenario lambdas for create, get by id,
 * update and delete, plus the text expected when an id misses. It also passes one (find, miss
 * text) pair for each key the manager can look up by. All keys are built from a number n: Ext(n),
 * "C{n}", n itself and, where there is one, "H{n}". This lets the scenario ask for "mapping 2" or
 * "the keys of 3" without knowing the entity type. The service mapping test also checks lookup by
 * a list of external ids.
 */
using FluentResults;
using GARDENOR.LIS.AntiCorruption.Managers;
using Volo.Abp.Domain.Entities.Auditing;
using Xunit;

namespace GARDENOR.LIS.AntiCorruption.Tests;

public class MappingManagerTests
{
    [Fact]
    public async Task Branch_mappings_are_created_found_by_each_key_updated_and_deleted()
    {
        await using var app = await TestApplication.StartMigratedAsync();
        var m = app.Get<IBranchMappingManager>();
        // Branch mappings have three keys: external id, external code and LIS branch id. So three
        // lookups are passed.
        await CheckMappingsAsync(app,
            n => m.CreateAsync(new() { Id = Guid.NewGuid(), ExternalBranchId = Ext(n), ExternalBranchCode = $"C{n}", LisBranchId = n }),
            id => m.GetAsync(id),
            (id, n) => m.UpdateAsync(id, new() { ExternalBranchId = Ext(n), ExternalBranchCode = $"C{n}", LisBranchId = n }),
            id => m.DeleteAsync(id),
            id => $"No branch mapping was found with id {id}.",
            (n => m.GetByExternalBranchIdAsync(Ext(n)), n => $"No branch mapping was found for external branch id {Ext(n)}."),
            (n => m.GetByExternalBranchCodeAsync($"C{n}"), n => $"No branch mapping was found for external branch code C{n}."),
            (n => m.GetByLisBranchIdAsync(n), n => $"No branch mapping was found for lab branch id {n}."));
    }

    [Fact]
    public async Task Coverage_plan_mappings_are_created_found_by_each_key_updated_and_deleted()
    {
        await using var app = await TestApplication.StartMigratedAsync();
        var m = app.Get<ICoveragePlanMappingManager>();
        // Coverage plan mappings are keyed by external id, external code and LIS price plan id.
        await CheckMappingsAsync(app,
            n => m.CreateAsync(new() { Id = Guid.NewGuid(), ExternalCoveragePlanId = Ext(n), ExternalCoveragePlanCode = $"C{n}", LisPricePlanId = n }),
            id => m.GetAsync(id),
            (id, n) => m.UpdateAsync(id, new() { ExternalCoveragePlanId = Ext(n), ExternalCoveragePlanCode = $"C{n}", LisPricePlanId = n }),
            id => m.DeleteAsync(id),
            id => $"No coverage plan mapping was found with id {id}.",
            (n => m.GetByExternalCoveragePlanIdAsync(Ext(n)), n => $"No coverage plan mapping was found for external coverage plan id {Ext(n)}."),
            (n => m.GetByExternalCoveragePlanCodeAsync($"C{n}"), n => $"No coverage plan mapping was found for external coverage plan code C{n}."),
            (n => m.GetByLisPricePlanIdAsync(n), n => $"No coverage plan mapping was found for lab price plan id {n}."));
    }

    [Fact]
    public async Task Doctor_mappings_are_created_found_by_each_key_updated_and_deleted()
    {
        await using var app = await TestApplication.StartMigratedAsync();
        var m = app.Get<IDoctorMappingManager>();
        // Doctor mappings are keyed by external id, external code and LIS doctor id.
        await CheckMappingsAsync(app,
            n => m.CreateAsync(new() { Id = Guid.NewGuid(), ExternalDoctorId = Ext(n), ExternalDoctorCode = $"C{n}", LisDoctorId = n }),
            id => m.GetAsync(id),
            (id, n) => m.UpdateAsync(id, new() { ExternalDoctorId = Ext(n), ExternalDoctorCode = $"C{n}", LisDoctorId = n }),
            id => m.DeleteAsync(id),
            id => $"No doctor mapping was found with id {id}.",
            (n => m.GetByExternalDoctorIdAsync(Ext(n)), n => $"No doctor mapping was found for external doctor id {Ext(n)}."),
            (n => m.GetByExternalDoctorCodeAsync($"C{n}"), n => $"No doctor mapping was found for external doctor code C{n}."),
            (n => m.GetByLisDoctorIdAsync(n), n => $"No doctor mapping was found for lab doctor id {n}."));
    }

    [Fact]
    public async Task External_order_mappings_are_created_found_by_each_key_updated_and_deleted()
    {
        await using var app = await TestApplication.StartMigratedAsync();
        var m = app.Get<IExternalOrderMappingManager>();
        // Order mappings have a fourth key, the LIS visit HIS code "H{n}", so four lookups are
        // checked.
        await CheckMappingsAsync(app,
            n => m.CreateAsync(new() { Id = Guid.NewGuid(), ExternalOrderId = Ext(n), ExternalOrderCode = $"C{n}", LisVisitId = n, LisVisitHisCode = $"H{n}" }),
            id => m.GetAsync(id),
            (id, n) => m.UpdateAsync(id, new() { ExternalOrderId = Ext(n), ExternalOrderCode = $"C{n}", LisVisitId = n, LisVisitHisCode = $"H{n}" }),
            id => m.DeleteAsync(id),
            id => $"No order mapping was found with id {id}.",
            (n => m.GetByExternalOrderIdAsync(Ext(n)), n => $"No order mapping was found for external order id {Ext(n)}."),
            (n => m.GetByExternalOrderCodeAsync($"C{n}"), n => $"No order mapping was found for external order code C{n}."),
            (n => m.GetByLisVisitIdAsync(n), n => $"No order mapping was found for lab visit id {n}."),
            (n => m.GetByLisVisitHisCodeAsync($"H{n}"), n => $"No order mapping was found for lab visit HIS code H{n}."));
    }

    [Fact]
    public async Task External_service_mappings_are_created_found_by_each_key_and_by_ids_updated_and_deleted()
    {
        await using var app = await TestApplication.StartMigratedAsync();
        var m = app.Get<IExternalServiceMappingManager>();
        // The creation lambda is named so it can be used again after the shared scenario, to add
        // mapping 4.
        Task<Result<Entities.ExternalServiceMappingEntity>> Create(int n)
            => m.CreateAsync(new() { Id = Guid.NewGuid(), ExternalServiceId = Ext(n), ExternalServiceCode = $"C{n}", LisAnalysisId = n, LisAnalysisHisCode = $"H{n}" });
        await CheckMappingsAsync(app,
            Create,
            id => m.GetAsync(id),
            (id, n) => m.UpdateAsync(id, new() { ExternalServiceId = Ext(n), ExternalServiceCode = $"C{n}", LisAnalysisId = n, LisAnalysisHisCode = $"H{n}" }),
            id => m.DeleteAsync(id),
            id => $"No service mapping was found with id {id}.",
            (n => m.GetByExternalServiceIdAsync(Ext(n)), n => $"No service mapping was found for external service id {Ext(n)}."),
            (n => m.GetByExternalServiceCodeAsync($"C{n}"), n => $"No service mapping was found for external service code C{n}."),
            (n => m.GetByLisAnalysisIdAsync(n), n => $"No service mapping was found for lab analysis id {n}."),
            (n => m.GetByLisAnalysisHisCodeAsync($"H{n}"), n => $"No service mapping was found for lab analysis HIS code H{n}."));

        // After the scenario, mapping 1 is live and mapping 2 is deleted. Adding mapping 4 leaves
        // live mappings 1 and 4.
        await Create(4);
        await app.SaveAsync();
        // Ext(8) matches nothing. The result still succeeds with the two that exist, so missing
        // ids are dropped rather than failing the whole lookup.
        var found = await m.GetByExternalServiceIdsAsync([Ext(1), Ext(4), Ext(8)]);
        // The ids are sorted before comparing, so the check does not depend on the order the
        // manager returns them in.
        Assert.Equal(new[] { Ext(1), Ext(4) }, found.Value.Select(x => x.ExternalServiceId).Order());
        // When none of the given ids match, the lookup fails instead of returning an empty list.
        AssertFails(await m.GetByExternalServiceIdsAsync([Ext(8)]), "No service mapping was found for the given external service ids.");
        // An empty id list gets its own error text, separate from the one for no match.
        AssertFails(await m.GetByExternalServiceIdsAsync([]), "At least one external service id is required.");
    }

    [Fact]
    public async Task Insurance_provider_mappings_are_created_found_by_each_key_updated_and_deleted()
    {
        await using var app = await TestApplication.StartMigratedAsync();
        var m = app.Get<IInsuranceProviderMappingManager>();
        // Insurance provider mappings are keyed by external id, external code and LIS insurance
        // company id.
        await CheckMappingsAsync(app,
            n => m.CreateAsync(new() { Id = Guid.NewGuid(), ExternalInsuranceProviderId = Ext(n), ExternalInsuranceProviderCode = $"C{n}", LisInsuranceCompanyId = n }),
            id => m.GetAsync(id),
            (id, n) => m.UpdateAsync(id, new() { ExternalInsuranceProviderId = Ext(n), ExternalInsuranceProviderCode = $"C{n}", LisInsuranceCompanyId = n }),
            id => m.DeleteAsync(id),
            id => $"No insurance provider mapping was found with id {id}.",
            (n => m.GetByExternalInsuranceProviderIdAsync(Ext(n)), n => $"No insurance provider mapping was found for external insurance provider id {Ext(n)}."),
            (n => m.GetByExternalInsuranceProviderCodeAsync($"C{n}"), n => $"No insurance provider mapping was found for external insurance provider code C{n}."),
            (n => m.GetByLisInsuranceCompanyIdAsync(n), n => $"No insurance provider mapping was found for lab insurance company id {n}."));
    }

    [Fact]
    public async Task Patient_mappings_are_created_found_by_each_key_updated_and_deleted()
    {
        await using var app = await TestApplication.StartMigratedAsync();
        var m = app.Get<IPatientMappingManager>();
        // Patient mappings have four keys; the fourth is the LIS patient HIS code "H{n}".
        await CheckMappingsAsync(app,
            n => m.CreateAsync(new() { Id = Guid.NewGuid(), ExternalPatientId = Ext(n), ExternalPatientCode = $"C{n}", LisPatientId = n, LisPatientHisCode = $"H{n}" }),
            id => m.GetAsync(id),
            (id, n) => m.UpdateAsync(id, new() { ExternalPatientId = Ext(n), ExternalPatientCode = $"C{n}", LisPatientId = n, LisPatientHisCode = $"H{n}" }),
            id => m.DeleteAsync(id),
            id => $"No patient mapping was found with id {id}.",
            (n => m.GetByExternalPatientIdAsync(Ext(n)), n => $"No patient mapping was found for external patient id {Ext(n)}."),
            (n => m.GetByExternalPatientCodeAsync($"C{n}"), n => $"No patient mapping was found for external patient code C{n}."),
            (n => m.GetByLisPatientIdAsync(n), n => $"No patient mapping was found for lab patient id {n}."),
            (n => m.GetByLisPatientHisCodeAsync($"H{n}"), n => $"No patient mapping was found for lab patient HIS code H{n}."));
    }

    [Fact]
    public async Task User_mappings_are_created_found_by_each_key_updated_and_deleted()
    {
        await using var app = await TestApplication.StartMigratedAsync();
        var m = app.Get<IUserMappingManager>();
        // User mappings are keyed by external id, external code and LIS user id.
        await CheckMappingsAsync(app,
            n => m.CreateAsync(new() { Id = Guid.NewGuid(), ExternalUserId = Ext(n), ExternalUserCode = $"C{n}", LisUserId = n }),
            id => m.GetAsync(id),
            (id, n) => m.UpdateAsync(id, new() { ExternalUserId = Ext(n), ExternalUserCode = $"C{n}", LisUserId = n }),
            id => m.DeleteAsync(id),
            id => $"No user mapping was found with id {id}.",
            (n => m.GetByExternalUserIdAsync(Ext(n)), n => $"No user mapping was found for external user id {Ext(n)}."),
            (n => m.GetByExternalUserCodeAsync($"C{n}"), n => $"No user mapping was found for external user code C{n}."),
            (n => m.GetByLisUserIdAsync(n), n => $"No user mapping was found for lab user id {n}."));
    }

    /// <summary>The external id of mapping n; its code is "C{n}", its LIS id n and its LIS HIS code "H{n}".</summary>
    private static Guid Ext(int n) => new(n, 0, 0, new byte[8]);

    /// <summary>
    /// A failure must carry exactly one error; Assert.Single throws if there are none or several.
    /// That error's message must equal the given text.
    /// </summary>
    private static void AssertFails(ResultBase result, string text) => Assert.Equal(text, Assert.Single(result.Errors).Message);

    /// <summary>
    /// Creates mappings 1 and 2, finds mapping 2 by its id and by each key; moves mapping 2 to the
    /// keys of 3, which each lookup then finds while the old keys miss with their text; deletes it,
    /// after which its id misses and mapping 1 stays.
    /// </summary>
    private static async Task CheckMappingsAsync<T>(
        TestApplication app,
        Func<int, Task<Result<T>>> create,
        Func<Guid, Task<Result<T>>> get,
        Func<Guid, int, Task<Result<T>>> update,
        Func<Guid, Task<Result>> delete,
        Func<Guid, string> missById,
        params (Func<int, Task<Result<T>>> Find, Func<int, string> Miss)[] lookups)
        where T : FullAuditedEntity<Guid>
    {
        // Two mappings are made so that each lookup of mapping 2 must pick it out from mapping 1.
        // Deleting mapping 2 must then also leave mapping 1 in place.
        var id1 = (await create(1)).Value.Id;
        var id2 = (await create(2)).Value.Id;
        // Each group of writes is saved before the scenario reads the mappings back.
        await app.SaveAsync();

        Assert.Equal(id2, (await get(id2)).Value.Id);
        foreach (var (find, _) in lookups)
        {
            // Every key of mapping 2 (Ext(2), "C2", 2 and "H2" where present) must return mapping
            // 2's id, not mapping 1's.
            Assert.Equal(id2, (await find(2)).Value.Id);
        }

        // The update gives mapping 2 the keys of n = 3. Its entity id stays id2.
        Assert.True((await update(id2, 3)).IsSuccess);
        await app.SaveAsync();
        foreach (var (find, miss) in lookups)
        {
            Assert.Equal(id2, (await find(3)).Value.Id);
            // The old keys of 2 now miss. For example, the branch code lookup fails with "No
            // branch mapping was found for external branch code C2."
            AssertFails(await find(2), miss(2));
        }

        Assert.True((await delete(id2)).IsSuccess);
        await app.SaveAsync();
        // After the delete, looking up id2 fails with the text built from that id.
        AssertFails(await get(id2), missById(id2));
        // Mapping 1 is still found, so the delete removed only the mapping it was given.
        Assert.Equal(id1, (await get(id1)).Value.Id);
    }
}
