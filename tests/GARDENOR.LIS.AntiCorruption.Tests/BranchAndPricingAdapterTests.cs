/*
 * Tests for the branch and coverage-plan adapters, run against the in-memory LIS store. Each test
 * starts its own application with the anti-corruption domain module and resolves one adapter from
 * it. It then seeds rows straight into app.Lis and calls the adapter. Last, it checks both the
 * FluentResults value or error text and the rows left in the tables. The tests share no state, and
 * "await using" disposes each application at the end of its test.
 */
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Data.Entity;
using GARDENOR.LIS.AntiCorruption.Adapters;
using GARDENOR.LIS.AntiCorruption.DTOs.CoveragePlanMapping;
using Xunit;

namespace GARDENOR.LIS.AntiCorruption.Tests;

public class BranchAndPricingAdapterTests
{
    /// <summary>
    /// LisStore is a singleton of the application, so starting a new application per test gives
    /// every test empty tables.
    /// </summary>
    private static Task<TestApplication> StartAsync() => TestApplication.StartAsync<AntiCorruptionDomainModule>();

    [Fact]
    public async Task Create_then_update_a_branch_and_an_unknown_branch_fails_with_the_reason()
    {
        await using var app = await StartAsync();
        var adapter = app.Get<ILISBranchAdapter>();

        var created = await adapter.CreateBranchAsync(new HospitalBranchDTO { Name = "North", HospitalId = 1 });
        // The update reuses the id that creation returned, so it targets the row that was just
        // created.
        var updated = await adapter.UpdateBranchAsync(new HospitalBranchDTO { HospitalBranchId = created.Value, Name = "North wing", HospitalId = 1 });

        Assert.True(updated.Value);
        // The single row proves the update changed the existing row in place rather than adding a
        // second one.
        var branch = Assert.Single(app.Lis.HospitalBranch);
        Assert.Equal((created.Value, "North wing"), (branch.HospitalBranchId, branch.Name));

        var unknown = await adapter.UpdateBranchAsync(new HospitalBranchDTO { HospitalBranchId = 99, Name = "X" });
        // The message is the adapter's prefix followed by the inner reason, which names the
        // missing id 99.
        Assert.Equal("The branch could not be updated: Hospital branch 99 was not found.", unknown.Errors.Single().Message);
        // A branch with an empty name is rejected rather than stored.
        Assert.True((await adapter.CreateBranchAsync(new HospitalBranchDTO { Name = "" })).IsFailed);
    }

    [Fact]
    public async Task Sync_links_and_unlinks_to_reach_the_desired_plans_then_has_nothing_to_do()
    {
        await using var app = await StartAsync();
        // The branch table is empty, so AddNew gives this branch id 1; the cast is needed because
        // AddNew returns a long.
        var branchId = (int)app.Lis.HospitalBranch.AddNew(new HospitalBranch { Name = "North" });
        app.Lis.PricePlanHospitalBranch.AddNew(new PricePlanHospitalBranch { HospitalBranchId = branchId, PricePlanId = 2 });
        app.Lis.PricePlanHospitalBranch.AddNew(new PricePlanHospitalBranch { HospitalBranchId = branchId, PricePlanId = 4 });
        // Plan 3 has a row, but it is flagged deleted, so at the start the branch's live plans are
        // just 2 and 4.
        app.Lis.PricePlanHospitalBranch.AddNew(new PricePlanHospitalBranch { HospitalBranchId = branchId, PricePlanId = 3, IsDeleted = 1 });
        var adapter = app.Get<ILISBranchAdapter>();

        // A plan given twice is a harmless mistake: it counts once.
        var first = await adapter.SyncBranchPricePlansAsync(branchId, new List<int> { 1, 2, 3, 3 });

        // Desired plans {1, 2, 3} against live plans {2, 4}: plans 1 and 3 are missing and get
        // linked (2), and plan 4 is extra and gets unlinked (1).
        Assert.Equal(new BranchPricePlansSyncOutcome(2, 1), first.Value);
        Assert.Equal(new[] { 1, 2, 3 }, app.Lis.PricePlanHospitalBranch
            .Where(x => x.HospitalBranchId == branchId && x.IsDeleted != 1).Select(x => x.PricePlanId).OrderBy(x => x));
        // A second sync with the same set finds nothing to link or unlink, so it returns (0, 0).
        Assert.Equal(new BranchPricePlansSyncOutcome(0, 0), (await adapter.SyncBranchPricePlansAsync(branchId, new List<int> { 1, 2, 3 })).Value);
        Assert.True((await adapter.SyncBranchPricePlansAsync(99, new List<int> { 1 })).IsFailed);
    }

