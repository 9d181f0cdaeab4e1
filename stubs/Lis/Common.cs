// Stand-in for the lab information system (LIS) common library: its status enums, its module, and the
// resource translator its services take. Not served by any registry; see README.md ("Stand-ins").
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;

namespace CureMedLISv2.Common
{
    public class CommonModule : AbpModule
    {
    }

    /// <summary>
    /// Outcome of a visit registration or update; <c>Success</c> is the same value as <c>Ok</c>.
    /// </summary>
    public enum RegisterVisitStatus
    {
        Ok = 0,
        Success = Ok,
        Error = 1
    }

    /// <summary>
    /// Outcome of a doctor registration; <c>Inserted</c> is the same value as <c>success</c>.
    /// </summary>
    public enum RegisterDoctorStatus
    {
        success = 0,
        Inserted = success
    }

    public enum AnalysisTypeEnum
    {
        Pathology = 1
    }

    public enum PaymentmethodEnum
    {
    }
}

namespace CureMedLISv2.Common.CommonViewModels
{
    /// <summary>
    /// Outcome of a bulk delete: false with a message for each id that was not found.
    /// </summary>
    public class DeleteStatusViewModel
    {
        public bool Status { get; set; } = true;
        public List<string> MessagesList { get; set; } = new();
    }
}

namespace CureMedLISv2.Common.Helpers
{
    /// <summary>
    /// The translator the LIS services take for their messages; the stand-in's messages are plain text.
    /// </summary>
    public class ResourceManagerTranslator : ITransientDependency
    {
    }
}
