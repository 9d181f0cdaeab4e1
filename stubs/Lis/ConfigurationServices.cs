// Stand-in for the lab information system's configuration services (branches, price plans, analysis
// prices, insurance companies, users, settings): each reads and changes the in-memory LIS store.
// Not served by any registry; see README.md ("Stand-ins").
using CureMedLISv2.Common.CommonViewModels;
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Data.Entity;
using CureMedLISv2.Data.EntityService;
using GARDENOR.Common.ServiceContracts.Configuration;
using Newtonsoft.Json;
using Volo.Abp.DependencyInjection;

namespace CureMedLISv2.Core.WebCore.Configuration;

public class ConfigurationCoreService : IConfigurationCoreService, ITransientDependency
{
    private readonly LisStore _store;

    public ConfigurationCoreService(LisStore store)
    {
        _store = store;
    }

    public Task<string> GetConfigurationValueAsync(string key)
        => Task.FromResult(_store.ConfigurationValue.FirstOrDefault(x => x.Key == key)?.Value);
}

public class PricePlanCoreService : ITransientDependency
{
    private readonly LisStore _store;

    public PricePlanCoreService(LisStore store)
    {
        _store = store;
    }

    public bool AddPricePlan(PricePlanDTO dto)
    {
        if (string.IsNullOrWhiteSpace(dto.Name))
            return false;

        _store.PricePlan.AddNew(new PricePlan { Name = dto.Name, InsuranceCompanyId = dto.InsuranceCompanyId, CurrencyId = dto.CurrencyId });
        return true;
    }

    public bool EditPricePlan(PricePlanDTO dto)
    {
        var pricePlan = _store.PricePlan.FirstOrDefault(x => x.PricePlanId == dto.PricePlanId);
        if (pricePlan == null)
            return false;

        pricePlan.Name = dto.Name;
        pricePlan.InsuranceCompanyId = dto.InsuranceCompanyId;
        pricePlan.CurrencyId = dto.CurrencyId;
        return true;
    }

    public PricePlanDTO GetByPricePlanId(int pricePlanId)
    {
        var pricePlan = _store.PricePlan.FirstOrDefault(x => x.PricePlanId == pricePlanId);
        return pricePlan == null
            ? null
            : new PricePlanDTO
            {
                PricePlanId = pricePlan.PricePlanId,
                Name = pricePlan.Name,
                InsuranceCompanyId = pricePlan.InsuranceCompanyId,
                CurrencyId = pricePlan.CurrencyId
            };
    }
}

public class AnalysisPricePlanCoreService : ITransientDependency
{
    private readonly LisStore _store;

    public AnalysisPricePlanCoreService(LisStore store)
    {
        _store = store;
    }

    public bool AddAnalysisPricePlan(AnalysisPricePlanDTO dto)
    {
        _store.AnalysisPricePlan.AddNew(new AnalysisPricePlan
        {
            PricePlanId = dto.PricePlanId,
            AnalysisId = dto.AnalysisId,
            PatientPrice = dto.PatientPrice,
            InsuranceCompanyPrice = dto.InsuranceCompanyPrice,
            DefaultPatientPrice = dto.DefaultPatientPrice,
            DefaultInsuranceCompanyPrice = dto.DefaultInsuranceCompanyPrice
        });
        return true;
    }

    public bool EditAnalysisPricePlan(AnalysisPricePlanDTO dto)
    {
        var row = _store.AnalysisPricePlan.FirstOrDefault(x => x.AnalysisPricePlanId == dto.AnalysisPricePlanId);
        if (row == null)
            return false;

        row.PatientPrice = dto.PatientPrice;
        row.InsuranceCompanyPrice = dto.InsuranceCompanyPrice;
        row.DefaultPatientPrice = dto.DefaultPatientPrice;
        row.DefaultInsuranceCompanyPrice = dto.DefaultInsuranceCompanyPrice;
        return true;
    }

