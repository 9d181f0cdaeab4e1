/*
 * Tests the translators that turn external DTOs into LIS DTOs. Each test starts an application
 * whose mapping tables are migrated. Some tests first write mapping rows through a manager and
 * save them. The translator then uses these mappings to decide whether a record already exists,
 * and it fills in defaults from LIS configuration, the session user and child mappings. Failures
 * are checked by their first error message.
 */
using CureMedLISv2.Common;
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Data.Entity;
using GARDENOR.LIS.AntiCorruption.Args.ExternalServiceMapping;
using GARDENOR.LIS.AntiCorruption.Args.PatientMapping;
using GARDENOR.LIS.AntiCorruption.Args.UserMapping;
using GARDENOR.LIS.AntiCorruption.DTOs;
using GARDENOR.LIS.AntiCorruption.DTOs.AclDoctor;
using GARDENOR.LIS.AntiCorruption.DTOs.ExternalServiceMapping;
using GARDENOR.LIS.AntiCorruption.Entities;
using GARDENOR.LIS.AntiCorruption.Managers;
using GARDENOR.LIS.AntiCorruption.Translators;
using Xunit;

namespace GARDENOR.LIS.AntiCorruption.Tests;

public class TranslatorTests
{
    [Fact]
    public async Task Branch_is_translated_for_create_and_edit_and_null_input_fails_localized()
    {
        await using var app = await TestApplication.StartMigratedAsync();
        var translator = app.Get<IBranchTranslator>();
        var external = new ExternalBranchDto { ExternalBranchId = Guid.NewGuid(), Name = "North", WorkingDaysText = "Sun-Thu" };

        var created = (await translator.TranslateForCreateBranchAsync(external)).Value;
        // Create sets the hospital id to 1 and fills in a creation date. Edit leaves that date at
        // its default, as the test asserts.
        Assert.Equal(("North", 1, "Sun-Thu"), (created.Name, created.HospitalId, created.WorkingDaysText));
        Assert.NotEqual(default, created.CreationDate);
        var edited = (await translator.TranslateForEditBranchAsync(external)).Value;
        Assert.Equal(("North", 1, "Sun-Thu"), (edited.Name, edited.HospitalId, edited.WorkingDaysText));
        Assert.Equal(default, edited.CreationDate);

        // Null input fails with a message instead of throwing, for both create and edit.
        Assert.Equal("The external branch data is missing.", (await translator.TranslateForCreateBranchAsync(null!)).Errors[0].Message);
        Assert.Equal("The external branch data is missing.", (await translator.TranslateForEditBranchAsync(null!)).Errors[0].Message);
        Assert.True(translator.TranslateResult(true).IsSuccess);
        Assert.Equal("The branch operation failed.", translator.TranslateResult(false).Errors[0].Message);
    }

    [Fact]
    public async Task Doctor_is_translated_and_a_status_other_than_success_fails_with_its_name()
    {
        await using var app = await TestApplication.StartMigratedAsync();
        var translator = app.Get<IDoctorTranslator>();

        var created = (await translator.TranslateForCreateDoctorAsync(new CreateExternalDoctorDto
            { DoctorName = "Dr A", Specialty = "Lab", PhoneNumber = "0791", password = "pw", Note = "n" })).Value;
        // Commission type and commission value default to zero on create.
        Assert.Equal(("Dr A", "Lab", "0791", "pw", "n", 0, 0m),
            (created.DoctorName, created.Specialist, created.Mobile, created.Password, created.Notes, created.CommesionTypeId, created.CommesionValue));
        var edited = (await translator.TranslateForEditDoctorAsync(new UpdateExternalDoctorDto { DoctorName = "Dr B", Specialty = "Hem" })).Value;
        Assert.Equal(("Dr B", "Hem", default(DateTime)), (edited.DoctorName, edited.Specialist, edited.CreationDate));
        Assert.Equal("The external doctor data is missing.", (await translator.TranslateForEditDoctorAsync(null!)).Errors[0].Message);

        Assert.True(translator.TranslateResult(RegisterDoctorStatus.Inserted, created).IsSuccess);
        // Any status other than `Inserted` fails, and the message is the status's name. An
        // undefined value such as 3 prints as `"3"`.
        Assert.Equal("3", translator.TranslateResult((RegisterDoctorStatus)3, created).Errors[0].Message);
    }

