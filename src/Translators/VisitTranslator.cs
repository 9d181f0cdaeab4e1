/*
 * Translates requests from an external ordering system into LIS inputs for creating, suspending
 * and cancelling visits and for printing reports, and turns LIS outcomes back into result objects
 * for that system. External patients, doctors and services are resolved first through mapping
 * managers and then by parsing numeric codes against LIS tables, while branches are resolved
 * through a branch mapping manager only. When a code lookup succeeds and an external id was
 * supplied, a new mapping is recorded so later requests can hit the mapping directly. Visit
 * creation resolves patient, doctor, analyses and branch in that order, prices against the
 * configured default price plan, and refuses the visit when a selected analysis has no price at
 * the branch.
 */
using FluentResults;

using GARDENOR.Core.Modern;
using GARDENOR.LIS.AntiCorruption.Args.DoctorMapping;
using GARDENOR.LIS.AntiCorruption.Args.ExternalServiceMapping;
using GARDENOR.LIS.AntiCorruption.Args.PatientMapping;
using GARDENOR.LIS.AntiCorruption.DTOs;
using GARDENOR.LIS.AntiCorruption.Localization;
using GARDENOR.LIS.AntiCorruption.Managers;

using gardenor.lims;

using GARDENOR.Common.ServiceContracts.Configuration;
using GARDENOR.Common.ServiceContracts.VisitPricing;
using GARDENOR.Common.ServiceContracts.VisitQuery;
using GARDENOR.Data.Domain.AnalysisPricePlan;

using CureMedLISv2.Common;
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Core.WebCore.Configuration;
using CureMedLISv2.Data.Entity;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;

using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

using System.Text.Json;

using Volo.Abp.DependencyInjection;
using Volo.Abp.Guids;

namespace GARDENOR.LIS.AntiCorruption.Translators
{
    /// <summary>
    /// Registered as a transient dependency, so each resolution builds a new translator. Its fields
    /// are injected services only, and each call resolves its own unit of work, configuration and
    /// pricing services lazily.
    /// </summary>
    public class VisitTranslator : IVisitTranslator, ITransientDependency
    {
        private readonly Microsoft.Extensions.Logging.ILogger<VisitTranslator> _logger;
        /// <summary>
        /// Source for IUnitOfWork, configuration, pricing, visit query and price plan repository
        /// services, fetched at the point of use. Methods that need the unit of work resolve it
        /// once and pass that same instance to the private helpers, so one translation reads
        /// through one unit of work.
        /// </summary>
        private readonly IAbpLazyServiceProvider _lazyServiceProvider;
        /// <summary>
        /// Order mapping lookups for cancel and print translation, which find the LIS visit behind
        /// an external order id or order code.
        /// </summary>
        private readonly IExternalOrderMappingManager _orderMappingManager;
        private readonly IDoctorMappingManager _doctorMappingManager;
        private readonly IPatientMappingManager _patientMappingManager;
        private readonly IExternalServiceMappingManager _serviceMappingManager;
        private readonly IBranchMappingManager _branchMappingManager;
        private readonly ICoveragePlanMappingManager _coveragePlanMappingManager;
        private readonly IGuidGenerator _guidGenerator;
        /// <summary>
        /// Order mapping lookup used by suspend-visit translation to find the LIS visit behind an
        /// external order id.
        /// </summary>
        private readonly IExternalOrderMappingManager _externalOrderMappingManager;
        private readonly IStringLocalizer<AntiCorruptionResource> _localizer;

        public VisitTranslator(
            Microsoft.Extensions.Logging.ILogger<VisitTranslator> logger,
            IAbpLazyServiceProvider lazyServiceProvider,
            IExternalOrderMappingManager orderMappingManager,
            IDoctorMappingManager doctorMappingManager,
            IPatientMappingManager patientMappingManager,
            IExternalServiceMappingManager serviceMappingManager,
            IGuidGenerator guidGenerator,
            IExternalOrderMappingManager externalOrderMappingManager,
            IStringLocalizer<AntiCorruptionResource> localizer,
            IBranchMappingManager branchMappingManager,
            ICoveragePlanMappingManager coveragePlanMappingManager)
        {
            _logger = logger;
            _lazyServiceProvider = lazyServiceProvider;
            _orderMappingManager = orderMappingManager;
            _doctorMappingManager = doctorMappingManager;
            _patientMappingManager = patientMappingManager;
            _serviceMappingManager = serviceMappingManager;
            _guidGenerator = guidGenerator;
            _externalOrderMappingManager = externalOrderMappingManager;
            _localizer = localizer;
            _branchMappingManager = branchMappingManager;
            _coveragePlanMappingManager = coveragePlanMappingManager;
        }

        /// <summary>
        /// Builds an AddVisitDTO from an external visit and returns at the first step that cannot
        /// resolve: patient, doctor, branch, the default price plan, or price coverage of the
        /// selected analyses. Services that resolve to no analysis are dropped rather than failing,
        /// so a visit can go ahead with fewer analyses than were requested. Nothing is saved here
        /// except the patient, doctor and service mappings the helpers may create along the way,
        /// and those stay even when a later step fails.
        /// </summary>
        public async Task<Result<AddVisitDTO>> TranslateAsync(ExternalVisitDto externalDto, CancellationToken cancellationToken = default)
        {
            // One unit of work is resolved here and handed to every helper below, so all lookups
            // in this translation share the same instance.
            var unitOfWork = _lazyServiceProvider.LazyGetRequiredService<IUnitOfWork>();

            // Initialize the AddVisitDTO
            var addVisitDto = new AddVisitDTO();

            // Map Patient
            var patientResult = await MapPatientAsync(externalDto, unitOfWork);
            // The helper's errors are passed through unchanged, so the caller receives the
            // localized patient-not-found message rather than a generic one.
            if (patientResult.IsFailed) return Result.Fail<AddVisitDTO>(patientResult.Errors);
            addVisitDto.Patient = patientResult.Value;

            // Map Doctor
            var doctorResult = await MapDoctorAsync(externalDto.ReferringDoctorId, externalDto.ReferringDoctorCode, unitOfWork);
            if (doctorResult.IsFailed) return Result.Fail<AddVisitDTO>(doctorResult.Errors);
            addVisitDto.Doctor = doctorResult.Value;

            // Map Analyses
            var (selectedAnalysesWithCount, statAnalysisIds) = await MapAnalysesAsync(externalDto.Services, unitOfWork);
            // The comma-joined ids keep input order and duplicates; two service lines that both
            // resolve to analysis 12 plus one that resolves to 30 give "12,12,30". An empty
            // selection gives an empty string.
            addVisitDto.SelectedAnalyses = string.Join(",", selectedAnalysesWithCount.Select(x => x.AnalysisId).ToList());
            addVisitDto.SelectedAnalysesWithCount = selectedAnalysesWithCount;
            // No separate services are sent with the visit, and the same empty string is what the
            // price calculation further down receives.
            addVisitDto.SelectedServices = "";
            // StatAnalyses is only assigned when at least one resolved service line was flagged
            // stat; otherwise it keeps its default.
            if (statAnalysisIds.Any())
            {
                addVisitDto.StatAnalyses = string.Join(",", statAnalysisIds);
            }

            // Map Branch
            var hospitalBranchId = await MapBranchAsync(externalDto.BranchId, unitOfWork);
            // Branch mapping comes after analysis mapping, so service mappings created in the step
            // above remain in place even when translation fails here.
            if (hospitalBranchId == null) return Result.Fail<AddVisitDTO>(_localizer[AntiCorruptionResource.Branch_ExternalBranchIdNull]);
            addVisitDto.HospitalBranchId = hospitalBranchId;

            // Map Referring Facility (Optional)
            if (!string.IsNullOrWhiteSpace(externalDto.ReferringFacilityCode))
            {
                // The facility is matched by exact name against the given code. A miss leaves
                // ReferringFacilityId null and the visit still proceeds, since the facility is
                // optional.
                var facility = MapReferringFacility(externalDto.ReferringFacilityCode, unitOfWork);
                addVisitDto.ReferringFacilityId = facility?.ReferringFacilityId;
            }

            // Get Default Values
            addVisitDto.PaymentMethodId = await GetDefaultPaymentMethodAsync();
            // The enum value is cast straight from the configured id, so a configured number with
            // no named enum member still passes through as that number.
            addVisitDto.PaymentMethod = (PaymentmethodEnum)addVisitDto.PaymentMethodId;

            // Distinct ids feed the coverage check only; the selection itself keeps duplicates and
            // counts for pricing.
            var selectedAnalysisIds = addVisitDto.SelectedAnalysesWithCount.Select(x => x.AnalysisId).Distinct().ToList();

            // Resolve the effective price plan
            var pricePlanCheckResult = await ResolveEffectivePricePlanAsync(externalDto.ExternalOrderCode, cancellationToken);
            if (pricePlanCheckResult.IsFailed) return Result.Fail<AddVisitDTO>(pricePlanCheckResult.Errors);
            var pricePlanId = pricePlanCheckResult.Value.PricePlanId;
            var insuranceCompanyId = pricePlanCheckResult.Value.InsuranceCompanyId;

            // Refuse the visit up front when some selected analysis has no
            // price in the effective price plan at this branch - otherwise
            // GLAB records the visit with a zero price.
            var uncoveredAnalysisIds = await GetAnalysesMissingFromPricePlanAsync(pricePlanId, hospitalBranchId.Value, selectedAnalysisIds);
            // An empty selection produces no uncovered ids, so a visit whose services all failed
            // to resolve passes this check with no analyses.
            if (uncoveredAnalysisIds.Count > 0)
            {
                // The failure carries one localized message naming the price plan and the analyses
                // it does not price, built from LIS names where they can be found.
                return Result.Fail<AddVisitDTO>(DescribeUncoveredAnalyses(pricePlanId, uncoveredAnalysisIds, unitOfWork));
            }

            // Set visit info
            addVisitDto.PricePlanId = pricePlanId;
            addVisitDto.InsuranceCompanyId = insuranceCompanyId;
            addVisitDto.VisitComment = externalDto.Comments;
            addVisitDto.VisitClincalHistory = externalDto.ClinicalNotes;

            // An empty JSON array stands for no analysis question answers on the new visit.
            addVisitDto.VisitAnalysesQuestion = "[]";

            // Price Calculation
            if (externalDto.IsPaid)
            {
                // A price is computed only for orders marked paid; for unpaid orders VisitPrice
                // keeps whatever the DTO holds by default. The doctor id is 0 when no doctor is
                // set on the DTO.
                var visitCoreService = _lazyServiceProvider.LazyGetRequiredService<IVisitPricingService>();
                var priceCalculation = await visitCoreService.PriceCalcualtionAsync(addVisitDto.PricePlanId,
                    addVisitDto.Doctor?.DoctorId ?? 0, addVisitDto.SelectedAnalysesWithCount, addVisitDto.SelectedServices, 0, 0);
                addVisitDto.VisitPrice = priceCalculation;
                // The whole patient share is recorded as paid and the remaining amount is zeroed,
                // so a paid external order leaves nothing outstanding on the visit.
                addVisitDto.VisitPrice.PaidAmount = addVisitDto.VisitPrice.PatientTotal;
                addVisitDto.VisitPrice.RemainigAmount = 0;
            }

            return Result.Ok(addVisitDto);
        }

