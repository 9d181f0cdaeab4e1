/*
 * Exercises the visit translator, which turns external orders, cancellations, suspensions, print
 * requests and price queries into the core's visit DTOs, and core statuses back into results. Most
 * tests begin with StartSeededAsync: configuration defaults, price plan 1 linked to branch 1,
 * three analyses of which two are priced, two doctors, and mappings for one external branch and
 * one external service. AddVisitAsync then adds visit 1, mapped from an external order. Each
 * mapping created through a manager is followed by SaveAsync before anything reads it back. Error
 * messages are compared as exact strings.
 */
using CureMedLISv2.Common;
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Data.Entity;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using GARDENOR.LIS.AntiCorruption.Args.BranchMapping;
using GARDENOR.LIS.AntiCorruption.Args.CoveragePlanMapping;
using GARDENOR.LIS.AntiCorruption.Args.ExternalOrderMapping;
using GARDENOR.LIS.AntiCorruption.Args.ExternalServiceMapping;
using GARDENOR.LIS.AntiCorruption.Args.PatientMapping;
using GARDENOR.LIS.AntiCorruption.DTOs;
using GARDENOR.LIS.AntiCorruption.Managers;
using GARDENOR.LIS.AntiCorruption.Translators;
using Xunit;

namespace GARDENOR.LIS.AntiCorruption.Tests;

public class VisitTranslatorTests
{
    /// <summary>
    /// Random on every run; they only need to match between the seeded mappings and the DTOs the
    /// tests send.
    /// </summary>
    private static readonly Guid BranchId = Guid.NewGuid();
    private static readonly Guid ServiceId = Guid.NewGuid();
    private static readonly Guid OrderId = Guid.NewGuid();

    /// <summary>
    /// Default plan 1 "Cash" (insurance company 3) linked to branch 1, pricing CBC (1) at 10 and ESR (2)
    /// at 15 but not TSH (3); doctors 1 and 2 (the default); payment method 2; external branch and
    /// service mapped to branch 1 and CBC.
    /// </summary>
    private static async Task<TestApplication> StartSeededAsync()
    {
        var app = await TestApplication.StartMigratedAsync();
        var lis = app.Lis;
        // Defaults the translator falls back on: plan 1, payment method 2 and doctor 2, stored as
        // text.
        foreach (var (key, value) in new[] { ("DefaultPricePlanId", "1"), ("DefaultPaymentMethodId", "2"), ("DefaultDoctorId", "2") })
            lis.ConfigurationValue.AddNew(new ConfigurationValue { Key = key, Value = value });
        lis.PricePlan.AddNew(new PricePlan { Name = "Cash", InsuranceCompanyId = 3 });
        lis.HospitalBranch.AddNew(new HospitalBranch { Name = "North" });
        // Without this link, branch 1 would have no plan for the price checks to use.
        lis.PricePlanHospitalBranch.AddNew(new PricePlanHospitalBranch { HospitalBranchId = 1, PricePlanId = 1 });
        // Ids 1, 2 and 3 follow insertion order, so service codes "1", "2" and "3" can name these
        // analyses by id.
        foreach (var (name, code) in new[] { ("CBC", "C1"), ("ESR", "E2"), ("TSH", "T3") })
            lis.Analysis.AddNew(new Analysis { AnalysisName = name, HISCode = code });
        lis.AnalysisPricePlan.AddNew(new AnalysisPricePlan { PricePlanId = 1, AnalysisId = 1, PatientPrice = 10 });
        lis.AnalysisPricePlan.AddNew(new AnalysisPricePlan { PricePlanId = 1, AnalysisId = 2, PatientPrice = 15 });
        lis.Doctor.AddNew(new Doctor { DoctorName = "A" });
        lis.Doctor.AddNew(new Doctor { DoctorName = "B" });
        // Maps the external BranchId to lab branch 1; any other branch id fails to map.
        await app.Get<IBranchMappingManager>().CreateAsync(new CreateBranchMappingArgs { Id = Guid.NewGuid(), ExternalBranchId = BranchId, ExternalBranchCode = "B1", LisBranchId = 1 });
        await app.Get<IExternalServiceMappingManager>().CreateAsync(new CreateExternalServiceMappingArgs
            { Id = Guid.NewGuid(), ExternalServiceId = ServiceId, ExternalServiceCode = "S1", LisAnalysisId = 1, LisAnalysisHisCode = "C1" });
        await app.SaveAsync();
        return app;
    }