    /// <summary>
    /// Configured title 2 is the fallback. Title 1 is marked deleted, and title 2 is active.
    /// </summary>
    private static async Task<TestApplication> StartWithPatientSettingsAsync(string regionId)
    {
        var app = await TestApplication.StartMigratedAsync();
        app.Lis.ConfigurationValue.AddNew(new ConfigurationValue { Key = "DefaultRegionId", Value = regionId });
        app.Lis.ConfigurationValue.AddNew(new ConfigurationValue { Key = "DefaultTitleId", Value = "2" });
        app.Lis.Title.AddNew(new Title { IsDeleted = 1 });
        app.Lis.Title.AddNew(new Title());
        return app;
    }

    [Fact]
    public async Task Patient_mapped_short_circuits_new_gets_contacts_region_and_title_fallback_update_uses_mapping()
    {
        await using var app = await StartWithPatientSettingsAsync("5");
        var translator = app.Get<IPatientTranslator>();
        var mapped = Guid.NewGuid();
        // External id `mapped` is mapped to LIS patient 8, with HIS code P8.
        await app.Get<IPatientMappingManager>().CreateAsync(new CreatePatientMappingArgs
            { Id = Guid.NewGuid(), ExternalPatientId = mapped, ExternalPatientCode = "E1", LisPatientId = 8, LisPatientHisCode = "P8" });
        await app.SaveAsync();

        // A mapped patient returns the mapped ids with `Success` true and no patient DTO, so
        // nothing new is created.
        var existing = (await translator.TranslatePatientAsync(new ExternalPatientDto { ExternalPatientId = mapped })).Value;
        Assert.Equal((true, 8, "P8"), (existing.result.Success, existing.result.LisPatientId, existing.result.LisPatientHISCode));
        Assert.Null(existing.patientDto);

        var external = new ExternalPatientDto
        {
            ExternalPatientId = Guid.NewGuid(), ExternalPatientCode = "E2", GivenName = "Ali", LastName = "Saleh",
            TitleId = 1, PhoneNumber = "0791", Email = "ali@mail.com", Gender = 2
        };
        var created = (await translator.TranslatePatientAsync(external)).Value;
        // `Success` false together with a filled DTO means the patient still has to be created.
        Assert.False(created.result.Success);
        var patient = created.patientDto!;
        // The name is given name plus last name, and the middle name is empty. The region is 5
        // from configuration. Title 1 is deleted, so the configured title 2 is used instead.
        Assert.Equal(("Ali Saleh", "", 5, (byte?)2), (patient.PatientName, patient.MiddleName, patient.RegionId, patient.TitleId));
        // The password is 32 uppercase hex characters, and each call makes a new one.
        Assert.Matches("^[0-9A-F]{32}$", patient.Password);
        Assert.NotEqual(patient.Password, (await translator.TranslatePatientAsync(external)).Value.patientDto!.Password);
        // Contact info is a JSON array with the phone as type 1 and the email as type 2.
        Assert.Equal("""[{"type":1,"value":"0791"},{"type":2,"value":"ali@mail.com"}]""", patient.ContactInfo);

        // An update needs an existing mapping, so the unmapped id fails.
        Assert.True((await translator.TranslateUpdatePatientAsync(external)).IsFailed);
        external.ExternalPatientId = mapped;
        external.MiddleName = "M";
        var updated = (await translator.TranslateUpdatePatientAsync(external)).Value;
        // The mapped LIS id and HIS code are used. The middle name sits between the other two
        // names. No password is set on update.
        Assert.Equal((8, "P8", "Ali M Saleh", 5, (string?)null), (updated.PatientId, updated.HISCode, updated.PatientName, updated.RegionId, updated.Password));
    }

    [Fact]
    public async Task Patient_fails_on_an_invalid_configured_region()
    {
        // `"north"` is not a valid region id, so translation fails with the same message as a
        // missing region.
        await using var app = await StartWithPatientSettingsAsync("north");

        var result = await app.Get<IPatientTranslator>().TranslatePatientAsync(new ExternalPatientDto { ExternalPatientId = Guid.NewGuid(), GivenName = "A" });

        Assert.Equal("The configured default region id is missing or invalid.", result.Errors[0].Message);
    }