        /// <summary>
        /// Any status other than Success becomes a failure whose message is the enum member name;
        /// visitDto is read only on success, where its LIS id and HIS code are returned.
        /// </summary>
        public Result<ExternalLisVisitServiceDto> TranslateResult(RegisterVisitStatus status, AddVisitDTO visitDto)
        {
            if (status != RegisterVisitStatus.Success)
            {
                return Result.Fail<ExternalLisVisitServiceDto>(status.ToString());
            }

            var dto = new ExternalLisVisitServiceDto
            {
                LisVisitId = visitDto.VisitId,
                LisVisitHisCode = visitDto.VisitHISCode
            };

            return Result.Ok(dto);
        }

        /// <summary>
        /// Validates and translates a suspend visit request from the external system.
        /// Finds the LIS visit from the external order mapping and translates service IDs to analysis IDs.
        /// </summary>
        public async Task<Result<(long LisVisitId, List<int> AnalysisIds)>> ValidateAndTranslateSuspendVisitAsync(
            SuspendVisitDto suspendVisitDto,
            IUnitOfWork unitOfWork,
            CancellationToken cancellationToken = default)
        {
            // Exceptions from the order lookup, service mapping or the positional pairing below
            // are caught at the end and returned as a localized validation failure that carries
            // the exception message.
            try
            {
                // Validate service IDs and codes
                if (suspendVisitDto.ServiceIds == null || !suspendVisitDto.ServiceIds.Any())
                {
                    return Result.Fail<(long, List<int>)>(_localizer[AntiCorruptionResource.Service_NoServiceIdsProvided]);
                }

                if (suspendVisitDto.ServiceCodes == null || !suspendVisitDto.ServiceCodes.Any())
                {
                    return Result.Fail<(long, List<int>)>(_localizer[AntiCorruptionResource.Service_NoServiceCodesProvided]);
                }

                // Use manager to get the external order mapping by external order ID
                var externalOrder = await _externalOrderMappingManager.GetByExternalOrderIdAsync(
                    suspendVisitDto.OrderId);

                // A successful lookup that returns a null value is handled the same as a failed
                // one: a warning is logged and a plain failure naming the cause is returned.
                if (externalOrder.IsFailed || externalOrder.Value == null)
                {
                    var errorMsg = externalOrder.IsFailed
                        ? string.Join(", ", externalOrder.Errors.Select(e => e.Message))
                        : "External order not found";

                    _logger.LogWarning(
                        "Failed to get external order {OrderId}: {Error}",
                        suspendVisitDto.OrderId, errorMsg);

                    return Result.Fail<(long, List<int>)>(
                        $"Failed to translate external order: {errorMsg}");
                }

                var externalServices = new List<ExternalVisitServiceDto>();
                // Ids and codes are paired by position, so ServiceCodes needs at least as many
                // entries as ServiceIds. A shorter codes list throws an out-of-range exception
                // that the catch turns into a failure, and extra codes are ignored. Every line
                // counts once and is never stat.
                for (int i = 0; i < suspendVisitDto.ServiceIds.Count; i++)
                {
                    externalServices.Add(new ExternalVisitServiceDto
                    {
                        ServiceId = suspendVisitDto.ServiceIds[i],
                        ServiceCode = suspendVisitDto.ServiceCodes[i],
                        Count = 1,
                        IsStat = false
                    });
                }

                // Each line carries an external id, so a line resolved by numeric code also gets a
                // new service mapping here when that analysis exists in the LIS. Stat ids are
                // always empty in this call.
                var (analyses, statAnalysisIds) = await MapAnalysesAsync(externalServices, unitOfWork);

                // Extract LIS analysis IDs
                var lisCodes = analyses.Select(a => a.AnalysisId).ToList();

                if (!lisCodes.Any())
                {
                    return Result.Fail<(long, List<int>)>("No service codes could be translated");
                }

                // Log warning if some services couldn't be translated
                var mappedCount = lisCodes.Count;
                var requestedCount = suspendVisitDto.ServiceIds.Count;
                // Unresolvable services are dropped rather than failing the request; for example
                // three ids of which one resolves to nothing gives 2 of 3 and a warning, while
                // zero resolved already returned a failure above.
                if (mappedCount < requestedCount)
                {
                    _logger.LogWarning(
                        "Only {MappedCount} out of {RequestedCount} services were successfully mapped",
                        mappedCount, requestedCount);
                }

                return Result.Ok((externalOrder.Value.LisVisitId, lisCodes));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Error validating suspend visit request for external order {OrderCode}",
                    suspendVisitDto.OrderCode);
                return Result.Fail<(long, List<int>)>(_localizer[AntiCorruptionResource.Common_ValidationError, ex.Message]);
            }
        }

