/*
 * Tests the adapters that write doctors, insurance companies, patients, analyses and users into
 * the LIS. Each test starts a fresh application from the domain module and takes an adapter from
 * its scope. It then checks both the returned result and the rows in `app.Lis` directly, so every
 * assertion shows what the adapter wrote. Failures are checked by their single error message,
 * which ties these texts to the adapters' wording.
 */
using CureMedLISv2.Common;
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Data.Entity;
using GARDENOR.LIS.AntiCorruption.Adapters;
using GARDENOR.LIS.AntiCorruption.DTOs.InsuranceProviderMapping;
using Xunit;

namespace GARDENOR.LIS.AntiCorruption.Tests;

public class MasterDataAdapterTests
{
    /// <summary>
    /// Each test gets its own application and temporary folder, released by `await using` when the
    /// test ends.
    /// </summary>
    private static Task<TestApplication> StartAsync() => TestApplication.StartAsync<AntiCorruptionDomainModule>();

    [Fact]
    public async Task Doctor_create_writes_the_new_id_back_and_update_changes_it()
    {
        await using var app = await StartAsync();
        var adapter = app.Get<ILISDoctorAdapter>();
        // The store already holds one doctor, so the new doctor gets id 2. The test expects that
        // id to be written back into the DTO it passed in.
        app.Lis.Doctor.AddNew(new Doctor { DoctorName = "Existing" });
        var dto = new DoctorDTO { DoctorName = "Dr. Ana" };

        Assert.Equal(RegisterDoctorStatus.Inserted, (await adapter.CreateDoctorAsync(dto)).Value);
        Assert.Equal(2, dto.DoctorId);

        // The same DTO, now carrying the written-back id, is reused, so the update targets the
        // doctor just created.
        dto.DoctorName = "Dr. Ana Ruiz";
        Assert.True((await adapter.UpdateDoctorAsync(dto)).IsSuccess);
        Assert.Equal("Dr. Ana Ruiz", app.Lis.Doctor[1].DoctorName);
        // Id 99 matches no doctor, so the update fails with a fixed message instead of throwing.
        var unknown = await adapter.UpdateDoctorAsync(new DoctorDTO { DoctorId = 99, DoctorName = "X" });
        Assert.Equal("The doctor could not be updated.", unknown.Errors.Single().Message);
    }

    [Fact]
    public async Task Insurance_company_takes_the_default_region_which_must_be_valid()
    {
        await using var app = await StartAsync();
        var adapter = app.Get<ILISInsuranceProviderAdapter>();
        // The region comes from the `DefaultRegionId` configuration value. The object is kept so
        // the test can change it later and see creation refused.
        var region = new ConfigurationValue { Key = "DefaultRegionId", Value = "4" };
        app.Lis.ConfigurationValue.AddNew(region);

        var created = await adapter.CreateInsuranceCompanyAsync(new ExternalInsuranceProviderDto { Name = "Acme", IsActive = true });
        // The update gets its target id as a separate argument. Its DTO leaves `IsActive` at
        // false, and the assertion below expects false to replace the true given on create.
        var updated = await adapter.UpdateInsuranceCompanyAsync(new ExternalInsuranceProviderDto { Name = "Acme Health" }, created.Value);

        Assert.True(updated.IsSuccess);
        var company = Assert.Single(app.Lis.InsuranceCompany);
        // All four fields are compared in one tuple: the created id, the new name, region 4 taken
        // from configuration, and the active flag.
        Assert.Equal((created.Value, "Acme Health", 4, false), (company.InsuranceCompanyId, company.Name, company.RegionId, company.IsActive));

        // The value `"0"` counts as an invalid region, so creation fails and the table still holds
        // one company.
        region.Value = "0";
        var refused = await adapter.CreateInsuranceCompanyAsync(new ExternalInsuranceProviderDto { Name = "Other" });
        Assert.Equal("The configured default region id is missing or invalid.", refused.Errors.Single().Message);
        Assert.Single(app.Lis.InsuranceCompany);
    }