    /// <summary>
    /// Visit 1 (plan 1, payment method 2, 50 owed of which 20 paid) with CBC and ESR, mapped from
    /// external order <see cref="OrderId"/> "ORD-1".
    /// </summary>
    private static async Task AddVisitAsync(TestApplication app)
    {
        // This visit owes 50 - 20 = 30, the amount the money test expects.
        app.Lis.Visit.AddNew(new Visit { PricePlanId = 1, PaymentmethodId = 2, PatientTotal = 50, PaidAmount = 20 });
        app.Lis.VisitAnalysis.AddNew(new VisitAnalysis { VisitId = 1, AnalysisId = 1, AnalysisCount = 1 });
        app.Lis.VisitAnalysis.AddNew(new VisitAnalysis { VisitId = 1, AnalysisId = 2, AnalysisCount = 1 });
        await app.Get<IExternalOrderMappingManager>().CreateAsync(new CreateExternalOrderMappingArgs
            { Id = Guid.NewGuid(), ExternalOrderId = OrderId, ExternalOrderCode = "ORD-1", LisVisitId = 1, LisVisitHisCode = "V1" });
        await app.SaveAsync();
    }

    [Fact]
    public async Task External_order_becomes_a_visit_with_patient_doctor_analyses_branch_facility_plan_and_price()
    {
        await using var app = await StartSeededAsync();
        var mappedPatient = Guid.NewGuid();
        // The external patient is already mapped to lab patient 4, so no lookup by code is needed.
        await app.Get<IPatientMappingManager>().CreateAsync(new CreatePatientMappingArgs { Id = Guid.NewGuid(), ExternalPatientId = mappedPatient, LisPatientId = 4, LisPatientHisCode = "P4" });
        await app.SaveAsync();
        app.Lis.Patient.AddNew(new Patient { HISCode = "P1" });
        app.Lis.ReferringFacility.AddNew(new ReferringFacility { Name = "Clinic A" });
        var translator = app.Get<IVisitTranslator>();

        var paid = (await translator.TranslateAsync(new ExternalVisitDto
        {
            ExternalOrderCode = "O1", PatientId = mappedPatient, PatientName = "Ali Omar Saleh", ReferringDoctorCode = "RD1",
            ReferringFacilityCode = "Clinic A", BranchId = BranchId, IsPaid = true,
            Services = [new() { ServiceId = ServiceId, Count = 2, IsStat = true }, new() { ServiceCode = "2", Count = 1 }]
        })).Value;
        // "Omar" is the middle word of the three-part name; SelectedAnalyses lists every analysis
        // id and StatAnalyses only the stat one.
        Assert.Equal((4, "Omar", 1, "1,2", "1"), (paid.Patient.PatientId, paid.Patient.MiddleName, paid.Doctor.DoctorId, paid.SelectedAnalyses, paid.StatAnalyses));
        Assert.Equal(new[] { (1, (byte)2), (2, (byte)1) }, paid.SelectedAnalysesWithCount.Select(x => (x.AnalysisId, x.AnalysisCount)));
        // The facility is matched by its name "Clinic A"; insurance company 3 comes from plan 1,
        // payment method 2 from the defaults.
        Assert.Equal((1, 1, 2, 1, 3), (paid.HospitalBranchId!.Value, paid.ReferringFacilityId!.Value, paid.PaymentMethodId, paid.PricePlanId, paid.InsuranceCompanyId));
        // Price is 2 × 10 for CBC plus 1 × 15 for ESR = 35; as the order is paid, the paid amount
        // is 35 and nothing remains.
        Assert.Equal((35m, 35m, 0m), (paid.VisitPrice.PatientTotal, paid.VisitPrice.PaidAmount, paid.VisitPrice.RemainigAmount));

        var newPatient = Guid.NewGuid();
        var byCode = (await translator.TranslateAsync(new ExternalVisitDto
            { PatientId = newPatient, PatientCode = "P1", BranchId = BranchId, Services = [new() { ServiceCode = "2", Count = 1 }] })).Value;
        // With no referring doctor code the default doctor 2 is used, and an unpaid order carries
        // no visit price.
        Assert.Equal((1, 2), (byCode.Patient.PatientId, byCode.Doctor.DoctorId));
        Assert.Null(byCode.VisitPrice);
        await app.SaveAsync();
        // Finding the patient by code also stores a mapping from the new external id to "P1",
        // visible after saving.
        Assert.Equal("P1", (await app.Get<IPatientMappingManager>().GetByExternalPatientIdAsync(newPatient)).Value.LisPatientHisCode);
    }