        /// <summary>
        /// Resolves the unit of work and maps the services, returning only the analyses list; stat
        /// flags are discarded. The list converts implicitly into a successful result, so this
        /// method has no failure path of its own.
        /// </summary>
        public async Task<Result<List<SelectedAnalysisWithCountDTO>>> TranslateAddVisitAnalysesAsync(List<ExternalVisitServiceDto> input)
        {
            var unitOfWork = _lazyServiceProvider.LazyGetRequiredService<IUnitOfWork>();
            var mappedAnalyses = await MapAnalysesAsync(input, unitOfWork);
            return mappedAnalyses.SelectedAnalyses;
        }
        
        /// <summary>
        /// Completes synchronously: Success becomes an empty successful result and any other status
        /// a failure whose message is the status name.
        /// </summary>
        public async Task<Result> TranslateResultAsync(RegisterVisitStatus status)
        {
            if (status == RegisterVisitStatus.Success) return Result.Ok();
            return Result.Fail(status.ToString());
        }

        /// <summary>
        /// Finds the visit behind an external order, checks that every listed service is on that
        /// visit, then builds the cancel payload. A whole-order cancel carries no analysis lists,
        /// only the flag and reason; a partial cancel carries the analyses to delete as JSON and
        /// the analyses to keep with their counts.
        /// </summary>
        public async Task<Result<CancelVisitAnalysisDto>> TranslateCancelAsync(ExternalCancelVisitAnalysisDto input)
        {
            var unitOfWork = _lazyServiceProvider.LazyGetRequiredService<IUnitOfWork>();

            // Get the external order mapping
            var orderMappingResult = await _orderMappingManager.GetByExternalOrderIdAsync(input.ExternalOrderId);
            if (orderMappingResult.IsFailed)
            {
                return Result.Fail<CancelVisitAnalysisDto>(orderMappingResult.Errors);
            }

            var orderMapping = orderMappingResult.Value;

            // Get the LIS visit
            var visit = unitOfWork.Visit.GetById(orderMapping.LisVisitId);
            if (visit == null)
            {
                return Result.Fail<CancelVisitAnalysisDto>(_localizer[AntiCorruptionResource.Visit_VisitNotFoundById, orderMapping.LisVisitId]);
            }

            // Validate that all service codes/IDs exist for this visit before mapping
            var servicesValidationResult = await ValidateServicesExistForVisitAsync(input, visit, unitOfWork);
            if (servicesValidationResult.IsFailed)
            {
                return Result.Fail<CancelVisitAnalysisDto>(servicesValidationResult.Errors);
            }

            // Map canceled services to DeletedAnalyses format
            // Format: [{"f1":"analysisId","f2":"cancelReason"}]
            var deletedAnalysesJson = "[]";
            List<SelectedAnalysesWithCountLisDTO> selectedAnalyses = null;
            if (!input.IsCancelOrder)
            {
                if (input.CanceledServices != null && input.CanceledServices.Any())
                {
                    // Services that resolve to no analysis are left out of the JSON. Every entry
                    // gets the order-level cancel reason; for analyses 12 and 30 with reason R the
                    // result is [{"f1":"12","f2":"R"},{"f1":"30","f2":"R"}]. Without canceled
                    // services the string stays "[]".
                    var (mappedDeletedAnalyses, _) = await MapAnalysesAsync(input.CanceledServices, unitOfWork);
                    var validatedDeletedAnalyses = mappedDeletedAnalyses
                        .Select(a => new
                        {
                            f1 = a.AnalysisId.ToString(),
                            f2 = input.OrderCancelReason
                        })
                        .ToList();

                    deletedAnalysesJson = JsonSerializer.Serialize(validatedDeletedAnalyses);
                }
                // Map selected services to SelectedAnalysesWithCountList format
                if (input.Services != null && input.Services.Any())
                {
                    // Stat flags are discarded; only the analysis id and count carry over. When no
                    // kept services are sent, the list stays null rather than empty.
                    var (mappedAnalyses, _) = await MapAnalysesAsync(input.Services, unitOfWork);

                    // Convert to LIS format with counts
                    selectedAnalyses = mappedAnalyses
                        .Select(a => new SelectedAnalysesWithCountLisDTO
                        {
                            AnalysisId = a.AnalysisId,
                            AnalysisCount = a.AnalysisCount
                        })
                        .ToList();
                }
            }

            // Price plan and payment method are taken from the stored visit, not from the request,
            // so the cancel is priced the way the visit was created.
            var result = new CancelVisitAnalysisDto
            {
                VisitId = visit.VisitId,
                PricePlanId = visit.PricePlanId,
                PaymentMethodId = visit.PaymentmethodId,
                DeletedAnalyses = deletedAnalysesJson,
                SelectedAnalysesWithCountList = selectedAnalyses,
                IsCancelOrder = input.IsCancelOrder,
                CancelReason = input.OrderCancelReason
            };

            return Result.Ok(result);
        }

        /// <summary>
        /// Validates that all provided service codes/IDs exist in the visit
        /// </summary>
        /// <param name="input">The cancel visit request containing service codes/IDs</param>
        /// <param name="visit">The LIS visit to validate against</param>
        /// <param name="unitOfWork">Unit of work for database access</param>
        /// <returns>Result indicating success or failure with details about missing services</returns>
        private async Task<Result> ValidateServicesExistForVisitAsync(
            ExternalCancelVisitAnalysisDto input,
            Visit visit,
            IUnitOfWork unitOfWork)
        {
            // Canceled and kept services are checked together against the same set of analyses
            // currently on the visit.
            var allServicesToValidate = new List<ExternalVisitServiceDto>();

            // Add canceled services
            if (input.CanceledServices != null && input.CanceledServices.Any())
            {
                allServicesToValidate.AddRange(input.CanceledServices);
            }

            // Add services
            if (input.Services != null && input.Services.Any())
            {
                allServicesToValidate.AddRange(input.Services);
            }

            // If no services to validate, return success
            if (!allServicesToValidate.Any())
            {
                return Result.Ok();
            }

            // Map services to analysis IDs
            var (mappedAnalyses, _) = await MapAnalysesAsync(allServicesToValidate, unitOfWork);
            var analysisIdsToValidate = mappedAnalyses.Select(a => a.AnalysisId).ToHashSet();

            // Get analysis IDs that exist in the visit
            var visitAnalysisIds = GetVisitAnalysisIds(visit.VisitId, unitOfWork);

            // Find analysis IDs that don't exist in the visit
            var missingAnalysisIds = analysisIdsToValidate.Except(visitAnalysisIds).ToList();

            if (missingAnalysisIds.Any())
            {
                return Result.Fail(_localizer[AntiCorruptionResource.Service_ServicesNotFoundByCodes,
                    string.Join(", ", missingAnalysisIds)]);
            }

            return Result.Ok();
        }

        /// <summary>
        /// Gets all analysis IDs associated with a visit
        /// </summary>
        /// <param name="visitId">The visit ID</param>
        /// <param name="unitOfWork">Unit of work for database access</param>
        /// <returns>HashSet of analysis IDs in the visit</returns>
        private HashSet<int> GetVisitAnalysisIds(long visitId, IUnitOfWork unitOfWork)
        {
            // Collects the analysis ids on a visit, excluding rows whose IsDeleted is 1, so an
            // analysis already removed from the visit counts as absent during validation.
            var visitAnalysisIds = new HashSet<int>();

            var visitAnalyses = unitOfWork.VisitAnalaysis.GetWhere(
                x => x.VisitId == visitId && x.IsDeleted != 1).ToList();

            foreach (var visitAnalysis in visitAnalyses)
            {
                visitAnalysisIds.Add(visitAnalysis.AnalysisId);
            }

            return visitAnalysisIds;
        }

        /// <summary>
        /// Never fails itself: echoes the order code and the canceled service codes, adding a
        /// localized error naming the status only when it is not Success. A null CanceledServices
        /// list becomes an empty list of codes.
        /// </summary>
        public CancelVisitAnalysisResultDto TranslateCancelResult(RegisterVisitStatus visitStatus, ExternalCancelVisitAnalysisDto input)
        {
            var success = visitStatus == RegisterVisitStatus.Success;
            var errorMessage = success ? null : _localizer[AntiCorruptionResource.Visit_VisitCancellationFailed, visitStatus.ToString()].Value;

            return new CancelVisitAnalysisResultDto
            {
                Success = success,
                OrderCode = input.ExternalOrderCode,
                ServicesCodes = input.CanceledServices?.Select(s => s.ServiceCode).ToList() ?? new List<string>(),
                ErrorMessage = errorMessage
            };
        }

