/*
 * Exercises the core adapter's visit operations. Each test starts its own test application hosting
 * the anti-corruption module, seeds rows straight through the LIS repositories, calls one adapter
 * method, then checks both what it returns and the rows left behind. AddVisit builds a visit with
 * one live row per analysis. Rows reads a visit's analysis rows back sorted by analysis id, so
 * assertions can rely on position. Tests cover creating visits, adding, cancelling and suspending
 * analyses, samples, time logs, price validity, money collection and report data.
 */
using CureMedLISv2.Common;
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Data.Entity;
using GARDENOR.LIS.AntiCorruption.Adapters;
using GARDENOR.LIS.AntiCorruption.DTOs;
using Xunit;

namespace GARDENOR.LIS.AntiCorruption.Tests;

public class VisitAdapterTests
{
    /// <summary>
    /// Every test calls this and disposes the result with await using, so each one begins from its
    /// own application.
    /// </summary>
    private static Task<TestApplication> StartAsync() => TestApplication.StartAsync<AntiCorruptionDomainModule>();

    /// <summary>A visit of the given analyses, one live row each.</summary>
    private static Visit AddVisit(TestApplication app, params int[] analysisIds)
    {
        // Payment method 2 is what the add-analyses test later expects to survive unchanged.
        var visit = new Visit { PatientId = 1, PaymentmethodId = 2, PatientTotal = 100 };
        // The analysis rows below read VisitId right after this call, so AddNew must have assigned
        // it by then.
        app.Lis.Visit.AddNew(visit);
        foreach (var id in analysisIds)
            app.Lis.VisitAnalysis.AddNew(new VisitAnalysis { VisitId = visit.VisitId, AnalysisId = id, AnalysisCount = 1 });
        return visit;
    }

    /// <summary>
    /// Sorting by analysis id lets tests index rows[0] and rows[1] and compare whole sequences in a
    /// known order.
    /// </summary>
    private static List<VisitAnalysis> Rows(TestApplication app, long visitId)
        => app.Lis.VisitAnalysis.Where(x => x.VisitId == visitId).OrderBy(x => x.AnalysisId).ToList();

    [Fact]
    public async Task Create_visit_stores_visit_analyses_and_samples_and_writes_ids_back()
    {
        await using var app = await StartAsync();
        var adapter = app.Get<ILISCoreAdapter>();
        var dto = new AddVisitDTO
        {
            Patient = new PatientDTO { PatientId = 4 },
            Doctor = new DoctorDTO { DoctorId = 5 },
            PricePlanId = 6,
            SelectedAnalysesWithCount = new() { new() { AnalysisId = 10, AnalysisCount = 2 }, new() { AnalysisId = 11, AnalysisCount = 1 } }
        };

        var result = await adapter.CreateVisitAsync(dto);

        Assert.True(result.IsSuccess);
        Assert.Equal(RegisterVisitStatus.Ok, result.Value);
        var visit = Assert.Single(app.Lis.Visit);
        Assert.Equal((4, 5, 6), (visit.PatientId, visit.DoctorId, visit.PricePlanId));
        // The adapter writes the new id back into the DTO and prefixes it with V for the HIS code,
        // e.g. visit 1 gives "V1".
        Assert.Equal((visit.VisitId, "V" + visit.VisitId), (dto.VisitId, dto.VisitHISCode));
        Assert.Equal(new[] { (10, (byte)2), (11, (byte)1) }, Rows(app, visit.VisitId).Select(x => (x.AnalysisId, x.AnalysisCount)));
        // Two samples for two analyses, although their counts add up to three.
        Assert.Equal(2, app.Lis.Sample.Count(x => x.VisitId == visit.VisitId));

        // Any other status is a failure named after it.
        var refused = await adapter.CreateVisitAsync(new AddVisitDTO { Patient = new PatientDTO() });
        // A DTO holding only an empty patient gives the Error status, and its name becomes the
        // single error message.
        Assert.Equal("Error", refused.Errors.Single().Message);
    }