    [Fact]
    public async Task Order_is_refused_for_an_unpriced_analysis_and_for_an_unmapped_branch()
    {
        await using var app = await StartSeededAsync();
        app.Lis.Patient.AddNew(new Patient { HISCode = "P1" });
        var translator = app.Get<IVisitTranslator>();
        var order = new ExternalVisitDto { PatientCode = "P1", BranchId = BranchId, Services = [new() { ServiceCode = "1", Count = 1 }, new() { ServiceCode = "3", Count = 1 }] };

        // Analysis 3 (TSH) has no price in plan Cash, so the whole order is refused and the
        // message names the analysis.
        Assert.Equal("Price plan Cash has no price for these analyses: TSH.", (await translator.TranslateAsync(order)).Errors[0].Message);
        // The same order with an unknown branch now fails earlier, at branch mapping.
        order.BranchId = Guid.NewGuid();
        Assert.Equal("The external branch could not be mapped to a lab branch.", (await translator.TranslateAsync(order)).Errors[0].Message);
    }

    [Fact]
    public async Task Visit_result_gives_the_visit_id_and_code_and_fails_with_the_status_name()
    {
        await using var app = await TestApplication.StartMigratedAsync();
        var translator = app.Get<IVisitTranslator>();

        // Success fills the result from the DTO's id and HIS code, and any failing status gives
        // its own name as the message.
        var result = translator.TranslateResult(RegisterVisitStatus.Success, new AddVisitDTO { VisitId = 5, VisitHISCode = "V5" }).Value;
        Assert.Equal((5L, "V5"), (result.LisVisitId, result.LisVisitHisCode));
        Assert.Equal("Error", translator.TranslateResult(RegisterVisitStatus.Error, new AddVisitDTO()).Errors[0].Message);
        // The DTO-free overload accepts Ok as success.
        Assert.True((await translator.TranslateResultAsync(RegisterVisitStatus.Ok)).IsSuccess);
        Assert.Equal("Error", (await translator.TranslateResultAsync(RegisterVisitStatus.Error)).Errors[0].Message);
    }

    [Fact]
    public async Task Cancel_request_for_some_services_or_the_whole_order_and_its_result()
    {
        await using var app = await StartSeededAsync();
        await AddVisitAsync(app);
        var translator = app.Get<IVisitTranslator>();

        var partial = (await translator.TranslateCancelAsync(new ExternalCancelVisitAnalysisDto
        {
            ExternalOrderId = OrderId, OrderCancelReason = "X",
            CanceledServices = [new() { ServiceId = ServiceId }], Services = [new() { ServiceCode = "2", Count = 3 }]
        })).Value;
        // Visit, plan and payment method come from visit 1; DeletedAnalyses pairs analysis "1"
        // with the order's reason "X".
        Assert.Equal((1L, 1, 2, """[{"f1":"1","f2":"X"}]""", false), (partial.VisitId, partial.PricePlanId, partial.PaymentMethodId, partial.DeletedAnalyses, partial.IsCancelOrder));
        Assert.Equal((2, (byte)3), partial.SelectedAnalysesWithCountList.Select(x => (x.AnalysisId, x.AnalysisCount)).Single());

        var whole = (await translator.TranslateCancelAsync(new ExternalCancelVisitAnalysisDto { ExternalOrderId = OrderId, IsCancelOrder = true, OrderCancelReason = "X" })).Value;
        // A whole-order cancel sends an empty JSON array and puts the reason in CancelReason.
        Assert.Equal(("[]", true, "X"), (whole.DeletedAnalyses, whole.IsCancelOrder, whole.CancelReason));
        // No remaining-analyses list is built for a whole-order cancel.
        Assert.Null(whole.SelectedAnalysesWithCountList);

        var foreign = await translator.TranslateCancelAsync(new ExternalCancelVisitAnalysisDto { ExternalOrderId = OrderId, CanceledServices = [new() { ServiceCode = "3" }] });
        // TSH is not on visit 1, so cancelling it is refused and the message names the code.
        Assert.Equal("These analyses are not part of the visit: 3.", foreign.Errors[0].Message);

        var done = translator.TranslateCancelResult(RegisterVisitStatus.Success, new ExternalCancelVisitAnalysisDto { ExternalOrderCode = "ORD-1", CanceledServices = [new() { ServiceCode = "1" }] });
        // A successful result echoes the order code and the cancelled service codes.
        Assert.Equal((true, "ORD-1", "1", (string?)null), (done.Success, done.OrderCode, done.ServicesCodes.Single(), done.ErrorMessage));
        var failed = translator.TranslateCancelResult(RegisterVisitStatus.Error, new ExternalCancelVisitAnalysisDto { ExternalOrderCode = "ORD-1" });
        // A failed result prefixes the status name and lists no service codes.
        Assert.Equal((false, "The visit could not be cancelled: Error", 0), (failed.Success, failed.ErrorMessage, failed.ServicesCodes.Count));
    }