        /// <summary>
        /// Builds the transport result by hand, setting both success flags and all collections
        /// explicitly in each branch. A null time log gives a failure with one localized error and
        /// null values; otherwise null detail lists become empty lists.
        /// </summary>
        public ResultDto<ResultVisitTimeLogDTO> TranslateResultVisitTimeLog(ResultTimeLogDTO timeLog)
        {
            if (timeLog == null)
            {
                return new ResultDto<ResultVisitTimeLogDTO>
                {
                    IsFailed = true,
                    IsSuccess = false,
                    Errors = new List<ErrorDto>
                    {
                        new ErrorDto { Message = _localizer[AntiCorruptionResource.Visit_TimeLogIsNull].Value }
                    },
                    Reasons = new List<ReasonDto>(),
                    Successes = new List<SuccessDto>(),
                    Value = null!,
                    ValueOrDefault = null!
                };
            }

            var result = new ResultVisitTimeLogDTO
            {
                Id = timeLog.Id,
                DelayTime = timeLog.DelayTime,
                ExpectedReadinessDate = timeLog.ExpectedReadinessDate,
                ResultTimeDetailsLog = timeLog.ResultTimeDetailsLog?.Select(detail => new ResultTimeDetailsDTO
                {
                    DetailsId = detail.DetailsId,
                    Name = detail.Name,
                    DelayStatus = detail.DelayStatus,
                    ExpectedReadinessDate = detail.ExpectedReadinessDate,
                    DelayTime = detail.DelayTime,
                    DelayedMinutes = detail.DelayedMinutes,
                    RequiredMinutes = detail.RequiredMinutes,
                }).ToList() ?? new List<ResultTimeDetailsDTO>(),
            };

            return new ResultDto<ResultVisitTimeLogDTO>
            {
                IsFailed = false,
                IsSuccess = true,
                Value = result,
                ValueOrDefault = result,
                Errors = new List<ErrorDto>(),
                Reasons = new List<ReasonDto>(),
                Successes = new List<SuccessDto>()
            };
        }

        /// <summary>
        /// Reads DefaultPricePlanId from configuration and returns the id only, with localized
        /// errors for a non-numeric value or a plan that does not exist. GetDefaultPricePlanAsync
        /// below does the same lookup but also returns the plan's insurance company and uses plain
        /// messages.
        /// </summary>
        public async Task<Result<int>> GetPricePlanDefaultAsync()
        {
            var configurationService = _lazyServiceProvider.LazyGetRequiredService<IConfigurationCoreService>();

            var defaultPricePlanId = await configurationService.GetConfigurationValueAsync("DefaultPricePlanId");

            if (!int.TryParse(defaultPricePlanId, out var pricePlanId))
            {
                return Result.Fail<int>(_localizer[AntiCorruptionResource.PricePlan_DefaultPricePlanIdInvalid]);
            }

            var pricePlanCoreService = _lazyServiceProvider.LazyGetRequiredService<PricePlanCoreService>();
            var pricePlan = pricePlanCoreService.GetByPricePlanId(pricePlanId);

            if (pricePlan == null)
            {
                return Result.Fail<int>(_localizer[AntiCorruptionResource.PricePlan_DefaultPricePlanNotFound, pricePlanId]);
            }

            return Result.Ok(pricePlanId);
        }

        /// <summary>
        /// Every miss falls back to the default plan instead of failing, so this fails only when
        /// the default itself is unusable. The checks run in order: empty coverage plan id, no ACL
        /// mapping for it, then a mapped LIS plan that cannot be found.
        /// </summary>
        public async Task<Result<int>> GetPricePlanForCoveragePlanAsync(Guid coveragePlanId, CancellationToken cancellationToken = default)
        {
            // No order coverage plan supplied: nothing to resolve, use the default.
            if (coveragePlanId == Guid.Empty)
            {
                return await GetPricePlanDefaultAsync();
            }

            var mappingResult = await _coveragePlanMappingManager.GetByExternalCoveragePlanIdAsync(coveragePlanId, cancellationToken);
            if (mappingResult.IsFailed || mappingResult.Value == null)
            {
                _logger.LogWarning(
                    "Coverage plan {CoveragePlanId} has no ACL mapping; the default price plan is used instead.",
                    coveragePlanId);
                return await GetPricePlanDefaultAsync();
            }

            var lisPricePlanId = mappingResult.Value.LisPricePlanId;

            var pricePlanCoreService = _lazyServiceProvider.LazyGetRequiredService<PricePlanCoreService>();
            var pricePlan = pricePlanCoreService.GetByPricePlanId(lisPricePlanId);

            // A returned plan whose id is 0 is treated the same as no plan, and the default is
            // used.
            if (pricePlan == null || pricePlan.PricePlanId == 0)
            {
                _logger.LogWarning(
                    "Coverage plan {CoveragePlanId} maps to GLab price plan {PricePlanId}, which was not found; the default price plan is used instead.",
                    coveragePlanId, lisPricePlanId);
                return await GetPricePlanDefaultAsync();
            }

            return Result.Ok(pricePlan.PricePlanId);
        }

        /// <summary>
        /// The parse result is not checked; a non-numeric code leaves analysisId at 0 and the
        /// lookup runs with 0. On success the LIS analysis id is returned.
        /// </summary>
        public async Task<Result<int>> CheckSeviceIsExitByServiceCode(string serviceCode)
        {
            int.TryParse(serviceCode, out var analysisId);
            var unitOfWork = _lazyServiceProvider.LazyGetRequiredService<IUnitOfWork>();

            var analysis = await unitOfWork.Analysis.GetByIdAsync(analysisId);
            if (analysis == null)
            {
                return Result.Fail<int>(_localizer[AntiCorruptionResource.Analysis_AnalysisNotFoundById, analysisId]);
            }
            return Result.Ok(analysis.AnalysisId);
        }

        /// <summary>
        /// A null money result becomes a localized failure; otherwise Amount is set from Money
        /// before returning, so both fields carry the same value.
        /// </summary>
        public async Task<Result<VisitMoneyDTO>> CollectMoneyAsync(long visitId)
        {
            var visitService = _lazyServiceProvider.LazyGetRequiredService<IVisitQueryService>();

            var visitMoneyDto = await visitService.GetMoneyAsync(visitId, false);
            if (visitMoneyDto == null)
            {
                return Result.Fail<VisitMoneyDTO>(_localizer[AntiCorruptionResource.Visit_VisitHasNoMoney]);
            }

            visitMoneyDto.Amount = visitMoneyDto.Money;
            return Result.Ok(visitMoneyDto);
        }
        /// <summary>
        /// Resolves the visit by external order code and, when service codes are given, their
        /// analysis ids as strings. With no codes the list is null, not empty. The built lines
        /// carry no service id, so only numeric codes resolve and no service mapping is created
        /// here.
        /// </summary>
        public async Task<Result<(string VisitCode, List<string> AnalysesCodes)>> TranslatePrintReportAsync(ExternalPrintReportDto input)
        {
            var unitOfWork = _lazyServiceProvider.LazyGetRequiredService<IUnitOfWork>();

            // Get the external order mapping by order code
            var orderMappingResult = await _orderMappingManager.GetByExternalOrderCodeAsync(input.OrderCode);
            if (orderMappingResult.IsFailed)
            {
                // The mapping manager's own errors are replaced with a localized order-not-found
                // message that names the code.
                return Result.Fail<(string, List<string>)>(_localizer[AntiCorruptionResource.Order_OrderNotFoundByCode, input.OrderCode]);
            }

            var orderMapping = orderMappingResult.Value;

            // Get the LIS visit
            var visit = await unitOfWork.Visit.GetByIdAsync(orderMapping.LisVisitId);
            if (visit == null)
            {
                return Result.Fail<(string, List<string>)>(_localizer[AntiCorruptionResource.Visit_VisitNotFoundById, orderMapping.LisVisitId]);
            }

            // Convert service codes to analysis IDs string format if service codes are provided
            List<string> analysisIdsAsStrings = null;
            if (input.ServiceCodes != null && input.ServiceCodes.Any())
            {
                var externalServices = input.ServiceCodes.Select(code => new ExternalVisitServiceDto
                {
                    ServiceCode = code,
                    Count = 1,
                    IsStat = false
                }).ToList();

                var mappedAnalyses = await MapAnalysesAsync(externalServices, unitOfWork);
                analysisIdsAsStrings = mappedAnalyses.SelectedAnalyses.Select(a => a.AnalysisId.ToString()).ToList();
            }
            // The LIS visit id, not its HIS code, is returned as the visit code string.
            return Result.Ok((visit.VisitId.ToString(), analysisIdsAsStrings));
        }

