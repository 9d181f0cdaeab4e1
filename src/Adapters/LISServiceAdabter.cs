/*
 * Exposes add, update and delete of analyses as FluentResults values, turning the core services'
 * flag-and-message or status returns into Ok or failed results. Each public method resolves its
 * core services from the lazy provider at call time. Adding a Pathology analysis also runs a
 * follow-up flow that provides a sample type, a test and an analysis-test link for the new
 * analysis. The flow finds sample types and tests by name, so it reuses records that already
 * exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentResults;
using Microsoft.Extensions.Logging;
using Volo.Abp.DependencyInjection;
using CureMedLISv2.Common;
using CureMedLISv2.Common.CommonViewModels;
using CureMedLISv2.Common.DTO;
using CureMedLISv2.Common.Helpers;
using CureMedLISv2.Core.WebCore.Configuration;
using CureMedLISv2.Data.EntityService.RepositoriesInterfaces;
using GARDENOR.Common.ServiceContracts.Analysis;
using GARDENOR.Common.ServiceContracts.SampleType;
using GARDENOR.Common.ServiceContracts.Test;
namespace GARDENOR.LIS.AntiCorruption.Adapters;

public class LISServiceAdabter : LISCommonAdapter, ILISServiceAdabter
{
    /// <summary>
    /// Kept alongside the base class so each method can resolve its core services and unit of work
    /// when it runs.
    /// </summary>
    private readonly IAbpLazyServiceProvider _lazyServiceProvider;

    public LISServiceAdabter(ILogger<LISCoreAdapter> logger, IAbpLazyServiceProvider lazyServiceProvider) : base(logger, lazyServiceProvider)
    {
        _lazyServiceProvider = lazyServiceProvider;
    }

    /// <summary>
    /// Add new analysis
    /// </summary>
    public async Task<Result<int>> AddAnalysisAsync(AnalysisDTO analysisDTO)
    {
        IAnalysisCoreService analysisService = _lazyServiceProvider.LazyGetRequiredService<IAnalysisCoreService>();
        ResourceManagerTranslator translator = _lazyServiceProvider.LazyGetRequiredService<ResourceManagerTranslator>();

        // The core service signals failure with an id of 0 and puts the reason in the message.
        var (analysisId, message) = await analysisService.AddAnalysis(analysisDTO, translator);

        if (analysisId == 0)
        {
            return Result.Fail(message);
        }

        // Only Pathology analyses get the extra flow. The analysis has already been added above,
        // and this method does not remove it if the flow fails; it only returns the flow's errors.
        if (analysisDTO.AnalysisType == AnalysisTypeEnum.Pathology)
        {
            var pathologyResult = await CreatePathologyFlowAsync(analysisId, analysisDTO.AnalysisName);
            if (pathologyResult.IsFailed)
                return Result.Fail<int>(pathologyResult.Errors);
        }

        return Result.Ok(analysisId);
    }

    /// <summary>
    /// Creates SampleType, Test, and AnalysisTest for a Pathology analysis.
    /// </summary>
    private async Task<Result> CreatePathologyFlowAsync(int analysisId, string analysisName)
    {
        var analysisTestCoreService = _lazyServiceProvider.LazyGetRequiredService<AnalysisTestCoreService>();
        var testCoreService = _lazyServiceProvider.LazyGetRequiredService<ITestCoreService>();
        var sampleTypeCoreService = _lazyServiceProvider.LazyGetRequiredService<ISampleTypeCoreService>();
        var unitOfWork = _lazyServiceProvider.LazyGetRequiredService<IUnitOfWork>();

        // 1. Create SampleType for this specific pathology analysis
        var sampleTypeName = $"{analysisName}_PathoFlowSampleType";
        // The name is derived from the analysis name, e.g. "Biopsy" gives
        // "Biopsy_PathoFlowSampleType". Only non-deleted rows count, so a sample type left by an
        // earlier run with the same name is reused.
        var existingSampleType = unitOfWork.SampleType.GetAny(x => x.IsDeleted != 1 && x.SampleTypeName == sampleTypeName);
        if (!existingSampleType)
        {
            // The new sample type takes the non-deleted container with the lowest
            // SampleContainerId. With no container at all, the flow stops before creating
            // anything.
            var firstSampleContainer = unitOfWork.SampleContainer.GetWhere(x => x.IsDeleted != 1).OrderBy(x => x.SampleContainerId).FirstOrDefault();
            if (firstSampleContainer == null)
                return Result.Fail("Sample container not found.");

            var sampleTypeDto = new SampleTypeDTO
            {
                SampleTypeName = sampleTypeName,
                SampleContainerId = firstSampleContainer.SampleContainerId,
                BarcodeLabelCount = 1
            };
            var sampleTypeResult = await sampleTypeCoreService.AddSampleTypeAsync(sampleTypeDto);
            if (!sampleTypeResult)
                return Result.Fail("Failed to create pathology sample type.");
        }

        // Queried again whether it was just added or already existed, because the add call only
        // reports success and the flow needs the row's SampleTypeId.
        var sampleType = unitOfWork.SampleType.GetWhere(x => x.IsDeleted != 1 && x.SampleTypeName == sampleTypeName).FirstOrDefault();
        if (sampleType == null)
            return Result.Fail("Sample type not found.");

        // 2. Create Test for this specific pathology analysis
        var testExists = unitOfWork.Test.GetAny(x => x.IsDeleted != 1 && x.Name == analysisName && x.Description == analysisName);
        // A test matches only when both Name and Description equal the analysis name. Two
        // pathology analyses with the same name therefore share one test.
        if (!testExists)
        {
            // Each lookup takes the first non-deleted row of its table as the default. If any of
            // the four is missing, the flow fails after the sample type may already have been
            // created.
            var reportUnit = unitOfWork.ReportUnit.CustomFirstOrDefault(x => x.IsDeleted != 1);
            var testCategory = unitOfWork.TestCategory.CustomFirstOrDefault(x => x.IsDeleted != 1);
            var group = unitOfWork.Group.CustomFirstOrDefault(x => x.IsDeleted != 1);
            var reportType = unitOfWork.ReportType.CustomFirstOrDefault(x => x.IsDeleted != 1);
            if (reportUnit == null || testCategory == null || group == null || reportType == null)
                return Result.Fail("Pathology test defaults not found.");

            var testDto = new TestDTO
            {
                Name = analysisName,
                Description = analysisName,
                Printorder = 0,
                DecimalPlace = 0,
                HisCode = string.Empty,
                TestDurationInMinutes = 0,
                ReportDurationInHours = 0,
                ReportUnitId = reportUnit.ReportUnitId,
                TestCategoryId = testCategory.TestCategoryId,
                GroupId = group.GroupId,
                CreationDate = DateTime.Now,
                IsDeleted = 0,
                SampleTypeId = sampleType.SampleTypeId,
                ReportTypeId = reportType.ReportTypeId,
                TestRequiredAvrageVolume = 0,
                IsCalculated = 0,
                CalculateFormula = string.Empty,
                IsActive = true,
                DefaultResult = null,
                TestResultTypeId = 1,
                IsExternalText = false,
                IsPrintable = true,
                Abbreviation = analysisName
            };

            var testResult = await testCoreService.AddTestAsync(testDto);
            if (!testResult)
                return Result.Fail("Failed to create pathology test.");
        }

        // Read back after the optional add to get TestId, which the add call does not return.
        var test = unitOfWork.Test.GetWhere(x => x.IsDeleted != 1 && x.Name == analysisName && x.Description == analysisName).FirstOrDefault();
        if (test == null)
            return Result.Fail("Pathology test not found.");

        // 3. Create AnalysisTest relation
        var analysisTestAdd = analysisTestCoreService.AddTest(new AnalysisTestDTO
        {
            AnalysisId = analysisId,
            AutoSampling = true,
            TestId = test.TestId
        });

        // The link is created on every call, even when the sample type and test were reused.
        if (!analysisTestAdd)
            return Result.Fail("Failed to create analysis test mapping.");

        return Result.Ok();
    }

    /// <summary>
    /// Update analysis
    /// </summary>
    public async Task<Result<bool>> UpdateAnalysisAsync(AnalysisDTO analysisDTO)
    {
        IAnalysisCoreService analysisService = _lazyServiceProvider.LazyGetRequiredService<IAnalysisCoreService>();
        ResourceManagerTranslator translator = _lazyServiceProvider.LazyGetRequiredService<ResourceManagerTranslator>();

        // As with adding, the core service returns a success flag with a message that explains a
        // failure.
        var (isUpdated, message) = await analysisService.EditAnalysis(analysisDTO, translator);

        if (!isUpdated)
        {
            return Result.Fail(message);
        }

        return Result.Ok(isUpdated);
    }

    /// <summary>
    /// Delete analysis
    /// </summary>
    public async Task<Result<DeleteStatusViewModel>> DeletedAnalysisAsync(List<int> analysisIdList)
    {
        IAnalysisCoreService analysisService = _lazyServiceProvider.LazyGetRequiredService<IAnalysisCoreService>();

        var deletedAnalysis = await analysisService.DeleteAnalysisList(analysisIdList);

        // A partial or failed delete still returns the status view model as the value. Adding its
        // messages as errors makes the result failed, so callers can read both the per-item status
        // and the errors.
        if (!deletedAnalysis.Status)
        {
            return Result.Ok(deletedAnalysis).WithErrors(deletedAnalysis.MessagesList);
        }

        return Result.Ok(deletedAnalysis);
    }
}
