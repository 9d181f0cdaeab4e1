/*
 * Tests that setting up the system user context switches the session's user id to the LIS user
 * named "system" when one exists. When none exists, the existing id is kept. The two calls go
 * through two different adapters, and both update the same scoped session object.
 */
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Data.Entity;
using GARDENOR.LIS.AntiCorruption.Adapters;
using Xunit;

namespace GARDENOR.LIS.AntiCorruption.Tests;

public class SystemUserContextTests
{
    [Fact]
    public async Task Session_becomes_system_user_3_when_the_LIS_holds_it_and_stays_otherwise()
    {
        await using var app = await TestApplication.StartAsync<AntiCorruptionDomainModule>();
        var session = app.Get<SessionUserDTO>();
        session.UserId = 7;

        await app.Get<ILISCoreAdapter>().SetupSystemUserContextAsync();
        Assert.Equal(7, session.UserId);

        app.Lis.User.AddNew(new User { UserName = "a" });
        app.Lis.User.AddNew(new User { UserName = "b" });
        // "system" is the third user added, so the session takes id 3.
        app.Lis.User.AddNew(new User { UserName = "system" });
        await app.Get<ILISPatientAdapter>().SetupSystemUserContextAsync();
        Assert.Equal(3, session.UserId);
    }
}