    [Fact]
    public async Task Analyses_to_add_come_from_mappings_and_codes_and_a_code_with_an_id_gets_mapped()
    {
        await using var app = await StartSeededAsync();
        var newService = Guid.NewGuid();

        var analyses = (await app.Get<IVisitTranslator>().TranslateAddVisitAnalysesAsync(
            [new() { ServiceId = ServiceId, Count = 2 }, new() { ServiceId = newService, ServiceCode = "2", Count = 1 }, new() { ServiceCode = "abc", Count = 1 }])).Value;

        // The mapped id gives CBC with count 2, code "2" gives ESR; "abc" yields nothing and
        // raises no error.
        Assert.Equal(new[] { (1, (byte)2), (2, (byte)1) }, analyses.Select(x => (x.AnalysisId, x.AnalysisCount)));
        await app.SaveAsync();
        // An unmapped id that came with a usable code gets a new mapping to that analysis, visible
        // after saving.
        Assert.Equal("E2", (await app.Get<IExternalServiceMappingManager>().GetByExternalServiceIdAsync(newService)).Value.LisAnalysisHisCode);
    }

    [Fact]
    public async Task Suspend_request_gives_the_visit_and_analyses_and_refuses_missing_ids_codes_and_unknown_orders()
    {
        await using var app = await StartSeededAsync();
        await AddVisitAsync(app);
        var translator = app.Get<IVisitTranslator>();
        var unitOfWork = app.Get<IUnitOfWork>();
        Task<FluentResults.Result<(long LisVisitId, List<int> AnalysisIds)>> Suspend(Guid order, List<Guid>? ids, List<string>? codes)
            => translator.ValidateAndTranslateSuspendVisitAsync(new SuspendVisitDto { OrderId = order, ServiceIds = ids!, ServiceCodes = codes! }, unitOfWork);

        var (visitId, analysisIds) = (await Suspend(OrderId, [ServiceId, Guid.NewGuid(), Guid.NewGuid()], ["x", "2", "y"])).Value;
        Assert.Equal(1L, visitId);
        // Visit 1 with analyses 1 and 2: the mapped ServiceId gives CBC and code "2" gives ESR,
        // while the other ids and codes are left out.
        Assert.Equal([1, 2], analysisIds);

        // A null id list and an empty code list are each refused with their own message.
        Assert.Equal("No service ids were provided.", (await Suspend(OrderId, null, ["1"])).Errors[0].Message);
        Assert.Equal("No service codes were provided.", (await Suspend(OrderId, [ServiceId], [])).Errors[0].Message);
        var unknown = Guid.NewGuid();
        // The unknown order's own message is wrapped after the translation prefix.
        Assert.Equal($"Failed to translate external order: No order mapping was found for external order id {unknown}.",
            (await Suspend(unknown, [ServiceId], ["1"])).Errors[0].Message);
        // Two ids against one code is refused during validation; only the message prefix is
        // checked.
        Assert.StartsWith("The request could not be validated: ", (await Suspend(OrderId, [ServiceId, ServiceId], ["1"])).Errors[0].Message);
    }

