// Stand-in for the lab information system (LIS) database and its repositories: one in-memory store
// of tables, and a unit of work that gives a repository per table. Not served by any registry; see
// README.md ("Stand-ins").
using System.Linq.Expressions;
using CureMedLISv2.Data.Entity;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;

namespace CureMedLISv2.Data.EntityService
{
    public class EntityServiceModule : AbpModule
    {
    }

    /// <summary>
    /// A table: its rows, the first property of each being its id.
    /// </summary>
    public class LisTable<T> : List<T>
    {
        private static readonly System.Reflection.PropertyInfo Key = typeof(T).GetProperties()[0];

        public static long IdOf(T row) => Convert.ToInt64(Key.GetValue(row));

        /// <summary>
        /// Adds the row under the next id of the table and returns that id.
        /// </summary>
        public long AddNew(T row)
        {
            var id = Count == 0 ? 1 : this.Max(IdOf) + 1;
            Key.SetValue(row, Convert.ChangeType(id, Key.PropertyType));
            Add(row);
            return id;
        }
    }

    /// <summary>
    /// The LIS tables, one store per application.
    /// </summary>
    public class LisStore : ISingletonDependency
    {
        public LisTable<ConfigurationValue> ConfigurationValue { get; } = new();
        public LisTable<HospitalBranch> HospitalBranch { get; } = new();
        public LisTable<DepartmentHospitalBranch> DepartmentHospitalBranch { get; } = new();
        public LisTable<PricePlan> PricePlan { get; } = new();
        public LisTable<PricePlanHospitalBranch> PricePlanHospitalBranch { get; } = new();
        public LisTable<AnalysisPricePlan> AnalysisPricePlan { get; } = new();
        public LisTable<InsuranceCompany> InsuranceCompany { get; } = new();
        public LisTable<ContractCondition> ContractCondition { get; } = new();
        public LisTable<ContractTypeCondition> ContractTypeCondition { get; } = new();
        public LisTable<Doctor> Doctor { get; } = new();
        public LisTable<Title> Title { get; } = new();
        public LisTable<Patient> Patient { get; } = new();
        public LisTable<User> User { get; } = new();
        public LisTable<Analysis> Analysis { get; } = new();
        public LisTable<SampleContainer> SampleContainer { get; } = new();
        public LisTable<SampleType> SampleType { get; } = new();
        public LisTable<ReportUnit> ReportUnit { get; } = new();
        public LisTable<TestCategory> TestCategory { get; } = new();
        public LisTable<Group> Group { get; } = new();
        public LisTable<ReportType> ReportType { get; } = new();
        public LisTable<Test> Test { get; } = new();
        public LisTable<AnalysisTest> AnalysisTest { get; } = new();
        public LisTable<ReferringFacility> ReferringFacility { get; } = new();
        public LisTable<Visit> Visit { get; } = new();
        public LisTable<VisitAnalysis> VisitAnalysis { get; } = new();
        public LisTable<Sample> Sample { get; } = new();
        public LisTable<VisitTestResult> VisitTestResult { get; } = new();
        public LisTable<ResultTimeLog> ResultTimeLog { get; } = new();
        public LisTable<ResultTimeDetailsLog> ResultTimeDetailsLog { get; } = new();

        /// <summary>
        /// The visit's analysis rows that are not flagged deleted.
        /// </summary>
        public List<VisitAnalysis> LiveVisitAnalyses(long visitId)
            => VisitAnalysis.Where(x => x.VisitId == visitId && x.IsDeleted != 1).ToList();
    }
}

namespace CureMedLISv2.Data.EntityService.RepositoriesInterfaces
{
    public interface IGenericRepository<T>
    {
        IQueryable<T> GetWhere(Expression<Func<T, bool>> predicate, string includeProperties = "");
        IQueryable<T> GetAll();
        bool GetAny(Expression<Func<T, bool>> predicate);
        T CustomFirstOrDefault(Expression<Func<T, bool>> predicate);
        T GetById(long id);
        Task<T> GetByIdAsync(long id);
    }

    public interface IPatientRepository : IGenericRepository<Patient>
    {
        Patient GetPatientById(int patientId);
    }