    public DeleteStatusViewModel DeleteAnalysisPricePlanList(List<int> analysisPricePlanIds)
    {
        var status = new DeleteStatusViewModel();
        foreach (var id in analysisPricePlanIds)
        {
            var row = _store.AnalysisPricePlan.FirstOrDefault(x => x.AnalysisPricePlanId == id);
            if (row == null)
            {
                status.Status = false;
                status.MessagesList.Add($"Analysis price {id} was not found.");
                continue;
            }

            row.IsDeleted = 1;
        }

        return status;
    }
}

public class InsuranceCompanyCoreService : ITransientDependency
{
    private readonly LisStore _store;

    public InsuranceCompanyCoreService(LisStore store)
    {
        _store = store;
    }

    public Task<bool> AddInsuranceCompanyAsync(InsuranceCompanyDTO dto)
    {
        if (string.IsNullOrWhiteSpace(dto.Name))
            return Task.FromResult(false);

        _store.InsuranceCompany.AddNew(new InsuranceCompany { Name = dto.Name, RegionId = dto.RegionId, IsActive = dto.IsActive });
        return Task.FromResult(true);
    }

    public Task<bool> EditInsuranceCompanyAsync(InsuranceCompanyDTO dto)
    {
        var company = _store.InsuranceCompany.FirstOrDefault(x => x.InsuranceCompanyId == dto.InsuranceCompanyId);
        if (company == null)
            return Task.FromResult(false);

        company.Name = dto.Name;
        company.RegionId = dto.RegionId;
        company.IsActive = dto.IsActive;
        return Task.FromResult(true);
    }
}

public class UserCoreService : ITransientDependency
{
    private readonly LisStore _store;

    public UserCoreService(LisStore store)
    {
        _store = store;
    }

    /// <summary>
    /// Returns the new user's id, or 0 when the user name is taken.
    /// </summary>
    public Task<int> AddUserAsync(UserDTO dto)
    {
        if (_store.User.Any(x => x.IsDeleted != 1 && x.UserName == dto.UserName))
            return Task.FromResult(0);

        var user = new User { UserName = dto.UserName, FullName = dto.FullName, IsActive = dto.IsActive };
        return Task.FromResult((int)_store.User.AddNew(user));
    }

    public Task<bool> EditUser(UserDTO dto)
    {
        var user = FindUser(dto.UserId);
        if (user == null)
            return Task.FromResult(false);

        user.UserName = dto.UserName;
        user.FullName = dto.FullName;
        user.IsActive = dto.IsActive;
        return Task.FromResult(true);
    }

    public Task<bool> ToggleUser(int userId, bool isActive)
    {
        var user = FindUser(userId);
        if (user == null)
            return Task.FromResult(false);

        user.IsActive = isActive;
        return Task.FromResult(true);
    }

    public bool UpdateBranches(UserBranchesDTO dto)
    {
        var user = FindUser(dto.UserID);
        if (user == null)
            return false;

        user.DepartmentHospitalBranchIds = JsonConvert.DeserializeObject<List<DepartmentHospitalBranch>>(dto.DepartmentHospitalBranchIds)
            .Select(x => x.DepartmentHospitalBranchId)
            .ToList();
        return true;
    }

    private User FindUser(int userId) => _store.User.FirstOrDefault(x => x.UserId == userId && x.IsDeleted != 1);
}

public class DepartmentHospitalBranchCoreService : ITransientDependency
{
    private readonly LisStore _store;

    public DepartmentHospitalBranchCoreService(LisStore store)
    {
        _store = store;
    }

    public List<DepartmentHospitalBranch> GetDepartmentHospitalBranches(List<int> hospitalBranchIds)
        => _store.DepartmentHospitalBranch.Where(x => hospitalBranchIds.Contains(x.HospitalBranchId)).ToList();
}

public class AnalysisTestCoreService : ITransientDependency
{
    private readonly LisStore _store;

    public AnalysisTestCoreService(LisStore store)
    {
        _store = store;
    }

    public bool AddTest(AnalysisTestDTO dto)
    {
        _store.AnalysisTest.AddNew(new AnalysisTest { AnalysisId = dto.AnalysisId, TestId = dto.TestId, AutoSampling = dto.AutoSampling });
        return true;
    }
}