    [Fact]
    public async Task Add_analyses_recounts_and_adds_under_the_plan_keeping_the_payment_method()
    {
        await using var app = await StartAsync();
        var visit = AddVisit(app, 10);

        // Analysis 10 already has a row and is recounted to 3 rather than duplicated; 12 is new,
        // and plan 7 is passed separately.
        var result = await app.Get<ILISCoreAdapter>().AddVisitAnalysesAsync(visit.VisitId, 7,
            new() { new() { AnalysisId = 10, AnalysisCount = 3 }, new() { AnalysisId = 12, AnalysisCount = 1 } });

        Assert.True(result.IsSuccess);
        Assert.Equal(new[] { (10, (byte)3), (12, (byte)1) }, Rows(app, visit.VisitId).Select(x => (x.AnalysisId, x.AnalysisCount)));
        // The visit object from AddVisit is read directly: its plan becomes 7 while the payment
        // method set there stays 2.
        Assert.Equal((7, 2), (visit.PricePlanId, visit.PaymentmethodId));
    }

    [Fact]
    public async Task Cancel_some_analyses_then_the_whole_order()
    {
        await using var app = await StartAsync();
        var adapter = app.Get<ILISCoreAdapter>();
        var visit = AddVisit(app, 10, 11);

        var partial = await adapter.CancelVisitAnalysisAsync(new CancelVisitAnalysisDto
        {
            VisitId = visit.VisitId,
            PaymentMethodId = 2,
            DeletedAnalyses = """[{"f1":"10","f2":"wrong test"}]""",
            SelectedAnalysesWithCountList = new() { new() { AnalysisId = 11, AnalysisCount = 2 } }
        });

        Assert.Equal(RegisterVisitStatus.Ok, partial);
        var rows = Rows(app, visit.VisitId);
        // Row 0 is analysis 10, soft-deleted with the reason; row 1 is analysis 11, still live
        // with its count raised from 1 to 2.
        Assert.Equal(((byte)1, "wrong test"), (rows[0].IsDeleted, rows[0].DeleteReason));
        Assert.Equal(((byte)0, (byte)2), (rows[1].IsDeleted, rows[1].AnalysisCount));

        // Cancelling the whole order needs only the visit id, the flag and the reason.
        var whole = await adapter.CancelVisitAnalysisAsync(new CancelVisitAnalysisDto { VisitId = visit.VisitId, IsCancelOrder = true, CancelReason = "patient left" });

        Assert.Equal(RegisterVisitStatus.Ok, whole);
        Assert.Equal((true, "patient left"), (visit.IsCancelled, visit.CancelReason));
        Assert.All(Rows(app, visit.VisitId), x => Assert.Equal(1, x.IsDeleted));
        // A visit id with no visit gives Error instead of throwing.
        Assert.Equal(RegisterVisitStatus.Error,
            await adapter.CancelVisitAnalysisAsync(new CancelVisitAnalysisDto { VisitId = 99, IsCancelOrder = true }));
    }

    [Fact]
    public async Task Suspend_flags_only_the_given_analyses_and_fails_for_an_unknown_visit()
    {
        await using var app = await StartAsync();
        var adapter = app.Get<ILISCoreAdapter>();
        var visit = AddVisit(app, 10, 11);

        Assert.True(await adapter.SuspendVisitAsync(visit.VisitId, new List<int> { 11 }));
        // Only analysis 11, at index 1, is flagged; analysis 10 is left alone.
        Assert.Equal(new[] { false, true }, Rows(app, visit.VisitId).Select(x => x.IsSuspended));

        // No list is no mistake worth refusing: nothing more is suspended.
        Assert.True(await adapter.SuspendVisitAsync(visit.VisitId, null!));
        Assert.False(Rows(app, visit.VisitId)[0].IsSuspended);
        Assert.False(await adapter.SuspendVisitAsync(99, new List<int> { 11 }));
    }

    [Fact]
    public async Task Sample_ids_are_those_of_the_visit()
    {
        await using var app = await StartAsync();
        // Samples get ids 1, 2 and 3 in insertion order, so visit 1 owns the first and the third.
        app.Lis.Sample.AddNew(new Sample { VisitId = 1 });
        app.Lis.Sample.AddNew(new Sample { VisitId = 2 });
        app.Lis.Sample.AddNew(new Sample { VisitId = 1 });

        Assert.Equal(new[] { 1, 3 }, await app.Get<ILISCoreAdapter>().GetSampleIdAsync(1));
    }