        /// <summary>
        /// Null or empty report data fails with a localized message; otherwise each row maps
        /// one-to-one, with null strings replaced by empty strings and every other field copied as
        /// is.
        /// </summary>
        public Result<List<PrintResultObject>> TranslatePrintReportResult(PrintDataDTO printDataDTO)
        {
            // Validate input
            if (printDataDTO?.VisitAnalysisReportData == null || !printDataDTO.VisitAnalysisReportData.Any())
            {
                return Result.Fail<List<PrintResultObject>>(_localizer[AntiCorruptionResource.Report_NoReportDataFound]);
            }

            // Map VisitAnalysisReportData to PrintResultObject
            var printResults = printDataDTO.VisitAnalysisReportData.Select(r => new PrintResultObject
            {
                ReportTypeId = r.ReportTypeId,
                ReportTypeName = r.ReportTypeName ?? string.Empty,
                ReportTypeFontSize = r.ReportTypeFontSize,
                CategoryFontSize = r.CategoryFontSize,
                ResultsFontSize = r.ResultsFontSize,
                maxTestsPerReport = r.maxTestsPerReport,
                TestCategoryId = r.TestCategoryId,
                TestCategoryName = r.TestCategoryName ?? string.Empty,
                TestCategorySortOrder = r.TestCategorySortOrder,
                VisitId = r.VisitId,
                AnalysisId = r.AnalysisId,
                TestId = r.TestId,
                TestName = r.TestName ?? string.Empty,
                AnalysisName = r.AnalysisName ?? string.Empty,
                TestDescription = r.TestDescription ?? string.Empty,
                TestPrintorder = r.TestPrintorder,
                DecimalPlace = r.DecimalPlace,
                TestResultTypeId = r.TestResultTypeId,
                TestHisCode = r.TestHisCode ?? string.Empty,
                TestDurationInMinutes = r.TestDurationInMinutes,
                ReportDurationInHours = r.ReportDurationInHours,
                TestIsPrintable = r.TestIsPrintable,
                SampleId = r.SampleId,
                ResultId = r.ResultId,
                TestSampleId = r.TestSampleId,
                TestStatusId = r.TestStatusId,
                ResultFlags = r.ResultFlags ?? string.Empty,
                Result = r.Result ?? string.Empty,
                TextResult = r.TextResult ?? string.Empty,
                HighRange = r.HighRange,
                LowRange = r.LowRange,
                PanicHighRange = r.PanicHighRange,
                PanicLowRange = r.PanicLowRange,
                ResultComment = r.ResultComment ?? string.Empty,
                AdditionalData = r.AdditionalData ?? string.Empty,
                ResultIsPrintable = r.ResultIsPrintable,
                TextRange = r.TextRange ?? string.Empty,
                ResultCreationDate = r.ResultCreationDate,
                ResultCreationUserId = r.ResultCreationUserId,
                ResultUpdateUserId = r.ResultUpdateUserId,
                ResultUpdateDate = r.ResultUpdateDate,
                RangeFlagId = r.RangeFlagId,
                RangeFlagName = r.RangeFlagName ?? string.Empty,
                RangeFlagIsPrintable = r.RangeFlagIsPrintable,
                ReportUnitId = r.ReportUnitId,
                ReportUnitName = r.ReportUnitName ?? string.Empty,
                CollectionDate = r.CollectionDate,
                DoctorName = r.DoctorName ?? string.Empty,
                VisitDate = r.VisitDate,
                RegistrationDepartment = r.RegistrationDepartment ?? string.Empty,
                RegistrationBranch = r.RegistrationBranch ?? string.Empty,
                InsuranceCompanyName = r.InsuranceCompanyName ?? string.Empty,
                PricePlanName = r.PricePlanName ?? string.Empty,
                ValidationUser = r.ValidationUser ?? string.Empty,
                PrintedBy = r.PrintedBy ?? string.Empty,
                ReviewedBy = r.ReviewedBy ?? string.Empty,
            }).ToList();

            return Result.Ok(printResults);
        }

        /// <summary>
        /// Collapses report rows to one item per analysis. TestResultTypeId comes from the first
        /// row of each group. AdditionalData values are split on commas without trimming and
        /// de-duplicated in first-seen order: rows "a,b" and "b,,c" give [a, b, c], while "a, b"
        /// gives "a" and " b".
        /// </summary>
        public Result<List<VisitAnalysisTestResultDto>> TranslateVisitAnalysisTestResultData(PrintDataDTO printDataDTO)
        {
            // Validate input
            if (printDataDTO?.VisitAnalysisReportData == null || !printDataDTO.VisitAnalysisReportData.Any())
            {
                return Result.Fail<List<VisitAnalysisTestResultDto>>(_localizer[AntiCorruptionResource.Report_NoReportDataFound]);
            }

            // Map and group VisitAnalysisReportData to VisitAnalysisTestResultDto (one item per analysis)
            var testResults = printDataDTO.VisitAnalysisReportData
                .GroupBy(r => r.AnalysisId)
                .Select(g => new VisitAnalysisTestResultDto
                {
                    AnalysisId = g.Key,
                    TestResultTypeId = g.First().TestResultTypeId,
                    AdditionalData = g
                        .Where(x => !string.IsNullOrWhiteSpace(x.AdditionalData))
                        .SelectMany(x => x.AdditionalData.Split(',', StringSplitOptions.RemoveEmptyEntries))
                        .Distinct()
                        .ToList()
                })
                .ToList();

            return Result.Ok(testResults);
        }

        #region Private Helper Methods