    [Fact]
    public async Task Time_log_is_translated_with_its_details_and_a_missing_one_fails_localized()
    {
        await using var app = await TestApplication.StartMigratedAsync();
        var translator = app.Get<IVisitTranslator>();
        DateTime? date = new DateTime(2025, 1, 2);

        var log = translator.TranslateResultVisitTimeLog(new ResultTimeLogDTO
        {
            Id = 3, DelayTime = "1h", ExpectedReadinessDate = date,
            ResultTimeDetailsLog = [new() { DetailsId = 4, Name = "CBC", DelayStatus = "Late", DelayTime = "10m", DelayedMinutes = 10, RequiredMinutes = 60, ExpectedReadinessDate = date }]
        });
        // Header fields are carried over unchanged.
        Assert.Equal((true, 3L, "1h", date), (log.IsSuccess, log.Value.Id, log.Value.DelayTime, log.Value.ExpectedReadinessDate));
        var detail = log.Value.ResultTimeDetailsLog.Single();
        // Every detail field is carried over as well, including both minute counts and the
        // expected date.
        Assert.Equal((4L, "CBC", "Late", "10m", 10, 60, date), (detail.DetailsId, detail.Name, detail.DelayStatus, detail.DelayTime, detail.DelayedMinutes, detail.RequiredMinutes, detail.ExpectedReadinessDate));

        var none = translator.TranslateResultVisitTimeLog(null!);
        // A null log becomes a failure carrying this message.
        Assert.Equal((true, false, "The visit has no result time log."), (none.IsFailed, none.IsSuccess, none.Errors.Single().Message));
        Assert.Empty(none.Reasons);
        Assert.Null(none.Value);
    }

    [Fact]
    public async Task Price_plan_is_the_default_or_that_of_a_mapped_coverage_plan_with_fallback_to_the_default()
    {
        await using var app = await StartSeededAsync();
        // Plan "Gold" gets id 2; the dangling mapping below points to plan 9, which does not
        // exist.
        app.Lis.PricePlan.AddNew(new PricePlan { Name = "Gold" });
        var mapped = Guid.NewGuid();
        var dangling = Guid.NewGuid();
        await app.Get<ICoveragePlanMappingManager>().CreateAsync(new CreateCoveragePlanMappingArgs { Id = Guid.NewGuid(), ExternalCoveragePlanId = mapped, LisPricePlanId = 2 });
        await app.Get<ICoveragePlanMappingManager>().CreateAsync(new CreateCoveragePlanMappingArgs { Id = Guid.NewGuid(), ExternalCoveragePlanId = dangling, LisPricePlanId = 9 });
        await app.SaveAsync();
        var translator = app.Get<IVisitTranslator>();

        Assert.Equal(1, (await translator.GetPricePlanDefaultAsync()).Value);
        Assert.Equal(2, (await translator.GetPricePlanForCoveragePlanAsync(mapped)).Value);
        // A mapping to a missing plan and an unmapped coverage plan both fall back to the default
        // plan 1.
        Assert.Equal(1, (await translator.GetPricePlanForCoveragePlanAsync(dangling)).Value);
        Assert.Equal(1, (await translator.GetPricePlanForCoveragePlanAsync(Guid.NewGuid())).Value);

        // The setting is changed on the loaded entity, and the next lookups read the new value.
        var setting = app.Lis.ConfigurationValue.Single(x => x.Key == "DefaultPricePlanId");
        setting.Value = "7";
        // "7" parses but names no plan, so even the fallback fails.
        Assert.Equal("The configured default price plan 7 was not found.", (await translator.GetPricePlanForCoveragePlanAsync(Guid.Empty)).Errors[0].Message);
        setting.Value = "cash";
        // "cash" does not parse as an id, giving a different message from a plan that is missing.
        Assert.Equal("The configured default price plan id is missing or invalid.", (await translator.GetPricePlanDefaultAsync()).Errors[0].Message);
    }

    [Fact]
    public async Task Services_are_checked_against_the_effective_price_plan_of_the_branch()
    {
        await using var app = await StartSeededAsync();
        var translator = app.Get<IVisitTranslator>();

        var check = (await translator.CheckServicesAgainstEffectivePricePlanAsync(new CheckServicesValidityDto
            { BranchId = BranchId, Services = [new() { ServiceId = ServiceId }, new() { ServiceCode = "3" }, new() { ServiceCode = "abc" }] })).Value;

        // No coverage plan is involved, so the branch's default plan Cash is used; one unpriced
        // service makes the whole check invalid.
        Assert.Equal((1, "Cash", true, false, (Guid?)null), (check.EffectivePricePlanId, check.EffectivePricePlanName, check.UsedDefaultPricePlan, check.IsValid, check.EffectiveCoveragePlanId));
        // The mapped ServiceId (CBC) is priced, TSH is not, and "abc" matches no analysis.
        Assert.Equal(new[] { true, false, false }, check.Services.Select(x => x.IsPriced));
        Assert.Equal("The external branch could not be mapped to a lab branch.",
            (await translator.CheckServicesAgainstEffectivePricePlanAsync(new CheckServicesValidityDto { BranchId = Guid.NewGuid() })).Errors[0].Message);
    }