    [Fact]
    public async Task Patient_create_and_update_and_an_unknown_patient_fails()
    {
        await using var app = await StartAsync();
        var adapter = app.Get<ILISPatientAdapter>();

        // Create returns the new patient's id, which the update then uses to find the same row.
        var id = (await adapter.CreatePatientAsync(new PatientDTO { PatientName = "Ana Ruiz" })).Value;
        var updated = await adapter.UpdatePatientAsync(new PatientDTO { PatientId = id, PatientName = "Ana Ruiz Gil" });

        Assert.Equal(id, updated.Value);
        var patient = Assert.Single(app.Lis.Patient);
        Assert.Equal((id, "Ana Ruiz Gil"), (patient.PatientId, patient.PatientName));
        var unknown = await adapter.UpdatePatientAsync(new PatientDTO { PatientId = 99 });
        // The failure message has the adapter's own text followed by the inner reason that names
        // the missing id.
        Assert.Equal("The patient could not be updated: Patient 99 was not found.", unknown.Errors.Single().Message);
    }

    [Fact]
    public async Task Patient_ids_leave_out_deleted_ones_and_HIS_code_of_a_patient()
    {
        await using var app = await StartAsync();
        // These three rows get ids 1, 2 and 3. Row 2 is marked deleted and row 3 has no HIS code.
        app.Lis.Patient.AddNew(new Patient { HISCode = "H1" });
        app.Lis.Patient.AddNew(new Patient { HISCode = "H2", IsDeleted = 1 });
        app.Lis.Patient.AddNew(new Patient());
        var adapter = app.Get<ILISPatientAdapter>();

        // Id 2 is left out because it is marked deleted, which gives `[1, 3]`.
        Assert.Equal(new[] { 1, 3 }, (await adapter.GetAllPatientIdsAsync()).Value);
        Assert.Equal("H1", (await adapter.GetPatientHISCodeAsync(1)).Value);
        // A patient without a HIS code yields an empty string, not a failure.
        Assert.Equal("", (await adapter.GetPatientHISCodeAsync(3)).Value);
        Assert.Equal("No patient was found with id 99.", (await adapter.GetPatientHISCodeAsync(99)).Errors.Single().Message);
    }

    [Fact]
    public async Task Add_analysis_and_a_pathology_analysis_with_its_sample_type_test_and_link()
    {
        await using var app = await StartAsync();
        var adapter = app.Get<ILISServiceAdabter>();

        // The first analysis gets id 1. A second analysis with the same HIS code is refused even
        // though its name differs.
        Assert.Equal(1, (await adapter.AddAnalysisAsync(new AnalysisDTO { AnalysisName = "Glucose", HISCode = "GLU" })).Value);
        var rejected = await adapter.AddAnalysisAsync(new AnalysisDTO { AnalysisName = "Sugar", HISCode = "GLU" });
        Assert.Equal("HIS code GLU is already in use.", rejected.Errors.Single().Message);

        // Without a sample container the pathology set-up cannot be made.
        Assert.Equal("Sample container not found.",
            (await adapter.AddAnalysisAsync(new AnalysisDTO { AnalysisName = "Smear", AnalysisType = AnalysisTypeEnum.Pathology })).Errors.Single().Message);

        // The first container is marked deleted. The pathology set-up must therefore pick
        // container 2, as asserted below.
        app.Lis.SampleContainer.AddNew(new SampleContainer { IsDeleted = 1 });
        app.Lis.SampleContainer.AddNew(new SampleContainer());
        // One report unit, test category, group and report type are added before the next
        // pathology attempt, which then succeeds.
        app.Lis.ReportUnit.AddNew(new ReportUnit());
        app.Lis.TestCategory.AddNew(new TestCategory());
        app.Lis.Group.AddNew(new Group());
        app.Lis.ReportType.AddNew(new ReportType());

        var biopsy = await adapter.AddAnalysisAsync(new AnalysisDTO { AnalysisName = "Biopsy", AnalysisType = AnalysisTypeEnum.Pathology });

        // The sample type is named after the analysis with a fixed suffix, which is how the test
        // finds it among any others.
        var sampleType = Assert.Single(app.Lis.SampleType, x => x.SampleTypeName == "Biopsy_PathoFlowSampleType");
        Assert.Equal(2, sampleType.SampleContainerId);
        var test = Assert.Single(app.Lis.Test);
        Assert.Equal(("Biopsy", "Biopsy", sampleType.SampleTypeId), (test.Name, test.Description, test.SampleTypeId));
        var link = Assert.Single(app.Lis.AnalysisTest);
        // The new analysis is linked to the new test with automatic sampling on.
        Assert.Equal((biopsy.Value, test.TestId, true), (link.AnalysisId, link.TestId, link.AutoSampling));
    }