    [Fact]
    public async Task Service_is_translated_with_child_ids_and_the_session_user_on_create()
    {
        await using var app = await TestApplication.StartMigratedAsync();
        // On create, the session user id becomes the analysis's creation user.
        app.Get<SessionUserDTO>().UserId = 7;
        var mappings = app.Get<IExternalServiceMappingManager>();
        var children = new List<ExternalServiceMappingEntity>();
        // The two child mappings point to LIS analyses 4 and 9. Their LIS ids are joined, in
        // order, into `"4,9"`.
        foreach (var lisId in new[] { 4, 9 })
            children.Add((await mappings.CreateAsync(new CreateExternalServiceMappingArgs { Id = Guid.NewGuid(), ExternalServiceId = Guid.NewGuid(), LisAnalysisId = lisId })).Value);
        var translator = app.Get<IServiceTranslator>();

        var added = (await translator.TranslateAddAnalysesAsync(new AddExternalServiceDto
            { ServiceName = "Lipids", ServiceHisCode = "L1", AnalysisType = 1, IsProfile = true, ChildAnalysisNames = "A,B" }, children)).Value;
        // Analysis type 1 becomes `Pathology`, and the child names are passed through as given.
        Assert.Equal(("Lipids", "L1", AnalysisTypeEnum.Pathology, 7, true, "4,9", "A,B"),
            (added.AnalysisName, added.HISCode, added.AnalysisType, added.CreationUserId, added.IsProfile, added.ChildAnalysisIds, added.ChildAnalysisNames));

        var updated = (await translator.TranslateUpdateAnalysesAsync(new UpdateExternalServiceDto { ServiceName = "Lipids 2", AnalysisType = 1 }, new())).Value;
        // With no children, the update leaves the creation user at 0 and the child ids null.
        Assert.Equal(("Lipids 2", 0, (string?)null), (updated.AnalysisName, updated.CreationUserId, updated.ChildAnalysisIds));
    }

    [Fact]
    public async Task User_create_mapped_and_new_and_update_needs_a_mapping()
    {
        await using var app = await TestApplication.StartMigratedAsync();
        var mapped = Guid.NewGuid();
        // External user `mapped` is mapped to LIS user 6.
        await app.Get<IUserMappingManager>().CreateAsync(new CreateUserMappingArgs { Id = Guid.NewGuid(), ExternalUserId = mapped, ExternalUserCode = "U1", LisUserId = 6 });
        await app.SaveAsync();
        var translator = app.Get<IUserTranslator>();

        var existing = (await translator.TranslateUserAsync(new ExternalCreateUserDto { ExternalUserId = mapped, ExternalUserCode = "U1" })).Value;
        // A mapped user returns its LIS id and no user DTO.
        Assert.Equal((mapped, 6), (existing.ResultDto.ExternalUserId, existing.ResultDto.LisUserId));
        Assert.Null(existing.UserDto);

        var other = Guid.NewGuid();
        var created = (await translator.TranslateUserAsync(new ExternalCreateUserDto
            { ExternalUserId = other, ExternalUserCode = "U2", Username = "sara", FullName = "Sara K", Password = "pw", IsActive = true })).Value;
        // An unmapped user gets LIS id 0 and a filled user DTO from the external fields.
        Assert.Equal(("U2", 0), (created.ResultDto.ExternalUserCode, created.ResultDto.LisUserId));
        Assert.Equal(("sara", "Sara K", "pw", true), (created.UserDto!.UserName, created.UserDto.FullName, created.UserDto.UserPassword, created.UserDto.IsActive));

        var updated = (await translator.TranslateUpdateUserAsync(new ExternalUpdateUserDto { ExternalUserId = mapped, Username = "omar" })).Value;
        // The update takes the mapped LIS id 6, and it sets no password.
        Assert.Equal((6, "omar", (string?)null), (updated.UserId, updated.UserName, updated.UserPassword));
        // An update for an unmapped id fails with a message that names that id.
        Assert.Equal($"No user mapping was found for external user id {other}.",
            (await translator.TranslateUpdateUserAsync(new ExternalUpdateUserDto { ExternalUserId = other })).Errors[0].Message);
    }
}