    [Fact]
    public async Task Service_code_is_found_as_an_analysis_id_or_fails_localized()
    {
        await using var app = await StartSeededAsync();
        var translator = app.Get<IVisitTranslator>();

        // The code is read as an analysis id.
        Assert.Equal(2, (await translator.CheckSeviceIsExitByServiceCode("2")).Value);
        Assert.Equal("No analysis was found with id 99.", (await translator.CheckSeviceIsExitByServiceCode("99")).Errors[0].Message);
        // A code that is not a number is reported as id 0.
        Assert.Equal("No analysis was found with id 0.", (await translator.CheckSeviceIsExitByServiceCode("abc")).Errors[0].Message);
    }

    [Fact]
    public async Task Money_to_collect_is_what_the_patient_still_owes()
    {
        await using var app = await StartSeededAsync();
        await AddVisitAsync(app);
        var translator = app.Get<IVisitTranslator>();

        var money = (await translator.CollectMoneyAsync(1)).Value;
        // 50 owed minus 20 paid gives 30, returned as both Money and Amount.
        Assert.Equal((1L, 30m, 30m), (money.VisitId, money.Money, money.Amount));
        Assert.Equal("The visit has no money to collect.", (await translator.CollectMoneyAsync(99)).Errors[0].Message);
    }

    [Fact]
    public async Task Print_request_by_order_code_then_report_rows_and_test_results_grouped_by_analysis()
    {
        await using var app = await StartSeededAsync();
        await AddVisitAsync(app);
        var translator = app.Get<IVisitTranslator>();

        // The order code leads to visit 1, returned as its id in text ("1") rather than its HIS
        // code "V1"; of the codes, only "2" is kept.
        var (visitCode, analysisIds) = (await translator.TranslatePrintReportAsync(new ExternalPrintReportDto { OrderCode = "ORD-1", ServiceCodes = ["2", "x"] })).Value;
        Assert.Equal(("1", "2"), (visitCode, analysisIds.Single()));
        // With no service codes, the analysis list comes back null rather than empty.
        Assert.Null((await translator.TranslatePrintReportAsync(new ExternalPrintReportDto { OrderCode = "ORD-1" })).Value.AnalysesCodes);
        Assert.Equal("No order was found with code NOPE.", (await translator.TranslatePrintReportAsync(new ExternalPrintReportDto { OrderCode = "NOPE" })).Errors[0].Message);

        var data = new PrintDataDTO
        {
            VisitAnalysisReportData =
            [
                new() { VisitId = 1, AnalysisId = 1, AnalysisName = "CBC", TestId = 1, TestName = "WBC", TestResultTypeId = 2, Result = "5", AdditionalData = "a,b" },
                new() { VisitId = 1, AnalysisId = 1, AnalysisName = "CBC", TestId = 2, TestName = "RBC", TestResultTypeId = 2, AdditionalData = "b,c" },
                new() { VisitId = 1, AnalysisId = 2, AnalysisName = "ESR", TestId = 3, TestResultTypeId = 1 }
            ]
        };
        var rows = translator.TranslatePrintReportResult(data).Value;
        // Missing test names and results become empty strings, one row per test.
        Assert.Equal(new[] { (1, 1, "WBC", "5"), (1, 2, "RBC", ""), (2, 3, "", "") }, rows.Select(r => (r.AnalysisId, r.TestId, r.TestName, r.Result)));
        var results = translator.TranslateVisitAnalysisTestResultData(data).Value;
        // Rows are grouped by analysis: CBC's "a,b" and "b,c" merge into the distinct values a, b
        // and c, and ESR, with no data, gives an empty list.
        Assert.Equal(new[] { (1, 2, "a,b,c"), (2, 1, "") }, results.Select(r => (r.AnalysisId, r.TestResultTypeId, string.Join(",", r.AdditionalData))));

        // A null list and an empty list both fail with the same message.
        Assert.Equal("No report data was found.", translator.TranslatePrintReportResult(new PrintDataDTO()).Errors[0].Message);
        Assert.Equal("No report data was found.", translator.TranslateVisitAnalysisTestResultData(new PrintDataDTO { VisitAnalysisReportData = [] }).Errors[0].Message);
    }
}