    [Fact]
    public async Task Update_and_delete_analyses_and_an_unknown_id_fails_with_the_view_model()
    {
        await using var app = await StartAsync();
        var analysis = new Analysis { AnalysisName = "Glucose" };
        app.Lis.Analysis.AddNew(analysis);
        var adapter = app.Get<ILISServiceAdabter>();

        Assert.True((await adapter.UpdateAnalysisAsync(new AnalysisDTO { AnalysisId = 1, AnalysisName = "Glucose (fasting)" })).Value);
        Assert.Equal("Glucose (fasting)", analysis.AnalysisName);
        Assert.Equal("Analysis 9 was not found.", (await adapter.UpdateAnalysisAsync(new AnalysisDTO { AnalysisId = 9 })).Errors.Single().Message);

        // Deleting sets `IsDeleted` to 1 on the row instead of removing it.
        Assert.True((await adapter.DeletedAnalysisAsync(new List<int> { 1 })).Value.Status);
        Assert.Equal(1, analysis.IsDeleted);

        var unknown = await adapter.DeletedAnalysisAsync(new List<int> { 9 });
        Assert.Equal("Analysis 9 was not found.", unknown.Errors.Single().Message);
        // A failed delete still carries a value, and its `Status` is false.
        Assert.False(unknown.ValueOrDefault.Status);
    }

    [Fact]
    public async Task User_create_refuses_a_taken_name_update_and_ids()
    {
        await using var app = await StartAsync();
        // The deleted user takes id 1, so "ana" gets id 2. It is the only id listed at the end,
        // because deleted users are left out.
        app.Lis.User.AddNew(new User { UserName = "gone", IsDeleted = 1 });
        var adapter = app.Get<ILISUserAdapter>();

        var id = (await adapter.CreateUserAsync(new UserDTO { UserName = "ana", FullName = "Ana" })).Value;
        var taken = await adapter.CreateUserAsync(new UserDTO { UserName = "ana" });
        // A second user with a name already taken fails with a general save message.
        Assert.Equal("The user could not be saved in the lab database.", taken.Errors.Single().Message);

        Assert.True((await adapter.UpdateUserAsync(new UserDTO { UserId = id, UserName = "ana", FullName = "Ana Ruiz" })).Value);
        Assert.Equal("Ana Ruiz", app.Lis.User[1].FullName);
        Assert.True((await adapter.UpdateUserAsync(new UserDTO { UserId = 99 })).IsFailed);
        Assert.Equal(new[] { id }, (await adapter.GetAllUserIdsAsync()).Value);
    }

    [Fact]
    public async Task User_status_and_branch_access_from_the_given_branches()
    {
        await using var app = await StartAsync();
        // The user starts with branch 9. The successful update below replaces that list instead of
        // adding to it.
        var user = new User { UserName = "ana", IsActive = true, DepartmentHospitalBranchIds = { 9 } };
        var userId = (int)app.Lis.User.AddNew(user);
        // The department branches get ids 1 to 3. Rows 1 and 3 belong to hospital branch 1, and
        // row 2 belongs to hospital branch 2.
        app.Lis.DepartmentHospitalBranch.AddNew(new DepartmentHospitalBranch { HospitalBranchId = 1 });
        app.Lis.DepartmentHospitalBranch.AddNew(new DepartmentHospitalBranch { HospitalBranchId = 2 });
        app.Lis.DepartmentHospitalBranch.AddNew(new DepartmentHospitalBranch { HospitalBranchId = 1 });
        var adapter = app.Get<ILISUserAdapter>();

        Assert.True((await adapter.UpdateStatusAsync(userId, false)).Value);
        Assert.False(user.IsActive);
        // Id 99 matches no user, so the status change fails.
        Assert.True((await adapter.UpdateStatusAsync(99, true)).IsFailed);

        // A branch that does not resolve is dropped.
        Assert.True((await adapter.UpdateBranchAsync(userId, new List<int> { 1, 99 })).Value);
        // Hospital branch 1 resolves to department branches 1 and 3, and 99 resolves to none. The
        // user's list therefore becomes `[1, 3]`.
        Assert.Equal(new[] { 1, 3 }, user.DepartmentHospitalBranchIds);

        // When no given branch resolves, the call fails and the list from the previous update is
        // left as it was.
        var none = await adapter.UpdateBranchAsync(userId, new List<int> { 99 });
        Assert.Equal("None of the given branches were found.", none.Errors.Single().Message);
        Assert.Equal(new[] { 1, 3 }, user.DepartmentHospitalBranchIds);
    }
}