        /// <summary>
        /// Builds the patient DTO from request fields, then attaches an existing LIS patient id,
        /// first from the external id mapping and then from a numeric patient code. It never
        /// creates a patient and fails when neither path finds one.
        /// </summary>
        private async Task<Result<PatientDTO>> MapPatientAsync(ExternalVisitDto externalDto, IUnitOfWork unitOfWork)
        {
            // Parse patient name into separate first and last name
            var nameParts = (externalDto.PatientName ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var firstName = nameParts.Length > 0 ? nameParts[0] : "";
            var middleName = nameParts.Length > 2 ? string.Join(" ", nameParts.Skip(1).Take(nameParts.Length - 2)) : "";
            var lastName = nameParts.Length > 1 ? nameParts[^1] : "";

            // A missing birth date defaults to thirty years before the current local time and a
            // missing gender to 1; the full original name is kept in PatientName.
            var patientDto = new PatientDTO
            {
                HISCode = externalDto.PatientCode,
                FirstName = firstName,
                MiddleName = middleName,
                LastName = lastName,
                PatientName = externalDto.PatientName,
                Password = externalDto.Password ?? string.Empty,
                Photo = string.Empty,
                DateOfBirth = externalDto.PatientDateOfBirth ?? DateTime.Now.AddYears(-30),
                GenderId = externalDto.PatientGender ?? 1,
                ContactInfo = externalDto.PhoneNumber
            };

            if (externalDto.PatientId != Guid.Empty)
            {
                var mappingResult = await _patientMappingManager.GetByExternalPatientIdAsync(externalDto.PatientId);
                // A failed mapping lookup falls through to the code path below rather than failing
                // the patient.
                if (mappingResult.IsSuccess)
                {
                    patientDto.PatientId = mappingResult.Value.LisPatientId;
                    _logger.LogDebug("Found patient mapping for ExternalPatientId {ExternalPatientId}, LisPatientId {LisPatientId}", 
                        externalDto.PatientId, mappingResult.Value.LisPatientId);
                    return Result.Ok(patientDto);
                }
            }

            // No mapping found, try to find by patient code
            if (!string.IsNullOrWhiteSpace(externalDto.PatientCode))
            {
                // Strip "P" prefix if present and parse as int
                var codeWithoutPrefix = externalDto.PatientCode;
                int? parsedPatientId = null;

                // "P123" and "p123" parse to 123 after the prefix is stripped, and "123" parses
                // directly; "PX1" or a bare "P" leaves no id and skips the database lookup.
                if (externalDto.PatientCode.StartsWith("P", StringComparison.OrdinalIgnoreCase))
                {
                    codeWithoutPrefix = externalDto.PatientCode.Substring(1);
                    if (int.TryParse(codeWithoutPrefix, out var parsedId))
                    {
                        parsedPatientId = parsedId;
                    }
                }
                else if (int.TryParse(externalDto.PatientCode, out var parsedId))
                {
                    parsedPatientId = parsedId;
                }

                if (parsedPatientId.HasValue)
                {
                    // The parsed number is matched against the LIS PatientId key, not against the
                    // HIS code.
                    var existingPatient = unitOfWork.Patient.GetWhere(x => x.PatientId == parsedPatientId.Value).FirstOrDefault();
                    if (existingPatient != null)
                    {
                        patientDto.PatientId = existingPatient.PatientId;
                        _logger.LogDebug("Found existing patient with code {Code}, PatientId {PatientId}", 
                            externalDto.PatientCode, existingPatient.PatientId);

                        // Create mapping for future requests
                        if (externalDto.PatientId != Guid.Empty)
                        {
                            // The mapping is recorded only when an external id came in; a failure
                            // to create it is logged and the found patient is still returned.
                            var createResult = await _patientMappingManager.CreateAsync(new CreatePatientMappingArgs
                            {
                                Id = _guidGenerator.Create(),
                                ExternalPatientId = externalDto.PatientId,
                                ExternalPatientCode = externalDto.PatientCode,
                                LisPatientId = existingPatient.PatientId,
                                LisPatientHisCode = existingPatient.HISCode ?? string.Empty
                            });
                            if (createResult.IsFailed)
                            {
                                _logger.LogWarning("Failed to create patient mapping: {Error}", createResult.Errors.FirstOrDefault()?.Message);
                            }
                            else
                            {
                                _logger.LogDebug("Created patient mapping for ExternalPatientId {ExternalPatientId} -> LisPatientId {LisPatientId}", 
                                    externalDto.PatientId, existingPatient.PatientId);
                            }
                        }

                        return Result.Ok(patientDto);
                    }
                }
            }

            // Patient not found - cannot create without patient data from external system
            _logger.LogWarning("Patient not found in GLAB for ExternalPatientId {PatientId}, PatientCode {PatientCode}", 
                externalDto.PatientId, externalDto.PatientCode);
            // Reached when neither the mapping nor the code found a patient, including when both
            // the external id and the code are empty.
            return Result.Fail<PatientDTO>(_localizer[AntiCorruptionResource.Patient_PatientNotFoundInGlab, externalDto.PatientCode]);
        }

        /// <summary>
        /// Same order as the patient lookup, mapping first and then numeric code, with a third
        /// fallback to the DefaultDoctorId configuration value. It fails only when all three miss.
        /// </summary>
        private async Task<Result<DoctorDTO>> MapDoctorAsync(Guid externalDoctorId, string doctorCode, IUnitOfWork unitOfWork)
        {
            var doctorDto = new DoctorDTO();

            if (externalDoctorId != Guid.Empty)
            {
                var mappingResult = await _doctorMappingManager.GetByExternalDoctorIdAsync(externalDoctorId);
                if (mappingResult.IsSuccess)
                {
                    doctorDto.DoctorId = mappingResult.Value.LisDoctorId;
                    _logger.LogDebug("Found doctor mapping for ExternalDoctorId {ExternalDoctorId}, LisDoctorId {LisDoctorId}", 
                        externalDoctorId, mappingResult.Value.LisDoctorId);
                    return Result.Ok(doctorDto);
                }
            }

            if (!string.IsNullOrWhiteSpace(doctorCode))
            {
                // Strip "RD" prefix if present and parse as int
                var codeWithoutPrefix = doctorCode;
                int? parsedDoctorId = null;

                // "RD45" and "rd45" give 45 after the two-letter prefix is stripped, and "45"
                // parses directly; "R45" fails to parse and skips the code lookup.
                if (doctorCode.StartsWith("RD", StringComparison.OrdinalIgnoreCase))
                {
                    codeWithoutPrefix = doctorCode.Substring(2);
                    if (int.TryParse(codeWithoutPrefix, out var parsedId))
                    {
                        parsedDoctorId = parsedId;
                    }
                }
                else if (int.TryParse(doctorCode, out var parsedId))
                {
                    parsedDoctorId = parsedId;
                }

                if (parsedDoctorId.HasValue)
                {
                    var existingDoctor = unitOfWork.Doctor.GetWhere(x => x.DocotorId == parsedDoctorId.Value).FirstOrDefault();
                    if (existingDoctor != null)
                    {
                        doctorDto.DoctorId = existingDoctor.DocotorId;
                        _logger.LogDebug("Found existing doctor with code {Code}, DoctorId {DoctorId}", 
                            doctorCode, existingDoctor.DocotorId);

                        // Create mapping for future requests
                        if (externalDoctorId != Guid.Empty)
                        {
                            // Created only when an external id was supplied; a creation failure is
                            // logged and the found doctor is still returned.
                            var createResult = await _doctorMappingManager.CreateAsync(new CreateDoctorMappingArgs
                            {
                                Id = _guidGenerator.Create(),
                                ExternalDoctorId = externalDoctorId,
                                ExternalDoctorCode = doctorCode ?? string.Empty,
                                LisDoctorId = existingDoctor.DocotorId
                            });
                            if (createResult.IsFailed)
                            {
                                _logger.LogWarning("Failed to create doctor mapping: {Error}", createResult.Errors.FirstOrDefault()?.Message);
                            }
                            else
                            {
                                _logger.LogDebug("Created doctor mapping for ExternalDoctorId {ExternalDoctorId} -> LisDoctorId {LisDoctorId}", 
                                    externalDoctorId, existingDoctor.DocotorId);
                            }
                        }

                        return Result.Ok(doctorDto);
                    }
                }
            }

            // Fallback to default doctor from configuration
            var configurationCoreService = _lazyServiceProvider.LazyGetRequiredService<IConfigurationCoreService>();
            // The configured default must parse as an integer and exist in the doctor table;
            // otherwise control falls through to the failure below.
            var defaultDoctorIdStr = await configurationCoreService.GetConfigurationValueAsync("DefaultDoctorId");

            if (!string.IsNullOrWhiteSpace(defaultDoctorIdStr) && int.TryParse(defaultDoctorIdStr, out var defaultDoctorId))
            {
                var defaultDoctor = unitOfWork.Doctor.GetWhere(x => x.DocotorId == defaultDoctorId).FirstOrDefault();
                if (defaultDoctor != null)
                {
                    doctorDto.DoctorId = defaultDoctor.DocotorId;
                    return Result.Ok(doctorDto);
                }
            }

            // No doctor found - cannot create without doctor data from external system
            _logger.LogWarning("Doctor not found in GLAB for ExternalDoctorId {DoctorId}, DoctorCode {DoctorCode}", 
                externalDoctorId, doctorCode);
            return Result.Fail<DoctorDTO>(_localizer[AntiCorruptionResource.Doctor_DoctorNotFoundInGlab, doctorCode]);
        }

        /// <summary>
        /// Resolves each service line to an analysis id in input order, keeping duplicates, and
        /// gathers stat ids alongside. Lines that resolve to nothing are skipped silently, so
        /// callers compare counts or accept the shorter list.
        /// </summary>
        private async Task<(List<SelectedAnalysisWithCountDTO> SelectedAnalyses, List<int> StatAnalysisIds)> MapAnalysesAsync(List<ExternalVisitServiceDto> serviceCodes, IUnitOfWork unitOfWork)
        {
            var selectedAnalysesWithCount = new List<SelectedAnalysisWithCountDTO>();
            var statAnalysisIds = new List<int>();

            foreach (var service in serviceCodes)
            {
                int? analysisId = null;

                // Priority: Check mapping manager by ID
                if (service.ServiceId != Guid.Empty)
                {
                    // The mapping by external id wins; a failed lookup leaves analysisId null so
                    // the numeric code is tried next.
                    var mappingResult = await _serviceMappingManager.GetByExternalServiceIdAsync(service.ServiceId);
                    if (mappingResult.IsSuccess)
                    {
                        analysisId = mappingResult.Value.LisAnalysisId;
                        _logger.LogDebug("Found service mapping for ExternalServiceId {ExternalServiceId}, LisAnalysisId {LisAnalysisId}", 
                            service.ServiceId, mappingResult.Value.LisAnalysisId);
                    }
                }

                // Priority: Check GLAB by code
                if (analysisId == null && int.TryParse(service.ServiceCode, out var parsedId))
                {
                    analysisId = parsedId;

                    // Create mapping only if an analysis with that id exists
                    if (service.ServiceId != Guid.Empty
                        && unitOfWork.Analysis.GetWhere(x => x.AnalysisId == parsedId).FirstOrDefault() is { } analysis)
                    {
                        // Lookup the GLAB Analysis.HISCode
                        var analysisHisCode = analysis.HISCode;

                        // A failed mapping creation is logged and does not drop the line, which is
                        // still added with the parsed id.
                        var createResult = await _serviceMappingManager.CreateAsync(new CreateExternalServiceMappingArgs
                        {
                            Id = _guidGenerator.Create(),
                            ExternalServiceId = service.ServiceId,
                            ExternalServiceCode = service.ServiceCode,
                            LisAnalysisId = parsedId,
                            LisAnalysisHisCode = analysisHisCode
                        });
                        if (createResult.IsFailed)
                        {
                            _logger.LogWarning("Failed to create service mapping: {Error}", createResult.Errors.FirstOrDefault()?.Message);
                        }
                        else
                        {
                            _logger.LogDebug("Created service mapping for ExternalServiceId {ExternalServiceId} -> LisAnalysisId {LisAnalysisId}", 
                                service.ServiceId, parsedId);
                        }
                    }
                }

                if (analysisId.HasValue)
                {
                    // Count is cast to byte; in an unchecked context a Count of 300 becomes 44,
                    // and negative counts wrap as well.
                    selectedAnalysesWithCount.Add(new SelectedAnalysisWithCountDTO
                    {
                        AnalysisId = analysisId.Value,
                        AnalysisCount = (byte)service.Count
                    });

                    // A stat line adds its id to the stat list as well as to the selection.
                    if (service.IsStat)
                    {
                        statAnalysisIds.Add(analysisId.Value);
                    }
                }
            }

            return (selectedAnalysesWithCount, statAnalysisIds);
        }

        /// <summary>
        /// Returns null instead of a failure when there is no mapping or the mapping value is null,
        /// leaving each caller to choose the error it reports.
        /// </summary>
        private async Task<int?> MapBranchAsync(Guid externalBranchId, IUnitOfWork unitOfWork)
        {   
            var branchMappingResult = await _branchMappingManager.GetByExternalBranchIdAsync(externalBranchId);

            if(branchMappingResult.IsFailed || branchMappingResult.Value == null)
            {   
                _logger.LogWarning("Could not map branch with Id {Id}", externalBranchId);
                return null;
            }
            return branchMappingResult.Value.LisBranchId;
        }

        private ReferringFacility MapReferringFacility(string facilityCode, IUnitOfWork unitOfWork)
        {
            // Look up the facility whose name matches the facility code
            var existingFacility = unitOfWork.ReferringFacility.GetWhere(x => x.Name == facilityCode).FirstOrDefault();
            if (existingFacility != null)
            {
                _logger.LogDebug("Mapped facility code {Code} to ReferringFacilityId {Id}", facilityCode, existingFacility.ReferringFacilityId);
            }
            return existingFacility;
        }

        /// <summary>
        /// Determines the price plan an external order would be priced with and reports
        /// coverage per selected service, mirroring how visit creation will price it.
        /// </summary>
        /// <param name="input">The external branch and the selected services (with their coverage plan)</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>The effective price plan and, per service, whether it is priced</returns>
        public async Task<Result<CheckServicesValidityResultDto>> CheckServicesAgainstEffectivePricePlanAsync(
            CheckServicesValidityDto input, CancellationToken cancellationToken = default)
        {
            // Uses the same branch mapping, service resolution, default plan and coverage check as
            // visit creation, then reports per service whether it would be priced. A missing
            // branch mapping fails; a null services list is treated as empty.
            var unitOfWork = _lazyServiceProvider.LazyGetRequiredService<IUnitOfWork>();

            // Resolve the external branch to the local hospital branch
            var hospitalBranchId = await MapBranchAsync(input.BranchId, unitOfWork);
            if (hospitalBranchId == null)
            {
                return Result.Fail<CheckServicesValidityResultDto>(_localizer[AntiCorruptionResource.Branch_ExternalBranchIdNull]);
            }

            var services = input.Services ?? new List<ExternalVisitServiceDto>();

            // Resolve every service to its local analysis id
            var lines = new List<(ExternalVisitServiceDto Service, int? AnalysisId)>();
            foreach (var service in services)
            {
                // Resolution here has no side effects: unlike MapAnalysesAsync it never creates a
                // service mapping, and unresolved services are kept as lines with a null id.
                lines.Add((service, await ResolveAnalysisIdAsync(service)));
            }

            // Distinct resolved ids only; unresolved lines are left out of the coverage query and
            // later marked unpriced.
            var analysisIds = lines.Where(x => x.AnalysisId.HasValue).Select(x => x.AnalysisId.Value).Distinct().ToList();

            // Resolve the effective price plan
            var effective = await ResolveEffectivePricePlanAsync(input.BranchId.ToString(), cancellationToken);
            if (effective.IsFailed)
            {
                return Result.Fail<CheckServicesValidityResultDto>(effective.Errors);
            }

            // Price each service against the effective price plan only.
            var missing = await GetAnalysesMissingFromPricePlanAsync(effective.Value.PricePlanId, hospitalBranchId.Value, analysisIds);
            var missingSet = missing.ToHashSet();

            var pricePlanCoreService = _lazyServiceProvider.LazyGetRequiredService<PricePlanCoreService>();
            var pricePlan = pricePlanCoreService.GetByPricePlanId(effective.Value.PricePlanId);

            // The plan name falls back to its numeric id when the plan is missing or unnamed. The
            // coverage plan name is taken from the first service whose coverage plan id equals the
            // effective one.
            var result = new CheckServicesValidityResultDto
            {
                EffectivePricePlanId = effective.Value.PricePlanId,
                EffectivePricePlanName = string.IsNullOrWhiteSpace(pricePlan?.Name)
                    ? effective.Value.PricePlanId.ToString()
                    : pricePlan.Name,
                EffectiveCoveragePlanId = effective.Value.CoveragePlanId,
                EffectiveCoveragePlanName = services.FirstOrDefault(x => x.CoveragePlanId == effective.Value.CoveragePlanId)?.CoveragePlanName,
                UsedDefaultPricePlan = effective.Value.UsedDefault,
                Services = lines.Select(x => new ServicePricePlanCoverageDto
                {
                    ServiceId = x.Service.ServiceId,
                    ServiceName = x.Service.ServiceName,
                    CoveragePlanId = x.Service.CoveragePlanId,
                    CoveragePlanName = x.Service.CoveragePlanName,
                    // A service that cannot be resolved to a local analysis id has no price at all
                    IsPriced = x.AnalysisId.HasValue && !missingSet.Contains(x.AnalysisId.Value)
                }).ToList()
            };

            // All over an empty list is true, so a request with no services is valid; any
            // unresolved or unpriced service makes the whole request invalid.
            result.IsValid = result.Services.All(x => x.IsPriced);

            _logger.LogInformation(
                "Effective price plan {PricePlanId} ({PricePlanName}) prices {PricedCount} of {Count} selected services for branch {BranchId}.",
                result.EffectivePricePlanId, result.EffectivePricePlanName,
                result.Services.Count(x => x.IsPriced), result.Services.Count, input.BranchId);

            return Result.Ok(result);
        }

        /// <summary>
        /// Resolves an external service entry to the local (LIS) analysis id.
        /// </summary>
        private async Task<int?> ResolveAnalysisIdAsync(ExternalVisitServiceDto service)
        {
            if (service.ServiceId != Guid.Empty)
            {
                // The mapping by external id is tried first and the numeric code second; the
                // analysis itself is never checked for existence.
                var mappingResult = await _serviceMappingManager.GetByExternalServiceIdAsync(service.ServiceId);
                if (mappingResult.IsSuccess)
                {
                    return mappingResult.Value.LisAnalysisId;
                }
            }

            if (int.TryParse(service.ServiceCode, out var parsedId))
            {
                return parsedId;
            }

            return null;
        }

        /// <summary>
        /// Resolves the price plan, and the insurance company that plan belongs
        /// to, that visit creation must use. Visits are always priced with the
        /// configured default price plan.
        /// </summary>
        private async Task<Result<EffectivePricePlan>> ResolveEffectivePricePlanAsync(string externalOrderCode, CancellationToken cancellationToken = default)
        {
            // The default plan lookup is the only step that can fail here, and its plain errors
            // are passed through.
            var defaultPricePlan = await GetDefaultPricePlanAsync();
            if (defaultPricePlan.IsFailed)
            {
                return Result.Fail<EffectivePricePlan>(defaultPricePlan.Errors);
            }

            _logger.LogInformation(
                "Order {OrderCode} priced with the configured default GLab price plan {PricePlanId}.",
                externalOrderCode, defaultPricePlan.Value.PricePlanId);

            // The coverage plan id is null and UsedDefault is true, marking the plan as the
            // configured fallback.
            return Result.Ok(new EffectivePricePlan(defaultPricePlan.Value.PricePlanId, defaultPricePlan.Value.InsuranceCompanyId, null, true));
        }

        /// <summary>
        /// Returns the analysis ids that have no price in the used price plan
        /// at the given branch, i.e. the analyses the visit cannot be priced
        /// with.
        /// </summary>
        /// <param name="pricePlanId">The price plan the visit will be created with</param>
        /// <param name="hospitalBranchId">The local hospital branch</param>
        /// <param name="analysisIds">The analysis ids selected for the visit</param>
        /// <returns>The analysis ids without a price in the price plan (empty when all are covered)</returns>
        private async Task<List<int>> GetAnalysesMissingFromPricePlanAsync(int pricePlanId, int hospitalBranchId, List<int> analysisIds)
        {
            // Skips the repository call when nothing is selected and reports nothing missing.
            if (analysisIds.Count == 0)
            {
                return new List<int>();
            }

            var analysisPricePlanRepository = _lazyServiceProvider.LazyGetRequiredService<IAnalysisPricePlanRepository>();

            var activePricePlan = await analysisPricePlanRepository.GetAnalysisPricePlanAsync(pricePlanId, hospitalBranchId, false);

            var pricedAnalysisIds = activePricePlan.Select(x => x.AnalysisId).ToHashSet();

            // Distinct ids absent from the branch's plan; selected [5, 7, 7, 9] against priced {5,
            // 9} gives [7].
            return analysisIds.Where(x => !pricedAnalysisIds.Contains(x)).Distinct().ToList();
        }

        /// <summary>
        /// Builds the error shown when visit creation is refused for a price
        /// plan that does not price the selected analyses.
        /// </summary>
        /// <param name="pricePlanId">The price plan that was about to price the visit</param>
        /// <param name="analysisIds">The analyses the price plan does not cover</param>
        /// <param name="unitOfWork">Unit of work, used to name the analyses for the error message</param>
        /// <returns>A localized message naming the price plan and the uncovered analyses</returns>
        private string DescribeUncoveredAnalyses(int pricePlanId, List<int> analysisIds, IUnitOfWork unitOfWork)
        {
            var pricePlanCoreService = _lazyServiceProvider.LazyGetRequiredService<PricePlanCoreService>();
            var pricePlan = pricePlanCoreService.GetByPricePlanId(pricePlanId);
            // Falls back to the numeric id when the plan is missing or has a blank name.
            var pricePlanName = string.IsNullOrWhiteSpace(pricePlan?.Name) ? pricePlanId.ToString() : pricePlan.Name;

            var analysisNames = unitOfWork.Analysis
                .GetWhere(x => analysisIds.Contains(x.AnalysisId) && x.IsDeleted != 1)
                .Select(x => x.AnalysisName)
                .ToList();

            // Raw ids are shown only when no non-deleted analysis matched at all; when some
            // matched, only their names appear in the message.
            var analysesDisplay = analysisNames.Count > 0
                ? string.Join(", ", analysisNames)
                : string.Join(", ", analysisIds);

            _logger.LogError(
                "Effective price plan {PricePlanId} ({PricePlanName}) does not price analyses {AnalysisIds}; visit creation refused.",
                pricePlanId, pricePlanName, string.Join(",", analysisIds));

            return _localizer[AntiCorruptionResource.PricePlan_ServicesNotInEffectivePricePlan, pricePlanName, analysesDisplay];
        }

        private async Task<Result<(int PricePlanId, int InsuranceCompanyId)>> GetDefaultPricePlanAsync()
        {
            var configurationService = _lazyServiceProvider.LazyGetRequiredService<IConfigurationCoreService>();
            var defaultPricePlanId = await configurationService.GetConfigurationValueAsync("DefaultPricePlanId");

            // Both a non-numeric value and a missing plan fail with a plain message naming the
            // configured value; on success the plan's insurance company is returned with its id.
            if (int.TryParse(defaultPricePlanId, out var pricePlanId))
            {
                var pricePlanCoreService = _lazyServiceProvider.LazyGetRequiredService<PricePlanCoreService>();
                var pricePlan = pricePlanCoreService.GetByPricePlanId(pricePlanId);

                if (pricePlan != null)
                {
                    return Result.Ok((pricePlanId, pricePlan.InsuranceCompanyId));
                }   
                return Result.Fail<(int PricePlanId, int InsuranceCompanyId)>($"No Price plan found for price plan id in configuration {pricePlanId}");
            }

            return Result.Fail<(int PricePlanId, int InsuranceCompanyId)>($"No Price plan found for price plan id in configuration {defaultPricePlanId}");
        }

        private async Task<int> GetDefaultPaymentMethodAsync()
        {
            var configurationService = _lazyServiceProvider.LazyGetRequiredService<IConfigurationCoreService>();
            var defaultPaymentMethodId = await configurationService.GetConfigurationValueAsync("DefaultPaymentMethodId");

            if (int.TryParse(defaultPaymentMethodId, out var paymentMethodId))
            {
                return paymentMethodId;
            }

            // Used when the configuration value is missing or does not parse as an integer.
            return 1; // Default PaymentMethodId = 1
        }

        /// <summary>
        /// The price plan resolved for an order, and whether it is the fallback default.
        /// </summary>
        /// <param name="PricePlanId">The id of the plan that prices the order</param>
        /// <param name="InsuranceCompanyId">The insurance company the plan belongs to</param>
        /// <param name="CoveragePlanId">The coverage plan the plan was resolved from, if any</param>
        /// <param name="UsedDefault">True when the configured default plan is used instead</param>
        private sealed record EffectivePricePlan(int PricePlanId, int InsuranceCompanyId, Guid? CoveragePlanId, bool UsedDefault);

        #endregion
    }
}