    [Fact]
    public async Task Time_log_of_the_visit_with_its_details_and_null_for_none()
    {
        await using var app = await StartAsync();
        // AddNew returns the new log's id, which links the detail row to it.
        var logId = app.Lis.ResultTimeLog.AddNew(new ResultTimeLog { VisitId = 5, DelayTime = "00:30" });
        app.Lis.ResultTimeDetailsLog.AddNew(new ResultTimeDetailsLog { ResultTimeLogId = logId, Name = "Glucose", DelayedMinutes = 30 });
        var adapter = app.Get<ILISCoreAdapter>();

        var log = await adapter.GetResultVisitTimeLogAsync(5);

        Assert.Equal((logId, "00:30"), (log.Id, log.DelayTime));
        var detail = Assert.Single(log.ResultTimeDetailsLog);
        Assert.Equal(("Glucose", 30), (detail.Name, detail.DelayedMinutes));
        // Visit 6 has no log, which gives null rather than a failure.
        Assert.Null(await adapter.GetResultVisitTimeLogAsync(6));
    }

    [Fact]
    public async Task An_analysis_is_valid_only_with_a_live_price_in_the_plan()
    {
        await using var app = await StartAsync();
        app.Lis.AnalysisPricePlan.AddNew(new AnalysisPricePlan { PricePlanId = 1, AnalysisId = 10 });
        app.Lis.AnalysisPricePlan.AddNew(new AnalysisPricePlan { PricePlanId = 1, AnalysisId = 11, IsDeleted = 1 });
        app.Lis.AnalysisPricePlan.AddNew(new AnalysisPricePlan { PricePlanId = 2, AnalysisId = 12 });
        var adapter = app.Get<ILISCoreAdapter>();

        // Analysis 10 has a live price in plan 1, 11's price there is deleted, and 12 is priced
        // only in plan 2.
        Assert.True(await adapter.CheckServiceValidityAsync(10, 1));
        Assert.False(await adapter.CheckServiceValidityAsync(11, 1));
        Assert.False(await adapter.CheckServiceValidityAsync(12, 1));
    }

    [Fact]
    public async Task Collect_money_adds_to_the_paid_amount_and_an_unknown_visit_fails()
    {
        await using var app = await StartAsync();
        var visit = AddVisit(app);
        var adapter = app.Get<ILISCoreAdapter>();

        // The visit's paid amount was never set, so one collection of 40 leaves exactly 40.
        Assert.True((await adapter.CollectMoneyAsync(new VisitMoneyDTO { VisitId = visit.VisitId, Amount = 40 })).IsSuccess);
        Assert.Equal(40, visit.PaidAmount);

        var unknown = await adapter.CollectMoneyAsync(new VisitMoneyDTO { VisitId = 99, Amount = 40 });
        Assert.Equal("The visit's paid amount could not be updated.", unknown.Errors.Single().Message);
    }

    [Fact]
    public async Task Report_rows_per_test_of_the_chosen_analyses_with_stored_results()
    {
        await using var app = await StartAsync();
        // Analyses 1 "CBC" and 2 "Lipids" get tests WBC and RBC, and HDL; the test ids come from
        // Test.AddNew, so RBC is test 2.
        var visit = AddVisit(app, 1, 2);
        app.Lis.Analysis.AddNew(new Analysis { AnalysisName = "CBC" });
        app.Lis.Analysis.AddNew(new Analysis { AnalysisName = "Lipids" });
        foreach (var (analysisId, name) in new[] { (1, "WBC"), (1, "RBC"), (2, "HDL") })
            app.Lis.AnalysisTest.AddNew(new AnalysisTest { AnalysisId = analysisId, TestId = (int)app.Lis.Test.AddNew(new Test { Name = name }) });
        app.Lis.VisitTestResult.AddNew(new VisitTestResult { VisitId = visit.VisitId, TestId = 2, Result = "4.5" });
        var adapter = app.Get<ILISCoreAdapter>();

        // Only analysis "1" is asked for, so HDL is left out; WBC has no stored result and comes
        // back null.
        var report = await adapter.GetVisitAnalysisReportDataAsync(visit.VisitId.ToString(), new List<string> { "1" });

        Assert.True(report.IsSuccess);
        Assert.Equal(new[] { ("CBC", "WBC", (string?)null), ("CBC", "RBC", "4.5") },
            report.Value.VisitAnalysisReportData.Select(x => (x.AnalysisName, x.TestName, (string?)x.Result)));
        // Visit 99 has nothing to report, and that fails rather than giving an empty report.
        var unknown = await adapter.GetVisitAnalysisReportDataAsync("99", new List<string>());
        Assert.Equal("The report data could not be retrieved.", unknown.Errors.Single().Message);
    }
}