    public interface IUnitOfWork
    {
        IGenericRepository<Analysis> Analysis { get; }
        IGenericRepository<AnalysisPricePlan> AnalysisPricePlan { get; }
        IGenericRepository<PricePlanHospitalBranch> PricePlanHospitalBranch { get; }
        IGenericRepository<PricePlan> PricePlan { get; }
        IGenericRepository<InsuranceCompany> InsuranceCompany { get; }
        IGenericRepository<ContractCondition> ContractCondition { get; }
        IGenericRepository<ContractTypeCondition> ContractTypeCondition { get; }
        IPatientRepository Patient { get; }
        IGenericRepository<User> User { get; }
        IGenericRepository<SampleType> SampleType { get; }
        IGenericRepository<SampleContainer> SampleContainer { get; }
        IGenericRepository<Test> Test { get; }
        IGenericRepository<ReportUnit> ReportUnit { get; }
        IGenericRepository<TestCategory> TestCategory { get; }
        IGenericRepository<Group> Group { get; }
        IGenericRepository<ReportType> ReportType { get; }
        IGenericRepository<Title> Title { get; }
        IGenericRepository<Visit> Visit { get; }
        IGenericRepository<VisitAnalysis> VisitAnalaysis { get; }
        IGenericRepository<Doctor> Doctor { get; }
        IGenericRepository<ReferringFacility> ReferringFacility { get; }
    }

    public class GenericRepository<T> : IGenericRepository<T>
    {
        private readonly LisTable<T> _table;

        public GenericRepository(LisTable<T> table)
        {
            _table = table;
        }

        public IQueryable<T> GetWhere(Expression<Func<T, bool>> predicate, string includeProperties = "")
            => _table.AsQueryable().Where(predicate);

        public IQueryable<T> GetAll() => _table.AsQueryable();

        public bool GetAny(Expression<Func<T, bool>> predicate) => _table.AsQueryable().Any(predicate);

        public T CustomFirstOrDefault(Expression<Func<T, bool>> predicate) => _table.AsQueryable().FirstOrDefault(predicate);

        public T GetById(long id) => _table.FirstOrDefault(x => LisTable<T>.IdOf(x) == id);

        public Task<T> GetByIdAsync(long id) => Task.FromResult(GetById(id));
    }

    public class PatientRepository : GenericRepository<Patient>, IPatientRepository
    {
        public PatientRepository(LisTable<Patient> table) : base(table)
        {
        }

        public Patient GetPatientById(int patientId) => GetById(patientId);
    }

    public class UnitOfWork : IUnitOfWork, ITransientDependency
    {
        private readonly LisStore _store;

        public UnitOfWork(LisStore store)
        {
            _store = store;
        }

        public IGenericRepository<Analysis> Analysis => new GenericRepository<Analysis>(_store.Analysis);
        public IGenericRepository<AnalysisPricePlan> AnalysisPricePlan => new GenericRepository<AnalysisPricePlan>(_store.AnalysisPricePlan);
        public IGenericRepository<PricePlanHospitalBranch> PricePlanHospitalBranch => new GenericRepository<PricePlanHospitalBranch>(_store.PricePlanHospitalBranch);
        public IGenericRepository<PricePlan> PricePlan => new GenericRepository<PricePlan>(_store.PricePlan);
        public IGenericRepository<InsuranceCompany> InsuranceCompany => new GenericRepository<InsuranceCompany>(_store.InsuranceCompany);
        public IGenericRepository<ContractCondition> ContractCondition => new GenericRepository<ContractCondition>(_store.ContractCondition);
        public IGenericRepository<ContractTypeCondition> ContractTypeCondition => new GenericRepository<ContractTypeCondition>(_store.ContractTypeCondition);
        public IPatientRepository Patient => new PatientRepository(_store.Patient);
        public IGenericRepository<User> User => new GenericRepository<User>(_store.User);
        public IGenericRepository<SampleType> SampleType => new GenericRepository<SampleType>(_store.SampleType);
        public IGenericRepository<SampleContainer> SampleContainer => new GenericRepository<SampleContainer>(_store.SampleContainer);
        public IGenericRepository<Test> Test => new GenericRepository<Test>(_store.Test);
        public IGenericRepository<ReportUnit> ReportUnit => new GenericRepository<ReportUnit>(_store.ReportUnit);
        public IGenericRepository<TestCategory> TestCategory => new GenericRepository<TestCategory>(_store.TestCategory);
        public IGenericRepository<Group> Group => new GenericRepository<Group>(_store.Group);
        public IGenericRepository<ReportType> ReportType => new GenericRepository<ReportType>(_store.ReportType);
        public IGenericRepository<Title> Title => new GenericRepository<Title>(_store.Title);
        public IGenericRepository<Visit> Visit => new GenericRepository<Visit>(_store.Visit);
        public IGenericRepository<VisitAnalysis> VisitAnalaysis => new GenericRepository<VisitAnalysis>(_store.VisitAnalysis);
        public IGenericRepository<Doctor> Doctor => new GenericRepository<Doctor>(_store.Doctor);
        public IGenericRepository<ReferringFacility> ReferringFacility => new GenericRepository<ReferringFacility>(_store.ReferringFacility);
    }
}