    [Fact]
    public async Task Price_plan_takes_the_configured_currency_and_falls_back_to_1()
    {
        await using var app = await StartAsync();
        // The setting's value is a string; the test below shows it becoming CurrencyId 7 on the
        // new plan.
        var setting = new ConfigurationValue { Key = "DefaultCurrencyId", Value = "7" };
        app.Lis.ConfigurationValue.AddNew(setting);
        var adapter = app.Get<ILISCoveragePlanAdapter>();

        var created = await adapter.CreatePricePlanAsync(new ExternalCoveragePlanDto { Name = "Gold" }, 5, "1,2");

        var plan = Assert.Single(app.Lis.PricePlan);
        // The id that creation returned is the id of the only plan row, and the second argument,
        // 5, became its InsuranceCompanyId.
        Assert.Equal((plan.PricePlanId, "Gold", 5, 7), (created.Value, plan.Name, plan.InsuranceCompanyId, plan.CurrencyId));

        // With no DefaultCurrencyId setting left, the update must fall back to currency 1.
        app.Lis.ConfigurationValue.Remove(setting);
        var updated = await adapter.UpdatePricePlanAsync(new ExternalCoveragePlanDto { Name = "Gold+" }, plan.PricePlanId, 6, "1");

        Assert.True(updated.IsSuccess);
        // plan is the same object that the table holds, so these fields show what the update
        // wrote.
        Assert.Equal(("Gold+", 6, 1), (plan.Name, plan.InsuranceCompanyId, plan.CurrencyId));
        Assert.True((await adapter.UpdatePricePlanAsync(new ExternalCoveragePlanDto { Name = "X" }, 99, 6, "1")).IsFailed);
    }

    [Fact]
    public async Task Analysis_prices_upsert_delete_and_list()
    {
        await using var app = await StartAsync();
        var adapter = app.Get<ILISCoveragePlanAdapter>();
        // This is the only row, so it gets id 1; only its default price is set.
        app.Lis.AnalysisPricePlan.AddNew(new AnalysisPricePlan { PricePlanId = 1, AnalysisId = 10, DefaultPatientPrice = 9 });

        // Pair (1, 10) already has a row, so the upsert updates it; pair (1, 11) has none, so a
        // row is added.
        Assert.Equal(AnalysisPricePlanUpsertOutcome.Updated, (await adapter.UpsertAnalysisPricePlanAsync(1, 10, 15, 25)).Value);
        Assert.Equal(AnalysisPricePlanUpsertOutcome.Added, (await adapter.UpsertAnalysisPricePlanAsync(1, 11, 20, 30)).Value);
        var row = app.Lis.AnalysisPricePlan[0];
        // The update set the patient and insurance company prices and left the default price of 9
        // as it was.
        Assert.Equal((15m, 25m, 9m), (row.PatientPrice, row.InsuranceCompanyPrice, row.DefaultPatientPrice));

        Assert.True((await adapter.DeleteAnalysisPricePlanAsync(1, 10)).Value);
        // Deleting the same pair a second time finds no live row and returns false, not a failure.
        Assert.False((await adapter.DeleteAnalysisPricePlanAsync(1, 10)).Value);
        Assert.Equal(new[] { 11 }, (await adapter.GetAnalysisIdsForPricePlanAsync(1)).Value);

        // A deleted price is not revived: the pair gets a new row.
        Assert.Equal(AnalysisPricePlanUpsertOutcome.Added, (await adapter.UpsertAnalysisPricePlanAsync(1, 10, 5, 5)).Value);
        Assert.Equal(new[] { 10, 11 }, (await adapter.GetAnalysisIdsForPricePlanAsync(1)).Value.OrderBy(x => x));
    }

    [Fact]
    public async Task Default_price_plan_must_be_a_valid_setting_of_an_existing_plan()
    {
        await using var app = await StartAsync();
        var adapter = app.Get<ILISCoveragePlanAdapter>();
        // "abc" does not parse as an id, so this setting counts as invalid.
        var setting = new ConfigurationValue { Key = "DefaultPricePlanId", Value = "abc" };
        app.Lis.ConfigurationValue.AddNew(setting);

        Assert.Equal("The configured default price plan id is missing or invalid.", (await adapter.GetDefaultPricePlanIdAsync()).Errors.Single().Message);

        // The table holds this same object, so changing its Value changes the stored setting. "2"
        // parses, but no plan 2 exists yet.
        setting.Value = "2";
        Assert.Equal("The configured default price plan 2 was not found.", (await adapter.GetDefaultPricePlanIdAsync()).Errors.Single().Message);

        app.Lis.PricePlan.AddNew(new PricePlan { Name = "A" });
        // These two plans get ids 1 and 2, so the configured plan 2 now exists.
        app.Lis.PricePlan.AddNew(new PricePlan { Name = "B" });
        Assert.Equal(2, (await adapter.GetDefaultPricePlanIdAsync()).Value);
    }
}
